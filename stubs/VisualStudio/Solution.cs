// Stand-in of Visual Studio, not Visual Studio: the open solution, its projects and their items. A
// solution is read from the Project lines of a .sln file, a project from the items its project file
// lists (Compile, ClCompile, ClInclude) and, for an SDK-style C# or VB project (an Sdk attribute on its
// root), from the .cs or .vb files under its folder, bin/ and obj/ left out; what is added later is kept
// in memory only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace VisualStudioStandIn
{
    public class Solution : AutomationObject
    {
        private readonly DTE _dte;
        private readonly Projects _projects = new Projects();

        internal Solution(DTE dte, string solutionFile)
        {
            _dte = dte;
            FullName = string.Empty;
            if (solutionFile == null)
                return;
            FullName = System.IO.Path.GetFullPath(solutionFile);
            string directory = System.IO.Path.GetDirectoryName(FullName);
            foreach (Match project in Regex.Matches(File.ReadAllText(FullName), "^Project\\(\"[^\"]*\"\\)\\s*=\\s*\"[^\"]*\"\\s*,\\s*\"([^\"]*)\"", RegexOptions.Multiline))
                AddFromFile(System.IO.Path.Combine(directory, project.Groups[1].Value.Replace('\\', System.IO.Path.DirectorySeparatorChar)), false);
        }

        protected override Type InterfaceType
        {
            get { return typeof(EnvDTE.Solution); }
        }

        /// <summary>The path of the .sln file; empty when no solution is open.</summary>
        public string FullName { get; private set; }

        public Projects Projects
        {
            get { return _projects; }
        }

        /// <summary>Opens a project file in the solution; exclusive closes the solution first.</summary>
        public Project AddFromFile(string fileName, bool exclusive)
        {
            if (exclusive)
            {
                _projects.Items.Clear();
                FullName = string.Empty;
            }
            Project project = new Project(_dte, System.IO.Path.GetFullPath(fileName));
            _projects.Items.Add(project);
            return project;
        }

        public void Remove(Project proj)
        {
            _projects.Items.Remove(proj);
        }

        /// <summary>The item of a file in any project of the solution, or null.</summary>
        public ProjectItem FindProjectItem(string fileName)
        {
            string path = System.IO.Path.GetFullPath(fileName);
            return _projects.Items.SelectMany(project => project.ProjectItems.Items)
                .FirstOrDefault(item => string.Equals(item.Path, path, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class Projects : AutomationObject
    {
        internal readonly List<Project> Items = new List<Project>();

        protected override Type InterfaceType
        {
            get { return typeof(EnvDTE.Projects); }
        }

        public int Count
        {
            get { return Items.Count; }
        }

        /// <summary>The project at a one-based index.</summary>
        public Project Item(object index)
        {
            return ItemAt(Items, index);
        }
    }

    public class Project : AutomationObject
    {
        private static readonly string[] _itemKinds = { "Compile", "ClCompile", "ClInclude" };
        /// <summary>The source files an SDK-style project holds by default, by project file extension.</summary>
        private static readonly Dictionary<string, string> _sdkSourcePatterns = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { ".csproj", "*.cs" }, { ".vbproj", "*.vb" } };
        private CodeModel _codeModel;

        internal Project(DTE dte, string fullName)
        {
            DTE = dte;
            FullName = fullName;
            ProjectItems = new ProjectItems(this);
            XDocument projectFile;
            try
            {
                projectFile = XDocument.Load(fullName);
            }
            catch (Exception e) when (e is IOException || e is XmlException || e is UnauthorizedAccessException)
            {
                throw Failure("The project file " + fullName + " cannot be read: " + e.Message);
            }
            string directory = System.IO.Path.GetDirectoryName(fullName);
            List<string> paths = projectFile.Descendants().Where(element => _itemKinds.Contains(element.Name.LocalName) && element.Attribute("Include") != null)
                .Select(item => System.IO.Path.GetFullPath(System.IO.Path.Combine(directory, item.Attribute("Include").Value.Replace('\\', System.IO.Path.DirectorySeparatorChar)))).ToList();
            string pattern;
            if (projectFile.Root.Attribute("Sdk") != null && _sdkSourcePatterns.TryGetValue(System.IO.Path.GetExtension(fullName), out pattern))
                paths.AddRange(Directory.EnumerateFiles(directory, pattern, SearchOption.AllDirectories)
                    .Where(path => !IsUnder(path, System.IO.Path.Combine(directory, "bin")) && !IsUnder(path, System.IO.Path.Combine(directory, "obj")))
                    .OrderBy(path => path, StringComparer.Ordinal));
            foreach (string path in paths.Distinct(StringComparer.OrdinalIgnoreCase))
                ProjectItems.Items.Add(new ProjectItem(this, path));
        }

        private static bool IsUnder(string path, string directory)
        {
            return path.StartsWith(directory + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        protected override Type InterfaceType
        {
            get { return typeof(EnvDTE.Project); }
        }

        internal DTE DTE { get; private set; }

        /// <summary>The versions of the C++ files when their definitions were last linked to their classes.</summary>
        internal string CppLinkStamp { get; set; }

        public string FullName { get; private set; }

        public string Name
        {
            get { return System.IO.Path.GetFileNameWithoutExtension(FullName); }
        }

        public ProjectItems ProjectItems { get; private set; }

        public CodeModel CodeModel
        {
            get { return _codeModel ?? (_codeModel = new CodeModel(this)); }
        }
    }

    public class ProjectItems : AutomationObject
    {
        private readonly Project _project;
        internal readonly List<ProjectItem> Items = new List<ProjectItem>();

        internal ProjectItems(Project project)
        {
            _project = project;
        }

        protected override Type InterfaceType
        {
            get { return typeof(EnvDTE.ProjectItems); }
        }

        public int Count
        {
            get { return Items.Count; }
        }

        /// <summary>The item at a one-based index.</summary>
        public ProjectItem Item(object index)
        {
            return ItemAt(Items, index);
        }

        /// <summary>Adds an existing file to the project where it stands; a file the project has already fails.</summary>
        public ProjectItem AddFromFile(string fileName)
        {
            string path = System.IO.Path.GetFullPath(fileName);
            if (!File.Exists(path))
                throw Failure("The file " + path + " does not exist");
            if (Items.Any(item => string.Equals(item.Path, path, StringComparison.OrdinalIgnoreCase)))
                throw Failure("The project already has the file " + path);
            ProjectItem projectItem = new ProjectItem(_project, path);
            Items.Add(projectItem);
            return projectItem;
        }
    }

    public class ProjectItem : AutomationObject
    {
        private SourceFile _source;
        private FileCodeModel _fileCodeModel;

        internal ProjectItem(Project project, string path)
        {
            ContainingProject = project;
            Path = path;
        }

        protected override Type InterfaceType
        {
            get { return typeof(EnvDTE.ProjectItem); }
        }

        internal string Path { get; private set; }

        /// <summary>The parsed code of the file, or null when it is not a code file.</summary>
        internal SourceFile Source
        {
            get { return _source ?? (SourceFile.IsCode(Path) && File.Exists(Path) ? _source = new SourceFile(this) : null); }
        }

        public FileCodeModel FileCodeModel
        {
            get { return Source == null ? null : _fileCodeModel ?? (_fileCodeModel = new FileCodeModel(Source)); }
        }

        public Project ContainingProject { get; private set; }

        public string Name
        {
            get { return System.IO.Path.GetFileName(Path); }
        }

        /// <summary>The full path of the item's file; a source file item has one file.</summary>
        public string get_FileNames(short index)
        {
            return Path;
        }

        public short FileCount
        {
            get { return 1; }
        }

        /// <summary>A file has no items below it.</summary>
        public ProjectItems ProjectItems
        {
            get { return new ProjectItems(ContainingProject); }
        }

        /// <summary>A file is not the root of a project in the solution.</summary>
        public Project SubProject
        {
            get { return null; }
        }

        /// <summary>The document once the file is open in an editor, else null.</summary>
        public Document Document
        {
            get { return ContainingProject.DTE.GetOpenDocument(Path); }
        }
    }
}
