/*
 * Gives COM callers one entry point for Visual Studio code generation. Its project and template
 * methods take the DTE automation object and pass the work to a new TemplateReader,
 * ProjectController or WizardLauncher built for that call, so no project state is kept between
 * calls. Most of them wrap the call in DebugStartMethod and DebugStopMethod, which time it when
 * _debug is set. Project lookups turn chosen VSException codes into boolean or flag results.
 * Adding a project can fall back to opening it through the IVsSolution service that GetService
 * obtains, and that fallback puts the main window's visibility back afterwards.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;

namespace NationalInstruments.Internal.VSCodeGeneration
{
    #region package

    /// <summary>
    /// The fixed GUID and the AutoDual class interface give COM clients a stable class identity and
    /// a generated dual interface over the public methods. Apart from _debug the object holds no
    /// state, so one instance can serve any number of calls.
    /// </summary>
    [Guid("E7B224B2-781E-449f-9AB8-9A47C7E2669B")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class CodeGenImpl
    {
        // instead of making these constants, this allows another developer to
        // change the values at runtime.
        private bool _debug;

        /// <summary>
        /// Captures the leading major and minor numbers of a version string, so 16.0 gives 16 in
        /// group 1 and 0 in group 2.
        /// </summary>
        private const string _dteVersionRegex = @"^([0-9]+)\.([0-9]+)";

        public CodeGenImpl()
        {
            _debug = false;
        }

        public TemplateDescriptor ReadCodeTemplate(EnvDTE._DTE dte, string templatePath, string tempProjectsDir)
        {
            const string methodName = "ReadCodeTemplate";
            // The start time is taken before the reader is built, so a measured span covers both
            // construction and reading.
            DateTime start = DebugStartMethod(methodName);
            TemplateReader templateReader = new TemplateReader(dte, tempProjectsDir);
            TemplateDescriptor template = templateReader.ReadCodeTemplate(templatePath);
            DebugStopMethod(methodName, start);
            return template;
        }

        public void InsertFunction(EnvDTE._DTE dte, FunctionDescriptor function, EnvDTE.Project project, EnvDTE.ProjectItem source, InsertFunctionOption insertOption, string newFunctionName)
        {
            const string methodName = "InsertFunction";
            DateTime start = DebugStartMethod(methodName);
            ProjectController projectController = new ProjectController(dte, project);
            projectController.InsertFunction(function, source, insertOption, newFunctionName);
            DebugStopMethod(methodName, start);
        }
        public void GoToFunction(EnvDTE._DTE dte, FunctionDescriptor function, EnvDTE.Project project, EnvDTE.ProjectItem source)
        {
            const string methodName = "GoToFunction";
            DateTime start = DebugStartMethod(methodName);
            ProjectController projectController = new ProjectController(dte, project);
            projectController.GoToFunction(function, source);
            DebugStopMethod(methodName, start);
        }
        public bool DoesFunctionExist(EnvDTE._DTE dte, EnvDTE.Project project, FunctionDescriptor function, out EnvDTE.ProjectItem actualSource)
        {
            const string methodName = "DoesFunctionExist";
            DateTime start = DebugStartMethod(methodName);
            ProjectController projectController = new ProjectController(dte, project);
            bool exists = projectController.DoesFunctionExist(function, false, true, out actualSource);
            DebugStopMethod(methodName, start);
            return exists;
        }

        public string GenerateNewFunctionName(EnvDTE._DTE dte, EnvDTE.Project project, FunctionDescriptor function)
        {
            const string methodName = "GenerateNewFunctionName";
            DateTime start = DebugStartMethod(methodName);
            ProjectController projectController = new ProjectController(dte, project);
            string newName = projectController.GenerateNewFunctionName(function);
            DebugStopMethod(methodName, start);
            return newName;
        }

        public void LaunchNewProjectWizard(EnvDTE._DTE dte)
        {
            // Unlike the other wrappers, this call is not timed.
            WizardLauncher wizardLauncher = new WizardLauncher(dte);
            wizardLauncher.Launch();
        }

        public bool DoesProjectExistInSolution(EnvDTE._DTE dte, string projectFile, out EnvDTE.Project project)
        {
            const string methodName = "DoesProjectExistInSolution";
            DateTime start = DebugStartMethod(methodName);
            // Assigned before the try so that the out parameter has a value on the not-found
            // return as well.
            project = null;
            ProjectController projectController = null;
            try
            {
                // Whether the project was found shows only in whether construction succeeds; a
                // failure arrives as a VSException.
                projectController = new ProjectController(dte, projectFile, false);
            }
            catch (VSException ex)
            {
                DebugStopMethod(methodName, start);
                // Only VSProjectNotFoundError becomes false. Other VSException codes are rethrown,
                // and exceptions of other types pass straight through without reaching
                // DebugStopMethod.
                if (ex.ErrorCode == VSErrorType.VSProjectNotFoundError)
                {
                    return false;
                }
                else
                {
                    throw ex;
                }
            }
            // Read only after construction succeeded, so project stays null on every false return.
            project = projectController.Project;
            DebugStopMethod(methodName, start);
            return true;
        }

        public void CheckDTEProjects(EnvDTE._DTE dte, string projectFile, out bool emptyDTE, out bool projectDTE, ref EnvDTE.Project project)
        {
            const string methodName = "CheckDTEProjects";
            DateTime start = DebugStartMethod(methodName);
            ProjectController projectController = null;
            emptyDTE = false;
            projectDTE = false;
            // An empty solution FullName counts as no open solution. Both flags start false and
            // only one branch can set either of them. A caller that passes a non-null project
            // while a solution is open gets false for both flags and its project back unchanged.
            if (dte.Solution.FullName == string.Empty)
            {
                emptyDTE = true;
            }
            else if (project == null)
            {
                try
                {
                    projectController = new ProjectController(dte, projectFile, false);
                }
                catch (VSException)
                {
                    // Any VSException here, whatever its code, ends the check with projectDTE
                    // false and project still null.
                    DebugStopMethod(methodName, start);
                    return;
                }
                catch (Exception ex)
                {
                    DebugStopMethod(methodName, start);
                    throw ex;
                }
                project = projectController.Project;
                projectDTE = true;
            }
            DebugStopMethod(methodName, start);
        }
        public EnvDTE.Project AddProjectToSolution(EnvDTE._DTE dte, string projectFile)
        {
            const string methodName = "AddProjectToSolution";
            DateTime start = DebugStartMethod(methodName);
            EnvDTE.Project proj = null;
            try
            {
                ProjectController projectController = new ProjectController(dte, projectFile, true);
                proj = projectController.Project;
            }
            catch (VSException ex)
            {
                // Only the could-not-add code triggers the retry through
                // OpenProjectFromPreviousVersion. If that retry fails, a new VSException naming
                // the file replaces the original one.
                if (ex.ErrorCode == VSErrorType.VSCouldNotAddProjectError)
                {
                    if (!OpenProjectFromPreviousVersion(dte, projectFile))
                        throw new VSException(VSErrorType.VSCouldNotAddProjectError, projectFile);
                }
                // This also runs after any other VSException and after a successful retry. It
                // finds the project already in the solution; when the file is not found there, the
                // VSException goes on to the caller.
                EnvDTE.ProjectItem projectItem = dte.Solution.FindProjectItem(projectFile);
                if (projectItem == null)
                    throw;
                proj = projectItem.SubProject;
            }
            DebugStopMethod(methodName, start);
            return proj;
        }
        public bool DoesSourceExistInProject(EnvDTE._DTE dte, EnvDTE.Project project, string sourceFile, out EnvDTE.ProjectItem source)
        {
            const string methodName = "DoesSourceExistInProject";
            DateTime start = DebugStartMethod(methodName);
            ProjectController projectController = new ProjectController(dte, project);
            bool exists = projectController.DoesSourceExistInProject(sourceFile, out source);
            DebugStopMethod(methodName, start);
            return exists;
        }
        public EnvDTE.ProjectItem AddSourceToProject(EnvDTE._DTE dte, EnvDTE.Project project, string sourceFile)
        {
            const string methodName = "AddSourceToProject";
            DateTime start = DebugStartMethod(methodName);
            ProjectController projectController = new ProjectController(dte, project);
            EnvDTE.ProjectItem source = projectController.AddSourceToProject(sourceFile);
            DebugStopMethod(methodName, start);
            return source;
        }
        public void ForceGarbageCollection()
        {
            // Calling GC.Collect() twice by design to free up connections and objects
            // see http://support.microsoft.com/kb/821529/en-us
            // Seems like a dominoe effect where freeing up one item frees up another and so on and so forth.  Its documented as a corner case.
            GC.Collect();
            // Waiting for finalizers between the two collections lets the second pass reclaim
            // objects that the finalizers released.
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
        private DateTime DebugStartMethod(string methodName)
        {
            // Captures the wall-clock start time that DebugStopMethod subtracts from its own
            // DateTime.Now.
            return DateTime.Now;
        }
        private void DebugStopMethod(string methodName, DateTime startTime)
        {
            // The elapsed span is computed only while _debug is true.
            if (_debug)
            {
                DateTime stop = DateTime.Now;
                TimeSpan span = stop - startTime;
            }
        }

        public bool OpenSolutionFromPreviousVersion(EnvDTE._DTE dte, string solutionFile)
        {
            bool? windowVisible = null;
            try
            {
                // The window is made visible because opening or upgrading a project can show
                // dialogs that need a visible owner. The earlier state is restored afterwards,
                // after a failure too.
                windowVisible = dte.MainWindow.Visible;
                dte.MainWindow.Visible = true;
                IVsSolution solution = GetService(dte, typeof(IVsSolution)) as IVsSolution;
                // Success means a return of 0 (S_OK). Any exception gives false, including the one
                // raised when the service lookup fails and solution is null.
                int hr = solution.OpenSolutionFile(0, solutionFile);
                return hr == 0;
            }
            catch (System.Exception)
            {
                return false;
            }
            finally
            {
                if (windowVisible.HasValue)
                    dte.MainWindow.Visible = windowVisible.Value;
            }
        }
        public bool OpenProjectFromPreviousVersion(EnvDTE._DTE dte, string projectFile)
        {
            bool? windowVisible = null;
            try
            {
                windowVisible = dte.MainWindow.Visible;
                dte.MainWindow.Visible = true;
                IVsSolution solution = GetService(dte, typeof(IVsSolution)) as IVsSolution;
                Guid empty = Guid.Empty;
                Guid id = Guid.NewGuid();
                IntPtr pUnk;
                // CPF_OPENFILE opens the existing project file at projectFile instead of creating
                // a project; the location and name arguments are passed empty.
                int hr = solution.CreateProject(ref empty, projectFile, string.Empty, string.Empty,
                  (uint)__VSCREATEPROJFLAGS.CPF_OPENFILE, ref id, out pUnk);
                if (hr == 0 && pUnk != IntPtr.Zero)
                {
                    // The raw pointer returned by CreateProject carries its own reference. It is
                    // wrapped and then released at once, and the wrapper is not kept.
                    Marshal.GetObjectForIUnknown(pUnk);
                    Marshal.Release(pUnk);
                }
                // Success is judged by hr alone, so S_OK with a null project pointer still returns
                // true.
                return hr == 0;
            }
            catch (System.Exception)
            {
                return false;
            }
            finally
            {
                if (windowVisible.HasValue)
                    dte.MainWindow.Visible = windowVisible.Value;
            }
        }
        #endregion

        #region private operations
        private object GetService(Object serviceProvider, Type type)
        {
            Guid SIDGuid = type.GUID;
            // The service GUID is also used as the interface ID, so the service is requested
            // through the interface that the given type describes.
            Guid IIDGuid = type.GUID;
            IntPtr service;
            int hr = (serviceProvider as Microsoft.VisualStudio.OLE.Interop.IServiceProvider).QueryService(ref SIDGuid, ref IIDGuid, out service);
            object s = null;
            // On a failed HRESULT or a null pointer the method returns null. On success the raw
            // pointer is wrapped as a runtime callable wrapper and its own reference is released.
            if (hr == 0 && service != IntPtr.Zero)
            {
                s = Marshal.GetObjectForIUnknown(service);
                Marshal.Release(service);
            }
            return s;
        }
        #endregion
    }
}
