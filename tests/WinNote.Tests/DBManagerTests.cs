/*
 * Exercises DBManager against the real store file at Constants.UserDbPath, reopening a fresh
 * manager where a test needs to prove that a change reached the file. Every test shares that one
 * file, so the assembly-level attribute turns off parallel test runs.
 */
using System;
using System.IO;
using WinNote.Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WinNote.Tests
{
    public class DBManagerTests
    {
        private const string Program = "/usr/bin/edit.exe";

        // each test starts from a new empty store under XDG_CONFIG_HOME
        private static DBManager NewStore()
        {
            if (File.Exists(Constants.UserDbPath))
                File.Delete(Constants.UserDbPath);
            return Reopen();
        }

        /// <summary>
        /// A new manager reads everything back from disk, so anything still visible was saved.
        /// </summary>
        private static DBManager Reopen()
        {
            DBManager db = new DBManager();
            db.Init();
            return db;
        }

        [Fact]
        public void NotesForAWindowAreGroupedUnderItsProgram()
        {
            DBManager db = NewStore();
            Assert.True(db.AddNewNoteAndAttachToWnd(Program, "Joe's file"));
            int first = db.currNote.ID;
            int cat = db.currNote.Category_ID;
            // Notes hang off a three-level tree: category 1, a group per program, and a category
            // per window of that program.
            int group = db.FindCategotyGroup(Program).ID;
            Assert.True(db.AddNewNoteAndAttachToWnd(Program, "Joe's file"));
            Assert.Equal(cat, db.currNote.Category_ID);
            Assert.Equal(cat, db.FindCategotyForWnd(Program, "Joe's file").ID);
            // The list starts with the given ID followed by its direct children, joined by ", ";
            // the window category sits under the group, not under 1.
            Assert.Equal("1, " + group, db.GetChildCategoriesList("1"));
            Assert.Equal(group + ", " + cat, db.GetChildCategoriesList(group.ToString()));
            Assert.Equal(2, db.GetNotesCntForWindow(Program, "Joe's file"));
            // The third argument excludes the given note ID, so leaving out the first note returns
            // only the second.
            Assert.Equal(db.currNote.ID,
                Assert.Single(db.GetNotesForActiveWnd(Program, "Joe's file", first.ToString())).ID);
            Assert.Equal(2, db.GetNotesForActiveWnd(Program, "Joe's file", "").Length);

            Assert.True(db.AddNewNoteAndAttachToWnd(Program, "Other"));
            Assert.Equal(group, db.SelectCats("ID = " + db.currNote.Category_ID)[0].Parent_ID);
            Assert.Equal(1, db.GetNotesCntForWindow(Program, "Other"));
        }

        [Fact]
        public void EditingANoteSavesItAndAnEmptyTextIsNotSaved()
        {
            DBManager db = NewStore();
            // An empty title is replaced by a default starting with "Note from ".
            Assert.True(db.InsertNote(1, "", 0, null, null));
            Assert.StartsWith("Note from ", db.currNote.Title);
            int id = db.currNote.ID;
            db.currNote.Text = "first";

            db = Reopen();
            Assert.True(db.SelectNote(id));
            Assert.Equal("first", db.currNote.Text);
            // Setting an empty text is ignored both in memory and in the file.
            db.currNote.Text = "";
            Assert.Equal("first", db.currNote.Text);
            Assert.Equal("first", Reopen().SelectNotes("ID = " + id)[0].Text);
        }

        [Fact]
        public void DeletingTheLastNoteRemovesItsAutoCategories()
        {
            DBManager db = NewStore();
            db.AddNewNoteAndAttachToWnd(Program, "a");
            string first = db.currNote.ID.ToString();
            db.AddNewNoteAndAttachToWnd(Program, "a");
            string second = db.currNote.ID.ToString();

            db.DeleteNotes(first);
            Assert.False(db.CatDeleted);
            Assert.Equal(1, db.GetNotesCntForWindow(Program, "a"));

            // Deleting the window's last note removes its window category; CatDeleted reports that
            // once and reads false right after, and category 1 stays.
            db.DeleteNotes(second);
            Assert.True(db.CatDeleted);
            Assert.False(db.CatDeleted);
            Assert.Null(db.FindCategotyForWnd(Program, "a"));
            Assert.Equal("Auto", db.GetCategoryType(1));
        }

        [Fact]
        public void CopyNotesKeepsTheDatesOnlyWhenAsked()
        {
            DBManager db = NewStore();
            db.InsertNote(1, "old", 0, null, null);
            int id = db.currNote.ID;
            // Backdates the original so the two copies can be told apart by year.
            db.ExecuteNonQuery("UPDATE tblNote SET Created_On = '2001-02-03 04:05:06' WHERE ID = " + id);

            db.CopyNotes(id.ToString(), "1", true);
            // Rows[1] and Rows[2] are taken as the first and second copy, the original being
            // Rows[0] in a store that started empty.
            Assert.Equal(2001, ((DateTime)db.storeDS.tblNote.Rows[1]["Created_On"]).Year);
            db.CopyNotes(id.ToString(), "1", false);
            Assert.Equal(DateTime.Now.Year, ((DateTime)db.storeDS.tblNote.Rows[2]["Created_On"]).Year);
            Assert.Equal("old", db.SelectNotes("Category_ID = 1")[2].Title);
        }

        [Fact]
        public void CategoriesAreAddedRenamedAndCopiedWithTheirNotes()
        {
            DBManager db = NewStore();
            Assert.True(db.InsertCat(1, "Work", "Manual", null, null));
            int work = db.currCat.ID;
            db.InsertNote(work, "todo", 0, null, null);
            db.RenameCategory(work, "Job");
            // Only category 1 is listed as automatic; the manually typed Work category is not.
            Assert.Equal("1", db.GetAutoCategoriesList());

            // CopyCat returns the new category's ID as a string; the copy keeps the renamed name,
            // the type and the notes.
            string copy = db.CopyCat(work.ToString(), "1");
            db = Reopen();
            Assert.Equal("Job", db.SelectCats("ID = " + copy)[0].Name);
            Assert.Equal("Manual", db.GetCategoryType(int.Parse(copy)));
            // An unknown category ID gives an empty type rather than an error.
            Assert.Equal("", db.GetCategoryType(999));
            Assert.Equal("todo", Assert.Single(db.SelectNotes("Category_ID = " + copy)).Title);
        }

        [Fact]
        public void PreferencesAreKeptInTheGlobalStorage()
        {
            DBManager db = NewStore();
            Preferences prefs = new Preferences();
            db.UpdateGlobalItem("Options", prefs);
            prefs.FontName = "Courier";
            db.UpdateGlobalItem("Options", prefs);
            // A second save under the same key replaces the item instead of adding a row.
            Assert.Equal(1, db.storeDS.tblGlobalStorage.Rows.Count);

            db = Reopen();
            Assert.True(db.SelectGlobalItem("Options"));
            Preferences read = (Preferences)Common.Common.DoDeserialize(db.CurrGlobalItem.ItemData);
            Assert.Equal("Courier", read.FontName);
            Assert.Equal(prefs.NoteBackColor, read.NoteBackColor);
            Assert.False(db.SelectGlobalItem("Other"));
        }

        [Fact]
        public void ImagesAreInsertedAndDeleted()
        {
            DBManager db = NewStore();
            db.InsertNote(1, "pic", 0, null, null);
            int image = db.InsertImage(db.currNote.ID);
            Assert.True(image > 0);
            Assert.True(db.DeleteImage(image));
            // Deleting the same image again reports false, as no row is left to remove.
            Assert.False(db.DeleteImage(image));
        }
    }
}
