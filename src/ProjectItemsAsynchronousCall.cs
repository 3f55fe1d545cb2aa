using System.Runtime.InteropServices;

namespace NationalInstruments.Internal.VSCodeGeneration
{
	//=====================================================================================
	// ProjectItemsAsynchronousCall class
	//-------------------------------------------------------------------------------------
	/// <summary>This class handles making asynchronous COM calls to the ProjectItems object.</summary>
	//=====================================================================================
	[ClassInterface(ClassInterfaceType.None)]
	public abstract class ProjectItemsAsynchronousCall : AsynchronousCall
	{
		#region "Protected classes."

		/// <summary>This class defines the asynchronous call object for ProjectItems COM calls.</summary>
		protected abstract class ProjectItemsAsyncCallObject : AsyncCallObject
		{
			#region "Protected data members."

			/// <summary>
			/// The collection every call object of this family reads; it is touched only inside
			/// Call.
			/// </summary>
			protected EnvDTE.ProjectItems _projectItems;

			#endregion

			#region "Call methods."

			public abstract override void Call();

			#endregion

			#region "Constructors."

			protected ProjectItemsAsyncCallObject(EnvDTE.ProjectItems projectItems)
			{
				_projectItems = projectItems;
			}

			#endregion
		}

		#endregion

		#region "Public static methods."

		/// <summary>Gets the number of project items in the collection</summary>
		/// <param name="projectItems">[input]: A ProjectItems object identifying the collection.</param>
		public static int GetCount(EnvDTE.ProjectItems projectItems)
		{
			CallGetCount callObject = new CallGetCount(projectItems);
			MakeCall(callObject.AsyncDelegate);
			// Count is the highest valid index, since DTE collections index from 1.
			return callObject.Count;
		}

		/// <summary>Gets the project item at the given index of the collection</summary>
		/// <param name="projectItems">[input]: A ProjectItems object identifying the collection.</param>
		/// <param name="index">[input]: The one based index of the project item.</param>
		public static EnvDTE.ProjectItem GetItem(EnvDTE.ProjectItems projectItems, int index)
		{
			CallGetItem callObject = new CallGetItem(projectItems, index);
			MakeCall(callObject.AsyncDelegate);
			return callObject.Item;
		}

		#endregion

		#region "Protected classes."

		/// <summary>This class asynchronously gets the number of project items this collection contains.</summary>
		protected class CallGetCount : ProjectItemsAsyncCallObject
		{
			#region "Private data members."

			private int _count;

			#endregion

			#region "Public properties."

			/// <summary>The number of project items found</summary>
			public int Count
			{
				get { return _count; }
			}

			#endregion

			#region "Constructors."

			public CallGetCount(EnvDTE.ProjectItems projectItems)
				: base(projectItems)
			{
				// Starts at 0, so a call that never runs makes the callers' loops run zero times.
				_count = 0;		// For COM +, will cause the out/put parameter to be set to NULL if this COM call does not get called.
			}

			#endregion

			#region "Call methods."

			/// <summary>The method that gets called asynchronously</summary>
			public override void Call()
			{
				_count = _projectItems.Count;
			}

			#endregion
		}

		/// <summary>This class asynchronously gets the project item at an index of the collection.</summary>
		protected class CallGetItem : ProjectItemsAsyncCallObject
		{
			#region "Private data members."

			private EnvDTE.ProjectItem _projectItem;
			private int _index;

			#endregion

			#region "Public properties."

			/// <summary>The project item</summary>
			public EnvDTE.ProjectItem Item
			{
				get { return _projectItem; }
			}

			#endregion

			#region "Constructors."

			public CallGetItem(EnvDTE.ProjectItems projectItems, int index)
				: base(projectItems)
			{
				_projectItem = null;		// For COM +, will cause the out/put parameter to be set to NULL if this COM call does not get called.
				_index = index;
			}

			#endregion

			#region "Call methods."

			/// <summary>The method that gets called asynchronously</summary>
			public override void Call()
			{
				// Index is one-based; 0 or a value above Count makes the COM call fail.
				_projectItem = _projectItems.Item(_index);
			}

			#endregion
		}

		#endregion
	}
}
