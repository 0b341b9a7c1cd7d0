/*
 * Edits the lookup table of one lookup action in a grid. The grid is not data-bound: each grid row
 * copies the values of one DataRow and keeps that row in its Tag. Every command and cell edit
 * changes the LookupTable first and then rebuilds the grid with FillGrid, or with BindGrid when
 * the set of columns changes. The reverse-lookup row holds each output column's choice as display
 * text; LoadInvertibleChoices fills it from the descriptors when the dialog opens, and
 * SaveInvertibleChoices writes it back just before Save. The window's bounds and column widths are
 * kept per user in the registry between openings.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Microsoft.Win32;

namespace Autodesk.AutoCAD.AuthoringEnvironment
{
    /// <summary>
    /// The lookup table editor: a grid that shows and edits the LookupTable of one lookup action.
    /// </summary>
    internal class LookupDialog : Form
    {
        /// <summary>
        /// The table holds all the data; the grid only mirrors it and is rebuilt from it after each
        /// change.
        /// </summary>
        private LookupTable mLookupTable;
        private DataView mView;
        private DataGridView mGrid;
        private Label mErrorLabel;
        private ContextMenuStrip mRowMenu;
        private ContextMenuStrip mColumnMenu;
        /// <summary>
        /// The column whose header was right-clicked, for the column menu's commands.
        /// </summary>
        internal string msMenuColumn;
        internal Button OkBtn;
        internal Button CancelBtn;
        private Button AddPropertiesBtn;

        public LookupDialog(ObjectId lookupActionId)
        {
            // The table is loaded before the view is made on it and before LoadInvertibleChoices
            // reads its reverse-lookup row.
            mLookupTable = new LookupTable(lookupActionId);
            mLookupTable.Load();
            // Data and New rows are weighted 1..n and the special rows above that, so ordering by
            // weight shows the rows in table order.
            mView = new DataView(mLookupTable);
            mView.Sort = ColumnName.RowWeight;

            Text = LocalResources.GetString("DialogTitle");
            Size = new Size(640, 400);
            StartPosition = FormStartPosition.CenterParent;

            mGrid = new DataGridView();
            mGrid.Dock = DockStyle.Fill;
            // The grid cannot add or delete rows itself. New rows come from the table's new row,
            // and deletions go through the row menu, so the table stays the only place where rows
            // change.
            mGrid.AllowUserToAddRows = false;
            mGrid.AllowUserToDeleteRows = false;
            mGrid.AllowUserToResizeRows = false;
            mGrid.EnableHeadersVisualStyles = false;
            // Wide row headers leave room for the labels of the Unmatched and reverse-lookup rows.
            mGrid.RowHeadersWidth = 120;
            mGrid.CellBeginEdit += new DataGridViewCellCancelEventHandler(Grid_CellBeginEdit);
            mGrid.CellEndEdit += new DataGridViewCellEventHandler(Grid_CellEndEdit);
            mGrid.MouseUp += new MouseEventHandler(Grid_MouseUp);

            mRowMenu = new ContextMenuStrip();
            mRowMenu.Items.Add(LocalResources.GetString("InsertRow"), null, new EventHandler(InsertRow_Click));
            mRowMenu.Items.Add(LocalResources.GetString("DeleteRows"), null, new EventHandler(DeleteRows_Click));
            mRowMenu.Items.Add(LocalResources.GetString("ClearContents"), null, new EventHandler(ClearRows_Click));
            mRowMenu.Items.Add(LocalResources.GetString("MoveUp"), null, new EventHandler(MoveUp_Click));
            mRowMenu.Items.Add(LocalResources.GetString("MoveDown"), null, new EventHandler(MoveDown_Click));

            mColumnMenu = new ContextMenuStrip();
            mColumnMenu.Items.Add(LocalResources.GetString("SortAscending"), null, new EventHandler(SortAscending_Click));
            mColumnMenu.Items.Add(LocalResources.GetString("SortDescending"), null, new EventHandler(SortDescending_Click));
            mColumnMenu.Items.Add(LocalResources.GetString("ClearContents"), null, new EventHandler(ClearColumn_Click));
            mColumnMenu.Items.Add(LocalResources.GetString("DeleteProperty"), null, new EventHandler(DeleteProperty_Click));

            OkBtn = new Button();
            OkBtn.Name = "OkBtn";
            OkBtn.Text = LocalResources.GetString("OK");
            OkBtn.AccessibleDescription = new ResourceManager(typeof(LookupDialog)).GetString("OkBtn.AccessibleDescription");
            OkBtn.Click += new EventHandler(OkBtn_Click);
            CancelBtn = new Button();
            CancelBtn.Text = LocalResources.GetString("Cancel");
            // Cancel closes the dialog through its DialogResult. OK has none, so the dialog closes
            // on OK only when OkBtn_Click sets DialogResult after validation passes.
            CancelBtn.DialogResult = DialogResult.Cancel;
            AddPropertiesBtn = new Button();
            AddPropertiesBtn.Text = LocalResources.GetString("AddProperties");
            AddPropertiesBtn.AutoSize = true;
            AddPropertiesBtn.Click += new EventHandler(AddPropertiesBtn_Click);
            mErrorLabel = new Label();
            mErrorLabel.AutoSize = true;
            mErrorLabel.ForeColor = Color.Red;
            mErrorLabel.Margin = new Padding(3, 8, 3, 3);

            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.Dock = DockStyle.Bottom;
            buttons.FlowDirection = FlowDirection.RightToLeft;
            buttons.AutoSize = true;
            // With right-to-left flow, Cancel sits at the right edge, followed by OK, Add
            // Properties and then the error text.
            buttons.Controls.AddRange(new Control[] { CancelBtn, OkBtn, AddPropertiesBtn, mErrorLabel });
            Controls.Add(mGrid);
            Controls.Add(buttons);
            CancelButton = CancelBtn;

            // LoadInvertibleChoices must run before BindGrid so that the first fill shows the
            // stored choices. RestoreSettings must run after BindGrid, because the saved widths
            // are applied to grid columns that already exist.
            LoadInvertibleChoices();
            BindGrid();
            RestoreSettings();
            // Bounds and widths are saved on every close, whether OK or Cancel.
            FormClosed += new FormClosedEventHandler(LookupDialog_FormClosed);
        }

        /// <summary>
        /// The message of the last failed validation, shown beside the buttons.
        /// </summary>
        internal string ErrorText
        {
            get { return mErrorLabel.Text; }
        }

        internal DataGridView Grid
        {
            get { return mGrid; }
        }

        /// <summary>
        /// Makes a grid column for each lookup column of the table, then fills the rows. The
        /// table's columns are hidden from data binding, so the grid holds copies of the values.
        /// </summary>
        private void BindGrid()
        {
            // Private columns are skipped. Each grid column's name is its lookup column's name,
            // for example "1:Distance" for connectable id 1 and connection Distance, and FillGrid
            // uses that name to find the LookupColumn again.
            mGrid.Columns.Clear();
            foreach (LookupColumn lc in mLookupTable.LookupColumns)
            {
                if (lc.ColumnType != ColumnType.Lookup)
                    continue;
                bool bOutput = lc.LookupColumnDescriptor.IsOutputColumn;
                DataGridViewTextBoxColumn gc = new DataGridViewTextBoxColumn();
                gc.Name = lc.ColumnName;
                gc.HeaderText = lc.LookupColumnDescriptor.PropertyName;
                gc.ToolTipText = LocalResources.GetString(bOutput ? "LookupProperty" : "InputProperty");
                gc.HeaderCell.Style.BackColor = bOutput ? Color.LightYellow : Color.LightSteelBlue;
                // Clicking a header does not sort; rows are reordered only by the column menu's
                // sort commands, which sort the table itself.
                gc.SortMode = DataGridViewColumnSortMode.NotSortable;
                mGrid.Columns.Add(gc);
            }
            FillGrid();
        }

        /// <summary>
        /// Shows the table's rows in table order, each grid row holding its DataRow in Tag. The
        /// Unmatched and reverse-lookup rows are labelled, and each lookup column of the
        /// reverse-lookup row offers the choices that the column allows now.
        /// </summary>
        private void FillGrid()
        {
            // The current cell and the selected rows are recorded by index before the grid is
            // cleared, so after the rebuild the selection follows grid positions rather than
            // DataRows.
            Point current = mGrid.CurrentCellAddress;
            ArrayList rowIndexes = new ArrayList();
            foreach (DataGridViewRow gr in mGrid.SelectedRows)
                rowIndexes.Add(gr.Index);
            mGrid.Rows.Clear();
            // A grid takes no rows while the table has no property left.
            if (mGrid.Columns.Count < 1)
                return;
            // The view is sorted by weight, and its default row-state filter leaves out deleted
            // rows, so these are the rows shown, in table order.
            foreach (DataRowView drv in mView)
            {
                DataRow dr = drv.Row;
                DataGridViewRow gr = new DataGridViewRow();
                gr.Tag = dr;
                foreach (DataGridViewColumn gc in mGrid.Columns)
                {
                    LookupColumn lc = mLookupTable.LookupColumns[gc.Name];
                    DataGridViewCell cell = new DataGridViewTextBoxCell();
                    // A stored choice that the column no longer offers is replaced with the first
                    // choice, ReadOnly, for example "allow reverse lookup" after InvertibleEnabled
                    // has turned false. This writes to the DataRow, so a fill can change the
                    // table.
                    if (LookupTable.IsInvertibleRow(dr) && lc.LookupColumnDescriptor.IsOutputColumn)
                    {
                        DataGridViewComboBoxCell comboCell = new DataGridViewComboBoxCell();
                        foreach (ConstraintValue cv in lc.InvertibleConstraint.List)
                            comboCell.Items.Add(cv.DisplayName);
                        if (!comboCell.Items.Contains(dr[gc.Name]))
                            dr[gc.Name] = comboCell.Items[0];
                        cell = comboCell;
                    }
                    // The as cast turns DBNull into null, which shows as an empty cell.
                    cell.Value = dr[gc.Name] as string;
                    gr.Cells.Add(cell);
                }
                if (LookupTable.IsUnmatchedRow(dr))
                    gr.HeaderCell.Value = LocalResources.GetString("UnmatchedRow");
                if (LookupTable.IsInvertibleRow(dr))
                    gr.HeaderCell.Value = LocalResources.GetString("ReverseLookupRow");
                mGrid.Rows.Add(gr);
            }
            if (current.X >= 0 && current.X < mGrid.Columns.Count && current.Y < mGrid.Rows.Count)
                mGrid.CurrentCell = mGrid[current.X, current.Y];
            if (rowIndexes.Count > 0)
                SelectGridRows(rowIndexes);
        }

        private static bool IsOutputColumn(LookupColumn lc)
        {
            return lc.ColumnType == ColumnType.Lookup && lc.LookupColumnDescriptor.IsOutputColumn;
        }

        /// <summary>
        /// Returns the first row the table marks as the reverse-lookup row, or null. Deleted rows
        /// are skipped because the current values of a deleted DataRow cannot be read.
        /// </summary>
        private DataRow InvertibleRow()
        {
            foreach (DataRow dr in mLookupTable.Rows)
                if (dr.RowState != DataRowState.Deleted && LookupTable.IsInvertibleRow(dr))
                    return dr;
            return null;
        }

        /// <summary>
        /// Shows each lookup column's reverse-lookup setting in the reverse-lookup row.
        /// </summary>
        private void LoadInvertibleChoices()
        {
            // For each output column, the display name of the choice whose value equals the
            // descriptor's IsInvertible is written into that column's cell of the reverse-lookup
            // row. If no choice matches, the cell keeps its value, and FillGrid later resets it to
            // the first choice.
            DataRow drInvertible = InvertibleRow();
            foreach (LookupColumn lc in mLookupTable.LookupColumns)
            {
                if (!IsOutputColumn(lc))
                    continue;
                foreach (ConstraintValue cv in lc.InvertibleConstraint.List)
                    if ((bool)cv.Value == lc.LookupColumnDescriptor.IsInvertible)
                        drInvertible[lc.ColumnName] = cv.DisplayName;
            }
        }

        /// <summary>
        /// Puts the choices of the reverse-lookup row into the lookup columns' descriptors.
        /// </summary>
        private void SaveInvertibleChoices()
        {
            DataRow drInvertible = InvertibleRow();
            foreach (LookupColumn lc in mLookupTable.LookupColumns)
            {
                if (!IsOutputColumn(lc))
                    continue;
                // IsInvertible is first reset to false, so empty text, or text that matches no
                // offered choice, is saved as read only.
                lc.LookupColumnDescriptor.IsInvertible = false;
                foreach (ConstraintValue cv in lc.InvertibleConstraint.List)
                    if (cv.DisplayName.Equals(drInvertible[lc.ColumnName]))
                        lc.LookupColumnDescriptor.IsInvertible = (bool)cv.Value;
            }
        }

        private DataRow RowOf(int nRowIndex)
        {
            return (DataRow)mGrid.Rows[nRowIndex].Tag;
        }

        /// <summary>
        /// Finds a row's grid index by reference, or -1 when the row is not shown.
        /// </summary>
        private int GridRowOf(DataRow dr)
        {
            for (int i = 0; i < mGrid.Rows.Count; i++)
                if (Object.ReferenceEquals(RowOf(i), dr))
                    return i;
            return -1;
        }

        /// <summary>
        /// The rows that are selected or hold a selected cell, in grid order.
        /// </summary>
        private ArrayList SelectedRows()
        {
            // Keying a SortedList by row index counts a row with several selected cells only once,
            // and returns the rows from top to bottom whatever order they were selected in.
            SortedList indexes = new SortedList();
            foreach (DataGridViewCell cell in mGrid.SelectedCells)
                indexes[cell.RowIndex] = null;
            foreach (DataGridViewRow gr in mGrid.SelectedRows)
                indexes[gr.Index] = null;
            ArrayList rows = new ArrayList();
            foreach (int i in indexes.Keys)
                rows.Add(RowOf(i));
            return rows;
        }

        /// <summary>
        /// Accepts null, so a move target past the last grid row counts as no data row.
        /// </summary>
        private static bool IsDataOrNewRow(DataRow dr)
        {
            return dr != null && (LookupTable.IsDataRow(dr) || LookupTable.IsNewRow(dr));
        }

        /// <summary>
        /// Indexes past the end of the grid are ignored, for example after a delete has made the
        /// grid shorter.
        /// </summary>
        private void SelectGridRows(ArrayList rowIndexes)
        {
            mGrid.ClearSelection();
            foreach (int i in rowIndexes)
                if (i < mGrid.Rows.Count)
                    mGrid.Rows[i].Selected = true;
        }

        #region Grid events
        private void Grid_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            // The Unmatched and reverse-lookup rows hold values of lookup columns only.
            DataRow dr = RowOf(e.RowIndex);
            LookupColumn lc = mLookupTable.LookupColumns[mGrid.Columns[e.ColumnIndex].Name];
            if ((LookupTable.IsUnmatchedRow(dr) || LookupTable.IsInvertibleRow(dr)) && !IsOutputColumn(lc))
                e.Cancel = true;
        }

        private void Grid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            DataRow dr = RowOf(e.RowIndex);
            string sColName = mGrid.Columns[e.ColumnIndex].Name;
            string sVal = mGrid[e.ColumnIndex, e.RowIndex].Value as string;
            // A cleared cell stores DBNull rather than an empty string, so it counts as having no
            // value. Clearing a cell of a new row leaves that row new.
            if (sVal == null || sVal.Length < 1)
                dr[sColName] = DBNull.Value;
            else
            {
                dr[sColName] = sVal;
                // A value typed in the default new row makes it a data row, with a new one
                // below it; an inserted row becomes a data row the same way.
                if (LookupTable.IsDefaultNewRow(dr))
                    mLookupTable.AddNewRow();
                else if (LookupTable.IsNewRow(dr))
                    dr[ColumnName.RowType] = RowType.Data;
            }
            // The grid is still moving to the next cell, so its rows are rebuilt afterwards.
            BeginInvoke(new MethodInvoker(FillGrid));
        }

        private void Grid_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right)
                return;
            // A right-click on a header remembers that column for the column menu. A right-click
            // on a row keeps an existing multi-row selection when the clicked row belongs to it,
            // and otherwise selects only that row.
            DataGridView.HitTestInfo hit = mGrid.HitTest(e.X, e.Y);
            if (hit.Type == DataGridViewHitTestType.ColumnHeader)
            {
                msMenuColumn = mGrid.Columns[hit.ColumnIndex].Name;
                mColumnMenu.Show(mGrid, e.Location);
            }
            else if (hit.RowIndex >= 0)
            {
                if (!SelectedRows().Contains(RowOf(hit.RowIndex)))
                {
                    mGrid.ClearSelection();
                    mGrid.Rows[hit.RowIndex].Selected = true;
                }
                mRowMenu.Show(mGrid, e.Location);
            }
        }
        #endregion Grid events

        #region Row commands
        internal void InsertRow_Click(object sender, EventArgs e)
        {
            // The new row is inserted at the first selected row. With nothing selected the table
            // is left unchanged, but the grid is still rebuilt.
            ArrayList rows = SelectedRows();
            if (rows.Count > 0)
                mLookupTable.InsertNewRow((DataRow)rows[0]);
            FillGrid();
        }

        internal void DeleteRows_Click(object sender, EventArgs e)
        {
            // All selected rows are passed, special rows included; DeleteContents below takes the
            // same list, while the column menu's clear passes a column name instead.
            mLookupTable.DeleteRows(SelectedRows());
            FillGrid();
        }

        internal void ClearRows_Click(object sender, EventArgs e)
        {
            mLookupTable.DeleteContents(SelectedRows());
            FillGrid();
        }

        internal void MoveUp_Click(object sender, EventArgs e)
        {
            MoveSelectedRows(-1);
        }

        internal void MoveDown_Click(object sender, EventArgs e)
        {
            MoveSelectedRows(1);
        }

        /// <summary>
        /// Moves the selected data rows one row up or down; the rows stay selected.
        /// </summary>
        private void MoveSelectedRows(int nOffset)
        {
            // Only data and new rows move; special rows in the selection are dropped. Each kept
            // row's index plus the offset is stored so that the moved rows can be selected again
            // afterwards.
            ArrayList rows = new ArrayList();
            ArrayList rowIndexes = new ArrayList();
            foreach (DataRow dr in SelectedRows())
            {
                if (!IsDataOrNewRow(dr))
                    continue;
                rows.Add(dr);
                rowIndexes.Add(GridRowOf(dr) + nOffset);
            }
            if (rows.Count < 1)
                return;

            // Up: before the row above the first one. Down: before the row two below the last
            // one, or after all data rows when that is no data row.
            int nFirst = (int)rowIndexes[0] - nOffset;
            int nLast = (int)rowIndexes[rows.Count - 1] - nOffset;
            // Example: when rows 2 and 3 are selected, moving down gives nMoveTo 5, which puts
            // them before the row now at 5 and lifts row 4 above them. Moving up gives nMoveTo 1,
            // before row 1.
            int nMoveTo = (nOffset < 0) ? nFirst - 1 : nLast + 2;
            // A selection that starts at grid row 0 cannot move up.
            if (nOffset < 0 && nMoveTo < 0)
                return;
            // Moving down stops when the row just below the last selected one is not a data or new
            // row, such as the Unmatched row.
            if (nOffset > 0 && !IsDataOrNewRow(RowOf(nLast + 1)))
                return;
            DataRow drMoveTo = (nMoveTo < mGrid.Rows.Count) ? RowOf(nMoveTo) : null;
            // A target past the end of the grid, or one that is not a data or new row, is passed
            // as null, which per the comment above means after all data rows.
            mLookupTable.MoveRows(rows, IsDataOrNewRow(drMoveTo) ? drMoveTo : null);
            FillGrid();
            // Selection is set after FillGrid, because FillGrid restores the old indexes and this
            // replaces them with the moved ones.
            SelectGridRows(rowIndexes);
        }
        #endregion Row commands

        #region Column commands
        internal void SortAscending_Click(object sender, EventArgs e)
        {
            // msMenuColumn was set by Grid_MouseUp before the column menu opened.
            mLookupTable.Sort(msMenuColumn, true);
            FillGrid();
        }

        internal void SortDescending_Click(object sender, EventArgs e)
        {
            mLookupTable.Sort(msMenuColumn, false);
            FillGrid();
        }

        internal void ClearColumn_Click(object sender, EventArgs e)
        {
            mLookupTable.DeleteContents(msMenuColumn);
            FillGrid();
        }

        internal void DeleteProperty_Click(object sender, EventArgs e)
        {
            mLookupTable.DeleteColumn(msMenuColumn);
            // The column set has changed, so the grid columns are rebuilt as well as the rows.
            BindGrid();
        }
        #endregion Column commands

        #region Add Properties
        private void AddPropertiesBtn_Click(object sender, EventArgs e)
        {
            LookupColumnDescriptorCollection available = GetAvailableProperties();
            Form picker = new Form();
            picker.Text = LocalResources.GetString("AddProperties");
            picker.StartPosition = FormStartPosition.CenterParent;
            picker.Size = new Size(320, 300);
            CheckedListBox list = new CheckedListBox();
            list.Dock = DockStyle.Fill;
            list.CheckOnClick = true;
            // The list holds the available properties in collection order, so the checked indices
            // map straight back to their descriptors.
            foreach (LookupColumnDescriptor colDesc in available)
                list.Items.Add(colDesc.PropertyName + " (" +
                    LocalResources.GetString(colDesc.IsOutputColumn ? "LookupProperty" : "InputProperty") + ")");
            Button ok = new Button();
            ok.Text = LocalResources.GetString("OK");
            ok.DialogResult = DialogResult.OK;
            Button cancel = new Button();
            cancel.Text = LocalResources.GetString("Cancel");
            cancel.DialogResult = DialogResult.Cancel;
            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.Dock = DockStyle.Bottom;
            buttons.FlowDirection = FlowDirection.RightToLeft;
            buttons.AutoSize = true;
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            picker.Controls.Add(list);
            picker.Controls.Add(buttons);
            picker.AcceptButton = ok;
            picker.CancelButton = cancel;
            // Cancelling or closing the picker adds nothing.
            if (picker.ShowDialog(this) != DialogResult.OK)
                return;

            LookupColumnDescriptorCollection chosen = new LookupColumnDescriptorCollection();
            foreach (int i in list.CheckedIndices)
                chosen.Add(available[i]);
            AddProperties(chosen);
        }

        /// <summary>
        /// The block's properties on the action that are not yet columns of the table.
        /// </summary>
        internal LookupColumnDescriptorCollection GetAvailableProperties()
        {
            LookupColumnDescriptorCollection available = new LookupColumnDescriptorCollection();
            using (Transaction trans = mLookupTable.LookupActionId.Database.TransactionManager.StartTransaction())
            {
                BlockLookupAction action = (BlockLookupAction)trans.GetObject(
                    mLookupTable.LookupActionId, OpenMode.ForRead);
                foreach (LookupColumnDescriptor colDesc in action.BlockProperties)
                    if (!mLookupTable.ContainsColumn(colDesc.ConnectableId, colDesc.ConnectionName))
                        available.Add(colDesc);
                trans.Commit();
            }
            return available;
        }

        internal void AddProperties(LookupColumnDescriptorCollection chosen)
        {
            LookupColumnCollection lookupColumns = new LookupColumnCollection();
            foreach (LookupColumnDescriptor colDesc in chosen)
                lookupColumns.Add(new LookupColumn(colDesc, mLookupTable.LookupActionId));
            // The new columns are added to the table before BindGrid, so the rebuilt grid shows
            // them.
            mLookupTable.AddColumns(lookupColumns);
            BindGrid();
        }
        #endregion Add Properties

        #region OK
        internal void OkBtn_Click(object sender, EventArgs e)
        {
            // EndEdit commits a pending cell edit through Grid_CellEndEdit, so the typed value
            // reaches its DataRow before validation.
            mGrid.EndEdit();
            ArrayList failedObjs;
            ValidationError error = mLookupTable.Validate(out failedObjs);
            if (error != ValidationError.Success)
            {
                // The name of the ValidationError value is used as the resource key for its
                // message.
                mErrorLabel.Text = LocalResources.GetString(error.ToString());
                SelectFailed(failedObjs);
                return;
            }

            // Rows and columns are passed in grid order, which is the order the user sees.
            ArrayList rowOrder = new ArrayList();
            foreach (DataGridViewRow gr in mGrid.Rows)
                rowOrder.Add(RowOf(gr.Index));
            ArrayList colOrder = new ArrayList();
            foreach (DataGridViewColumn gc in mGrid.Columns)
                colOrder.Add(mLookupTable.LookupColumns[gc.Name]);
            // The descriptors must hold the reverse-lookup choices before the table is saved.
            SaveInvertibleChoices();
            mLookupTable.Save(rowOrder, colOrder);
            // Setting DialogResult on a modal form closes it.
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Selects the failing cell, or the two rows with the same input values.
        /// </summary>
        private void SelectFailed(ArrayList failedObjs)
        {
            mGrid.ClearSelection();
            if (failedObjs == null)
                return;
            // When the second element is a LookupColumn, the first element is the row of the
            // single failing cell. Otherwise the list holds only rows, such as two rows with the
            // same input values.
            LookupColumn lc = failedObjs[1] as LookupColumn;
            if (lc != null)
            {
                DataGridViewCell cell = mGrid[mGrid.Columns[lc.ColumnName].Index, GridRowOf((DataRow)failedObjs[0])];
                mGrid.CurrentCell = cell;
                cell.Selected = true;
                return;
            }
            ArrayList rowIndexes = new ArrayList();
            foreach (DataRow dr in failedObjs)
                rowIndexes.Add(GridRowOf(dr));
            SelectGridRows(rowIndexes);
        }
        #endregion OK

        #region Settings
        private RegistryKey OpenSettingsKey()
        {
            // CreateSubKey opens the key or creates it, so the first use gets an empty key. Each
            // dialog type gets its own key.
            return Registry.CurrentUser.CreateSubKey(
                Util.GetProfileKey() + "\\" + RegistryKeys.Dialogs + "\\" + GetType().Name);
        }

        /// <summary>
        /// Puts the dialog where it was last closed, with its column widths.
        /// </summary>
        private void RestoreSettings()
        {
            using (RegistryKey key = OpenSettingsKey())
            {
                string sRectangle = key.GetValue(RegistryKeys.DialogRectangle) as string;
                if (sRectangle != null)
                {
                    // The bounds are stored as "x,y,width,height", for example "100,80,640,400",
                    // as FormClosed writes them. StartPosition is set to Manual so that
                    // CenterParent does not override the restored bounds.
                    string[] values = sRectangle.Split(',');
                    StartPosition = FormStartPosition.Manual;
                    Bounds = new Rectangle(int.Parse(values[0]), int.Parse(values[1]),
                        int.Parse(values[2]), int.Parse(values[3]));
                }
                string sWidths = key.GetValue(RegistryKeys.ColumnWidths) as string;
                if (sWidths == null)
                    return;
                // Widths are applied by position, so after a property is added or deleted they can
                // shift to other columns. Extra stored widths are ignored, and columns without a
                // stored width keep their default.
                string[] widths = sWidths.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                int i = 0;
                foreach (DataGridViewColumn gc in mGrid.Columns)
                    if (i < widths.Length)
                        gc.Width = int.Parse(widths[i++]);
            }
        }

        private void LookupDialog_FormClosed(object sender, FormClosedEventArgs e)
        {
            using (RegistryKey key = OpenSettingsKey())
            {
                // Saves the bounds the window has at close; RestoreSettings reads them back the
                // next time the dialog opens.
                Rectangle rc = Bounds;
                key.SetValue(RegistryKeys.DialogRectangle,
                    String.Format("{0},{1},{2},{3}", rc.X, rc.Y, rc.Width, rc.Height));
                ArrayList widths = new ArrayList();
                foreach (DataGridViewColumn gc in mGrid.Columns)
                    widths.Add(gc.Width.ToString());
                key.SetValue(RegistryKeys.ColumnWidths, String.Join(",", (string[])widths.ToArray(typeof(string))));
            }
        }
        #endregion Settings
    }
}
