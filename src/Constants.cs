namespace Autodesk.AutoCAD.AuthoringEnvironment
{
  /// <summary>
  /// Summary description for Constants.
  /// </summary>
  internal class ColumnName
  {
    public ColumnName()
    {
    }

    /// <summary>
    /// Internal column names; the double underscore keeps them apart from user column names.
    /// </summary>
    public static string RowType = "__RowType";
    public static string RowWeight = "__RowWeight";

  }

  internal enum RowType
  {
    /// <summary>
    /// Numbering starts at 1, so a row type of 0 is not a defined value.
    /// </summary>
    Data = 1,
    DefaultNew,
    New,
    Unmatched,
    Invertible
  }


  internal enum RowWeight
  {
    /// <summary>
    /// The weights lie at the top of the 16-bit range and just above it, so these special rows
    /// sort after ordinary weights of 65534 or less, in the order DefaultNew, Unmatched, Invertible.
    /// </summary>
    DefaultNew = 65535,
    Unmatched = 65536,
    Invertible = 65537,
  }

  internal enum ColumnType
  {
      Lookup = 1,
      Private = 2,
      Invalid = 3
  }

  /// <summary>
  /// Special cases for what Validate() returns
  /// </summary>
  internal enum ValidationError
  {
      Success = 0,
      NoLookupParameter,
      NullsInInputOrOutput,
      InvalidValueInInput,
      DuplicateRowsInInput
  }
}
