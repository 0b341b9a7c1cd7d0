/*
 * Works the lookup table dialog through its buttons, menu handlers and grid. Drawing.Shown then
 * gives the grid as rows split by semicolons and cells by commas, including the new, Unmatched and
 * reverse-lookup rows. Drawing.Stored gives the table kept on the action after OK, starting with
 * its column names. Drawing.Open takes cells in Distance and Size pairs, one pair per row. xUnit
 * makes a new instance for each test, and Dispose closes the dialog that test showed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Xunit;

namespace Autodesk.AutoCAD.AuthoringEnvironment.Tests
{
    /// <summary>
    /// The lookup table dialog, shown modeless so that a test can work it as a user does. Grid
    /// rows: the data rows, then the default new row, the Unmatched row and the reverse-lookup row.
    /// </summary>
    public class DialogTests : IDisposable
    {
        private LookupDialog mDialog;

        /// <summary>
        /// The dialog is shown modeless, so the test keeps running while it is open. The field lets
        /// Dispose close it.
        /// </summary>
        private LookupDialog Show(ObjectId actionId)
        {
            mDialog = new LookupDialog(actionId);
            mDialog.Show();
            return mDialog;
        }

        public void Dispose()
        {
            if (mDialog != null)
                mDialog.Close();
        }

        /// <summary>
        /// A failed check leaves DialogResult other than OK and puts its message in ErrorText,
        /// which is returned in place of "OK".
        /// </summary>
        private static string Ok(LookupDialog dialog)
        {
            dialog.OkBtn.PerformClick();
            return dialog.DialogResult == DialogResult.OK ? "OK" : dialog.ErrorText;
        }

        [Fact]
        public void ShowsTheActionsTable()
        {
            LookupDialog dialog = Show(Drawing.Open("10", "Small", "20", "Medium"));

            Assert.Equal("Distance", dialog.Grid.Columns[0].HeaderText);
            Assert.Equal("Size", dialog.Grid.Columns[1].HeaderText);
            // With two data rows, row 2 is the empty new row and row 3 the Unmatched row, with
            // None as Size's unmatched value. Row 4 is the reverse-lookup row, whose Size cell
            // shows the read-only text.
            Assert.Equal("10,Small;20,Medium;,;,None;," + LocalResources.GetString("ReadOnly"), Drawing.Shown(dialog));
            Assert.Equal(LocalResources.GetString("UnmatchedRow"), dialog.Grid.Rows[3].HeaderCell.Value);
            dialog.Grid.CurrentCell = dialog.Grid[0, 3];
            // The grid indexer takes the column first, then the row. The Unmatched row's input
            // cell can't be edited, but its output cell can.
            Assert.False(dialog.Grid.BeginEdit(true));
            dialog.Grid.CurrentCell = dialog.Grid[1, 3];
            Assert.True(dialog.Grid.BeginEdit(true));
        }

        [Fact]
        public void TypingInTheNewRowOrAnInsertedRowAddsADataRow()
        {
            ObjectId actionId = Drawing.Open("10", "Small");
            LookupDialog dialog = Show(actionId);

            // Row 1 is the new row here, so typing into it adds a data row. Inserting at row 1
            // then pushes that row down to row 2.
            Drawing.Type(dialog, 1, 0, "30");
            Drawing.Type(dialog, 1, 1, "Large");
            Drawing.Select(dialog, 1);
            dialog.InsertRow_Click(null, EventArgs.Empty);
            Drawing.Type(dialog, 1, 0, "20");
            Drawing.Type(dialog, 1, 1, "Medium");

            // The first 35 characters cover the three data rows, the new row and the Unmatched
            // row.
            Assert.Equal("10,Small;20,Medium;30,Large;,;,None", Drawing.Shown(dialog).Substring(0, 35));
            Assert.Equal("OK", Ok(dialog));
            Assert.Equal("Distance,Size,;10,Small;20,Medium;30,Large", Drawing.Stored(actionId));
        }

        [Fact]
        public void DeletesRowsAndClearsTheirContents()
        {
            ObjectId actionId = Drawing.Open("10", "Small", "20", "Medium", "30", "Large");
            LookupDialog dialog = Show(actionId);

            // Rows 3 and 4 are the new and Unmatched rows, and the result shows that only data row
            // 0 goes. Clearing then blanks 30,Large, which is now row 1.
            Drawing.Select(dialog, 0, 3, 4);
            dialog.DeleteRows_Click(null, EventArgs.Empty);
            Drawing.Select(dialog, 1);
            dialog.ClearRows_Click(null, EventArgs.Empty);

            Assert.StartsWith("20,Medium;,;,;,None;", Drawing.Shown(dialog));
            // The cleared row's empty cells make OK fail, and the first of them, column 0 of row
            // 1, gets selected.
            Assert.Equal(LocalResources.GetString("NullsInInputOrOutput"), Ok(dialog));
            Assert.True(dialog.Grid[0, 1].Selected);
        }

        [Fact]
        public void MovesRowsUpAndBelowTheOtherDataRows()
        {
            ObjectId actionId = Drawing.Open("10", "Small", "20", "Medium", "30", "Large");
            LookupDialog dialog = Show(actionId);

            Drawing.Select(dialog, 2);
            // Moving 30,Large up gives the order 10, 30, 20. Moving 10,Small down twice then
            // leaves it selected at row 2, the last data row, above the new row.
            dialog.MoveUp_Click(null, EventArgs.Empty);
            Assert.Equal("10,Small;30,Large;20,Medium;,;", Drawing.Shown(dialog).Substring(0, 30));
            Drawing.Select(dialog, 0);
            dialog.MoveDown_Click(null, EventArgs.Empty);
            dialog.MoveDown_Click(null, EventArgs.Empty);

            Assert.True(dialog.Grid.Rows[2].Selected);
            Assert.Equal("OK", Ok(dialog));
            Assert.Equal("Distance,Size,;30,Large;20,Medium;10,Small", Drawing.Stored(actionId));
        }

        [Fact]
        public void SortsByAColumnNumbersByValue()
        {
            ObjectId actionId = Drawing.Open("10", "Small", "9", "Tiny", "100", "Large");
            LookupDialog dialog = Show(actionId);
            dialog.msMenuColumn = dialog.Grid.Columns[0].Name;

            // Numbers sort by value, 9 before 10 before 100, where text order would give 10, 100,
            // 9. Sorting Size descending orders Tiny, Small, Large as text, which leaves the same
            // rows.
            dialog.SortAscending_Click(null, EventArgs.Empty);
            Assert.StartsWith("9,Tiny;10,Small;100,Large;,;", Drawing.Shown(dialog));
            dialog.msMenuColumn = dialog.Grid.Columns[1].Name;
            dialog.SortDescending_Click(null, EventArgs.Empty);
            Assert.StartsWith("9,Tiny;10,Small;100,Large;,;", Drawing.Shown(dialog));
        }

        [Fact]
        public void SortsAndInsertsAfterACommittedRowIsDeleted()
        {
            ObjectId actionId = Drawing.Open("10", "Small", "9", "Tiny", "100", "Large");
            LookupDialog dialog = Show(actionId);
            dialog.msMenuColumn = dialog.Grid.Columns[0].Name;

            Drawing.Select(dialog, 2);
            // Clearing row 2 and then deleting it leaves two data rows, and sorting and inserting
            // must still work on them.
            dialog.ClearRows_Click(null, EventArgs.Empty);
            dialog.DeleteRows_Click(null, EventArgs.Empty);
            dialog.SortAscending_Click(null, EventArgs.Empty);

            Assert.StartsWith("9,Tiny;10,Small;,;,None;", Drawing.Shown(dialog));
            Drawing.Select(dialog, 1);
            dialog.InsertRow_Click(null, EventArgs.Empty);
            Assert.StartsWith("9,Tiny;,;10,Small;,;,None;", Drawing.Shown(dialog));
        }

        [Fact]
        public void AddsDeletesAndClearsProperties()
        {
            ObjectId actionId = Drawing.Open("10", "Small");
            LookupDialog dialog = Show(actionId);

            LookupColumnDescriptorCollection available = dialog.GetAvailableProperties();
            // The action offers two block properties outside its table. Adding both leaves none to
            // add and makes four columns, the last showing Custom in the Unmatched row.
            Assert.Equal(2, available.Count);
            dialog.AddProperties(available);
            Assert.Equal(0, dialog.GetAvailableProperties().Count);
            Assert.Equal("10,Small,,;,,,;,None,,Custom;", Drawing.Shown(dialog).Substring(0, 29));

            // Deleting column 2 leaves Label at index 2, so A lands in Label. Clearing column 0
            // empties Distance before 5 is typed.
            dialog.msMenuColumn = dialog.Grid.Columns[2].Name;
            dialog.DeleteProperty_Click(null, EventArgs.Empty);
            dialog.msMenuColumn = dialog.Grid.Columns[0].Name;
            dialog.ClearColumn_Click(null, EventArgs.Empty);
            Drawing.Type(dialog, 0, 0, "5");
            Drawing.Type(dialog, 0, 2, "A");

            Assert.Equal("OK", Ok(dialog));
            Assert.Equal("Distance,Size,Label,;5,Small,A", Drawing.Stored(actionId));
            Assert.Equal("Custom", Drawing.StoredColumn(actionId, "Label").UnmatchedValue);
        }

        [Fact]
        public void OffersReverseLookupOnlyWhileTheColumnAllowsIt()
        {
            ObjectId actionId = Drawing.Open("10", "Small", "20", "Medium");
            LookupDialog dialog = Show(actionId);
            // Cell 1,4 is the reverse-lookup choice under Size. It offers two items only while
            // reverse lookup is possible.
            Func<int> choices = () => ((DataGridViewComboBoxCell)dialog.Grid[1, 4]).Items.Count;
            Assert.Equal(2, choices());

            // Each edit breaks one condition and then restores it: a repeated Size value, an empty
            // unmatched value, and a range in the input. Each cuts the choices to one.
            Drawing.Type(dialog, 1, 1, "Small");
            Assert.Equal(1, choices());
            Drawing.Type(dialog, 1, 1, "Medium");
            Drawing.Type(dialog, 3, 1, "");
            Assert.Equal(1, choices());
            Drawing.Type(dialog, 3, 1, "None");
            Drawing.Type(dialog, 0, 0, "<10");
            Assert.Equal(1, choices());
            Drawing.Type(dialog, 0, 0, "10");

            // Choosing the allow item and then OK stores Size as invertible.
            Drawing.Type(dialog, 4, 1, LocalResources.GetString("AllowReverseLookup"));
            Assert.Equal("OK", Ok(dialog));
            Assert.True(Drawing.StoredColumn(actionId, "Size").IsInvertible);
        }

        [Fact]
        public void OkShowsWhatValidateFindsAndSelectsIt()
        {
            ObjectId actionId = Drawing.Open("10", "Small", "20", "Medium");
            LookupDialog dialog = Show(actionId);

            // An interval without its closing bracket is no value, and the bad cell, column 0 of
            // row 1, gets selected.
            Drawing.Type(dialog, 1, 0, "[10,20");
            Assert.Equal(LocalResources.GetString("InvalidValueInInput"), Ok(dialog));
            Assert.True(dialog.Grid[0, 1].Selected);

            // 10.0 reads as 10, the same as row 0 in the only input column, so both rows are
            // selected.
            Drawing.Type(dialog, 1, 0, "10.0");
            Assert.Equal(LocalResources.GetString("DuplicateRowsInInput"), Ok(dialog));
            Assert.True(dialog.Grid.Rows[0].Selected && dialog.Grid.Rows[1].Selected);

            dialog.AddProperties(dialog.GetAvailableProperties());
            // Column 2 takes 1 in row 0 but rejects 99999 in row 1, and that cell gets selected.
            Drawing.Type(dialog, 0, 2, "1");
            Drawing.Type(dialog, 1, 2, "99999");
            Assert.Equal(LocalResources.GetString("InvalidValueInInput"), Ok(dialog));
            Assert.True(dialog.Grid[2, 1].Selected);

            // Deleting column 1, then column 2, then column 0 twice removes all four columns, and
            // OK refuses a table with no lookup parameter.
            dialog.msMenuColumn = dialog.Grid.Columns[1].Name;
            dialog.DeleteProperty_Click(null, EventArgs.Empty);
            dialog.msMenuColumn = dialog.Grid.Columns[2].Name;
            dialog.DeleteProperty_Click(null, EventArgs.Empty);
            for (int i = 0; i < 2; i++)
            {
                dialog.msMenuColumn = dialog.Grid.Columns[0].Name;
                dialog.DeleteProperty_Click(null, EventArgs.Empty);
            }
            Assert.Equal(LocalResources.GetString("NoLookupParameter"), Ok(dialog));

            // Cancel after the failed OKs leaves the stored table as it was when opened.
            dialog.CancelBtn.PerformClick();
            Assert.Equal("Distance,Size,;10,Small;20,Medium", Drawing.Stored(actionId));
        }

        [Fact]
        public void RemembersItsPlaceSizeAndColumnWidths()
        {
            ObjectId actionId = Drawing.Open("10", "Small");
            LookupDialog dialog = Show(actionId);
            dialog.Bounds = new Rectangle(40, 50, 500, 300);
            dialog.Grid.Columns[1].Width = 170;
            // The second dialog is a new instance, so the bounds and width it shows come from what
            // closing the first one kept.
            dialog.Close();

            dialog = Show(actionId);

            Assert.Equal(new Rectangle(40, 50, 500, 300), dialog.Bounds);
            Assert.Equal(170, dialog.Grid.Columns[1].Width);
        }
    }
}
