/*
 * Runs DTE operations as call objects through AsynchronousCall.MakeCall. Each static method
 * captures its arguments in a call object and hands that object's AsyncDelegate to MakeCall. It
 * then returns the property that Call set. The operations cover opening a project, listing
 * projects, counting them, getting one by index, opening a file in code view, finding a project
 * item, reading the version, and removing a project.
 */
using System;
using EnvDTE;
using System.Runtime.InteropServices;

namespace NationalInstruments.Internal.VSCodeGeneration
{
	/// Class for interacting with DTE asynchronously.
	/// Providing asynchronous support allows for DTE operations
	/// to become stable and event to be hooked when making calls.
	[ClassInterface(ClassInterfaceType.None)]
	public abstract class DTEAsynchronousCall: AsynchronousCall
	{
		#region Asynchronous call objects

		// A asynchronous call object is the object used to make calls on class,
		// namely _DTE (DTE)
	
		protected abstract class DTEAsyncCallObject: AsyncCallObject
		{
			/// <summary>
			/// Shared by every DTE call object; Call implementations reach the solution and item
			/// operations through it.
			/// </summary>
			protected _DTE _dte = null;

			public abstract override void Call();

			protected DTEAsyncCallObject(_DTE dte): base()
			{
				_dte = dte;
			}
		}

		#endregion

		#region Calls
		/// <summary>
		/// Adds the project file through Solution.AddFromFile and returns the resulting Project;
		/// exclusive is passed through unchanged.
		/// </summary>
		public static Project OpenProject(
			_DTE dte,
			string projectFile,
			bool exclusive)
		{
			// create asynchronous call object
			DTEAsynchronousCall.CallOpenProject asyncObj = new DTEAsynchronousCall.CallOpenProject(
				dte,
				projectFile,
				exclusive);
				
			// make the call
			DTEAsynchronousCall.MakeCall(asyncObj.AsyncDelegate);
			
			return asyncObj.Project;
		}	
		
		/// <summary>
		/// Returns the solution's Projects collection, which GetProjectCount and GetProject take as
		/// input.
		/// </summary>
		public static Projects GetSolutionProjects(
			_DTE dte)
		{
			// create asynchronous call object
			DTEAsynchronousCall.CallGetSolutionProjects asyncObj = new DTEAsynchronousCall.CallGetSolutionProjects(
				dte);
			
			// make the call
			DTEAsynchronousCall.MakeCall(asyncObj.AsyncDelegate);

			return asyncObj.Projects;
		}	
		
		/// <summary>
		/// Opens the file in the code view kind and returns the window that shows it.
		/// </summary>
		public static Window OpenFile(
			_DTE dte,
			string filename)
		{
			// create asynchronous call object
			DTEAsynchronousCall.CallOpenFile asyncObj = new DTEAsynchronousCall.CallOpenFile(
				dte,
				filename);
			
			// make the call
			DTEAsynchronousCall.MakeCall(asyncObj.AsyncDelegate);
			
			return asyncObj.Window;
		}
        
		/// <summary>
		/// Searches the whole solution for an item matching the file name.
		/// </summary>
		public static ProjectItem FindProjectItem(
			_DTE dte,
			string filename)
		{
			// create asynchronous call object
			DTEAsynchronousCall.CallFindProjectItem asyncObj = new DTEAsynchronousCall.CallFindProjectItem(
				dte,
				filename);
			
			// make the call
			DTEAsynchronousCall.MakeCall(asyncObj.AsyncDelegate);
			
			return asyncObj.ProjectItem;
		}

		/// <summary>
		/// The count comes from the given collection; dte is only stored.
		/// </summary>
		public static int GetProjectCount(
			_DTE dte,
			Projects projects)
		{
			// create asynchronous call object
			DTEAsynchronousCall.CallGetProjectCount asyncObj = new DTEAsynchronousCall.CallGetProjectCount(
				dte,
				projects);
			
			// make the call
			DTEAsynchronousCall.MakeCall(asyncObj.AsyncDelegate);
            
			return asyncObj.Count;
		}	

		/// <summary>
		/// EnvDTE collections index from 1, so with Count n the valid indexes run 1 to n.
		/// </summary>
		public static Project GetProject(
			_DTE dte,
			Projects projects,
			int index)
		{
			// create asynchronous call object
			DTEAsynchronousCall.CallGetProject asyncObj = new DTEAsynchronousCall.CallGetProject(
				dte,
				projects,
				index);
			
			// make the call
			DTEAsynchronousCall.MakeCall(asyncObj.AsyncDelegate);
            
			return asyncObj.Project;
		}

		/// <summary>
		/// Returns the DTE's version string as reported by the environment.
		/// </summary>
		public static string GetVersion(
			_DTE dte)
		{
			// create asynchronous call object
			DTEAsynchronousCall.CallGetVersion asyncObj = new DTEAsynchronousCall.CallGetVersion(
				dte);
			
			// make the call
			DTEAsynchronousCall.MakeCall(asyncObj.AsyncDelegate);
            
			return asyncObj.Version;
		}

		/// <summary>
		/// Removes the project from the current solution; its files stay on disk.
		/// </summary>
		public static void RemoveProject(
			_DTE dte,
			Project project)
		{
			// create asynchronous call object
			DTEAsynchronousCall.CallRemoveProject asyncObj = new DTEAsynchronousCall.CallRemoveProject(
				dte,
				project);

			// make the call
			DTEAsynchronousCall.MakeCall(asyncObj.AsyncDelegate);
		}

		#endregion

		#region Asynchronous call implementations

		protected class CallOpenProject: DTEAsyncCallObject
		{
			#region Members

			private Project _project = null;
			private string _projectFile = null;
			private bool _exclusive = false;

			public Project Project
			{
				get { return _project; }
			}

			#endregion

			#region Construction

			public CallOpenProject(
				_DTE dte,
				string projectFile,
				bool exclusive): 
				base(dte)
			{
				_projectFile = projectFile;
				_exclusive = exclusive;
				_project = null;
			}

			#endregion

			public override void Call()
			{
				// Runs inside MakeCall; the returned Project is what OpenProject hands back.
				_project = _dte.Solution.AddFromFile(_projectFile, _exclusive);
			}
		}

		protected class CallGetSolutionProjects: DTEAsyncCallObject
		{
			#region Members

			private Projects _projects = null;

			public Projects Projects
			{
				get { return _projects; }
			}

			#endregion

			#region Construction

			public CallGetSolutionProjects(
				_DTE dte): 
				base(dte)
			{
				_projects = null;
			}

			#endregion

			public override void Call()
			{
				_projects = _dte.Solution.Projects;
			}
		}

		protected class CallOpenFile: DTEAsyncCallObject
		{
			#region Members

			private string _filename;
			private Window _window;

			public Window Window
			{
				get { return _window; }
			}

			#endregion

			#region Construction

			public CallOpenFile(
				_DTE dte,
				string filename): 
				base(dte)
			{
				_filename = filename;
				_window = null;
			}

			#endregion

			public override void Call()
			{
				// vsViewKindCode selects the code editor view rather than a designer.
				_window = _dte.ItemOperations.OpenFile(
					_filename,
					EnvDTE.Constants.vsViewKindCode);
			}
		}
        
		protected class CallFindProjectItem: DTEAsyncCallObject
		{
			#region Members

			private string _filename = null;
			private ProjectItem _projectItem = null;

			public ProjectItem ProjectItem
			{
				get { return _projectItem; }
			}

			#endregion

			#region Construction

			public CallFindProjectItem(
				_DTE dte,
				string filename) : base(dte)
			{
				_filename = filename;
				_projectItem = null;
			}

			#endregion

			public override void Call()
			{
				// The result is whatever Solution.FindProjectItem returns for the stored name.
				_projectItem = _dte.Solution.FindProjectItem(_filename);
			}
		}
        
		protected class CallGetProjectCount: DTEAsyncCallObject
		{
			#region Members

			private Projects _projects = null;
			private int _count;
			public int Count
			{
				get { return _count; }
			}

			#endregion

			#region Construction

			public CallGetProjectCount(
				_DTE dte,
				Projects projects) : base(dte)
			{
				_projects = projects;
				// This initial 1 is overwritten by Call with the collection's Count.
				_count = 1;
			}

			#endregion

			public override void Call()
			{
				_count = _projects.Count;
			}
		}
        
		protected class CallGetProject: DTEAsyncCallObject
		{
			#region Members

			private Projects _projects = null;
			private int _index;
			private Project _project = null;
			public Project Project
			{
				get { return _project; }
			}

			#endregion

			#region Construction

			public CallGetProject(
				_DTE dte,
				Projects projects,
				int index) : base(dte)
			{
				_projects = projects;
				_index = index;
				_project = null;
			}

			#endregion

			public override void Call()
			{
				// _index is passed straight to Item, so it follows the 1-based rule above.
				_project = _projects.Item(_index);
			}
		}

		protected class CallGetVersion: DTEAsyncCallObject
		{
			#region Members

			private string _version = null;

			public string Version
			{
				get { return _version; }
			}

			#endregion

			#region Construction

			public CallGetVersion(
				_DTE dte): 
				base(dte)
			{}

			#endregion

			public override void Call()
			{
				// Reads the version inside MakeCall, so GetVersion returns it afterwards.
				_version = _dte.Version;
			}
		}

		protected class CallRemoveProject: DTEAsyncCallObject
		{
			#region Members

			private Project _project = null;

			#endregion

			#region Construction

			public CallRemoveProject(
				_DTE dte,
				Project project):
				base(dte)
			{
				_project = project;
			}

			#endregion

			public override void Call()
			{
				// Removes the stored project from the open solution.
				_dte.Solution.Remove(_project);
			}
		}
		#endregion

		#region Construction
		protected DTEAsynchronousCall() : base() {}
		#endregion
	}
}
