-- Stand-in for the empty store.mdb (an Access database) that the setup ships: the same four tables
-- in SQLite, with root category 1 under which the notes of program windows are grouped.
-- stubs/OleDb.cs runs it when the store file does not exist yet.
CREATE TABLE tblCategoryTree (ID INTEGER PRIMARY KEY AUTOINCREMENT, Parent_ID INT NOT NULL DEFAULT 0,
    Name TEXT, NodeType TEXT, ExecutablePath TEXT, WindowTitle TEXT);
CREATE TABLE tblNote (ID INTEGER PRIMARY KEY AUTOINCREMENT, Category_ID INT NOT NULL DEFAULT 0,
    Title TEXT, Text TEXT, Created_On DATETIME, Modified_On DATETIME,
    Visible BIT NOT NULL DEFAULT 0, Topmost BIT NOT NULL DEFAULT 0, Settings BLOB,
    ShowWithProgram INT NOT NULL DEFAULT 0, ExecutablePath TEXT, WindowTitle TEXT, Flag INT NOT NULL DEFAULT 0);
CREATE TABLE tblGlobalStorage (ID TEXT PRIMARY KEY, ItemData BLOB);
CREATE TABLE tblImage (ID INTEGER PRIMARY KEY AUTOINCREMENT, Note_ID INT NOT NULL DEFAULT 0,
    ImageData BLOB, FileName TEXT);
INSERT INTO tblCategoryTree (ID, Parent_ID, Name, NodeType) VALUES (1, 0, 'Programs', 'Auto');
