using System;
using System.Collections;

namespace Autodesk.AutoCAD.AuthoringEnvironment
{
  /// <summary>
  /// Summary description for Constraint.
  /// </summary>
  internal class Constraint
  {
    public Constraint()
    {
      // The list starts empty, so a new Constraint reports Type.None until values are added
      // through List.
      mValueList = new ArrayList();
    }

    private ArrayList mValueList;
    /// <summary>
    /// The type of constraint in this column.
    /// </summary>
    public enum Type 
    {
        None = 0, //there is no constraint
        ValueSet = 1, //a static list
    }

    /// <summary>
    /// What type of constraint has been set on values in this column?
    /// </summary>
    public Type ConstraintType
    {
        get
        {
            // The type is derived, not stored: adding a first value to List changes it to
            // ValueSet.
            if (HasList == true)
              return Type.ValueSet;
            return Type.None;
        }
    }

    /// <summary>
    /// Checks if the list is non-empty
    /// </summary>
    public bool  HasList
    {
        get { return mValueList != null && mValueList.Count > 0; }
    }
    /// <summary>
    /// Get the current list of values
    /// </summary>
    public ArrayList List
    {
        // Returns the live list, so callers add values here directly; its elements are not
        // type-checked.
        get { return mValueList; }
    }
  }
}
