/*
 * Keeps an ordered list of UsingStatement objects in an ArrayList and forwards add, insert, remove
 * and indexed access to it. The copy constructor fills a new list with new UsingStatement objects,
 * while the ArrayList constructor adopts the caller's list, so changes made through either this
 * object or that list appear in both. Two collections are equal when they match element by element
 * in order, and the hash is just the count.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Runtime.InteropServices;

namespace NationalInstruments.Internal.VSCodeGeneration
{
    //*************************************************************************************************
    [GuidAttribute("3D6739C1-2612-4bdf-91B1-FD3ECEEC805A"), ClassInterface(ClassInterfaceType.AutoDual)]
	public class UsingStatements
	{

		public UsingStatements()
		{
            _usings = new ArrayList();
		}

		public UsingStatements(UsingStatements usings)
		{
            _usings = new ArrayList();
			// Each element goes through UsingStatement's copy constructor, so later changes to a
			// source statement's Text do not reach this copy.
			for (int usingCount = 0; usingCount < usings.Count; usingCount++) 
			{
                _usings.Add(new UsingStatement(usings[usingCount]));
			}
		}

		public UsingStatements(ArrayList usings)
		{
		    _usings = usings;
		}

		public int Add(UsingStatement usingStatement)
		{
		    return _usings.Add(usingStatement);
		}


		public void Clear()
		{
		    _usings.Clear();
		}

        public int Count
        {
            get { return _usings.Count; }
        }


		public void Insert(int index, UsingStatement usingStatement)
		{
		    _usings.Insert(index, usingStatement);
		}

		public void Remove(UsingStatement usingStatement)
		{
		    // ArrayList.Remove finds the first element that Equals the argument, so it removes a
		    // statement with matching Text even when it is a different instance.
		    _usings.Remove(usingStatement);
		}

		public void RemoveAt(int index)
		{
		    _usings.RemoveAt(index);
		}

		public UsingStatement this[int index]
		{
            // The as cast gives null for any element that is not a UsingStatement, which an
            // adopted ArrayList may hold.
            get { return _usings[index] as UsingStatement; }
            set { _usings[index] = value; }
		}


        public void CopyTo(Array array, int index)
		{
		    _usings.CopyTo(array, index);
		}

		public bool IsSynchronized
		{
            get { return false; }
		}

		public object SyncRoot
		{
            get { return this; }
		}

		public IEnumerator GetEnumerator()
		{
		    return _usings.GetEnumerator();
		}

		public override bool Equals(object obj)
		{
            return this == obj as UsingStatements;
		}

	    /// <summary>
	    /// Equality is by order: the same statements in a different order compare unequal. A null
	    /// side, or a null element, equals only null.
	    /// </summary>
	    public static bool operator ==(UsingStatements usingStatements1, UsingStatements usingStatements2)
	    {
	        if (ReferenceEquals(usingStatements1, usingStatements2))
	            return true;
	        if (ReferenceEquals(usingStatements1, null) || ReferenceEquals(usingStatements2, null))
	            return false;
	        if (usingStatements1._usings.Count != usingStatements2._usings.Count)
	        {
	            return false;
	        }
	        for (int usingStatementCount = 0; usingStatementCount < usingStatements1._usings.Count; usingStatementCount++)
	        {
	            // The static object.Equals handles null elements and otherwise calls
	            // UsingStatement.Equals, which compares Text.
	            if (!Equals(usingStatements1[usingStatementCount], usingStatements2[usingStatementCount])) 
	            {
	                return false;
	            }
	        }
	        return true;
	    }

		public static bool operator !=(UsingStatements usingStatements1, UsingStatements usingStatements2)
		{
		    return !(usingStatements1 == usingStatements2);
		}

		public override int GetHashCode()
		{
		    // Equal collections always have equal counts, so they get equal hashes; every
		    // collection of the same length shares one hash value.
		    return _usings.Count;
		}

		private ArrayList _usings;
	}
}
