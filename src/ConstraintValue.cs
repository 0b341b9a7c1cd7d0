/*
 * Pairs an arbitrary value with its display text, and ToString returns only that text, so a list
 * or combo box shows the name rather than the value.
 */
using System;

namespace Autodesk.AutoCAD.AuthoringEnvironment
{
  /// <summary>
  /// Summary description for ConstraintValue.
  /// </summary>
  internal class ConstraintValue
  {
      
    public ConstraintValue()
    {
        // A default instance gets an empty name rather than null, so ToString still returns text.
        msDisplayName = "";
    }

      public ConstraintValue(Object val, string sDisplayName)
    {
        mValue = val;
        msDisplayName = sDisplayName;
    }

    private Object mValue;
    
    public Object Value
    {
      get { return mValue; }
      set { mValue = value; }
    }

    private string msDisplayName;

    public string DisplayName
    {
        get { return msDisplayName; }
        set { msDisplayName = value; }
    }

    public override string ToString()
    {
      return msDisplayName;
    }
  }
}
