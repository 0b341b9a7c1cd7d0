using System;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.AuthoringEnvironment
{
  /// <summary>
  /// Handler for one column of the LookupTable: a property of the block, or a private column
  /// that the table keeps for itself.
  /// </summary>
  internal class LookupColumn
  {
    /// <summary>
    /// A private column, such as __RowType or __RowWeight.
    /// </summary>
    public LookupColumn(string sColumnName)
    {
      msColumnName = sColumnName;
      mColumnType = ColumnType.Private;
    }

    /// <summary>
    /// A column of the lookup table, for the property the descriptor names.
    /// </summary>
    public LookupColumn(LookupColumnDescriptor colDesc, ObjectId lookupActionId)
    {
      mLookupColumnDescriptor = colDesc;
      msColumnName = FormatColumnName(colDesc);
      mColumnType = ColumnType.Lookup;
    }

    private string msColumnName;

    public string ColumnName
    {
      get { return msColumnName; }
    }

    private ColumnType mColumnType;

    public ColumnType ColumnType
    {
      get { return mColumnType; }
    }

    private LookupColumnDescriptor mLookupColumnDescriptor;

    /// <summary>
    /// The property's descriptor; null for a private column.
    /// </summary>
    public LookupColumnDescriptor LookupColumnDescriptor
    {
      get { return mLookupColumnDescriptor; }
    }

    private bool mbInvertibleEnabled;

    /// <summary>
    /// Whether reverse lookup may be chosen for this lookup column; the LookupTable keeps it
    /// current.
    /// </summary>
    public bool InvertibleEnabled
    {
      get { return mbInvertibleEnabled; }
      set { mbInvertibleEnabled = value; }
    }

    /// <summary>
    /// The reverse-lookup choices this column offers: read only always, reverse lookup only
    /// while InvertibleEnabled holds.
    /// </summary>
    public Constraint InvertibleConstraint
    {
      get
      {
        Constraint constraint = new Constraint();
        constraint.List.Add(new ConstraintValue(false, LocalResources.GetString("ReadOnly")));
        if (mbInvertibleEnabled)
          constraint.List.Add(new ConstraintValue(true, LocalResources.GetString("AllowReverseLookup")));
        return constraint;
      }
    }

    public static string FormatColumnName(LookupColumnDescriptor colDesc)
    {
      return FormatColumnName(colDesc.ConnectableId, colDesc.ConnectionName);
    }

    /// <summary>
    /// One DataTable column name per property of the block: its parameter and connection.
    /// </summary>
    public static string FormatColumnName(uint connectableId, string sConnectionName)
    {
      return connectableId.ToString() + ":" + sConnectionName;
    }
  }
}
