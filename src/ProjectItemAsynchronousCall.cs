using System;
using System.Runtime.InteropServices;

namespace NationalInstruments.Internal.VSCodeGeneration
{
	//=====================================================================================
	// ProjectItemAsynchronousCall class
	//-------------------------------------------------------------------------------------
	/// <summary>This class handles making asynchronous COM calls to the ProjectItem object.</summary>
	//=====================================================================================
	[ClassInterface(ClassInterfaceType.None)]
	public abstract class ProjectItemAsynchronousCall : AsynchronousCall
	{
		#region "Protected classes."

		/// <summary>This class defines the asynchronous call object for ProjectItem COM calls.</summary>
		protected abstract class ProjectItemAsyncCallObject : AsyncCallObject
		{
			#region "Protected data members."

			/// <summary>
			/// The project item every call object of this family acts on; it is read only inside
			/// Call.
			/// </summary>
			protected EnvDTE.ProjectItem _projectItem;

			#endregion

			#region "Call methods."

			public abstract override void Call();

			#endregion

			#region "Constructors."

			/// <summary> constructor </summary>
			protected ProjectItemAsyncCallObject(EnvDTE.ProjectItem projectItem)
			{
				_projectItem = projectItem;
			}

			#endregion
		}

		#endregion

		#region "Public static methods."

		/// <summary>Gets the total number of parts of the project item file</summary>
		/// <param name="projectItem">[input]: A ProjectItem object identifying the project item.</param>
		public static int GetFileCount(EnvDTE.ProjectItem projectItem)
		{
			CallGetFileCount callObject = new CallGetFileCount(projectItem);
			MakeCall(callObject.AsyncDelegate);
			return callObject.FileCount;
		}

		/// <summary>Gets a string that is the file name or path for the specified part of the project item</summary>
		/// <param name="projectItem">[input]: A ProjectItem object identifying the project item.</param>
		/// <param name="index">[input]: The index identifying the file name</param>
		public static string GetFileName(EnvDTE.ProjectItem projectItem, int index)
		{
			CallGetFileName callObject = new CallGetFileName(projectItem, index);
			MakeCall(callObject.AsyncDelegate);
			return callObject.FileName;
		}

		/// <summary>Gets an instance of the object for locating ProjectItem objects</summary>
		/// <param name="projectItem">[input]: A ProjectItem object identifying the project item.</param>
		public static EnvDTE.ProjectItems GetProjectItems(EnvDTE.ProjectItem projectItem)
		{
			CallGetProjectItems callObject = new CallGetProjectItems(projectItem);
			MakeCall(callObject.AsyncDelegate);
			return callObject.ProjectItems;
		}

		/// <summary>Gets the TextDocument object for the project item</summary>
		/// <param name="projectItem">[input]: A ProjectItem object identifying the project item.</param>
		public static EnvDTE.TextDocument GetTextDocument(EnvDTE.ProjectItem projectItem)
		{
			CallGetTextDocument callObject = new CallGetTextDocument(projectItem);
			MakeCall(callObject.AsyncDelegate);
			return callObject.TextDocument;
		}

		#endregion

		#region "Protected classes."

		/// <summary>This class asynchronously gets the number of files for a project item.</summary>
		protected class CallGetFileCount : ProjectItemAsyncCallObject
		{
			#region "Private data members."

			private int _fileCount;

			#endregion

			#region "Public properties."

			/// <summary>The file count</summary>
			public int FileCount
			{
				get { return _fileCount; }
			}

			#endregion

			#region "Constructors."

			public CallGetFileCount(EnvDTE.ProjectItem projectItem)
				: base(projectItem)
			{
				// Starts at 0, so a call that never runs reports no files.
				_fileCount = 0;		// For COM +, will cause the out/put parameter to be set to NULL if this COM call does not get called.
			}

			#endregion

			#region "Call methods."

			/// <summary>The method that gets called asynchronously</summary>
			public override void Call()
			{
				_fileCount = _projectItem.FileCount;
			}

			#endregion
		}

		/// <summary>This class asynchronously gets a file associated with a project item.</summary>
		protected class CallGetFileName : ProjectItemAsyncCallObject
		{
			#region "Private data members."

			private string _fileName;
			private int _index;

			#endregion

			#region "Public properties."

			/// <summary>The file name</summary>
			public string FileName
			{
				get { return _fileName; }
			}

			#endregion

			#region "Constructors."

			public CallGetFileName(EnvDTE.ProjectItem projectItem, int index)
				: base(projectItem)
			{
				// Starts empty, so a call that never runs gives "" rather than null.
				_fileName = string.Empty;		// For COM +, will cause the out/put parameter to be set to NULL if this COM call does not get called.
				_index = index;
			}

			#endregion

			#region "Call methods."

			/// <summary>The method that gets called asynchronously</summary>
			public override void Call()
			{
				// FileNames takes a short, so the index is narrowed here; DTE indexes these names
				// from 1.
				_fileName = _projectItem.get_FileNames((short)_index);
			}

			#endregion
		}

		/// <summary>This class asynchronously gets the ProjectItems object.</summary>
		protected class CallGetProjectItems : ProjectItemAsyncCallObject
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

			public CallGetProjectItems(EnvDTE.ProjectItem projectItem)
				: base(projectItem)
			{
				_projectItems = null;	// For COM +, will cause the out/put parameter to be set to NULL if this COM call does not get called.
			}

			#endregion

			#region "Call methods."

			/// <summary>The method that gets called asynchronously</summary>
			public override void Call()
			{
				// Folders and nested projects return a collection with items; plain files give an
				// empty one.
				_projectItems = _projectItem.ProjectItems;
			}

			#endregion
		}

		/// <summary>This class asynchronously gets the TextDocument for the project item</summary>
		protected class CallGetTextDocument : ProjectItemAsyncCallObject
		{
			#region "Private data members."

			private EnvDTE.TextDocument _textDocument;

			#endregion

			#region "Public properties."

			/// <summary>The text document object</summary>
			public EnvDTE.TextDocument TextDocument
			{
				get { return _textDocument;}
			}

			#endregion

			#region "Constructors."

			/// <summary>
			/// The text document starts as null and stays null if Call never runs or the cast
			/// fails.
			/// </summary>
			public CallGetTextDocument(EnvDTE.ProjectItem projectItem)
				: base(projectItem)
			{
			}

			#endregion

			#region "Call methods."

			/// <summary>The method that gets called asynchronously</summary>
			public override void Call()
			{
				// If the document is not open, this may return NULL.
				EnvDTE.Document document = _projectItem.Document;
				// We're trying to modify the document, so it has to be open.
				if (document == null)
					throw new VSException(VSErrorType.VSCouldNotEditFileError, _projectItem.get_FileNames(1));

				// Get the source file document
				_textDocument = document.Object(StringConstants.DTETextDocument) as EnvDTE.TextDocument;
			}
			#endregion
		}
		#endregion
	}
}
