// Stand-in of Visual Studio, not Visual Studio: the code model. A file's code constructs are parsed from
// its current text at each access (C# and Visual Basic by Roslyn, C++ by CppCode); an element keeps a
// live point at the start of its construct, so that it stays the same element while the text around it
// is edited.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EnvDTE;

namespace VisualStudioStandIn
{
    /// <summary>One code construct as the parser last found it, with offsets into the file's text.</summary>
    public class CodeNode
    {
        public vsCMElement Kind;
        public string Name = string.Empty;
        public string FullName = string.Empty;
        /// <summary>The whole construct, without attributes before it.</summary>
        public int Start;
        public int End;
        /// <summary>vsCMPartBody: the first line inside the body.</summary>
        public int BodyStart = -1;
        /// <summary>Just after the body's "{" and at its "}"; for a class, its members lie between.</summary>
        public int BodyOpen = -1;
        public int BodyClose = -1;
        /// <summary>Where a new parameter goes: at the ")" of the parameter list.</summary>
        public int ParametersEnd = -1;
        public int NameStart = -1;
        public int NameEnd = -1;
        /// <summary>The whitespace that the construct's first line starts with.</summary>
        public string Indent = string.Empty;
        /// <summary>A function's return type, or a parameter's type.</summary>
        public TypeRef Type;
        public vsCMFunction FunctionKind;
        public CodeNode Parent;
        public List<CodeNode> Members = new List<CodeNode>();
        public List<CodeNode> Parameters = new List<CodeNode>();
        /// <summary>C++: the class a member function belongs to, also when it is defined outside it.</summary>
        public CodeNode Class;
        /// <summary>C++: the declaration of a member function defined apart from it, and the other way round.</summary>
        public CodeNode Declaration;
        public CodeNode Definition;
        /// <summary>C++: the class that a definition outside its class names, as "N::C".</summary>
        public string QualifiedClass;
        public SourceFile File;

        public IEnumerable<CodeNode> SelfAndDescendants()
        {
            yield return this;
            foreach (CodeNode node in Members.Concat(Parameters).SelectMany(child => child.SelfAndDescendants()))
                yield return node;
        }
    }

    /// <summary>A type of the code model (EnvDTE.CodeTypeRef).</summary>
    public class TypeRef : AutomationObject
    {
        public TypeRef(string asString, string asFullName, vsCMTypeRef typeKind, TypeRef elementType)
        {
            AsString = asString;
            AsFullName = asFullName;
            TypeKind = typeKind;
            ElementType = elementType;
        }

        protected override Type InterfaceType
        {
            get { return typeof(EnvDTE.CodeTypeRef); }
        }

        public string AsString { get; private set; }

        public string AsFullName { get; private set; }

        public vsCMTypeRef TypeKind { get; private set; }

        public TypeRef ElementType { get; private set; }
    }

    /// <summary>A code file of a project: its parsed constructs and the elements that stand for them.</summary>
    public class SourceFile
    {
        private readonly List<CodeElement> _elements = new List<CodeElement>();
        private List<CodeNode> _nodes;
        private int _version = -1;

        internal SourceFile(ProjectItem item)
        {
            Item = item;
        }

        internal ProjectItem Item { get; private set; }

        internal TextBuffer Buffer
        {
            get { return Item.ContainingProject.DTE.GetBuffer(Item.Path); }
        }

        internal static bool IsCode(string path)
        {
            return LanguageOf(path) != null;
        }

        /// <summary>The code model language of a file, as CodeElement.Language gives it.</summary>
        internal static string LanguageOf(string path)
        {
            switch (System.IO.Path.GetExtension(path).ToLowerInvariant())
            {
                case ".cs": return CodeModelLanguageConstants.vsCMLanguageCSharp;
                case ".vb": return CodeModelLanguageConstants.vsCMLanguageVB;
                case ".cpp": case ".c": case ".cc": case ".cxx": case ".h": case ".hpp": return CodeModelLanguageConstants.vsCMLanguageVC;
                default: return null;
            }
        }

        internal string Language
        {
            get { return LanguageOf(Item.Path); }
        }

        /// <summary>The constructs of the file's current text; C++ ones linked to those of the project's other files.</summary>
        internal List<CodeNode> Nodes
        {
            get
            {
                List<CodeNode> nodes = ParsedNodes;
                if (Language == CodeModelLanguageConstants.vsCMLanguageVC)
                    CppCode.Link(Item.ContainingProject);
                return nodes;
            }
        }

        internal List<CodeNode> ParsedNodes
        {
            get
            {
                if (_nodes == null || _version != Buffer.Version)
                {
                    _version = Buffer.Version;
                    _nodes = Language == CodeModelLanguageConstants.vsCMLanguageVC ? CppCode.Parse(Buffer) : RoslynCode.Parse(this);
                    foreach (CodeNode node in _nodes.SelectMany(node => node.SelfAndDescendants()))
                        node.File = this;
                }
                return _nodes;
            }
        }

        /// <summary>The element that stands for a construct at an offset: the same one as long as the construct is there.</summary>
        internal CodeElement ElementAt(vsCMElement kind, int start)
        {
            CodeElement element = _elements.FirstOrDefault(e => e.ElementKind == kind && e.Marker.Offset == start);
            if (element == null)
            {
                element = new CodeElement(this, kind, Buffer.CreatePoint(start));
                _elements.Add(element);
            }
            return element;
        }

        /// <summary>The element of a construct of this or, in C++, another file.</summary>
        internal static CodeElement ElementFor(CodeNode node)
        {
            return node.File.ElementAt(node.Kind, node.Start);
        }
    }

    /// <summary>A code element: namespace, class, function, parameter or other construct of a file.</summary>
    public class CodeElement : AutomationObject
    {
        internal CodeElement(SourceFile file, vsCMElement kind, Point marker)
        {
            File = file;
            ElementKind = kind;
            Marker = marker;
        }

        internal SourceFile File { get; private set; }

        internal vsCMElement ElementKind { get; private set; }

        /// <summary>A live point at the start of the construct.</summary>
        internal Point Marker { get; private set; }

        internal bool IsVC
        {
            get { return File.Language == CodeModelLanguageConstants.vsCMLanguageVC; }
        }

        protected override Type InterfaceType
        {
            get
            {
                switch (ElementKind)
                {
                    case vsCMElement.vsCMElementNamespace: return typeof(ICodeNamespaceElement);
                    case vsCMElement.vsCMElementClass: return IsVC ? typeof(IVCCodeClassElement) : typeof(ICodeClassElement);
                    case vsCMElement.vsCMElementFunction: return IsVC ? typeof(IVCCodeFunctionElement) : typeof(ICodeFunctionElement);
                    case vsCMElement.vsCMElementParameter: return typeof(ICodeParameterElement);
                    default: return typeof(EnvDTE.CodeElement);
                }
            }
        }

        /// <summary>
        /// The construct as the file's current text has it: the one of this kind that starts at the
        /// marker, else the innermost one whose lines hold the marker.
        /// </summary>
        internal CodeNode Node
        {
            get
            {
                List<CodeNode> nodes = File.Nodes.SelectMany(node => node.SelfAndDescendants()).Where(node => node.Kind == ElementKind).ToList();
                CodeNode found = nodes.FirstOrDefault(node => node.Start == Marker.Offset);
                if (found == null)
                {
                    found = nodes.Where(node => File.Buffer.LineStart(File.Buffer.LineOf(node.Start)) <= Marker.Offset && Marker.Offset < node.End)
                        .OrderBy(node => node.End - node.Start).FirstOrDefault();
                    if (found == null)
                        throw Failure("The code element is no longer in " + File.Item.Path);
                    Marker.Offset = found.Start;
                }
                return found;
            }
        }

        private TextBuffer Buffer
        {
            get { return File.Buffer; }
        }

        public vsCMElement Kind
        {
            get { return ElementKind; }
        }

        public string Name
        {
            get { return Node.Name; }
            set { Rename(Node, value); }
        }

        public string FullName
        {
            get { return Node.FullName; }
        }

        public string Language
        {
            get { return File.Language; }
        }

        public EnvDTE.DTE DTE
        {
            get { return (EnvDTE.DTE)File.Item.ContainingProject.DTE.Proxy; }
        }

        public ProjectItem ProjectItem
        {
            get { return File.Item; }
        }

        public Point StartPoint
        {
            get { return Buffer.CreatePoint(Node.Start); }
        }

        public Point EndPoint
        {
            get { return Buffer.CreatePoint(Node.End); }
        }

        public Point GetStartPoint(vsCMPart part)
        {
            if (part == vsCMPart.vsCMPartWhole)
                return StartPoint;
            if (part == vsCMPart.vsCMPartBody && Node.BodyStart >= 0)
                return Buffer.CreatePoint(Node.BodyStart);
            throw Failure("The Visual Studio stand-in has no start point of " + part + " here");
        }

        /// <summary>The members; a C++ member function defined apart from its declaration stands as its definition.</summary>
        public CodeElements Members
        {
            get { return new CodeElements(this, () => Node.Members.Select(member => SourceFile.ElementFor(member.Definition ?? member)).Cast<AutomationObject>().ToList()); }
        }

        public CodeElements Parameters
        {
            get { return new CodeElements(this, () => Node.Parameters.Select(SourceFile.ElementFor).Cast<AutomationObject>().ToList()); }
        }

        public TypeRef Type
        {
            get { return Node.Type; }
        }

        public vsCMFunction FunctionKind
        {
            get { return Node.FunctionKind; }
        }

        /// <summary>
        /// The collection that holds the element; for a C++ member function, its class, also when the
        /// function is defined outside the class.
        /// </summary>
        public object Collection
        {
            get
            {
                CodeNode node = Node;
                if (node.Class != null)
                    return SourceFile.ElementFor(node.Class);
                if (node.Parent != null)
                    return SourceFile.ElementFor(node.Parent).Members;
                return File.Item.FileCodeModel.CodeElements;
            }
        }

        // A C++ class stands for the collection of its members too.
        public int Count
        {
            get { return Members.Count; }
        }

        public object Item(object index)
        {
            return Members.Item(index);
        }

        public IEnumerator GetEnumerator()
        {
            return Members.GetEnumerator();
        }

        /// <summary>
        /// Adds a function to the class: first (0), last (-1) or after an element; its body is empty.
        /// A C++ class gets the declaration, and the definition where the location names another file.
        /// </summary>
        public CodeElement AddFunction(string name, vsCMFunction kind, object type, object position, vsCMAccess access, object location)
        {
            if (IsVC)
                return CppCode.AddMemberFunction(this, name, TypeText(type), Unwrap(position) as CodeElement, position, (string)location);

            CodeNode node = Node;
            string newLine = Buffer.NewLine;
            string indent = node.Indent + "    ";
            string text = indent + (access == vsCMAccess.vsCMAccessPublic ? "public " : string.Empty) + TypeText(type) + " " + name + "()" + newLine +
                indent + "{" + newLine + indent + "}" + newLine;
            CodeElement after = Unwrap(position) as CodeElement;
            int offset;
            string before = string.Empty;
            if (after != null)
            {
                offset = Buffer.NextLineStart(after.Node.End);
                before = newLine;
            }
            else if (Convert.ToInt32(position) == 0)
            {
                offset = Buffer.NextLineStart(node.BodyOpen);
                if (node.Members.Count > 0)
                    text += newLine;
            }
            else
            {
                offset = Buffer.LineStart(Buffer.LineOf(node.BodyClose));
                if (node.Members.Count > 0)
                    before = newLine;
            }
            Buffer.Insert(offset, before + text, null);
            return File.ElementAt(vsCMElement.vsCMElementFunction, offset + before.Length + indent.Length);
        }

        /// <summary>Adds a parameter "type name" at the end of the function's parameter list.</summary>
        public CodeElement AddParameter(string name, object type, object position)
        {
            if (Convert.ToInt32(position) != -1)
                throw Failure("The Visual Studio stand-in adds parameters at the end only");
            CodeNode node = Node;
            string separator = node.Parameters.Count > 0 ? ", " : string.Empty;
            string text = TypeText(type) + " " + name;
            if (node.Declaration != null)
                node.Declaration.File.Buffer.Insert(node.Declaration.ParametersEnd, separator + text, null);
            node = Node;
            Buffer.Insert(node.ParametersEnd, separator + text, null);
            return File.ElementAt(vsCMElement.vsCMElementParameter, node.ParametersEnd + separator.Length);
        }

        /// <summary>C++: replaces the text between the braces of the function's definition.</summary>
        public string BodyText
        {
            set
            {
                CodeNode node = Node;
                Buffer.Replace(node.BodyOpen, node.BodyClose, value);
            }
        }

        /// <summary>C++: the declaration of the function, from its start up to and with its parameter list.</summary>
        public string DeclarationText
        {
            get
            {
                CodeNode declaration = Node.Declaration ?? Node;
                return declaration.File.Buffer.Text.Substring(declaration.Start, declaration.ParametersEnd + 1 - declaration.Start);
            }
            set
            {
                CodeNode declaration = Node.Declaration ?? Node;
                declaration.File.Buffer.Replace(declaration.Start, declaration.ParametersEnd + 1, value);
            }
        }

        private void Rename(CodeNode node, string name)
        {
            if (node.Declaration != null)
                node.Declaration.File.Buffer.Replace(node.Declaration.NameStart, node.Declaration.NameEnd, name);
            node = Node;
            Buffer.Replace(node.NameStart, node.NameEnd, name);
        }

        internal static string TypeText(object type)
        {
            TypeRef typeRef = Unwrap(type) as TypeRef;
            return typeRef != null ? typeRef.AsString : (string)type;
        }
    }

    /// <summary>The namespaces of one name in the files of a project, seen as one.</summary>
    public class ProjectNamespace : AutomationObject
    {
        private readonly CodeModel _codeModel;

        internal ProjectNamespace(CodeModel codeModel, string fullName)
        {
            _codeModel = codeModel;
            FullName = fullName;
        }

        internal List<CodeElement> Parts = new List<CodeElement>();

        protected override Type InterfaceType
        {
            get { return typeof(ICodeNamespaceElement); }
        }

        public vsCMElement Kind
        {
            get { return vsCMElement.vsCMElementNamespace; }
        }

        public string FullName { get; private set; }

        public string Name
        {
            get { return Parts[0].Name; }
        }

        public string Language
        {
            get { return Parts[0].Language; }
        }

        public CodeElements Members
        {
            get { return new CodeElements(this, () => _codeModel.Merge(Parts.SelectMany(part => part.Node.Members.Select(SourceFile.ElementFor)))); }
        }
    }

    public class CodeElements : AutomationObject
    {
        private readonly Func<List<AutomationObject>> _items;

        internal CodeElements(object parent, Func<List<AutomationObject>> items)
        {
            Parent = parent;
            _items = items;
        }

        protected override Type InterfaceType
        {
            get { return typeof(EnvDTE.CodeElements); }
        }

        public object Parent { get; private set; }

        public int Count
        {
            get { return _items().Count; }
        }

        /// <summary>The element at a one-based index.</summary>
        public object Item(object index)
        {
            return ItemAt(_items(), index);
        }

        public IEnumerator GetEnumerator()
        {
            return _items().Select(item => item.Proxy).ToList().GetEnumerator();
        }
    }

    /// <summary>The code model of a file.</summary>
    public class FileCodeModel : AutomationObject
    {
        private readonly SourceFile _file;

        internal FileCodeModel(SourceFile file)
        {
            _file = file;
        }

        protected override Type InterfaceType
        {
            get { return typeof(EnvDTE.FileCodeModel); }
        }

        public CodeElements CodeElements
        {
            get { return new CodeElements(this, () => _file.Nodes.Select(SourceFile.ElementFor).Cast<AutomationObject>().ToList()); }
        }
    }

    /// <summary>The code model of a project: the constructs of all its code files, namespaces merged by name.</summary>
    public class CodeModel : AutomationObject
    {
        private readonly Project _project;
        private readonly Dictionary<string, ProjectNamespace> _namespaces = new Dictionary<string, ProjectNamespace>();

        internal CodeModel(Project project)
        {
            _project = project;
        }

        protected override Type InterfaceType
        {
            get { return Language == CodeModelLanguageConstants.vsCMLanguageVC ? typeof(IVCCodeModel) : typeof(EnvDTE.CodeModel); }
        }

        /// <summary>The language of the project, from its project file's extension.</summary>
        public string Language
        {
            get
            {
                string extension = System.IO.Path.GetExtension(_project.FullName).ToLowerInvariant();
                return SourceFile.LanguageOf(extension.StartsWith(".vc") ? ".cpp" : extension.Replace("proj", string.Empty));
            }
        }

        public EnvDTE.DTE DTE
        {
            get { return (EnvDTE.DTE)_project.DTE.Proxy; }
        }

        public CodeElements CodeElements
        {
            get
            {
                return new CodeElements(this, () => Merge(_project.ProjectItems.Items.Where(item => item.Source != null)
                    .SelectMany(item => item.Source.Nodes.Select(SourceFile.ElementFor))));
            }
        }

        /// <summary>The code model is parsed from the current text at each access, so it is always in step.</summary>
        public void Synchronize()
        {
        }

        /// <summary>The elements, with the namespaces of one full name made one.</summary>
        internal List<AutomationObject> Merge(IEnumerable<CodeElement> elements)
        {
            List<AutomationObject> merged = new List<AutomationObject>();
            foreach (CodeElement element in elements)
            {
                if (element.ElementKind != vsCMElement.vsCMElementNamespace)
                {
                    merged.Add(element);
                    continue;
                }
                ProjectNamespace projectNamespace;
                if (!_namespaces.TryGetValue(element.FullName, out projectNamespace))
                {
                    projectNamespace = new ProjectNamespace(this, element.FullName);
                    _namespaces.Add(element.FullName, projectNamespace);
                }
                if (!merged.Contains(projectNamespace))
                {
                    projectNamespace.Parts.Clear();
                    merged.Add(projectNamespace);
                }
                projectNamespace.Parts.Add(element);
            }
            return merged;
        }
    }
}
