// Stand-in for the CAD host's application API: the active document, system variables, modal
// dialogs and the hook through which the host opens the lookup table dialog.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        private static readonly DocumentCollection sDocumentManager = new DocumentCollection();
        private static readonly Dictionary<string, object> sVariables =
            new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
            {
                { "BLOCKEDITOR", (short)0 },
                { "CPROFILE", "Default" }
            };

        public static DocumentCollection DocumentManager
        {
            get { return sDocumentManager; }
        }

        public static object GetSystemVariable(string name)
        {
            return sVariables[name];
        }

        public static void SetSystemVariable(string name, object value)
        {
            sVariables[name] = value;
        }

        public static DialogResult ShowModalDialog(Form form)
        {
            return form.ShowDialog();
        }
    }

    public class DocumentCollection
    {
        public Document MdiActiveDocument { get; set; }
    }

    public class Document
    {
        public Document(Database database)
        {
            Database = database;
            Editor = new Editor(database);
        }

        public Database Database { get; private set; }
        public Editor Editor { get; private set; }
    }

    public delegate bool InvokeLookupDialog(ObjectId lookupActionId);

    public static class AcAeNetServices
    {
        private static InvokeLookupDialog sInvokeLookupDialogProc;

        public static void SetInvokeLookupDialogProc(InvokeLookupDialog proc)
        {
            sInvokeLookupDialogProc = proc;
        }

        /// <summary>
        /// Opens the lookup table dialog on the action through the delegate that the plug-in set.
        /// </summary>
        public static bool InvokeLookupDialogProc(ObjectId lookupActionId)
        {
            return sInvokeLookupDialogProc(lookupActionId);
        }
    }
}
