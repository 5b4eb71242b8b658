/*
 * Drives the store from the command line: it installs a new DBManager as the shared one,
 * initializes it, attaches a note to the given program and window, fills in its text, prints that
 * window's notes and their count, then saves default preferences and reads them back.
 */
using System;
using WinNote.Common;

namespace WinNote.Examples
{
    // A caller of WinNote.Common: attaches a note to a program window, lists that window's notes
    // and keeps the preferences in the store.
    class NotesExample
    {
        static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.WriteLine("usage: NotesExample PROGRAM-PATH \"WINDOW TITLE\" \"NOTE TEXT\"");
                return 1;
            }
            Common.Common.DBMan = new DBManager();
            DBManager db = Common.Common.DBMan;
            db.Init();
            if (!db.AddNewNoteAndAttachToWnd(args[0], args[1]))
                return 1;
            db.currNote.Text = args[2];

            // An empty exclusion list returns every note of the window; the tests show a note ID
            // there leaves that note out.
            foreach (storeDataSet.tblNoteRow note in db.GetNotesForActiveWnd(args[0], args[1], ""))
                Console.WriteLine(note.ID + "\t" + note.Title + "\t" + note.Text);
            Console.WriteLine("Notes for this window: " + db.GetNotesCntForWindow(args[0], args[1]));

            Common.Common.ProgramOptions = new Preferences();
            db.UpdateGlobalItem("ProgramOptions", Common.Common.ProgramOptions);
            db.SelectGlobalItem("ProgramOptions");
            Preferences prefs = (Preferences)Common.Common.DoDeserialize(db.CurrGlobalItem.ItemData);
            Console.WriteLine("Font: " + prefs.FontName + ", note colour: " + Common.Common.ConvertColorToStr(prefs.NoteBackColor));
            return 0;
        }
    }
}
