using System;
using System.Collections;

namespace Autodesk.AutoCAD.AuthoringEnvironment
{
  /// <summary>
  /// Auto Generated collection class for LookupColumn objects......
  /// </summary>
  internal class LookupColumnCollection :ICollection
  {
    /// <summary>
    /// Holds LookupColumn references in insertion order; duplicates are allowed because Add never
    /// checks Exists.
    /// </summary>
    private ArrayList mArray;

    /// <summary>
    /// Class default constructor....
    /// </summary>
    public LookupColumnCollection()
    {
      mArray = new ArrayList();
    }

    // Property declarations

    /// <summary>
    /// Returns the number of elements in the collection.
    /// </summary>
    public int  Count
    {
      get { return mArray.Count; }
    }
    
    /// <summary>
    /// Returns the last element in the collection.
    /// </summary>
    public LookupColumn Last
    {
      // An empty collection makes the index -1, so ArrayList throws ArgumentOutOfRangeException;
      // check Count first.
      get { return (LookupColumn)(mArray[mArray.Count - 1]); }
    }

    /// <summary>
    /// Returns information about whether the the collection has been
    /// syncrhonized for thread-safety...
    /// </summary>
    public bool  IsSynchronized
    {
      // Reports the state of the inner ArrayList, which is created unsynchronized, so this is
      // false unless that changes.
      get { return mArray.IsSynchronized; }
    }
    
    /// <summary>
    /// Returns an object which can be used to synchonize the collection for
    /// thread-safety.
    /// </summary>
    public Object  SyncRoot
    {
      // Lock on this object when the collection is shared between threads; the collection takes no
      // locks itself.
      get { return mArray.SyncRoot; }
    }

    // Methods...

    /// <summary>
    /// Checks of the supplied LookupColumn is currently stored in the collection.
    /// </summary>
    /// <param name="lc"></param>
    /// <returns></returns>
    public bool Exists(LookupColumn lc)
    {
      // Membership is by reference, not by value, so an equal but separate LookupColumn is
      // reported as absent.
      foreach (Object lc1 in mArray)
      {
        if (object.ReferenceEquals(lc1, lc))
        {
          return true;
        }
      }
      return false;
    }
    
    /// <summary>
    /// Copies the elements of the collection into an array, starting at the
    /// given index within the supplied array...
    /// </summary>
    /// <param name="ary"></param>
    /// <param name="nIndex"></param>
    public void  CopyTo(Array ary, int nIndex)
    {
      // Elements land in the target array from nIndex on; the array must have room for Count items
      // past that index.
      mArray.CopyTo(ary, nIndex);
    }

    /// <summary>
    /// Empties the collection of all elements...
    /// </summary>
    public void  Clear()
    {
      mArray.Clear();
    }
    
    /// <summary>
    /// Adds the given LookupColumn to the collection...
    /// </summary>
    /// <param name="child"></param>
    public void  Add(LookupColumn child)
    {
      mArray.Add(child);
    }

    /// <summary>
    /// Removes the given LookupColumn from the collection...
    /// </summary>
    /// <param name="child"></param>
    public void  Remove(LookupColumn child)
    {
      // Removes only the first match, using ArrayList equality; an item that is not present is
      // ignored.
      mArray.Remove(child);
    }

    /// <summary>
    /// Removes the Lookupcolumn at the given index from the collection...
    /// </summary>
    /// <param name="nIndex"></param>
    public void  RemoveAt(int nIndex)
    {
      mArray.RemoveAt(nIndex);
    }

    // Implementation
    
    /// <summary>
    /// Resets the collection...
    /// </summary>
    protected void  Reset()
    {
      // Resetting the collection is the same as clearing it, so every stored element is dropped.
      Clear();
    }

    // Implementation (ICollection)
    
    /// <summary>
    /// Returns the enumerator for the collection....
    /// </summary>
    /// <returns></returns>
    public System.Collections.IEnumerator GetEnumerator()
    {
      // Each call returns a new enumerator that reads the live list, so changing the collection
      // during a foreach gives no version error; items may be skipped or read twice.
      return new Enumerator(this);
    }

    // Default property.
    
    /// <summary>
    /// Accessor for elements of the collection indexed by integer...
    /// </summary>
    public LookupColumn this[int nIndex]
    {
      get { return (LookupColumn)(mArray[nIndex]); }
    }

    /// <summary>
    /// Accessor for elements of the collection indexed by string
    /// </summary>
    public LookupColumn this[string sColName]
    {
        get
        {
            // A linear search in insertion order; when two columns share a name the first one
            // wins.
            foreach (LookupColumn lc in mArray)
            {
                if (lc.ColumnName == sColName)
                    return lc;
            }
            // A missing name throws rather than returning null, so callers that need to probe
            // should use a loop instead.
            throw new ArgumentException();
        }
    }

    /// <summary>
    /// Auto Generated Enumerator class for LookupColumn objects...
    /// </summary>

    private class Enumerator :
      System.Collections.IEnumerator
    {
      private LookupColumnCollection   mCollection;
      /// <summary>
      /// Starts before the first element, so Current is only valid after MoveNext has returned
      /// true.
      /// </summary>
      private int mnPosition = -1;

      /// <summary>
      /// Constructs an Enumerator for the collection...
      /// </summary>
      /// <param name="collection"></param>
      public Enumerator(LookupColumnCollection collection)
      {
        mCollection = collection;
      }

      /// <summary>
      /// Moves to the next item in the index....
      /// </summary>
      /// <returns>Returns true when there is another index item to be returned; otherwise false...</returns>
      public bool MoveNext()
      {
        // Re-reads Count on every step, so the enumeration follows items that are added or removed
        // along the way.
        if (mnPosition < mCollection.mArray.Count - 1)
        {
          mnPosition++;
          return true;
        }
        return false;
      }

      /// <summary>
      /// Resets the enumeration...
      /// </summary>
      public void Reset()
      {
        mnPosition = -1;
      }

      /// <summary>
      /// Returns the current item of the enumeration...
      /// </summary>
      public object Current
      {
        // Before the first MoveNext, or after an element is removed, this index can fall out of
        // range and ArrayList throws.
        get { return mCollection.mArray[mnPosition]; }
      }
    }
  }
}
