using System;
using System.Collections;
using System.Data;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.AuthoringEnvironment
{
    class LookupTable : System.Data.DataTable
	{
		/// <summary>
		/// Constructor needed for copy.
		/// Cannot call members from base classes, like ColumnChanged event.
		/// </summary>
		public LookupTable()
		{
			mbUpdating = false;
			mnNextDataRowWeight = 1;
		}

		/// <summary>
		/// Constructor with arguments.
		/// </summary>
        public LookupTable(ObjectId lookupActionId)
		{
			mLookupActionId = lookupActionId;
			mLookupColumns = new LookupColumnCollection();
			mbUpdating = false;
			mnNextDataRowWeight = 1;
			this.ColumnChanged += new DataColumnChangeEventHandler(LookupTable_ColumnChanged);
			this.RowDeleted += new DataRowChangeEventHandler(LookupTable_RowDeleted);
		}

		#region Public Properties

		public ObjectId LookupActionId
		{
			get
			{
				return mLookupActionId;
			}
        }

        public LookupColumnCollection LookupColumns
        {
            get
            {
                return mLookupColumns;
            }
        }
        #endregion
		/// <summary>
		/// Get the number of input columns in the table.
		/// </summary>
		public int GetInputColumnCount()
		{
			return GetColumnCount(false);
		}

		/// <summary>
		/// Get the number of output columns in the table.
		/// </summary>
		public int GetOutputColumnCount()
		{
			return GetColumnCount(true);
		}

        /// <summary>
        /// Get the number of input or output columns in the
        /// table.
        /// </summary>
		public int GetColumnCount(
			bool bOutput)
		{
			int nCount = 0;
            foreach (LookupColumn lc in mLookupColumns)
            {
                if (lc.ColumnType == ColumnType.Lookup)
                {
                    if ((bOutput && lc.LookupColumnDescriptor.IsOutputColumn) ||
                        (!bOutput && !lc.LookupColumnDescriptor.IsOutputColumn))
                            nCount++;
                }
            }
			return nCount;
		}

        /// <summary>
        /// Get the number of rows of lookup data, that
        /// are in the table.  Excludes "Unmatched" and
        /// "Invertible" rows.
        /// </summary>
		private int GetDataRowCount()
		{
			int nCount = 0;
			RowType rowType;
			foreach (DataRow dr in Rows)
			{
				if (dr.RowState == DataRowState.Deleted)
					continue;
				rowType = (RowType) dr[ColumnName.RowType];
				if (rowType == RowType.Data)
					nCount++;
			}
			return nCount;
		}
        
        /// <summary>
        /// Load the LookupTable DataTable from the BlockLookupAction.
        /// </summary>
        public void Load()
        {
            // mbUpdating silences the ColumnChanged and RowDeleted handlers while rows are filled
            // from the drawing. It is cleared only at the end, so if an exception is thrown
            // part-way the handlers stay silent.
            mbUpdating = true;
            Array permutedRows;
            LookupColumnDescriptorCollection permutedColumns;
            int nRows = 0, nCols = 0;
            using (Transaction trans = mLookupActionId.Database.TransactionManager.StartTransaction())
            {
                BlockLookupAction action = (BlockLookupAction) trans.GetObject(
                    mLookupActionId, OpenMode.ForRead);
                action.GetLookupTable(out permutedRows, out permutedColumns);
                nRows = action.NumberOfRows;
                nCols = action.NumberOfInputColumns + action.NumberOfOutputColumns;    
                trans.Commit();
            }
            
            // Columns must exist before LoadRows writes cells by column name. The special rows
            // come after the data rows so their weights and positions follow them.
            LoadColumns(permutedColumns);
            LoadRows(permutedRows, permutedColumns, nRows, nCols);

            // Add the "Unmatched" and "New" rows.            
			AddUnmatchedRow(permutedColumns);
			// AddNewRow finds the Unmatched row to insert before it, so the Unmatched row has to
			// be added first.
			AddNewRow();
			AddInvertibleRow(permutedColumns);
			UpdateInvertibleEnabled();
			
			// We are done synching with the action.
			// No further changes to the table get applied to the action
			// unless ColumnChanged/Save is called.
			mbUpdating = false;
        }
        
        /// <summary>
        /// Save the LookupTable DataTable to the BlockLookupAction.
        /// </summary>
		public bool Save()
		{
			return (Save(null, null));
		}
        
        /// <summary>
        /// Save the LookupTable DataTable to the BlockLookupAction,
        /// applying to the lookup columns and rows, the the UI ordering
        /// that has been passed in.
        /// </summary>
		public bool Save(
            ArrayList rowOrder,
            ArrayList colOrder)
		{
			ArrayList permutedRows = new ArrayList();
			LookupColumnDescriptorCollection permutedColumns = new LookupColumnDescriptorCollection();
			SaveColumns(permutedColumns, colOrder);
			SaveRows(permutedRows, permutedColumns, rowOrder);
            BlockLookupAction action;
            using (Transaction trans = mLookupActionId.Database.TransactionManager.StartTransaction())
			{
                action = (BlockLookupAction) trans.GetObject(
                    mLookupActionId, OpenMode.ForWrite);                
			    action.SetLookupTable(permutedRows.ToArray(typeof(object)), permutedColumns);
			    trans.Commit();
			}
			return true;
		}
        
		#region InvertibleEnabled

        /// <summary>
        /// Update the InvertibleEnabled property of each LookupColumn.
        /// </summary>
		private void UpdateInvertibleEnabled()
		{
			bool bHasRanges = HasRanges();
			foreach (LookupColumn lc in mLookupColumns)
			{
				// If any input cell holds a range rather than a single value, no output column may
				// be used for reverse lookup.
				if (bHasRanges)
					lc.InvertibleEnabled = false;
				else
					UpdateInvertibleEnabled(lc);
			}
		}

        /// <summary>
        /// Update the InvertibleEnabled property of the passed in LookupColumn.
        /// </summary>
        private void UpdateInvertibleEnabled(
            LookupColumn lc)
        {
            if (lc.ColumnType == ColumnType.Lookup && lc.LookupColumnDescriptor.IsOutputColumn)
            {
				int nRows = GetDataRowCount();
				// An output column allows reverse lookup only when there is at least one data row
				// and its values are all present and unique. Input and non-Lookup columns keep
				// their current flag.
				lc.InvertibleEnabled = (nRows > 0 &&
					!HasDuplicatesInLookupColumn(lc) &&
					!HasNullsInLookupColumn(lc));
			}
        }
        
		private bool HasRanges()
		{
			// With no input columns there can be no ranges, so the engine is not called.
			if (GetColumnCount(false) < 1)
				return false;

			// Save LookupTable to permuted LookupColumnDescriptorCollection.
			ArrayList permutedRows = new ArrayList();
			LookupColumnDescriptorCollection permutedColumns = new LookupColumnDescriptorCollection();
			// Only input columns are saved here, so the range check sees nothing but keys.
			SaveColumns(permutedColumns, false);  
			SaveRows(permutedRows, permutedColumns, null);

			// Call AutoCAD engine helper to find any non-default-range cells.
			Array permutedErrors = null;
            bool bHasRanges = BlockLookupAction.NonSingletonRangeInInputColumns(
				 permutedRows.ToArray(typeof(object)), permutedColumns,
				 ref permutedErrors);
			return (bHasRanges);
		}

		private bool HasDuplicatesInLookupColumn(string sColName)
		{
            return HasDuplicatesInLookupColumn(GetColumn(sColName));
        }  

        /// <summary>
        /// Query whether the specified LookupColumn has duplicate values.
        /// </summary>
		private bool HasDuplicatesInLookupColumn(LookupColumn lc)
		{
            if (lc.ColumnType != ColumnType.Lookup || !lc.LookupColumnDescriptor.IsOutputColumn)
                return (false);
			
			// Save LookupTable to permuted LookupColumnDescriptorCollection.
			ArrayList permutedRows = new ArrayList();
			LookupColumnDescriptorCollection permutedColumns = new LookupColumnDescriptorCollection();
			SaveColumns(permutedColumns, null, lc.ColumnName);  
			SaveRows(permutedRows, permutedColumns, null);

			// Call AutoCAD engine helper to find any duplicate cells.
			Array permutedErrors = null;
			bool bHasDuplicates = BlockLookupAction.DuplicateCellsInLookupColumn(
				permutedRows.ToArray(typeof(object)), permutedColumns,
				0, ref permutedErrors);
			return (bHasDuplicates);
		}

		private bool HasNullsInLookupColumn(string sColName)
		{
			return HasNullsInLookupColumn(GetColumn(sColName));
		}

		private bool HasNullsInLookupColumn(LookupColumn lc)
		{
            if (lc.ColumnType != ColumnType.Lookup || !lc.LookupColumnDescriptor.IsOutputColumn)
                return (false);

			// Save LookupTable to permuted LookupColumnDescriptorCollection.
			ArrayList permutedRows = new ArrayList();
			LookupColumnDescriptorCollection permutedColumns = new LookupColumnDescriptorCollection();
			SaveColumns(permutedColumns, null, lc.ColumnName);  
			SaveRows(permutedRows, permutedColumns, null);

			// Call AutoCAD engine helper to find any null cells.
			Array permutedErrors;
			bool bHasNulls = BlockLookupAction.NullsInInputColumns(
				permutedRows.ToArray(typeof(object)), permutedColumns,
				out permutedErrors);
			if (bHasNulls)
                return (bHasNulls);
                
            // Reverse lookup also needs a non-empty value in the Unmatched row for this column, so
            // an empty default blocks it as well.
            DataRow unmatchedRow = GetRow(RowType.Unmatched);
            if (unmatchedRow != null)
            {
                object val = unmatchedRow[lc.ColumnName];
                // This cast assumes the Unmatched cell is a string. Columns are created as string
                // columns.
                bHasNulls = (Util.IsNull(val) || ((string) val).Length < 1);
            }
			return (bHasNulls);
        }
        #endregion InvertibleEnabled

		/// <summary>
		/// Validate the LookupTable.  Return true if all cells
        /// are valid, false if some are empty, invalid, or duplicate.
        /// The checks must match the checks done by the AutoCAD engine in the
        /// BlockLookupAction.Verify() during LookupParameter loading.
        /// If the checks made in this function are not the same as
        /// the checks made by the AutoCAD engine when the LookupTable
        /// is set, then AutoCAD will reset it to the Default Lookup
        /// Table, after it is loaded.
		/// </summary>
        public ValidationError Validate(out ArrayList failedObjs)
		{
            failedObjs = null;
            
            // This case happens if there are no values to look up.
			if (GetOutputColumnCount() < 1)
				return ValidationError.NoLookupParameter;
				
			// Check input columns for null entries, or incorrectly
			// formatted entries.
            
			ValidationError valRet = ValidationError.Success;
            foreach (DataRow dr in this.Rows)
            {
                if (dr.RowState == DataRowState.Deleted)
                    continue;
                
                RowType rowType = (RowType) dr[ColumnName.RowType];
                if (rowType != RowType.Data)
                    continue;
                    
                // Description: Check that all input columns are valid.
                // Similar code exists in BlockLookupAction::verify().
                foreach (LookupColumn lc in mLookupColumns)
                {
                    if (lc.ColumnType != ColumnType.Lookup || lc.LookupColumnDescriptor.IsOutputColumn)
                        continue;
                        
                    object val = dr[lc.ColumnName]; 
                    // Empty input cells are reported before any format check. The first bad cell
                    // found stops the scan, and its row and column are returned in failedObjs.
                    if (val != null && val != DBNull.Value)
                    {
                        String sVal = (string) val;
                        EvalVariantType type = (EvalVariantType) lc.LookupColumnDescriptor.PropertyType;
                        if (type == EvalVariantType.Double)
                        {
                            String sConverted = null;
                            // A Double cell counts as invalid when the range parser turns it into
                            // an empty canonical string.
                            RangeParser.SystemRangeToCanonical((int)lc.LookupColumnDescriptor.PropertyUnits, sVal, out sConverted);
                            if (sConverted.Trim().Length < 1)
                                valRet = ValidationError.InvalidValueInInput;
                        }
                        else
                        {
                            try
                            {    
                                // A value too large for a short or int is as invalid as one that
                                // is no number.
                                if (type == EvalVariantType.Short)
                                    Convert.ToInt16(sVal);
                                else if (type == EvalVariantType.Long)
                                    Convert.ToInt32(sVal);
                            }
                            catch (FormatException)
                            {
					            valRet = ValidationError.InvalidValueInInput;
                            }
                            catch (OverflowException)
                            {
					            valRet = ValidationError.InvalidValueInInput;
                            }
                        }
                    }
                    else
                    {
                        valRet = ValidationError.NullsInInputOrOutput;
                    }
                    
                    if (valRet != ValidationError.Success)
                    {
                        // Pass back the row and column with the error.
                        failedObjs = new ArrayList();
                        failedObjs.Add(dr);
                        failedObjs.Add(lc);
                        return (valRet);
                    }
				}                
			}       
			
			// Save LookupTable to permuted LookupColumnDescriptorCollection.
			ArrayList permutedRows = new ArrayList();
			LookupColumnDescriptorCollection permutedColumns = new LookupColumnDescriptorCollection();
			SaveColumns(permutedColumns);  
			SaveRows(permutedRows, permutedColumns, null);

			// Check lookup columns
			Array permutedErrors;
			bool bError = BlockLookupAction.NullsInInputColumns(
				permutedRows.ToArray(typeof(object)), permutedColumns,
				out permutedErrors);
			if (bError)
			{
                failedObjs = new ArrayList();
                // The engine reports errors as indices into the saved arrays. These helpers map
                // them back by counting only live Data rows and only Lookup columns, the same
                // filter SaveRows and SaveColumns use.
                failedObjs.Add(GetRowFromLookupIndex((int)permutedErrors.GetValue(0)));
                failedObjs.Add(GetColumnFromLookupIndex((int)permutedErrors.GetValue(1)));
				return (ValidationError.NullsInInputOrOutput);
			}
			
			// Check lookup columns for duplicate keys.
			bError = BlockLookupAction.DuplicateRowsOverInputColumns(
				permutedRows.ToArray(typeof(object)), permutedColumns,
			    out permutedErrors);
			if (bError)
			{
                failedObjs = new ArrayList();
                failedObjs.Add(GetRowFromLookupIndex((int)permutedErrors.GetValue(0)));
                // For duplicate keys both error entries are row indices, identifying the two
                // clashing rows.
                failedObjs.Add(GetRowFromLookupIndex((int)permutedErrors.GetValue(1)));
				return (ValidationError.DuplicateRowsInInput);
            }
			return (ValidationError.Success);
		}

		/// <summary>
		/// Create a new column in the DataTable, and add a new LookupColumn
		/// handler to the collection.  Prepare the "Unmatched" row to receive
		/// output values.  Update the InvertibleEnabled property.
		/// </summary>
		public void AddColumns(LookupColumnCollection lookupColumns)
		{
			AddColumns(lookupColumns, false);
		}

		private void AddColumns(LookupColumnCollection lookupColumns, bool bLoading)
		{
			// Add new output columns.
			DataColumn dc;
			string sColName;
			foreach (LookupColumn lc in lookupColumns)
			{
				sColName = lc.ColumnName;

				// Add unique columns to end of table, updating the unmatched row.
				if (!this.ContainsColumn(sColName))
				{
					dc = new DataColumn(sColName, typeof(string));
					// Every cell is stored as text. Type checks happen only in Validate and in the
					// engine helpers.
					dc.ColumnMapping = MappingType.Hidden; // Don't serialize values into XML.
					this.Columns.Add(dc);
					mLookupColumns.Add(lc);
					
				}
			}

			// Add hidden RowType column.
			if (!this.ContainsColumn(ColumnName.RowType))
			{
				DataColumn dcRowType = new DataColumn(ColumnName.RowType, typeof(int));
				this.Columns.Add(dcRowType);
				dcRowType.ColumnMapping = MappingType.Hidden; // Don't serialize values into XML.
				mLookupColumns.Add(new LookupColumn(ColumnName.RowType));

				// Add hidden RowWeight column.
				DataColumn dcRowWeight = new DataColumn(ColumnName.RowWeight, typeof(int));
				this.Columns.Add(dcRowWeight);
				dcRowWeight.ColumnMapping = MappingType.Hidden; // Don't serialize values into XML.
				mLookupColumns.Add(new LookupColumn(ColumnName.RowWeight));
			}

            // Set the value for the default output value for
            // for "Unmatched" rows, which are not input columns.
			DataRow drUnmatched = GetRow(RowType.Unmatched);
			if (drUnmatched != null)
			{
				string sOutputUnmatched = LocalResources.GetString("OutputUnmatched");
				foreach (LookupColumn lc in lookupColumns)
				{
					if (lc.LookupColumnDescriptor.IsOutputColumn && drUnmatched != null)
						drUnmatched[lc.ColumnName] = sOutputUnmatched;
				}
			}
			
			// Update the InvertibleEnabled flag in the LookupColumn objects.
			if (!bLoading)
				UpdateInvertibleEnabled();			
		}

        /// <summary>
        /// Delete the specified column from the DataTable, and
        /// remove the matching LookupColumn handler from the
        /// collection.  Update the InvertibleEnabled property.
        /// </summary>
		public void DeleteColumn(string sColumnName)
		{
			// Remove column from DataTable and from collection.
			int nIndex = GetColumnIndex(sColumnName);
			// This relies on mLookupColumns and the DataTable columns being in the same order,
			// which AddColumns keeps by adding to both at once. The name match is
			// case-insensitive, and a missing name gives index -1, which makes RemoveAt throw.
			mLookupColumns.RemoveAt(nIndex);
			Columns.RemoveAt(nIndex);
			
			// Update the InvertibleEnabled flag in the LookupColumn objects.
			UpdateInvertibleEnabled();
		}        

        /// <summary>
        /// Delete the contents from the specified column, for all rows.
        /// </summary>
		public void DeleteContents(string sColumnName)
		{
			foreach (DataRow drDest in this.Rows)
			{
				if (drDest.RowState == DataRowState.Deleted)
					continue;

			    drDest[sColumnName] = null;
			}
		}
        
        /// <summary>
        /// Delete the specified rows from the pattern.
        /// These cannot be "Unmatched", "New" or "Invertible" rows
        /// </summary>
        public void DeleteRows(ArrayList rows)
        {
            foreach (DataRow row in rows)
                if (!IsDefaultNewRow(row) && !IsUnmatchedRow(row) && !IsInvertibleRow(row))
                    row.Delete();
        }

        /// <summary>
        /// Move the specified rows, which are all row of the same
        /// RowType, so they appear above, or below the specified
        /// drMoveTo row.  This is called for  rows using drMoveTo
        /// is null,to be moved to the bottom
        /// </summary>
        public void MoveRows(ArrayList rowsToMove, DataRow drMoveTo)
        {
            // Just return if no source rows to drag.
            if (rowsToMove.Count < 1)
                return;

            // Sort the table into an array.
            ArrayList arSorted = new ArrayList();
            foreach (DataRow dr in Rows)
            {
                if (dr.RowState == DataRowState.Deleted)
                    continue;

                // The moved rows are placed just before drMoveTo.
                if (Object.ReferenceEquals(dr, drMoveTo))
                    arSorted.AddRange(rowsToMove);

                // The row to move could have gotten ordered
                // before, after or at drMoveTo.
                bool bPresent = false;
                foreach (DataRow drToMove in rowsToMove)
                {
                    if (Object.ReferenceEquals(dr, drToMove))
                    {
                        bPresent = true;
                        break;
                    }                        
                }
                if (!bPresent)
                    arSorted.Add(dr);
            }
            // With no drMoveTo they follow the other data rows; the special rows keep their
            // weights, so they stay below.
            if (drMoveTo == null)
                arSorted.AddRange(rowsToMove);
            
            // Set the row weights for all Data, and New rows.            
            int nWeight = 1;
            foreach (DataRow dr in arSorted)
            {
                // Only Data and New rows get weights 1..n. The special rows keep their fixed
                // RowWeight values, so sorting by weight keeps them in place relative to these
                // rows.
                if (IsDataRow(dr) || IsNewRow(dr))
                    dr[ColumnName.RowWeight] = nWeight++;
            }
            
            // Sort the table in place to match the array.
            Sort(ColumnName.RowWeight, true);
        }

        /// <summary>
        /// Delete the contents from the specified rows, for all columns.
        /// </summary>
		public void DeleteContents(ArrayList rows)
		{
			foreach (DataRow drDest in rows)
			{
				foreach (LookupColumn lc in mLookupColumns)
				{
					if (lc.ColumnType == ColumnType.Lookup && !IsInvertibleRow(drDest))
					    drDest[lc.ColumnName] = null;
				}
				// AcceptChanges commits the cleared cells as the rows' original values. It is
				// called on each row, including special rows.
				drDest.AcceptChanges();
			}
		}
        
        /// <summary>
        /// Get the DataRow for the nIndex-th row of type RowType.Data.
        /// </summary>
        private DataRow GetRowFromLookupIndex(int nIndex)
        {
            int nIdx = 0;
			RowType rowType;
			foreach (DataRow dr in Rows)
			{
				if (dr.RowState == DataRowState.Deleted)
					continue;
				rowType = (RowType) dr[ColumnName.RowType];
				if (rowType == RowType.Data)
				    if (nIdx++ == nIndex)
                        return (dr);
			}
			return (null);
        }
        
        /// <summary>
        /// Get the LookupColumn for the nIndex-th column of type
        /// ColumnType.Lookup.
        /// </summary>
        private LookupColumn GetColumnFromLookupIndex(int nIndex)
        {
            int nIdx = 0;
            foreach (LookupColumn lc in mLookupColumns)
            {
                if (lc.ColumnType == ColumnType.Lookup)
                    if (nIdx++ == nIndex)
                        return lc;
            }
            return (null);
        }

		public bool ContainsColumn(uint connectableId, string sConnectionName)
		{
			string sColName = LookupColumn.FormatColumnName(connectableId, sConnectionName);
			return (GetColumnIndex(sColName) >= 0);
		}

		public bool ContainsColumn(string sColName)
		{
			return (GetColumnIndex(sColName) >= 0);
		}

		#region Load
		private void LoadColumns(LookupColumnDescriptorCollection colDescCol)
		{
			LookupColumnCollection lookupColumns = new LookupColumnCollection();
			LookupColumn lc;
			foreach (LookupColumnDescriptor colDesc in colDescCol)
			{			
				lc = new LookupColumn(colDesc, mLookupActionId);
				lookupColumns.Add(lc);
			}
			// bLoading skips UpdateInvertibleEnabled here because rows are not loaded yet. Load
			// runs that update once at the end.
			AddColumns(lookupColumns, true);
		}

		private void LoadRows(Array table, LookupColumnDescriptorCollection colDescCol,
			int nRows, int nCols)
		{
			mnNextDataRowWeight = 1;
			for (int i=0; i<nRows; i++)
			{
				DataRow dr = NewRow();
			
				int j;
				LookupColumnDescriptor colDesc;
				string sColName;
				string strVal;
				for (j=0; j<nCols; j++)
				{
					// This assumes the descriptor collection is ordered the same way as the flat
					// cell array, input columns first and then output columns.
					colDesc = colDescCol[j];
					sColName = LookupColumn.FormatColumnName(colDesc);
					// The action hands back the cells as one flat row-major array, so cell (i, j)
					// sits at i*nCols+j. With 3 columns, row 2 column 1 is element 7.
					strVal = (string) table.GetValue(i*nCols+j);
					dr[sColName] = strVal;
				}
				
				dr[ColumnName.RowType] = (int) RowType.Data;
				dr[ColumnName.RowWeight] = mnNextDataRowWeight++;
				Rows.Add(dr);
			}
		}
		#endregion Load

		#region Save
		private void SaveColumns(LookupColumnDescriptorCollection colDescCol)
		{
			SaveColumns(colDescCol, null, null, -1);
		}

		private void SaveColumns(LookupColumnDescriptorCollection colDescCol, ArrayList colOrder)
		{
			SaveColumns(colDescCol, colOrder, null, -1);
		}
		
		/// <summary>
		/// Called by the InvertibleEnabled checks to build a column
		/// collection holding the single specified LookupColumn.
		/// </summary>
		private void SaveColumns(LookupColumnDescriptorCollection colDescCol,
		    ArrayList colOrder, string sColName)
		{
			// colOrder is not forwarded, so the single-column collection always follows the
			// table's own column order.
			SaveColumns(colDescCol, null, sColName, -1);
		}

		private void SaveColumns(LookupColumnDescriptorCollection colDescCol, bool bOutput)
		{
			SaveColumns(colDescCol, null, null, bOutput ? 1 : 0);
		}

		/// <summary>
		/// Save passed in LookupColumns
		/// </summary>
		private void SaveColumns(LookupColumnDescriptorCollection colDescCol,
			ArrayList colOrder, string sColName, int nInputOrOutput)
		{
            // If the columns are being re-ordered in the UI, they may
            // not be in order in the DataTable.
            if (colOrder != null)
            {
                // Columns in the UI order go first. The loop below appends the remaining lookup
                // columns and skips descriptors already added, comparing them by reference.
                foreach (LookupColumn lc in colOrder)
                {                    
                    if ((sColName == null || sColName == "" ||
                        sColName == lc.ColumnName))
						colDescCol.Add(lc.LookupColumnDescriptor);                        
                }
            }
		
    		// Build the column collection to pass to the BlockLookupAction.
    		// Append columns not yet added to the pass in descriptor collection.
	        foreach (LookupColumn lc in mLookupColumns)
            {
                if (lc.ColumnType != ColumnType.Lookup)
                    continue;

                if (sColName != null && sColName != "" 
                    && sColName != lc.ColumnName)
                        continue;

                int nInOrOutput = lc.LookupColumnDescriptor.IsOutputColumn ? 
                                 1 : 0;
                // A negative nInputOrOutput keeps both kinds of column. A value of 0 keeps only
                // input columns and 1 keeps only output columns.
                if (nInputOrOutput >= 0 && 
                    nInputOrOutput != nInOrOutput)
                    continue;

                // If the columns are being re-ordered in the UI, they
                // may have been added above already, so check for dups.
                bool bPresent = false;
                if (colOrder != null)
                {
                    foreach (LookupColumnDescriptor col in colDescCol)
                    {
                        if (Object.ReferenceEquals(col, lc.LookupColumnDescriptor))
                        {
                            bPresent = true;
                            break;
                        }
                    }
                }
                if (!bPresent)
                    colDescCol.Add(lc.LookupColumnDescriptor);
            }
		}

		private void SaveRows(ArrayList table, LookupColumnDescriptorCollection colDescCol, ArrayList rowOrder)
		{
		    ArrayList arRows = new ArrayList();
		    if (rowOrder != null)
		    {
        		// Any reordering being done in the UI is captured in
        		// the rowOrder parameter.  It should be the same as the
        		// rows collection, except it could change in a later
        		// AutoCAD/Windows version - so build up a new
        		// collection using both.
			    arRows.AddRange(rowOrder);
			    
			    // Rows missing from rowOrder are appended after it in table order, and deleted
			    // rows are skipped, so no live row is lost from the save.
			    foreach (DataRow drSrc in Rows)
			    {
				    if (drSrc.RowState == DataRowState.Deleted)
					    continue;

                    bool bPresent = false;
                    foreach (DataRow dr in arRows)
                    {
                        if (Object.ReferenceEquals(drSrc, dr))
                        {
                            bPresent = true;
                            break;
                        }
                    }
                    if (!bPresent)
                        arRows.Add(drSrc);
                }
            }
            else
            {
                arRows.AddRange(this.Rows);
            }

            DataRow drUnmatched = null;

            // Build the row collection to pass to the BlockLookupAction.
            // Copy data from rows to match index order of permuted columns.
            foreach (DataRow drSource in arRows)
            {
                if (drSource.RowState == DataRowState.Deleted)
                    continue;

                RowType rowType = (RowType) drSource[ColumnName.RowType];
                // Only Data rows become lookup rows. The Unmatched row is remembered here because
                // its output cells are stored as each descriptor's UnmatchedValue, not as a table
                // row.
                if (rowType != RowType.Data)
                {
                    if (rowType == RowType.Unmatched)
                        drUnmatched = drSource;
                    continue;
                }

                // Columns are output columns after input columns.
                foreach (LookupColumnDescriptor colDesc in colDescCol)
                {
                    string sColName = LookupColumn.FormatColumnName(colDesc);					

                    object val = drSource[sColName];

                    // Every descriptor column of every data row adds exactly one entry, so the
                    // flat array stays row-major with colDescCol.Count cells per row. Each value
                    // is passed through ToString().
                    table.Add(val.ToString());
                }                
            }

            // Set output values for "Unmatched" cells.
            foreach (LookupColumnDescriptor lcd in colDescCol)
            {
                if (lcd.IsOutputColumn)
                {
                    string sColName = LookupColumn.FormatColumnName(lcd);					
                    if (drUnmatched != null)
                    {
                        string sVal = "";
                        object val = drUnmatched[sColName];
                        if (val != null && val != DBNull.Value)
                        {
                            // Extract value from (now dirty) datarow.
                            string sRetVal = val as string;
                            if (sRetVal != null)
                                sVal = sRetVal;
                        }
                        // An Unmatched cell that is null, DBNull or not a string is saved as an
                        // empty string.
                        lcd.UnmatchedValue = sVal;
                    }
                }
            }
		}
		#endregion Save

        /// <summary>
        /// Return the LookupColumn object for the specified column name.
        /// </summary>
		private LookupColumn GetColumn(string sColName)
		{
			return mLookupColumns[GetColumnIndex(sColName)];
		}

        /// <summary>
        /// Return the DataColumnCollection index for the specified column name.
        /// </summary>
		private int GetColumnIndex(string sColName)
		{
			int i = 0;
			foreach (LookupColumn lc in mLookupColumns)
			{
				// Column names are compared ignoring case. The index returned also serves as the
				// DataTable column index.
				if (String.Compare(sColName, lc.ColumnName, true) == 0)
					return i;
				i++;
			}
			return -1;
		}
        
        /// <summary>
        /// Return the DataRow object for the specified row type.
        /// </summary>
        private DataRow GetRow(RowType rowType)
        {            
            // Without columns, the RowType column cannot exist yet, so there is no special row to
            // look for.
            if (Columns.Count < 1)
                return null;

	        foreach (DataRow dr in Rows)
	        {
		        if (dr.RowState == DataRowState.Deleted)
			        continue;

		        if ((RowType) dr[ColumnName.RowType] == rowType)
			        return dr;
	        }
	        return null;
        }
        
        /// <summary>
        /// Return the DataRowCollection index for the specified row type.
        /// </summary>
        private int GetRowIndex(RowType rowType)
        {
            if (Columns.Count < 1)
                return (-1);

	        int nRows = Rows.Count;            
	        for (int i=0; i<nRows; i++)
	        {
		        DataRow dr = Rows[i];
		        if (dr.RowState == DataRowState.Deleted)
			        continue;

		        if ((RowType) dr[ColumnName.RowType] == rowType)
			        return i;
	        }
	        return (-1);
        }
        
        /// <summary>
        /// Return the DataRowCollection index for the specified DataRow.
        /// </summary>
        private int GetRowIndex(DataRow drToFind)
        {
	        int nRows = Rows.Count;            
	        for (int i=0; i<nRows; i++)
	        {
		        DataRow dr = Rows[i];
		        if (dr.RowState == DataRowState.Deleted)
			        continue;

		        if (Object.ReferenceEquals(dr, drToFind))
			        return i;
	        }
	        return (-1);
        }
        		
		/// <summary>
		/// Sort the LookupTable on the specified column.  The
		/// LookupTable takes care of handling the "New" and default "New" rows.
		/// </summary>
		public void Sort(string sSortColumn, bool bAscending)
		{
		    if (sSortColumn.Length < 1 || Columns.Count < 1)
			    return;

		    // Save a copy to sort.
		    LookupTable sortTable = (LookupTable) this.Copy();
		    mbUpdating = true;

		    // Put data rows in order analogous to the AcDbLookupTable object.
		    ArrayList arRows = new ArrayList();

            // Keep any invertible, "New", and "Unmatched" rows separate.
		    ArrayList arExcludedRows = new ArrayList();

		    RowType rowType;
		    foreach (DataRow dr in sortTable.Rows)
		    {
			    if (dr.RowState == DataRowState.Deleted)
				    continue;
			    rowType = (RowType) dr[ColumnName.RowType];
			    if (rowType == RowType.Data || rowType == RowType.New)
				    arRows.Add(dr);
			    else
				    arExcludedRows.Add(dr);
		    }

			// Sort the Data and "New" rows.
    		RowComparer rowComparer = new RowComparer(this, sSortColumn);
		    arRows.Sort(rowComparer);
		    if (!bAscending)
			    arRows.Reverse();
		    // Excluded rows follow the sorted rows in their original order, so the positions of
		    // special rows can move relative to the table before sorting.
		    foreach (DataRow dr in arExcludedRows)
			    arRows.Add(dr);

		    // Update the row weights.
		    mnNextDataRowWeight = 1;

		    // Overwrite each live row of this table with the matching row of the sorted copy.
		    int i = 0;
		    foreach (DataRow dest in Rows)
		    {
			    if (dest.RowState == DataRowState.Deleted)
				    continue;
			    // Row objects keep their identity and only their values change, so DataRow
			    // references held elsewhere now point at different content.
			    DataRow src = (DataRow) arRows[i++];
			    foreach (DataColumn dc in Columns)
				    dest[dc.ColumnName] = src[dc.ColumnName];
			    if (IsDataRow(dest) || IsNewRow(dest))
			        dest[ColumnName.RowWeight] = mnNextDataRowWeight++;
		    }

			// We are done synching with the action.
			// No further changes to the table get applied to the action
			// unless ColumnChanged/Save is called.
			mbUpdating = false;
		}

        /// <summary>
        /// Add the new Unmatched row.
        /// </summary>
        public DataRow AddUnmatchedRow(LookupColumnDescriptorCollection colDescCol)
        {
            DataRow dr = NewRow();
            int nColDescColCnt = colDescCol.Count;            
            for (int i=0; i<nColDescColCnt; i++)
            {
                LookupColumnDescriptor columnDesc = colDescCol[i];
                if (columnDesc.IsOutputColumn)
                {
                    string sColName = LookupColumn.FormatColumnName(columnDesc);					
                    dr[sColName] = columnDesc.UnmatchedValue;
                }
            }
	        dr[ColumnName.RowType] = RowType.Unmatched;
	        dr[ColumnName.RowWeight] = RowWeight.Unmatched;
	        Rows.Add(dr);
	        return (dr);
        }

        /// <summary>
        /// Add the new Invertible row.
        /// </summary>
        public DataRow AddInvertibleRow(LookupColumnDescriptorCollection colDescCol)
        {
	        DataRow dr = NewRow();
	        dr[ColumnName.RowType] = RowType.Invertible;
	        dr[ColumnName.RowWeight] = RowWeight.Invertible;
	        Rows.Add(dr);
	        return (dr);
	    }

        /// <summary>
        /// Insert a new "New" row, before the "Unmatched" row.
        /// </summary>
		public DataRow AddNewRow()
		{
			// There will only be one new row, and it will follow the data rows.
			DataRow dr, oldDr;
			oldDr = GetRow(RowType.DefaultNew);
			if (oldDr != null)
			{
				// The previous default New row becomes an ordinary Data row with the next weight.
				// Only one default New row exists at a time, and it sits just before the Unmatched
				// row.
				oldDr[ColumnName.RowType] = RowType.Data;
				oldDr[ColumnName.RowWeight] = mnNextDataRowWeight++;
			}

			dr = NewRow();
			dr[ColumnName.RowType] = RowType.DefaultNew;
			dr[ColumnName.RowWeight] = RowWeight.DefaultNew;
			int nIndex = GetRowIndex(RowType.Unmatched);
			if (nIndex >= 0)
				Rows.InsertAt(dr, nIndex);
			else
				Rows.Add(dr);
			UpdateInvertibleEnabled();
			return (dr);            
		}

        /// <summary>
        /// Insert a new "New" row, just before the specified data row.
        /// </summary>
        public DataRow InsertNewRow(DataRow drInsertAt)
        {
			DataRow dr = NewRow();
			dr[ColumnName.RowType] = RowType.New;
			// When drInsertAt is not a live row of this table, nothing is inserted and null is
			// returned.
			int nIndex = GetRowIndex(drInsertAt);
			if (nIndex < 0)
			    return null;
			Rows.InsertAt(dr, nIndex);
			// The inserted row has no weight yet. Renumbering gives it a weight from its position,
			// as for all Data and New rows.
			OrderRowWeights();
			UpdateInvertibleEnabled();
			return (dr);            
        }
        
        /// <summary>
        /// Re-Order Data, and New rows after a change to the order.
        /// </summary>
        private void OrderRowWeights()
        {
            mnNextDataRowWeight = 1;
			foreach (DataRow dr in Rows)
			{
				if (dr.RowState == DataRowState.Deleted)
					continue;
				if (IsDataRow(dr) || IsNewRow(dr))
				    dr[ColumnName.RowWeight] = mnNextDataRowWeight++;
			}
        }

        #region Static Member Functions
        public static bool IsDefaultNewRow(DataRow dr)
        {
	        // These checks cast the RowType cell straight to the enum, so they assume the row is
	        // not deleted and its RowType is set.
	        RowType rowType = (RowType) dr[ColumnName.RowType];
	        return rowType == RowType.DefaultNew;
        }
        
        public static bool IsNewRow(DataRow dr)
        {
	        RowType rowType = (RowType) dr[ColumnName.RowType];
	        return rowType == RowType.New;
        }

        public static bool IsUnmatchedRow(DataRow dr)
        {
	        RowType rowType = (RowType) dr[ColumnName.RowType];
	        return rowType == RowType.Unmatched;
        }
        
        public static bool IsInvertibleRow(DataRow dr)
        {
	        RowType rowType = (RowType) dr[ColumnName.RowType];
	        return rowType == RowType.Invertible;
        }
        
        public static bool IsDataRow(DataRow dr)
        {
	        RowType rowType = (RowType) dr[ColumnName.RowType];
	        return rowType == RowType.Data;
        }
        #endregion Static Member Functions
        
        #region Events
		private void LookupTable_ColumnChanged(object sender, DataColumnChangeEventArgs e)
		{
			// Don't process unless user changes value in GUI.
			if (mbUpdating)
				return;
				
			// The reverse-lookup row holds no lookup values, so edits to it must not re-evaluate
			// whether reverse lookup is allowed.
			if (IsInvertibleRow(e.Row))
			    return;				

			// Update the InvertibleEnabled flag in the LookupColumn objects.
			UpdateInvertibleEnabled();
		}
		
		private void LookupTable_RowDeleted(object sender, DataRowChangeEventArgs e)
		{
			// Don't process unless user changes value in GUI.
			if (mbUpdating)
				return;
				
			// Update the InvertibleEnabled flag in the LookupColumn objects.
			UpdateInvertibleEnabled();
		}
		#endregion Events

        #region Member Data
        private ObjectId mLookupActionId;
        private LookupColumnCollection mLookupColumns;
        private bool mbUpdating;
        private int mnNextDataRowWeight;
        #endregion Member Data
	}
}
