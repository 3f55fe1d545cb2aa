using System;
using System.Runtime.InteropServices;
using System.IO;

namespace NationalInstruments.Internal.VSCodeGeneration
{
	//=====================================================================================
	// ProjectController class
	//-------------------------------------------------------------------------------------
	/// <summary>This class handles the manipulation of user projects and their sources.</summary>
	//=====================================================================================
	[ClassInterface(ClassInterfaceType.None)]
	public class ProjectController
	{
		#region "Private data members."

		/// <summary>
		/// Automation root that every solution lookup goes through; both constructors reject null.
		/// </summary>
		private EnvDTE._DTE _dte;
		private CodeGenerator _codeGenerator;
		/// <summary>
		/// Either found in the open solution, added to it, or passed in directly; it fixes which
		/// language generator is built.
		/// </summary>
		private EnvDTE.Project _project;

		#endregion

		#region "Public properties."

		public EnvDTE.Project Project
		{
			get { return _project; }
		}

		#endregion

		#region "Constructors."

		/// <summary>Constructor.</summary>
		/// <param name="dte">[input]: EnvDTE._DTE object this project controller should run in the context of.</param>
		/// <param name="projectFile">[input]: Project file (including path) to test for existence.</param>
		/// <param name="addToSolution">[input]: If set to true and the project does not exist in the solution, 
		/// it will be added to the solution. </param>
		public ProjectController(EnvDTE._DTE dte, string projectFile, bool addToSolution)
		{
			// Validate arguments.
			if (dte == null)
				throw new VSException(VSErrorType.VSDTEIsNullError);

			// Save input.
			_dte = dte;

			// Set the object reference representing the project to match the desired one.
			_project = this.GetProject(projectFile, addToSolution);


			// According to the language of the project, create the correct code generator
			CreateCodeGenerator(_project);
		}

		/// <summary>
		/// Takes a project the caller already holds, with no check that it belongs to the solution;
		/// the language still comes from its file name on disk.
		/// </summary>
		public ProjectController(EnvDTE._DTE dte, EnvDTE.Project project)
		{
			// Validate arguments.
			if (dte == null)
				throw new VSException(VSErrorType.VSDTEIsNullError);

			// Save input.
			_dte = dte;
			_project = project;

			// According to the language of the project, create the correct code generator
			CreateCodeGenerator(project);
		}
		#endregion

		#region "Public methods."
		/// <summary>Method to assist with file inquiry.</summary>
		/// <param name="fileName">[input]: File name (including path) to test for existence.</param>
		/// <returns>Boolean value that is true if the file does exist, false otherwise.</returns>
		static public bool DoesFileExist(string fileName)
		{
			// We use an exception here to return the boolean if the path is not valid, since we don't want an exception
			// to be presented to the user and force them to test file existence every time they pass in a path they're unsure about.
			try
			{
				// FileInfo throws ArgumentException for an empty or malformed path,
				// NotSupportedException for a path of an unsupported format and PathTooLongException
				// for a path that is too long; these are reported as not existing, while other
				// exceptions still propagate.
				FileInfo fileInfo = new FileInfo(fileName);
				return fileInfo.Exists;
			}
			catch (ArgumentException)
			{
			}
			catch (NotSupportedException)
			{
			}
			catch (PathTooLongException)
			{
			}
			return false;
		}

		/// <summary>Inserts a function into the source and/or project, based on the settings passed in the insertOption parameter.</summary>
		/// <param name="function">[input]: FunctionDescriptor object containing the specification for the function being inserted.</param>
		/// <param name="source">[input]: ProjectItem object containing the project item that the function will be inserted.</param>
		/// <param name="insertOption">[input]: InsertFunctionOption value containing the action the controller should perform once the
		/// source is opened and the intended function is located.  Passing it InsertNewSource will cause the function to be inserted via the
		/// function generator, InsertAndOverwriteExistingSource will cause the function to be inserted via the function generator and overwrite
		/// the current one, RenameNewFunction will cause the function to be inserted via the function generator with the new function name in
		/// the newFunctionName parameter, and UseExistingSource assumes the client already knows the function exists and has validated it's prototype.</param>
		/// <param name="newFunctionName">[input]: String value indicating the new function name to use if RenameNewFunction is passed in insertOption.</param>
		public virtual void InsertFunction(FunctionDescriptor function, EnvDTE.ProjectItem source, InsertFunctionOption insertOption, string newFunctionName)
		{
			// The file is opened first because the generator edits it through its editor window.
			EnvDTE.Window window = OpenSourceFile(source);

			this._codeGenerator.Insert(_project, function, window, insertOption, newFunctionName);
		}

		/// <summary>Finds a specific function, and positions the cursor at the start of it </summary>
		/// <param name="function">[input]: FunctionDescriptor object containing the specification for the function.</param>
		/// <param name="source">[input]: ProjectItem object containing the project item that the function will be inserted.</param>
		public void GoToFunction(FunctionDescriptor function, EnvDTE.ProjectItem source)
		{
			EnvDTE.Window window = OpenSourceFile(source);

			this._codeGenerator.GoToFunction(_project, window, function);
		}
		
		/// <summary>Method to assist with determining if the controller's project is already open and loaded in Visual Studio.</summary>
		/// <param name="project">[output]: A project with the same _ProjectFullName as the controller's one if one can be found, null otherwise.</param>
		/// <returns>Boolean value that is true if the project could be found in the solution by matching the _ProjectFullName, false otherwise.</returns>
		public bool DoesProjectExistInSolution(out EnvDTE.Project project)
		{
			project = null;
			// Matching is by full path, not object identity, so a different Project object for the
			// same file on disk is still found.
			string targetProjectFile = ProjectAsynchronousCall.GetProjectFullName(_project);

			// step through the dte solution's projects to find the desired one
			EnvDTE.Projects projects = DTEAsynchronousCall.GetSolutionProjects(_dte);
			// DTE collections are one-based, so the loop runs from 1 through count inclusive.
			long count = DTEAsynchronousCall.GetProjectCount(_dte, projects);
			// Visual studio uses one based indexing for collections...
			for (int index = 1; index <= count; index++)
			{
				// A project whose name or path cannot be read is skipped rather than ending the
				// search.
				try
				{
					EnvDTE.Project currentProject = DTEAsynchronousCall.GetProject(_dte, projects, index);
					// Not every _Project corresponds to a file on disk (such as the VC++ registration project added on install)
					string projectFullName = ProjectAsynchronousCall.GetProjectFullName(currentProject);
					if (string.Equals(projectFullName, targetProjectFile, StringComparison.OrdinalIgnoreCase))
					{
						project = currentProject;
						return true;
					}
				}
				catch (Exception)
				{
				}
			}

			return false;
		}

		/// <summary>Method to assist with determining if a project item is present in the project.</summary>
		/// <param name="sourceFile">[input]: A string value containing the name of the source file to search for.</param>
		/// <param name="source">[output]: A reference to a ProjectItem object if one is found.</param>
		/// <returns>Boolean value that is true if the source has been found in the project, false otherwise.</returns>
		public bool DoesSourceExistInProject(string sourceFile, out EnvDTE.ProjectItem source)
		{
			// initialize the return vectors.
			source = null;

			// The file must exist on disk even to search for it; a missing file throws instead of
			// returning false.
			if (!DoesFileExist(sourceFile))
				throw new VSException(VSErrorType.VSSourceNotFoundError, sourceFile);

			// See if the project item exists anywhere in the solution
			source = DTEAsynchronousCall.FindProjectItem(_dte, sourceFile);
			// FindProjectItem searches the whole solution, so a hit may belong to another project
			// and is checked below.
			if (source == null)
				return false;

			// make sure the project item is present in the current project
			// check if the item is at the top level of the project
            if (source.ContainingProject == _project)
                return true;

			// look for the item in the folders contained in the project
			EnvDTE.ProjectItems projectItems = ProjectAsynchronousCall.GetProjectItems(_project);
			// The first hit may be in another project, so the current project's folders are
			// searched recursively for an item with the same path.
			source = DoesSourceExistInProjectItems(projectItems, sourceFile);
			if (source == null)
				return false;

			return true;
		}

		/// <summary>Adds a project into the current solution.</summary>
		/// <param name="projectFile">[input]: A string value containing the name of the project file to add.</param>
		/// <returns>Reference to Project object added.</returns>
		/// <remarks>IMPORTANT: This method does not (and should not) check if the project already exists in the solution.  This code 
		/// functions under the assumption that the operation of adding a project to the solution has not been previously performed.  If
		/// the project is already open, this method will attempt to open another copy, prompting the user to resolve the conflict.  To
		/// avoid this behavior, all users of this method are responsible for checking if the project already exists in the solution prior
		/// to adding it, and substituting the current instance found for the one returned by this method.</remarks>
		public EnvDTE.Project AddProjectToSolution(string projectFile)
		{
			EnvDTE.Project project = null;
			try
			{
				// Passing false to OpenProject, the flag to close the current solution, keeps the
				// solution open so the project is added to it.
				project = DTEAsynchronousCall.OpenProject(_dte, projectFile, false);
			}
			catch (Exception)
			{
				// Any failure is rethrown as one VSException naming the project file, and the
				// original exception is dropped.
				throw new VSException(VSErrorType.VSCouldNotAddProjectError, projectFile);
			}
			return project;
		}

		/// <summary>Adds a source file to the project.</summary>
		/// <param name="sourceFile">[input]: String value containing the name of the source file to be added.</param>
		/// <returns>ProjectItem object (or COM object in the case of unmanaged C++) refering to the source that is added.</returns>
		/// <remarks>IMPORTANT: This method does not (and should not) check if the source already exists in the project.  This code 
		/// functions under the assumption that the operation of adding a source to the project has not been previously performed.  If
		/// the source is already added, this method will throw an exception.  To avoid this behavior, all users of this method are responsible
		/// for checking if the source already exists in the project prior to adding it, and substituting the current instance found instead of 
		/// the one returned by this method.</remarks>
		public EnvDTE.ProjectItem AddSourceToProject(string sourceFile)
		{
			EnvDTE.ProjectItem source = null;

			if (!DoesFileExist(sourceFile))
				throw new VSException(VSErrorType.VSSourceNotFoundError, sourceFile);

			try
			{
				// Adds at the project's top level; an already added file makes this throw, and
				// that is rethrown below.
				source = ProjectAsynchronousCall.AddSource(_project, sourceFile);
			}
			catch (Exception)
			{
				throw new VSException(VSErrorType.VSCouldNotAddSourceError, sourceFile);
			}
			return source;
		}

		public bool DoesFunctionExist(FunctionDescriptor function, bool checkReturnType, bool cSharpDistinguishOutAndRef, out EnvDTE.ProjectItem actualSource)
		{
			return this._codeGenerator.DoesFunctionExist(_project, function, checkReturnType, cSharpDistinguishOutAndRef, out actualSource);
		}

		public string GenerateNewFunctionName(FunctionDescriptor function)
		{
			// The two fixed flags are passed through unchanged; what they select is decided inside
			// the generator.
			return this._codeGenerator.GenerateNewFunctionName(_project, function, false, true);
		}
		#endregion

		#region "Protected methods"

		/// <summary>Method to retrieve the project. If the project does not exist in the solution then it finds or creates
		/// the newly added project. </summary>
		/// <param name="projectFile">[input]: Reference to project we want to retrieve or find.</param>
		/// <param name="addToSolution">[input]: true if we want to add a project to the solution if it did not alreay exist.</param>
		protected EnvDTE.Project GetProject(string projectFile, bool addToSolution)
		{
			// Fails fast for a file missing on disk, before any solution lookup.
			if (!ProjectController.DoesFileExist(projectFile))
				throw new VSException(VSErrorType.VSProjectNotFoundError, projectFile);

			// step through the dte solution's projects to find the desired one
			EnvDTE.Projects projects = DTEAsynchronousCall.GetSolutionProjects(_dte);
			long count = DTEAsynchronousCall.GetProjectCount(_dte, projects);
			// Visual studio uses one based indexing for collections...
			for (int index = 1; index <= count; index++)
			{
				try
				{
					EnvDTE.Project currentProject = DTEAsynchronousCall.GetProject(_dte, projects, index);
					// Not every _Project corresponds to a file on disk (such as the VC++ registration project added on install)
					string projectFullName = ProjectAsynchronousCall.GetProjectFullName(currentProject);
					// Path comparison ignores case, which fits Windows paths.
					if (string.Equals(projectFullName, projectFile, StringComparison.OrdinalIgnoreCase))
						return currentProject;
				}
				catch (Exception)
				{
				}
			}
			// If we haven't found our project we must add it to the solution
			if(!addToSolution)
				throw new VSException(VSErrorType.VSProjectNotFoundError, projectFile);
			// Only reached after the full search failed, which is the precondition
			// AddProjectToSolution relies on to avoid opening a second copy.
			return this.AddProjectToSolution(projectFile);
		}

		/// <summary>Routine for creating the code generator, used to abstract the language specific behavior</summary>
		/// <param name="project">[input]: A project to create the appropriate code generator for.</param>
		protected void CreateCodeGenerator(EnvDTE.Project project)
		{
			// The language is taken from the project's file name, so the project must have a path
			// on disk.
			string fullName = ProjectAsynchronousCall.GetProjectFullName(project);
			CreateCodeGenerator(fullName);
		}

		/// <summary>Routine for creating the code generator, used to abstract the language specific behavior</summary>
		/// <param name="projectFile">[input]: A project file determining which programming language to use.</param>
		protected void CreateCodeGenerator(string projectFile)
		{
			// A project that is not on disk throws here, even when its extension would name a
			// known language.
			if (!DoesFileExist(projectFile))
				throw new VSException(VSErrorType.VSProjectNotFoundError, projectFile);

			FunctionLanguage language = Languages.GetProjectLanguage(projectFile);

			// Only C#, C++ and Visual Basic projects get a generator; any other extension throws,
			// so a built controller always has one.
			if (language == FunctionLanguage.LanguageCSharp)
				this._codeGenerator = new CSCodeGenerator(_dte);
			else if(language == FunctionLanguage.LanguageVC)
				this._codeGenerator = new VCCodeGenerator(_dte);
			else if(language == FunctionLanguage.LanguageVB)
				this._codeGenerator = new VBCodeGenerator(_dte);
			else
				throw new VSException(VSErrorType.VSInvalidProjectLanguageError, projectFile);
		}

		/// <summary>Method to assist with recursively determining if a project item is present in a set of project items.</summary>
		/// <param name="projectItems">[input]: A recently extracted set of project items or sub-projects to test for the presence of the source.</param>
		/// <param name="sourceFile">[input]: A string value containing the name of the source file to search for.</param>
		/// <returns>Reference to a ProjectItem object if one is found, an otherwise a null reference will be returned.</returns>
		protected EnvDTE.ProjectItem DoesSourceExistInProjectItems(EnvDTE.ProjectItems projectItems,
			string sourceFile)
		{
			EnvDTE.ProjectItem foundItem = null;

			if (!DoesFileExist(sourceFile))
				throw new VSException(VSErrorType.VSSourceNotFoundError, sourceFile);

			// Check each project item, and see if it's at least tangentially targeted at our source file
			long count = ProjectItemsAsynchronousCall.GetCount(projectItems);
			// Stops as soon as a match is found in this level or in a sub-level.
			for (int index = 1; index <= count && foundItem == null; index++)
			{
				try
				{
					EnvDTE.ProjectItem currentProjectItem = ProjectItemsAsynchronousCall.GetItem(projectItems, index);
					// Index 1 is the item's first file name, its full path; comparing it ignores
					// case.
					string currentProjectItemFile = ProjectItemAsynchronousCall.GetFileName(currentProjectItem, 1);
					if (String.Equals(currentProjectItemFile, sourceFile, StringComparison.OrdinalIgnoreCase))
						return currentProjectItem;

					// Determine if this project item file is in fact a project that can be recursed
					EnvDTE.ProjectItems currentSubItems = ProjectItemAsynchronousCall.GetProjectItems(currentProjectItem);
					// Only items with children are searched, which covers folders and nested
					// sub-projects alike.
					if (ProjectItemsAsynchronousCall.GetCount(currentSubItems) > 0)
					{
						// Recursively check the sub item's project items for the source file
						foundItem = DoesSourceExistInProjectItems(currentSubItems, sourceFile);
						if (foundItem != null)
							return foundItem;
					}
				}
				catch (Exception)
				{
				}
			}
			return foundItem;
		}

		/// <summary>Routine for opening sources in VS using the ProjectController from other objects that need to open sources after they are already added.</summary>
		/// <param name="source">[input]: A project item to be opened in VS through DTE automation.</param>
		/// <returns>The window the source is opened in.</returns>
		protected EnvDTE.Window OpenSourceFile(EnvDTE.ProjectItem source)
		{
			// Open this project item in the editor
			string fileName = source.get_FileNames(1);
			// Uses the item's first file name; opening a file already open gives its existing
			// window.
			return DTEAsynchronousCall.OpenFile(_dte, fileName);
		}
		#endregion
	}
}
