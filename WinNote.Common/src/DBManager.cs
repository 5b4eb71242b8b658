/*
 * Wraps a typed DataSet and four table adapters that share one user database connection string.
 * Single rows of notes, categories and global storage are kept as "current" cursors. The Select
 * methods move these cursors by filtering the in-memory tables, and the Update methods write the
 * cursor row back through its adapter. Insert methods go through an adapter, refill the table and
 * then select its last row as the new current one. Bulk deletes and copies run raw SQL through
 * ExecuteNonQuery on the note adapter's connection and then refill the affected tables. The
 * constructor sets the connection string first, then loads global storage and hooks note row
 * events; notes and categories load only when Init is called.
 */
using System;
using System.Text;
using System.Runtime.Serialization.Formatters.Soap;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Data;
using System.Windows.Forms;
using System.Data.OleDb;


namespace WinNote.Common
{
    public class DBManager
    {
        /// <summary>
        /// In-memory cache of the database. Every Select and Compute below filters these rows, not
        /// the database, so results are only as fresh as the last Fill.
        /// </summary>
        private storeDataSet _storeDS;
        private storeDataSetTableAdapters.tblNoteTableAdapter _adapterNote;
        private storeDataSetTableAdapters.tblCategoryTreeTableAdapter _adapterCat;
        private storeDataSetTableAdapters.tblGlobalStorageTableAdapter _adapterGlobalStorage;
        private storeDataSetTableAdapters.tblImageTableAdapter _adapterImg;

        /// <summary>
        /// Cursor rows used by the Update and Select methods. Each Fill method resets its table's
        /// cursor to null because the old row objects are discarded.
        /// </summary>
        private storeDataSet.tblNoteRow _currNote;
        private storeDataSet.tblCategoryTreeRow _currCat;
        private storeDataSet.tblGlobalStorageRow _currGlobalItem;


        public DBManager()
        {
            _storeDS = new storeDataSet();
            _adapterNote = new storeDataSetTableAdapters.tblNoteTableAdapter();
            _adapterCat = new storeDataSetTableAdapters.tblCategoryTreeTableAdapter();
            _adapterGlobalStorage = new storeDataSetTableAdapters.tblGlobalStorageTableAdapter();
            _adapterImg = new storeDataSetTableAdapters.tblImageTableAdapter();

            // With ClearBeforeFill set, each Fill replaces the table's contents instead of merging
            // into them. That is why row references held before a Fill become stale.
            _adapterCat.ClearBeforeFill = true;
            _adapterNote.ClearBeforeFill = true;
            _adapterGlobalStorage.ClearBeforeFill = true;
            _adapterImg.ClearBeforeFill = true;
            // The connection string must be set before any Fill, because Fill opens the adapter's
            // connection.
            SetConnString();
            FillTblGlobalStorage();
            AttachRowChangingHandlers();

        }

        private void SetConnString()
        {
            // The storeConnUser settings template is formatted with Constants.UserDbPath as its
            // argument.
            string sUserConnStr = string.Format(Properties.Settings.Default.storeConnUser,
                Constants.UserDbPath);
            // The chained assignment gives all four adapters the same connection string.
            // ExecuteNonQuery reuses the note adapter's connection for raw SQL.
            _adapterCat.Connection.ConnectionString = _adapterNote.Connection.ConnectionString =
            _adapterGlobalStorage.Connection.ConnectionString = _adapterImg.Connection.ConnectionString = 
                sUserConnStr;
        }

        public void AttachRowChangingHandlers()
        {
            // The constructor already calls this once; calling it again would subscribe a second
            // time. DetachRowChangingHandlers removes one subscription per call, because the
            // delegates compare equal by target and method.
            _storeDS.tblNote.tblNoteRowChanging += new storeDataSet.tblNoteRowChangeEventHandler(tblNote_RowChanging);
            _storeDS.tblNote.tblNoteRowChanged += new storeDataSet.tblNoteRowChangeEventHandler(tblNote_RowChanged);
        }
        public void DetachRowChangingHandlers()
        {
            _storeDS.tblNote.tblNoteRowChanging -= new storeDataSet.tblNoteRowChangeEventHandler(tblNote_RowChanging);
            _storeDS.tblNote.tblNoteRowChanged -= new storeDataSet.tblNoteRowChangeEventHandler(tblNote_RowChanged);
        }

        void tblNote_RowChanging(object sender, storeDataSet.tblNoteRowChangeEvent e)
        {
        }
        void tblNote_RowChanged(object sender, storeDataSet.tblNoteRowChangeEvent e)
        {
            // Only edits to existing rows reach this branch. AcceptChanges raises Commit and
            // RejectChanges raises Rollback, so the commit inside UpdateCurrNote does not re-enter
            // here. Each edit is saved to the database at once, and the edited row becomes the
            // current note.
            if (e.Action == DataRowAction.Change)
            {
                // responce on internal changes such as BUG fixes
                if (SelectNote(e.Row.ID))
                {
                    UpdateCurrNote();
                }
            }
        }

        void tblNote_RowDeleting(object sender, storeDataSet.tblNoteRowChangeEvent e)
        {
            DeleteNotes(_currNote.ID.ToString());
        }

        #region Properties
        public storeDataSet storeDS { get { return _storeDS; } }
        public storeDataSetTableAdapters.tblNoteTableAdapter adapterNote { get { return _adapterNote; } }
        public storeDataSetTableAdapters.tblCategoryTreeTableAdapter adapterCat { get { return _adapterCat; } }
        public storeDataSet.tblCategoryTreeRow currCat
        {
            get { return _currCat; }
            set { _currCat = value; }
        }
        public storeDataSet.tblNoteRow currNote
        {
            get { return _currNote; }
            set { _currNote = value; }
        }

        public storeDataSet.tblGlobalStorageRow CurrGlobalItem { get { return _currGlobalItem; } }
        #endregion

        /// <summary>
        /// Loads categories, then notes, leaving both cursors null.
        /// </summary>
        public void Init()
        {
            FillTblCategoryTree();
            FillTblNote();
        }

        public void FillTblNote()
        {
            _currNote = null;
            _adapterNote.Fill(_storeDS.tblNote);
        }
        public void FillTblCategoryTree()
        {
            _currCat = null;
            _adapterCat.Fill(_storeDS.tblCategoryTree);
        }
        public void FillTblGlobalStorage()
        {
            _currGlobalItem = null;
            _adapterGlobalStorage.Fill(_storeDS.tblGlobalStorage);
        }
        /// <summary>
        /// Unlike the other Fill methods, this one has no cursor to reset.
        /// </summary>
        public void FillTblImage()
        {
            _adapterImg.Fill(_storeDS.tblImage);
        }

        #region Update, Insert, Select commands below
        /// <summary>
        /// Doubles every single quote and wraps the result in quotes. For example, O'Brien becomes
        /// 'O''Brien', which is how DataTable.Select filter literals escape quotes.
        /// </summary>
        public string EncodeSql(string s)
        {
            return "'" + s.Replace("'", "''") + "'";
        }

        // keeps only the characters of a comma separated list of numeric IDs
        private static string ToIdList(string ids)
        {
            // Null passes through unchanged. Otherwise every character except digits, commas,
            // spaces and minus signs is dropped, so "3, 7;x" becomes "3, 7".
            if (ids == null) return null;
            StringBuilder b = new StringBuilder();
            foreach (char c in ids)
                if (char.IsDigit(c) || c == ',' || c == ' ' || c == '-') b.Append(c);
            return b.ToString();
        }

        public void AcceptChangesInCurrNote()
        {
            // Only a non-null row that still belongs to a table is committed; a detached row is
            // left as it is.
            if (_currNote != null)
                if (_currNote.RowState != DataRowState.Detached)
                {
                    _currNote.AcceptChanges();
                }
        }

        void AcceptChangesInCurrCat()
        {
            if (_currCat != null)
                if (_currCat.RowState != DataRowState.Detached)
                {
                    _currCat.AcceptChanges();
                }
        }

        public void UpdateCurrNote()
        {
            // Note text equal to this bare doctype header plus two line breaks, compared
            // case-insensitively, counts as empty.
            const string sEmptyWndText = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">\r\n\r\n";
            if (_currNote.Text != null)
            {
                // Empty text undoes the in-memory edits and skips the database write. Null text
                // skips this check and is saved. _currNote must not be null here.
                if (_currNote.Text == "" || _currNote.Text.ToLower() == sEmptyWndText.ToLower())
                {
                    // remove unused empty rows
                    _currNote.RejectChanges(); return;
                }
            }
            // Passes every column value plus the ID to the adapter's update. Only when at least
            // one row is affected is the local row committed, so it stops counting as Modified.
            if (_adapterNote.Update(_currNote.Category_ID,
                _currNote.Title, _currNote.Text,
                _currNote.Visible, _currNote.Topmost, _currNote.Settings, 
                _currNote.ShowWithProgram, _currNote.ExecutablePath, _currNote.WindowTitle,
                _currNote.Flag,
                _currNote.ID) > 0)
            {
                AcceptChangesInCurrNote();
            }
        }

        public void UpdateCurrCat()
        {
            // Same pattern as UpdateCurrNote, without the empty check. _currCat must be set, for
            // example by SelectCat.
            if (_adapterCat.Update(_currCat.Parent_ID,
                _currCat.Name,
                _currCat.NodeType, _currCat.ExecutablePath, _currCat.WindowTitle,
                _currCat.ID) > 0)
            {
                AcceptChangesInCurrCat();
            }
        }

        public void UpdateGlobalItem(string id, object obj)
        {
            // Works as an upsert keyed by a string ID. A missing item gets a row holding only its
            // ID, then the table is refilled. The refill nulls _currGlobalItem, so the item has to
            // be selected again, and the method quits if it still cannot be found.
            if (!SelectGlobalItem(id))
            {
                _adapterGlobalStorage.Insert(id);
                FillTblGlobalStorage();
                if (!SelectGlobalItem(id)) return;
            }
            _currGlobalItem.ItemData = Common.DoSerialize(obj);
            if (_adapterGlobalStorage.Update(
                _currGlobalItem.ItemData,
                _currGlobalItem.ID) > 0)
            {
                _currGlobalItem.AcceptChanges();
            }
        }

        public bool InsertCat(int Parent_ID, string Name, string NodeType, string ExecutablePath, string WindowTitle)
        {
            // After the refill, SelectCat(-1) makes the table's last row current. This relies on
            // the new category being the last row the fill returns, which lets callers read
            // currCat.ID straight away.
            _adapterCat.Insert(Parent_ID, Name, NodeType, ExecutablePath, WindowTitle);
            FillTblCategoryTree();
            return SelectCat(-1);
        }

        public bool InsertNote(int Category_ID, string Title, int ShowWithProgram, string ExecutablePath, string WindowTitle)
        {
            // A null or empty title is replaced with "Note from " followed by the current date and
            // time.
            if (Title == null || Title == "")
                Title = "Note from " + DateTime.Now.ToString();
            _adapterNote.Insert(Category_ID, Title, ShowWithProgram, ExecutablePath, WindowTitle);
            FillTblNote();
            return SelectNote(-1);
        }

        public int InsertImage(int Note_ID)
        {
            // Returns -1 unless exactly one row was inserted. Otherwise it returns the ID of the
            // last row in the refilled image table.
            if (_adapterImg.Insert(Note_ID, null, null) != 1) return -1;
            FillTblImage();
            return (_storeDS.tblImage.Rows[_storeDS.tblImage.Rows.Count-1] as storeDataSet.tblImageRow).ID;
        }
        public bool DeleteImage(int id)
        {
            return _adapterImg.Delete(id) == 1;
        }

        public bool SelectGlobalItem(string id)
        {
            // If the item is already current, it returns at once. Otherwise the filter must match
            // exactly one row; on zero or duplicate matches it returns false and leaves the cursor
            // unchanged.
            if (_currGlobalItem != null && _currGlobalItem.ID == id) return true;
            DataRow[] _rows = _storeDS.tblGlobalStorage.Select("ID = '" + id + "'");
            if (_rows.Length != 1) return false;
            _currGlobalItem = (_rows[0] as storeDataSet.tblGlobalStorageRow);
            return true;
        }

        public bool SelectNote(int id)
        {
            if (_currNote != null && _currNote.ID == id) return true;
            // A positive ID is looked up and must match exactly one row. Zero or a negative ID
            // means "take the last row", for example SelectNote(-1) right after an insert.
            if (id > 0)
            {
                DataRow[] _rows = _storeDS.tblNote.Select("ID = " + id.ToString());
                if (_rows.Length != 1) return false;
                _currNote = (_rows[0] as storeDataSet.tblNoteRow);
                return true;
            }
            else
            {
                _currNote = (_storeDS.tblNote.Rows[
                    _storeDS.tblNote.Rows.Count - 1] as storeDataSet.tblNoteRow);
                return true;
            }
        }

        public bool SelectCat(int id)
        {
            // Same rules as SelectNote, applied to categories.
            if (_currCat != null && _currCat.ID == id) return true;
            if (id > 0)
            {
                DataRow[] _rows = _storeDS.tblCategoryTree.Select("ID = " + id.ToString());
                if (_rows.Length != 1) return false;
                _currCat = (_rows[0] as storeDataSet.tblCategoryTreeRow);
                return true;
            }
            else
            {
                _currCat = (_storeDS.tblCategoryTree.Rows[
                    _storeDS.tblCategoryTree.Rows.Count - 1] as storeDataSet.tblCategoryTreeRow);
                return true;
            }
        }

        public storeDataSet.tblCategoryTreeRow[] SelectCats(string sSql)
        {
            // The argument is a DataTable.Select filter expression, not SQL, and it runs against
            // the cached rows.
            DataRow[] rows = _storeDS.tblCategoryTree.Select(sSql);
            return rows as storeDataSet.tblCategoryTreeRow[];
        }

        public storeDataSet.tblNoteRow[] SelectNotes(string sSql)
        {
            DataRow[] rows = _storeDS.tblNote.Select(sSql);
            return rows as storeDataSet.tblNoteRow[];
        }

        public string GetChildCategoriesList(string id)
        {
            // Returns the given ID followed by its direct children only. For example, category 5
            // with children 8 and 9 gives "5, 8, 9"; grandchildren are not included.
            string sList = id;
            storeDataSet.tblCategoryTreeRow[] rows = SelectCats("Parent_ID = " + id);
            for (int i = 0; i < rows.Length; i++)
            {
                sList += ", ";
                sList += rows[i].ID.ToString();
            }
            return sList;
        }

        public string GetAutoCategoriesList()
        {
            string sList = "";
            storeDataSet.tblCategoryTreeRow[] rows = SelectCats("NodeType = 'Auto'");
            // The comma is added only between items, so the IDs 3 and 12 give "3, 12", and no Auto
            // categories gives "".
            for (int i = 0; i < rows.Length; i++)
            {
                if(sList != "") sList += ", ";
                sList += rows[i].ID.ToString();
            }
            return sList;
        }
        public void RenameCategory(int id, string newName)
        {
            // Does nothing if the ID is not found; otherwise the new name is written to the
            // database immediately.
            if (!SelectCat(id)) return;
            currCat.Name = newName;
            UpdateCurrCat();
        }

        public string GetCategoryType(int category_ID)
        {
            // Returns an empty string when the category does not exist. Note that this moves the
            // category cursor.
            if (!SelectCat(category_ID)) return "";
            return currCat.NodeType;
        }

        public storeDataSet.tblCategoryTreeRow FindCategotyForWnd(string fileName, string title)
        {
            // Both the path and the title must match exactly. When several categories match, the
            // first one is used.
            string sSearch = "ExecutablePath = " + EncodeSql(fileName)
                + " AND WindowTitle = " + EncodeSql(title);
            storeDataSet.tblCategoryTreeRow[] cats = SelectCats(sSearch);
            if (cats.Length == 0) return null;
            return cats[0];
        }

        public storeDataSet.tblCategoryTreeRow FindCategotyGroup(string fileName)
        {
            // A group is a category directly under ID 1 whose path matches the executable.
            string sSearch = "ExecutablePath = " + EncodeSql(fileName)
                + " AND Parent_ID = 1";
            storeDataSet.tblCategoryTreeRow[] cats = SelectCats(sSearch);
            if (cats.Length == 0) return null;
            return cats[0];
        }

        public bool AddNewNoteAndAttachToWnd(string fileName, string title)
        {
            // Finds or builds a group-then-window category chain before adding the note. If no
            // window category exists, one is created under the existing group. If there is no
            // group either, a group named after the file name without its extension is created
            // under 1 (for example C:\x\notepad.exe gives "notepad"), with an empty window title.
            // Each InsertCat leaves its new row in currCat, which is why the window category is
            // then created under the group just made.
            currCat = FindCategotyForWnd(fileName, title);
            if (currCat == null)  //means that category with such name not found
            {
                currCat = FindCategotyGroup(fileName);
                if (currCat != null)
                {
                    if (!InsertCat(currCat.ID, title, "Auto", fileName, title)) return false;
                }
                else
                {
                    if (!InsertCat(1, Path.GetFileNameWithoutExtension(fileName), "Auto", fileName, "")) return false;
                    if (!InsertCat(currCat.ID, title, "Auto", fileName, title )) return false;
                }
                
            }
            // The note's title is the category's window title, and ShowWithProgram is set to 1 so
            // the window lookups below find the note.
            _adapterNote.Insert(currCat.ID, currCat.WindowTitle,
                        1, currCat.ExecutablePath, currCat.WindowTitle);
            FillTblNote();
            return SelectNote(-1);
        }

        public storeDataSet.tblNoteRow[] GetNotesForActiveWnd(string fileName, string title, string not_in)
        {
            string sSearch = "ShowWithProgram = 1 AND ExecutablePath = " + EncodeSql(fileName)
                + " AND WindowTitle = " + EncodeSql(title);
            // not_in is a raw comma-separated list of IDs to exclude; an empty string means
            // nothing is excluded.
            if(not_in != "")
                sSearch += " AND ID NOT IN (" + not_in + ")";
            return SelectNotes(sSearch);
        }

        public int GetNotesCntForWindow(string fileName, string title)
        {
            string sSearch = "ShowWithProgram = 1 AND ExecutablePath = " + EncodeSql(fileName)
                + " AND WindowTitle = " + EncodeSql(title);
            // Counts over the cached note rows, using the same match as GetNotesForActiveWnd
            // without the exclusion list.
            return Convert.ToInt32( _storeDS.tblNote.Compute("Count(ID)", sSearch));
        }

        /// <summary>
        /// Set by DeleteNotes. Reading CatDeleted returns the flag and clears it, so a second read
        /// returns false until another deletion removes categories.
        /// </summary>
        bool catDeleted;
        public bool CatDeleted
        {
            get {
                bool bDeleted = catDeleted;
                catDeleted = false;
                return bDeleted;
            }
        }
        
        public void DeleteNotes(string IDs)
        {
            // Only notes are deleted first. Empty Auto categories are pruned only if at least one
            // note row was removed.
            string sSql = "DELETE FROM tblNote WHERE ID IN (" + ToIdList(IDs) + ")";
            // Removes Auto categories below the root level (Parent_ID > 0) that now have no notes
            // and no child categories.
            string sSql2 = @"
DELETE *
FROM tblCategoryTree AS cat
WHERE cat.NodeType = 'Auto' AND
cat.Parent_ID > 0 AND
(SELECT COUNT(*) FROM tblNote WHERE Category_ID = cat.ID) = 0 AND
(SELECT COUNT(*) FROM tblCategoryTree WHERE Parent_ID = cat.ID) = 0
";
            if (ExecuteNonQuery(sSql) > 0)
            {
                catDeleted = ExecuteNonQuery(sSql2) > 0;
                FillTblNote();
                // The category table is refilled only when categories were pruned, so the category
                // cursor survives otherwise. The note cursor is always reset.
                if (catDeleted) FillTblCategoryTree();
            }
        }

        public void CopyNotes(string IDs, string dst_cat_id, bool bPreserveDate)
        {
            // Either keeps the source notes' created and modified dates or stamps both with the
            // current time.
            string sDate = (bPreserveDate ? "n.Created_On, n.Modified_On" : "NOW(), NOW()");
            string sSql = string.Format(@"
INSERT INTO tblNote (Category_ID, Title, [Text], Created_On, Modified_On, 
        Visible, Topmost, Settings, ShowWithProgram, ExecutablePath, WindowTitle, Flag)
            SELECT {0}, n.Title,  n.Text, {1}, 
                n.Visible, n.Topmost, n.Settings, n.ShowWithProgram, 
                n.ExecutablePath, n.WindowTitle, n.Flag
                FROM tblNote n
               WHERE n.ID IN ({2})", ToIdList(dst_cat_id), sDate, ToIdList(IDs));
            // The copies go into the destination category. The note table is then refilled, which
            // clears the note cursor.
            ExecuteNonQuery(sSql);
            FillTblNote();
        }
        public string CopyCat(string src_id, string dst_id)
        {
            // Copies only the single category row, not its sub-categories. The copy is always
            // typed 'Manual', whatever the source's NodeType.
            string sSql = string.Format(@"
INSERT INTO tblCategoryTree (Parent_ID, [Name], NodeType, ExecutablePath, WindowTitle)
            SELECT {0}, c.Name, 'Manual', c.ExecutablePath, c.WindowTitle
                FROM tblCategoryTree c
               WHERE c.ID = {1}", ToIdList(dst_id), ToIdList(src_id));
            // Returns null unless exactly one row was inserted. On success the new category is
            // current and its ID is returned after the notes are copied.
            if (ExecuteNonQuery(sSql) != 1) return null;
            FillTblCategoryTree();
            if (!SelectCat(-1)) return null;
            CopyAllNotesFromCat(src_id, currCat.ID.ToString());
            return currCat.ID.ToString();
        }
        public void CopyAllNotesFromCat(string src_cat_id, string dst_cat_id)
        {
            // Copies get fresh dates. The note cache is not refilled here, so callers must call
            // FillTblNote to see the copies in memory.
            string sSql = string.Format(@"
INSERT INTO tblNote (Category_ID, Title, [Text], Created_On, Modified_On, 
        Visible, Topmost, Settings, ShowWithProgram, ExecutablePath, WindowTitle, Flag)
            SELECT {0}, n.Title,  n.Text, NOW(), NOW(), 
                n.Visible, n.Topmost, n.Settings, n.ShowWithProgram, 
                n.ExecutablePath, n.WindowTitle, n.Flag
                FROM tblNote n
               WHERE n.Category_ID = {1}", ToIdList(dst_cat_id), ToIdList(src_cat_id));
            ExecuteNonQuery(sSql);
        }

        public int ExecuteNonQuery(string sSQL)
        {
            OleDbCommand dCmd = new OleDbCommand(sSQL, adapterNote.Connection);
            // Records whether the connection was closed beforehand. The finally block closes it
            // only in that case, so a connection that was already open stays open, even when the
            // command throws. Returns the affected row count.
            ConnectionState iOrgConnectionState = dCmd.Connection.State;
            if ((dCmd.Connection.State & ConnectionState.Open) != ConnectionState.Open)
                dCmd.Connection.Open();
            try
            {
                return dCmd.ExecuteNonQuery();
            }
            finally
            {
                if (iOrgConnectionState == ConnectionState.Closed)
                    dCmd.Connection.Close();
            }
        }
        #endregion //// Update, Insert, Select commands above
        
    }

}
