using System;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Autodesk.AutoCAD.AuthoringEnvironment.Tests
{
    /// <summary>
    /// The drawing the tests work on, made the active document: object 1 is a lookup action whose
    /// table looks Distance (an input Double) up to Size, 2 the entity that stands for it, 3 an
    /// entity that is no lookup action. The block also has Count (an input Short) and Label (a
    /// lookup) for Add Properties.
    /// </summary>
    internal static class Drawing
    {
        public static ObjectId Open(params string[] cells)
        {
            Database db = new Database();
            Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument = new Document(db);
            Autodesk.AutoCAD.ApplicationServices.Application.SetSystemVariable("BLOCKEDITOR", (short)1);
            BlockLookupAction action = new BlockLookupAction();
            LookupColumnDescriptorCollection columns = new LookupColumnDescriptorCollection();
            columns.Add(Property("Distance", 40, false, 1));
            columns.Add(Property("Size", 1, true, 2));
            action.SetLookupTable(cells, columns);
            action.AddBlockProperty(Property("Count", 70, false, 3));
            action.AddBlockProperty(Property("Label", 1, true, 4));
            ObjectId actionId = db.Add(action);
            BlockLookupActionEntity entity = new BlockLookupActionEntity();
            entity.Element = actionId;
            db.Add(entity);
            db.Add(new Entity());
            return actionId;
        }

        private static LookupColumnDescriptor Property(string name, int type, bool output, uint connectableId)
        {
            LookupColumnDescriptor descriptor = new LookupColumnDescriptor();
            descriptor.PropertyName = name;
            descriptor.PropertyType = type;
            descriptor.IsOutputColumn = output;
            descriptor.ConnectableId = connectableId;
            descriptor.ConnectionName = name;
            descriptor.UnmatchedValue = output ? "None" : "";
            return descriptor;
        }

        /// <summary>
        /// The action's stored table: column names, then each row, cells joined by commas.
        /// </summary>
        public static string Stored(ObjectId actionId)
        {
            using (Transaction tr = actionId.Database.TransactionManager.StartTransaction())
            {
                BlockLookupAction action = (BlockLookupAction)tr.GetObject(actionId, OpenMode.ForRead);
                Array rows;
                LookupColumnDescriptorCollection columns;
                action.GetLookupTable(out rows, out columns);
                string text = "";
                foreach (LookupColumnDescriptor column in columns)
                    text += column.PropertyName + ",";
                for (int i = 0; i < rows.Length; i++)
                    text += ((i % columns.Count == 0) ? ";" : ",") + rows.GetValue(i);
                return text;
            }
        }

        public static LookupColumnDescriptor StoredColumn(ObjectId actionId, string name)
        {
            using (Transaction tr = actionId.Database.TransactionManager.StartTransaction())
            {
                Array rows;
                LookupColumnDescriptorCollection columns;
                ((BlockLookupAction)tr.GetObject(actionId, OpenMode.ForRead)).GetLookupTable(out rows, out columns);
                foreach (LookupColumnDescriptor column in columns)
                    if (column.PropertyName == name)
                        return column;
                return null;
            }
        }

        /// <summary>
        /// Clicks a button of the lookup dialog as soon as a modal loop shows one.
        /// </summary>
        public static void ClickWhenShown(Func<LookupDialog, Button> button)
        {
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                foreach (Form form in System.Windows.Forms.Application.OpenForms)
                {
                    LookupDialog dialog = form as LookupDialog;
                    if (dialog != null)
                    {
                        timer.Stop();
                        button(dialog).PerformClick();
                        return;
                    }
                }
            };
            timer.Start();
        }

        /// <summary>
        /// Types the text into a cell of the dialog's grid, as a user ends an edit.
        /// </summary>
        public static void Type(LookupDialog dialog, int row, int col, string text)
        {
            DataGridView grid = dialog.Grid;
            grid.CurrentCell = grid[col, row];
            grid.BeginEdit(true);
            grid.EditingControl.Text = text;
            grid.EndEdit();
            System.Windows.Forms.Application.DoEvents();
        }

        /// <summary>
        /// The grid's cells, rows joined by semicolons.
        /// </summary>
        public static string Shown(LookupDialog dialog)
        {
            string text = "";
            foreach (DataGridViewRow row in dialog.Grid.Rows)
            {
                text += (row.Index > 0) ? ";" : "";
                foreach (DataGridViewCell cell in row.Cells)
                    text += ((cell.ColumnIndex > 0) ? "," : "") + cell.Value;
            }
            return text;
        }

        public static void Select(LookupDialog dialog, params int[] rows)
        {
            dialog.Grid.ClearSelection();
            foreach (int row in rows)
                dialog.Grid.Rows[row].Selected = true;
        }
    }
}
