/*
 * Holds an in-memory copy of the note store and the adapters that move rows between it and the Jet
 * tables. The typed DataSet builds four tables from name and type pairs, each keyed on its first
 * column, and produces typed rows whose accessors cast column values. The tables keep no link to a
 * connection, so row edits stay in memory until a caller passes the values to an adapter. Each
 * adapter owns one OleDbConnection that needs a connection string first; Fill loads a whole table
 * in ID order, and Insert, Update and Delete each send one positional-parameter statement, opening
 * and closing the connection around it.
 */
using System;
using System.Data;
using System.Data.OleDb;

namespace WinNote.Common
{
    #region storeDataSet
    public class storeDataSet : DataSet
    {
        /// <summary>
        /// One instance of each table, created with the DataSet and added to Tables in the
        /// constructor; the properties below hand out these same objects.
        /// </summary>
        private tblCategoryTreeDataTable _tblCategoryTree = new tblCategoryTreeDataTable();
        private tblNoteDataTable _tblNote = new tblNoteDataTable();
        private tblGlobalStorageDataTable _tblGlobalStorage = new tblGlobalStorageDataTable();
        private tblImageDataTable _tblImage = new tblImageDataTable();

        public storeDataSet()
        {
            DataSetName = "storeDataSet";
            Tables.Add(_tblCategoryTree);
            Tables.Add(_tblNote);
            Tables.Add(_tblGlobalStorage);
            Tables.Add(_tblImage);
        }

        public tblCategoryTreeDataTable tblCategoryTree { get { return _tblCategoryTree; } }
        public tblNoteDataTable tblNote { get { return _tblNote; } }
        public tblGlobalStorageDataTable tblGlobalStorage { get { return _tblGlobalStorage; } }
        public tblImageDataTable tblImage { get { return _tblImage; } }

        // adds the columns given as name and type pairs; the first one is the key
        private static void AddColumns(DataTable table, params object[] columns)
        {
            // Steps two entries at a time: for ("ID", typeof(int), "Name", typeof(string)) i is 0
            // then 2, adding ID then Name. An odd count throws IndexOutOfRangeException on
            // columns[i + 1], and a misplaced name or type throws InvalidCastException.
            for (int i = 0; i < columns.Length; i += 2)
                table.Columns.Add((string)columns[i], (Type)columns[i + 1]);
            // Keying on the first column lets Rows.Find look rows up by ID, makes a duplicate ID
            // throw ConstraintException, and makes DataTable.Load update an existing row with the
            // same key instead of adding a second one.
            table.PrimaryKey = new DataColumn[] { table.Columns[0] };
        }

        public delegate void tblNoteRowChangeEventHandler(object sender, tblNoteRowChangeEvent e);

        #region Tables
        public class tblCategoryTreeDataTable : DataTable
        {
            public tblCategoryTreeDataTable() : base("tblCategoryTree")
            {
                AddColumns(this, "ID", typeof(int), "Parent_ID", typeof(int), "Name", typeof(string),
                    "NodeType", typeof(string), "ExecutablePath", typeof(string), "WindowTitle", typeof(string));
            }
            /// <summary>
            /// These two overrides make NewRow and Load build tblCategoryTreeRow objects, which is
            /// what lets callers cast the table's rows to that type; the other tables repeat the
            /// same pair.
            /// </summary>
            protected override Type GetRowType() { return typeof(tblCategoryTreeRow); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new tblCategoryTreeRow(builder); }
        }

        public class tblNoteDataTable : DataTable
        {
            public event tblNoteRowChangeEventHandler tblNoteRowChanging;
            public event tblNoteRowChangeEventHandler tblNoteRowChanged;

            public tblNoteDataTable() : base("tblNote")
            {
                AddColumns(this, "ID", typeof(int), "Category_ID", typeof(int), "Title", typeof(string),
                    "Text", typeof(string), "Created_On", typeof(DateTime), "Modified_On", typeof(DateTime),
                    "Visible", typeof(bool), "Topmost", typeof(bool), "Settings", typeof(byte[]),
                    "ShowWithProgram", typeof(int), "ExecutablePath", typeof(string), "WindowTitle", typeof(string),
                    "Flag", typeof(int));
            }
            protected override Type GetRowType() { return typeof(tblNoteRow); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new tblNoteRow(builder); }

            /// <summary>
            /// Runs the base handlers first, then re-raises the change with the row already typed;
            /// the cast holds because NewRowFromBuilder makes every row here a tblNoteRow. It fires
            /// for every DataRowAction, so handlers must check Action.
            /// </summary>
            protected override void OnRowChanging(DataRowChangeEventArgs e)
            {
                base.OnRowChanging(e);
                if (tblNoteRowChanging != null)
                    tblNoteRowChanging(this, new tblNoteRowChangeEvent((tblNoteRow)e.Row, e.Action));
            }
            protected override void OnRowChanged(DataRowChangeEventArgs e)
            {
                base.OnRowChanged(e);
                if (tblNoteRowChanged != null)
                    tblNoteRowChanged(this, new tblNoteRowChangeEvent((tblNoteRow)e.Row, e.Action));
            }
        }

        public class tblGlobalStorageDataTable : DataTable
        {
            public tblGlobalStorageDataTable() : base("tblGlobalStorage")
            {
                AddColumns(this, "ID", typeof(string), "ItemData", typeof(byte[]));
            }
            protected override Type GetRowType() { return typeof(tblGlobalStorageRow); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new tblGlobalStorageRow(builder); }
        }

        public class tblImageDataTable : DataTable
        {
            public tblImageDataTable() : base("tblImage")
            {
                AddColumns(this, "ID", typeof(int), "Note_ID", typeof(int), "ImageData", typeof(byte[]),
                    "FileName", typeof(string));
            }
            protected override Type GetRowType() { return typeof(tblImageRow); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new tblImageRow(builder); }
        }
        #endregion // Tables

        #region Rows
        public class tblCategoryTreeRow : DataRow
        {
            internal tblCategoryTreeRow(DataRowBuilder builder) : base(builder) { }

            /// <summary>
            /// Value-type accessors cast directly, so a DBNull in ID or Parent_ID throws
            /// InvalidCastException; the string accessors use as and return null instead.
            /// </summary>
            public int ID { get { return (int)this["ID"]; } }
            public int Parent_ID { get { return (int)this["Parent_ID"]; } }
            public string Name
            {
                get { return this["Name"] as string; }
                set { this["Name"] = value; }
            }
            public string NodeType { get { return this["NodeType"] as string; } }
            public string ExecutablePath { get { return this["ExecutablePath"] as string; } }
            public string WindowTitle { get { return this["WindowTitle"] as string; } }
        }

        public class tblNoteRow : DataRow
        {
            internal tblNoteRow(DataRowBuilder builder) : base(builder) { }

            public int ID { get { return (int)this["ID"]; } }
            public int Category_ID { get { return (int)this["Category_ID"]; } }
            public string Title { get { return this["Title"] as string; } }
            public string Text
            {
                get { return this["Text"] as string; }
                // Setting writes the in-memory row, which raises tblNoteRowChanging and
                // tblNoteRowChanged with DataRowAction.Change.
                set { this["Text"] = value; }
            }
            /// <summary>
            /// These casts throw InvalidCastException on DBNull; Visible, Topmost and Flag are not
            /// set by the adapter's Insert, so their values are whatever the database put there.
            /// </summary>
            public bool Visible { get { return (bool)this["Visible"]; } }
            public bool Topmost { get { return (bool)this["Topmost"]; } }
            public byte[] Settings { get { return this["Settings"] as byte[]; } }
            public int ShowWithProgram { get { return (int)this["ShowWithProgram"]; } }
            public string ExecutablePath { get { return this["ExecutablePath"] as string; } }
            public string WindowTitle { get { return this["WindowTitle"] as string; } }
            public int Flag { get { return (int)this["Flag"]; } }
        }

        public class tblGlobalStorageRow : DataRow
        {
            internal tblGlobalStorageRow(DataRowBuilder builder) : base(builder) { }

            public string ID { get { return this["ID"] as string; } }
            public byte[] ItemData
            {
                get { return this["ItemData"] as byte[]; }
                set { this["ItemData"] = value; }
            }
        }

        public class tblImageRow : DataRow
        {
            internal tblImageRow(DataRowBuilder builder) : base(builder) { }

            public int ID { get { return (int)this["ID"]; } }
        }

        public class tblNoteRowChangeEvent : EventArgs
        {
            private tblNoteRow _row;
            private DataRowAction _action;

            public tblNoteRowChangeEvent(tblNoteRow row, DataRowAction action)
            {
                _row = row;
                _action = action;
            }
            public tblNoteRow Row { get { return _row; } }
            public DataRowAction Action { get { return _action; } }
        }
        #endregion // Rows
    }
    #endregion // storeDataSet
}

namespace WinNote.Common.storeDataSetTableAdapters
{
    #region Table adapters
    /// <summary>
    /// One connection per adapter, created without a connection string: Connection.ConnectionString
    /// must be set before Fill or Execute, or Open throws InvalidOperationException. Each call
    /// opens and closes it, so an adapter holds no open connection between calls.
    /// </summary>
    public class TableAdapterBase
    {
        private OleDbConnection _connection = new OleDbConnection();
        private bool _clearBeforeFill;
        private string _table;

        protected TableAdapterBase(string table)
        {
            _table = table;
        }

        public OleDbConnection Connection { get { return _connection; } }
        public bool ClearBeforeFill
        {
            get { return _clearBeforeFill; }
            set { _clearBeforeFill = value; }
        }

        /// <summary>
        /// Returns the table's total row count after loading, not the number read: with 3 rows
        /// already present and ClearBeforeFill false, reading 2 rows with new IDs returns 5, and
        /// reading 2 with existing IDs returns 3.
        /// </summary>
        public int Fill(DataTable dataTable)
        {
            if (_clearBeforeFill)
                dataTable.Clear();
            OleDbCommand cmd = new OleDbCommand("SELECT * FROM " + _table + " ORDER BY ID", _connection);
            _connection.Open();
            try
            {
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    dataTable.Load(reader);
                }
                return dataTable.Rows.Count;
            }
            finally
            {
                _connection.Close();
            }
        }

        // runs one statement, the values bound to its ? markers in order
        protected int Execute(string sql, params object[] values)
        {
            // OLE DB binds parameters by position, not by name, so the "?" names are placeholders
            // and values must come in the order of the markers in sql.
            OleDbCommand cmd = new OleDbCommand(sql, _connection);
            // A null is replaced by DBNull.Value because a parameter whose Value is null is
            // treated as unsupplied and the command fails.
            foreach (object value in values)
                cmd.Parameters.AddWithValue("?", value ?? DBNull.Value);
            _connection.Open();
            try
            {
                return cmd.ExecuteNonQuery();
            }
            finally
            {
                _connection.Close();
            }
        }
    }

    public class tblCategoryTreeTableAdapter : TableAdapterBase
    {
        public tblCategoryTreeTableAdapter() : base("tblCategoryTree") { }

        /// <summary>
        /// Returns the affected-row count, not the new ID; the new row's ID has to be read back,
        /// for example with Fill.
        /// </summary>
        public int Insert(int Parent_ID, string Name, string NodeType, string ExecutablePath, string WindowTitle)
        {
            // Name is bracketed because it is a reserved word in Jet SQL; [Text] below is
            // bracketed for the same reason.
            return Execute("INSERT INTO tblCategoryTree (Parent_ID, [Name], NodeType, ExecutablePath, WindowTitle) " +
                "VALUES (?, ?, ?, ?, ?)", Parent_ID, Name, NodeType, ExecutablePath, WindowTitle);
        }

        public int Update(int Parent_ID, string Name, string NodeType, string ExecutablePath, string WindowTitle, int Original_ID)
        {
            return Execute("UPDATE tblCategoryTree SET Parent_ID = ?, [Name] = ?, NodeType = ?, ExecutablePath = ?, " +
                "WindowTitle = ? WHERE ID = ?", Parent_ID, Name, NodeType, ExecutablePath, WindowTitle, Original_ID);
        }
    }

    public class tblNoteTableAdapter : TableAdapterBase
    {
        public tblNoteTableAdapter() : base("tblNote") { }

        public int Insert(int Category_ID, string Title, int ShowWithProgram, string ExecutablePath, string WindowTitle)
        {
            // Both dates are set by Jet's NOW() inside the statement rather than from a client
            // value, and the columns not listed, such as Text, Visible and Flag, are left to the
            // table.
            return Execute("INSERT INTO tblNote (Category_ID, Title, Created_On, Modified_On, ShowWithProgram, " +
                "ExecutablePath, WindowTitle) VALUES (?, ?, NOW(), NOW(), ?, ?, ?)",
                Category_ID, Title, ShowWithProgram, ExecutablePath, WindowTitle);
        }

        public int Update(int Category_ID, string Title, string Text, bool Visible, bool Topmost, byte[] Settings,
            int ShowWithProgram, string ExecutablePath, string WindowTitle, int Flag, int Original_ID)
        {
            // Modified_On is reset to NOW() on every update while Created_On is never touched; the
            // eleven values bind to the eleven markers in order, Original_ID last for the WHERE.
            return Execute("UPDATE tblNote SET Category_ID = ?, Title = ?, [Text] = ?, Modified_On = NOW(), " +
                "Visible = ?, Topmost = ?, Settings = ?, ShowWithProgram = ?, ExecutablePath = ?, WindowTitle = ?, " +
                "Flag = ? WHERE ID = ?", Category_ID, Title, Text, Visible, Topmost, Settings,
                ShowWithProgram, ExecutablePath, WindowTitle, Flag, Original_ID);
        }
    }

    public class tblGlobalStorageTableAdapter : TableAdapterBase
    {
        public tblGlobalStorageTableAdapter() : base("tblGlobalStorage") { }

        /// <summary>
        /// Creates the row with only its key; ItemData is written by a later Update, so storing an
        /// item takes both calls.
        /// </summary>
        public int Insert(string ID)
        {
            return Execute("INSERT INTO tblGlobalStorage (ID) VALUES (?)", ID);
        }

        public int Update(byte[] ItemData, string Original_ID)
        {
            return Execute("UPDATE tblGlobalStorage SET ItemData = ? WHERE ID = ?", ItemData, Original_ID);
        }
    }

    public class tblImageTableAdapter : TableAdapterBase
    {
        public tblImageTableAdapter() : base("tblImage") { }

        public int Insert(int Note_ID, byte[] ImageData, string FileName)
        {
            return Execute("INSERT INTO tblImage (Note_ID, ImageData, FileName) VALUES (?, ?, ?)",
                Note_ID, ImageData, FileName);
        }

        /// <summary>
        /// Returns 0 when no image has that ID, for example when it was already deleted.
        /// </summary>
        public int Delete(int Original_ID)
        {
            return Execute("DELETE FROM tblImage WHERE ID = ?", Original_ID);
        }
    }
    #endregion // Table adapters
}
