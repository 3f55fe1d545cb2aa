using System;
using System.Runtime.InteropServices;
using System.Collections;

namespace NationalInstruments.Internal.VSCodeGeneration
{
	//=====================================================================================
	// IncludeStatements class
	//-------------------------------------------------------------------------------------
	/// <summary>This class handles having a collection of include statements </summary>
	//=====================================================================================
	[GuidAttribute("CCA5079B-74C0-4c54-8BEC-218719AF6BE5"), ClassInterface(ClassInterfaceType.AutoDual)]
	public class IncludeStatements 
	{
		#region "Private data members."

		/// <summary>
		/// Holds IncludeStatement references in insertion order; order matters because equality
		/// compares position by position.
		/// </summary>
		ArrayList _includes;

		#endregion

		#region "Constructors"
		/// <summary>Constructs a default include statements object</summary>
		public IncludeStatements()
		{
			_includes = new ArrayList();
		}

		/// <summary>Constructs a deep copy of an include statements object</summary>
		public IncludeStatements(IncludeStatements includes)
		{
			_includes = new ArrayList();
			// Each element is copied through the IncludeStatement copy constructor, so later edits
			// to the source list's items do not reach this one.
			for (int i = 0; i < includes.Count; i++) _includes.Add(new IncludeStatement(includes[i]));
		}

		/// <summary>Constructs an include statements object from an arraylist</summary>
		public IncludeStatements(ArrayList includes)
		{
			// The given list is kept as is, not copied, so the caller and this object share it and
			// see each other's changes.
			_includes = includes;
		}
		#endregion

		#region "Public methods."

		/// <summary>Adds an include statement</summary>
		/// <param name="include">[input]: A reference to an include statement</param>
		public int Add(IncludeStatement include)
		{
			// Returns the zero-based index the statement was stored at, which equals the count
			// before the add.
			return _includes.Add(include);
		}

		/// <summary>Removes all include statements</summary>
		public void Clear()
		{
			_includes.Clear();
		}

		/// <summary>Returns the count of include statements currently in the collection</summary>
		public int Count
		{
			get
			{
				return _includes.Count;
			}
		}

		/// <summary>Inserts a reference to an include statement at a given index</summary>
		/// <param name="index">[input]: A integer value indexing a position in the collection</param>
		/// <param name="include">[input]: A reference to an include statement</param>
		public void Insert(int index, IncludeStatement include)
		{
			_includes.Insert(index, include);
		}

		/// <summary>Removes a specific include statement</summary>
		/// <param name="include">[input]: A reference to an include statement</param>
		public void Remove(IncludeStatement include)
		{
			_includes.Remove(include);
		}

		/// <summary>Removes an include statement at a specific index</summary>
		/// <param name="index">[input]: A integer value indexing a position in the collection</param>
		public void RemoveAt(int index)
		{
			_includes.RemoveAt(index);
		}

		/// <summary>
		/// Indexer that allows for retrieval/setting of an individual include statement in the collection.
		/// </summary>
		public IncludeStatement this[int index]
		{
			get
			{
				// An element that is not an IncludeStatement reads back as null here instead of
				// throwing.
				return _includes[index] as IncludeStatement;
			}
			set
			{
				_includes[index] = value;
			}
		}

		/// <summary>Copies the include statement list into an array</summary>
		/// <param name="array">[input]: A reference to an array</param>
		/// <param name="index">[input]: A integer value indexing the array for the start posistion</param>
		public void CopyTo(Array array, int index)
		{
			_includes.CopyTo(array, index);
		}

		/// <summary>Is the include statement list synchronized</summary>
		public bool IsSynchronized
		{
			get
			{
				// Always false; nothing in this class locks around the underlying list.
				return false;
			}
		}

		/// <summary>How to synchronize access to the include statement list</summary>
		public object SyncRoot
		{
			get
			{
				return this;
			}
		}
		#endregion

		#region "Overrides."

		/// <summary>Get an enumerator to iterate through the include statement list</summary>
		public IEnumerator GetEnumerator()
		{
			return _includes.GetEnumerator();
		}

		/// <summary>Compare the current include statement list to the new include statement list</summary>
		public override bool Equals(Object obj)
		{
			// Null or an object of another type reaches the operator as null and yields false.
			return this == obj as IncludeStatements;
		}

		/// <summary>Compare one include list object to another(Equals)</summary>
		/// <param name="includeStatements1">[input]: a include list object for comparison</param>
		/// <param name="includeStatements2">[input]: another include list object for comparison</param>
		public static bool operator ==(IncludeStatements includeStatements1, IncludeStatements includeStatements2)
		{
			// Covers two null references and the same instance before any member is touched.
			if (ReferenceEquals(includeStatements1, includeStatements2))
				return true;
			if (ReferenceEquals(includeStatements1, null) || ReferenceEquals(includeStatements2, null))
				return false;
			if (includeStatements1.Count != includeStatements2.Count)
				return false;
			// Lists are equal only when every pair at the same index is equal, so the same
			// statements in another order compare unequal.
			for (int i =0; i < includeStatements1._includes.Count; i++)
			{
				// A null slot equals only a null slot.
				if (!Equals(includeStatements1[i], includeStatements2[i]))
					return false;
			}
			return true;
		}
				
		/// <summary>Compare one include list statement object to another(Not Equal)</summary>
		/// <param name="includeStatements1">[input]: a include list object for comparison</param>
		/// <param name="includeStatements2">[input]: another include list object for comparison</param>
		public static bool operator !=(IncludeStatements includeStatements1, IncludeStatements includeStatements2)
		{
			return !(includeStatements1 == includeStatements2);
		}


		public override int GetHashCode()
		{
			// Lists that compare equal have the same count, so they share this hash code.
			return _includes.Count;
		}

		#endregion
	}
}
