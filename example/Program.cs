// The host's part: makes a drawing with a block's lookup action, loads the plug-in as the CAD
// host does, and runs the commands typed on standard input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;

namespace ExampleHost
{
    internal static class Program
    {
        /// <summary>
        /// Builds a drawing with three objects, loads the plug-in and initializes it, then reads
        /// one command per line until QUIT or the end of input, and terminates the plug-in. Each
        /// command line is a name and an optional object number.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Database db = new Database();
            Application.DocumentManager.MdiActiveDocument = new Document(db);
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            BlockLookupActionEntity actionEntity = new BlockLookupActionEntity();
            // The action is added first, so that its id can be stored in the entity's Element
            // before the entity itself is added.
            actionEntity.Element = db.Add(MakeLookupAction());
            db.Add(actionEntity);
            db.Add(new Entity());

            // Load the plug-in: its extension application and its commands.
            Assembly plugin = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AuthoringEnvironment.dll"));
            IExtensionApplication app = null;
            Dictionary<string, MethodInfo> commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
            // If several types implement IExtensionApplication, the last one returned by GetTypes
            // is the one created and initialized.
            foreach (Type type in plugin.GetTypes())
            {
                if (typeof(IExtensionApplication).IsAssignableFrom(type))
                    app = (IExtensionApplication)Activator.CreateInstance(type);
                // GetMethods returns public methods only, so only public methods carrying
                // CommandMethodAttribute become commands. A later method with the same global name
                // replaces an earlier one.
                foreach (MethodInfo method in type.GetMethods())
                    foreach (CommandMethodAttribute command in method.GetCustomAttributes(typeof(CommandMethodAttribute), false))
                        commands[command.GlobalName] = method;
            }
            app.Initialize();

            while (true)
            {
                Console.Write("Command: ");
                string line = Console.ReadLine();
                if (line == null)
                    break;
                // When input comes from a file or pipe, the line is echoed so that the transcript
                // shows each command after its prompt.
                if (Console.IsInputRedirected)
                    Console.WriteLine(line);
                string[] words = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;
                string name = words[0].ToUpperInvariant();
                // A missing or unparsable second word leaves number at 0, because TryParse sets
                // its out value to 0 when it fails.
                int number = 0;
                if (words.Length > 1)
                    int.TryParse(words[1], out number);
                ObjectId id = db.GetObjectId(number);

                // The order of tests matters. QUIT, BEDIT, BCLOSE and LIST are checked before the
                // plug-in's commands, so a plug-in command with one of those names is never run.
                // SELECT and EDIT reach the plug-in only when their own test fails.
                if (name == "QUIT")
                    break;
                else if (name == "BEDIT" || name == "BCLOSE")
                    Application.SetSystemVariable("BLOCKEDITOR", (short)(name == "BEDIT" ? 1 : 0));
                else if (name == "SELECT" && !id.IsNull)
                    ed.SetImpliedSelection(new ObjectId[] { id });
                else if (name == "EDIT" && GetObject(id) is BlockLookupActionEntity)
                    Console.WriteLine("The dialog returned " +
                        AcAeNetServices.InvokeLookupDialogProc(((BlockLookupActionEntity)GetObject(id)).Element) + ".");
                else if (name == "LIST")
                    List(db);
                else if (commands.ContainsKey(name))
                {
                    MethodInfo method = commands[name];
                    // Each run creates a new instance of the declaring type and passes no
                    // arguments, so a command method must take no parameters. The selection is
                    // then emptied, so the next command starts without one.
                    method.Invoke(Activator.CreateInstance(method.DeclaringType), null);
                    ed.SetImpliedSelection(new ObjectId[0]);
                }
                else if (name == "SELECT" || name == "EDIT")
                    Console.WriteLine("No such object" + (id.IsNull ? "." : ", or it is no lookup action."));
                else
                    Console.WriteLine("Unknown command \"" + words[0] + "\".");
            }
            app.Terminate();
        }

        /// <summary>
        /// A lookup action whose table looks Distance up to Size, and a block that has two more
        /// properties, Angle and Label, for the table to take.
        /// </summary>
        private static BlockLookupAction MakeLookupAction()
        {
            // Distance is the input column and Size is the output column. Size shows "Custom" when
            // no row matches.
            LookupColumnDescriptorCollection columns = new LookupColumnDescriptorCollection();
            columns.Add(Property("Distance", 40, false, 1, "Distance"));
            columns.Add(Property("Size", 1, true, 2, "Lookup"));
            columns[1].UnmatchedValue = "Custom";
            BlockLookupAction action = new BlockLookupAction();
            // The row array is flat and row-major. With two columns, the six strings form three
            // rows, so a Distance of 20 looks up "Medium".
            action.SetLookupTable(new string[] { "10", "Small", "20", "Medium", "30", "Large" }, columns);
            action.AddBlockProperty(Property("Distance", 40, false, 1, "Distance"));
            action.AddBlockProperty(Property("Size", 1, true, 2, "Lookup"));
            action.AddBlockProperty(Property("Angle", 40, false, 3, "Angle"));
            action.AddBlockProperty(Property("Label", 1, true, 4, "Lookup"));
            return action;
        }

        /// <summary>
        /// Every descriptor starts with an empty unmatched value; the caller overrides it where one
        /// is needed, as for Size.
        /// </summary>
        private static LookupColumnDescriptor Property(string name, int type, bool output, uint connectableId, string connection)
        {
            LookupColumnDescriptor descriptor = new LookupColumnDescriptor();
            descriptor.PropertyName = name;
            descriptor.PropertyType = type;
            descriptor.IsOutputColumn = output;
            descriptor.ConnectableId = connectableId;
            descriptor.ConnectionName = connection;
            descriptor.UnmatchedValue = "";
            return descriptor;
        }

        /// <summary>
        /// Returns null for a null id; otherwise the object is opened for read in its own short
        /// transaction.
        /// </summary>
        private static DBObject GetObject(ObjectId id)
        {
            if (id.IsNull)
                return null;
            using (Transaction tr = id.Database.TransactionManager.StartTransaction())
                return tr.GetObject(id, OpenMode.ForRead);
        }

        /// <summary>
        /// Prints the drawing's objects, and each lookup action's stored table.
        /// </summary>
        private static void List(Database db)
        {
            // Walks ids from 1 upward and stops at the first null id, so an object after a gap in
            // the numbering would not be listed.
            for (int n = 1; !db.GetObjectId(n).IsNull; n++)
            {
                DBObject obj = GetObject(db.GetObjectId(n));
                BlockLookupActionEntity entity = obj as BlockLookupActionEntity;
                Console.WriteLine(n + ": " + obj.GetType().Name +
                    (entity != null ? " (lookup action " + entity.Element.Number + ")" : ""));
                BlockLookupAction action = obj as BlockLookupAction;
                if (action == null)
                    continue;
                Array rows;
                LookupColumnDescriptorCollection columns;
                action.GetLookupTable(out rows, out columns);
                foreach (LookupColumnDescriptor column in columns)
                    Console.WriteLine("   " + column.PropertyName + (column.IsOutputColumn
                        ? ": lookup, unmatched \"" + column.UnmatchedValue + "\", " + (column.IsInvertible ? "allow reverse lookup" : "read only")
                        : ": input"));
                // Cell (row, col) is at index row * columns.Count + col. With two columns, row 2
                // and column 1 give index 5, which is "Large" in the table made above.
                for (int row = 0; row < action.NumberOfRows; row++)
                {
                    string text = "   |";
                    for (int col = 0; col < columns.Count; col++)
                        text += " " + rows.GetValue(row * columns.Count + col) + " |";
                    Console.WriteLine(text);
                }
            }
        }
    }
}
