using System;
using System.Runtime.InteropServices;

namespace NationalInstruments.Internal.VSCodeGeneration
{
	//=====================================================================================
	// ProjectAsynchronousCall class
	//-------------------------------------------------------------------------------------
	/// <summary>This class handles making asynchronous COM calls to the Project object.</summary>
	//=====================================================================================
	[ClassInterface(ClassInterfaceType.None)]
	public abstract class ProjectAsynchronousCall : AsynchronousCall
	{
		#region "Protected classes."

		/// <summary>This class defines the asynchronous call object for Project COM calls.</summary>
		protected abstract class ProjectAsyncCallObject : AsyncCallObject
		{
			#region "Protected data members."

			/// <summary>
			/// The project every call object of this family works on; each subclass reads it only
			/// inside Call.
			/// </summary>
			protected EnvDTE.Project _project;

			#endregion

			#region "Call methods."

			/// <summary>
			/// Each subclass runs its COM access here and keeps the result in a field that the
			/// static wrapper reads after MakeCall returns.
			/// </summary>
			public abstract override void Call();

			#endregion

			#region "Constructors."

			protected ProjectAsyncCallObject(EnvDTE.Project project)
			{
				_project = project;
			}

			#endregion
		}

		#endregion

		#region "Public static methods."

		/// <summary>Gets an object that represents the source file added to the project</summary>
		/// <param name="project">[input]: A Project object identifying the project.</param>
		/// <param name="sourceFile">[input]: The name and path of source file to add to the project.</param>
		public static EnvDTE.ProjectItem AddSource(EnvDTE.Project project,
			string sourceFile)
		{
			// The pattern is build the call object, run it through MakeCall, then read its result;
			// the result is only meaningful after MakeCall has returned.
			CallAddSource callObject = new CallAddSource(project, sourceFile);
			MakeCall(callObject.AsyncDelegate);
			return callObject.Source;
		}

		/// <summary>Gets a string that contains the project's full path and file name</summary>
		/// <param name="project">[input]: A Project object identifying the project.</param>
		public static string GetProjectFullName(EnvDTE.Project project)
		{
			CallGetProjectFullName callObject = new CallGetProjectFullName(project);
			MakeCall(callObject.AsyncDelegate);
			return callObject.FullName;
		}

		/// <summary>Gets the CodeElements collection contained in the file code model</summary>
		/// <param name="project">[input]: A Project object identifying the project.</param>
		/// <param name="projectItem">[input]: A ProjectItem object identifying the file</param>
		public static EnvDTE.CodeElements GetFileCodeModelElements(EnvDTE.Project project, EnvDTE.ProjectItem projectItem)
		{
			CallGetFileCodeModelElements callObject = new CallGetFileCodeModelElements(project, projectItem);
			MakeCall(callObject.AsyncDelegate);
			return callObject.Elements;
		}

		/// <summary>Gets a CodeElements collection containing each functional code element in the project</summary>
		/// <param name="project">[input]: A Project object identifying the project.</param>
		public static EnvDTE.CodeElements GetCodeModelElements(EnvDTE.Project project)
		{
			CallGetCodeModelElements callObject = new CallGetCodeModelElements(project);
			MakeCall(callObject.AsyncDelegate);
			return callObject.Elements;
		}

		/// <summary>Gets a ProjectItems object that is the main object that contains individual items in a project.</summary>
		/// <param name="project">[input]: A Project object identifying the project.</param>
		public static EnvDTE.ProjectItems GetProjectItems(EnvDTE.Project project)
		{
			CallGetProjectItems callObject = new CallGetProjectItems(project);
			MakeCall(callObject.AsyncDelegate);
			return callObject.ProjectItems;
		}

		/// <summary>Gets the CodeModel object of the project.</summary>
		/// <param name="project">[input]: A Project object identifying the project.</param>
		public static EnvDTE.CodeModel GetCodeModel(EnvDTE.Project project)
		{
			CallGetCodeModel callObject = new CallGetCodeModel(project);
			MakeCall(callObject.AsyncDelegate);
			return callObject.CodeModel;
		}

		#endregion

		#region "Protected classes."

		/// <summary>This class asynchronously gets a ProjectItem object that is added to the project.</summary>
		protected class CallAddSource : ProjectAsyncCallObject
		{
			#region "Private data members."

			private string _sourceFile;
			private EnvDTE.ProjectItem _source;

			#endregion

			#region "Public properties."

			/// <summary>The source that was added to the project</summary>
			public EnvDTE.ProjectItem Source
			{
				get { return _source; }
			}

			#endregion

			#region "Constructors."

			public CallAddSource(EnvDTE.Project project, string sourceFile)
				: base(project)
			{
				_sourceFile = sourceFile;
				// Starts as null so callers get null when Call never runs.
				_source = null;		// For COM +, will cause the out/put parameter to be set to NULL if this COM call does not get called.
			}

			#endregion

			#region "Call methods."

			/// <summary>The method that gets called asynchronously</summary>
			public override void Call()
			{
				// AddFromFile throws if the file is already part of the project, so callers check
				// first.
				_source = _project.ProjectItems.AddFromFile(_sourceFile);
			}

			#endregion
		}

		/// <summary>This class asynchronously gets the project's full path and file name.</summary>
		protected class CallGetProjectFullName : ProjectAsyncCallObject
		{
			#region "Private data members."

			private string _fullname;

			#endregion

			#region "Public properties."

			/// <summary>The project's full path and file name</summary>
			public string FullName
			{
				get { return _fullname; }
			}

			#endregion

			#region "Constructors."

			/// <summary>
			/// Starts empty rather than null, so a call that never ran gives "" and not null to
			/// string comparisons.
			/// </summary>
			public CallGetProjectFullName(EnvDTE.Project project)
				: base(project)
			{
				// For COM +, will cause the out/put parameter to be set to NULL if this COM call does not get called.
				_fullname = String.Empty;
			}

			#endregion

			#region "Call methods."

			/// <summary>The method that gets called asynchronously</summary>
			public override void Call()
			{
				_fullname = _project.FullName;
			}

			#endregion
		}

		/// <summary>This class asynchronously gets the file code model's code element collection.</summary>
		protected class CallGetFileCodeModelElements : ProjectAsyncCallObject
		{
			#region "Private data members."

			private EnvDTE.ProjectItem _projectItem;
			private EnvDTE.CodeElements _codeElements;

			#endregion

			#region "Public properties."

			/// <summary>The file code element collection</summary>
			public EnvDTE.CodeElements Elements
			{
				get { return _codeElements; }
			}

			#endregion

			#region "Constructors."

			public CallGetFileCodeModelElements(EnvDTE.Project project, EnvDTE.ProjectItem projectItem)
				: base(project)
			{
				_projectItem = projectItem;
				_codeElements = null;	// For COM +, will cause the out/put parameter to be set to NULL if this COM call does not get called.
			}

			#endregion

			#region "Call methods."

			/// <summary>The method that gets called asynchronously</summary>
			public override void Call()
			{
				// Throws when the item has no file code model, for example a file that is not
				// code.
				_codeElements = _projectItem.FileCodeModel.CodeElements;
			}

			#endregion
		}

		/// <summary>This class asynchronously gets the code element collection for a project.</summary>
		protected class CallGetCodeModelElements : ProjectAsyncCallObject
		{
			#region "Private data members."

			private EnvDTE.CodeElements _codeElements;

			#endregion

			#region "Public properties."

			/// <summary>The project's code model element collection</summary>
			public EnvDTE.CodeElements Elements
			{
				get { return _codeElements; }
			}

			#endregion

			#region "Constructors."

			public CallGetCodeModelElements(EnvDTE.Project project)
				: base(project)
			{
				_codeElements = null;	// For COM +, will cause the out/put parameter to be set to NULL if this COM call does not get called.
			}

			#endregion

			#region "Call methods."

			/// <summary>The method that gets called asynchronously</summary>
			public override void Call()
			{
				// Reads through CodeModel, so a project without a code model makes this call
				// throw.
				_codeElements = _project.CodeModel.CodeElements;
			}

			#endregion
		}

		/// <summary>This class asynchronously gets the ProjectItems object.</summary>
		protected class CallGetProjectItems : ProjectAsyncCallObject
		{
			#region "Private data members."

			private EnvDTE.ProjectItems _projectItems;

			#endregion

			#region "Public properties."

			/// <summary>The project items object</summary>
			public EnvDTE.ProjectItems ProjectItems
			{
				get { return _projectItems; }
			}

			#endregion

			#region "Constructors."

			public CallGetProjectItems(EnvDTE.Project project)
				: base(project)
			{
				_projectItems = null;	// For COM +, will cause the out/put parameter to be set to NULL if this COM call does not get called.
			}

			#endregion

			#region "Call methods."

			/// <summary>The method that gets called asynchronously</summary>
			public override void Call()
			{
				_projectItems = _project.ProjectItems;
			}

			#endregion
		}

		/// <summary>This class asynchronously gets the CodeModel object.</summary>
		protected class CallGetCodeModel : ProjectAsyncCallObject
		{
			#region "Private data members."

			private EnvDTE.CodeModel _codeModel;

			#endregion

			#region "Public properties."

			/// <summary>The code model object</summary>
			public EnvDTE.CodeModel CodeModel
			{
				get { return _codeModel; }
			}

			#endregion

			#region "Constructors."

			public CallGetCodeModel(EnvDTE.Project project)
				: base(project)
			{
				_codeModel = null;	// For COM +, will cause the out/put parameter to be set to NULL if this COM call does not get called.
			}

			#endregion

			#region "Call methods."

			/// <summary>The method that gets called asynchronously</summary>
			public override void Call()
			{
				_codeModel = _project.CodeModel;
			}

			#endregion
		}

		#endregion
	}
}
