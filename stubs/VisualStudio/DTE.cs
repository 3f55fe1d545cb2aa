// Stand-in of Visual Studio, not Visual Studio: the automation root (DTE), its ItemOperations and the
// windows of opened files. It holds the loaded files, so that every object of one file shares its text.
using System;
using System.Collections.Generic;
using System.IO;

namespace VisualStudioStandIn
{
    public class DTE : AutomationObject
    {
        private readonly Dictionary<string, TextBuffer> _buffers = new Dictionary<string, TextBuffer>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Window> _windows = new Dictionary<string, Window>(StringComparer.OrdinalIgnoreCase);
        private readonly Solution _solution;
        private readonly ItemOperations _itemOperations;

        private DTE(string solutionFile)
        {
            _solution = new Solution(this, solutionFile);
            _itemOperations = new ItemOperations(this);
        }

        /// <summary>Starts the stand-in with the solution of the .sln file, or with none when it is null.</summary>
        public static EnvDTE._DTE Start(string solutionFile)
        {
            return (EnvDTE._DTE)new DTE(solutionFile).Proxy;
        }

        protected override Type InterfaceType
        {
            get { return typeof(EnvDTE._DTE); }
        }

        public string Version
        {
            get { return "17.0"; }
        }

        public Solution Solution
        {
            get { return _solution; }
        }

        public ItemOperations ItemOperations
        {
            get { return _itemOperations; }
        }

        /// <summary>Runs a command: there is no user interface here, so it prints what it was asked to run.</summary>
        public void ExecuteCommand(string commandName, string commandArgs)
        {
            Console.WriteLine("Visual Studio runs the command " + (commandName + " " + commandArgs).Trim());
        }

        /// <summary>The text of a file, loaded once.</summary>
        internal TextBuffer GetBuffer(string path)
        {
            path = Path.GetFullPath(path);
            TextBuffer buffer;
            if (!_buffers.TryGetValue(path, out buffer))
            {
                buffer = new TextBuffer(path);
                _buffers.Add(path, buffer);
            }
            return buffer;
        }

        /// <summary>The document of a file opened in an editor window, or null.</summary>
        internal Document GetOpenDocument(string path)
        {
            Window window;
            return _windows.TryGetValue(Path.GetFullPath(path), out window) ? window.Document : null;
        }

        internal Window OpenFile(string path)
        {
            path = Path.GetFullPath(path);
            if (!File.Exists(path))
                throw Failure("The file " + path + " does not exist");
            Window window;
            if (!_windows.TryGetValue(path, out window))
            {
                window = new Window(new Document(GetBuffer(path)), _solution.FindProjectItem(path));
                _windows.Add(path, window);
            }
            return window;
        }
    }

    public class ItemOperations : AutomationObject
    {
        private readonly DTE _dte;

        internal ItemOperations(DTE dte)
        {
            _dte = dte;
        }

        protected override Type InterfaceType
        {
            get { return typeof(EnvDTE.ItemOperations); }
        }

        /// <summary>Opens the file in an editor window, or gives the window it is already open in.</summary>
        public Window OpenFile(string fileName, string viewKind)
        {
            return _dte.OpenFile(fileName);
        }
    }

    public class Window : AutomationObject
    {
        internal Window(Document document, ProjectItem projectItem)
        {
            Document = document;
            ProjectItem = projectItem;
        }

        protected override Type InterfaceType
        {
            get { return typeof(EnvDTE.Window); }
        }

        internal Document Document { get; private set; }

        /// <summary>The project item of the file, or null for a file that no project holds.</summary>
        public ProjectItem ProjectItem { get; private set; }

        /// <summary>Brings the window to the front; there is no screen here, so nothing changes.</summary>
        public void Activate()
        {
        }
    }
}
