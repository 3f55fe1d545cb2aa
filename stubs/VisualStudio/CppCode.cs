// Stand-in of Visual Studio, not Visual Studio: the C++ code model, from a small parser of its own over the
// current text: namespaces, classes with their member declarations, and function definitions inside and
// outside classes. A definition "R C::F(...)" outside class C belongs to C: its FullName is "C::F", its
// Collection is the class, and the class's member stands as that definition.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using EnvDTE;

namespace VisualStudioStandIn
{
    internal class CppCode
    {
        private struct Token
        {
            public string Text;
            public int Start;
            public int End;
        }

        /// <summary>Words of a declaration that are not part of its type.</summary>
        private static readonly string[] _specifiers = { "static", "inline", "virtual", "extern", "explicit", "friend", "constexpr", "__stdcall", "__cdecl", "__declspec", "__attribute__" };

        private readonly TextBuffer _buffer;
        private readonly List<Token> _tokens;

        private CppCode(TextBuffer buffer)
        {
            _buffer = buffer;
            _tokens = Tokenize(buffer.Text);
        }

        internal static List<CodeNode> Parse(TextBuffer buffer)
        {
            CppCode parser = new CppCode(buffer);
            int index = 0;
            return parser.Scope(ref index, null, string.Empty);
        }

        /// <summary>
        /// Links the definitions outside their classes to their classes and member declarations, in
        /// all C++ files of the project, whenever one of them has changed.
        /// </summary>
        internal static void Link(Project project)
        {
            List<SourceFile> files = project.ProjectItems.Items.Select(item => item.Source)
                .Where(file => file != null && file.Language == CodeModelLanguageConstants.vsCMLanguageVC).ToList();
            string stamp = string.Join("|", files.Select(file => file.Item.Path + ":" + file.Buffer.Version));
            if (stamp == project.CppLinkStamp)
                return;
            project.CppLinkStamp = stamp;
            List<CodeNode> nodes = files.SelectMany(file => file.ParsedNodes.SelectMany(node => node.SelfAndDescendants())).ToList();
            foreach (CodeNode node in nodes)
            {
                node.Definition = null;
                if (node.QualifiedClass != null)
                {
                    node.Class = null;
                    node.Declaration = null;
                }
            }
            Dictionary<string, CodeNode> classes = new Dictionary<string, CodeNode>();
            foreach (CodeNode node in nodes.Where(node => node.Kind == vsCMElement.vsCMElementClass || node.Kind == vsCMElement.vsCMElementStruct))
                classes.TryAdd(node.FullName, node);
            foreach (CodeNode definition in nodes.Where(node => node.QualifiedClass != null))
            {
                CodeNode codeClass;
                if (!classes.TryGetValue(definition.QualifiedClass, out codeClass))
                    continue;
                definition.Class = codeClass;
                definition.Declaration = codeClass.Members.FirstOrDefault(member => member.Kind == vsCMElement.vsCMElementFunction && member.Name == definition.Name &&
                    member.BodyOpen < 0 && member.Definition == null && member.Parameters.Count == definition.Parameters.Count);
                if (definition.Declaration != null)
                    definition.Declaration.Definition = definition;
            }
        }

        /// <summary>
        /// Adds a member function "type name()" to the class, first (0), last (-1) or after an element,
        /// in a public part of it. Its definition goes where the location names: in the class when that
        /// is the class's file, else beside the class's other member definitions in that file.
        /// </summary>
        internal static CodeElement AddMemberFunction(CodeElement classElement, string name, string type, CodeElement after, object position, string location)
        {
            CodeNode codeClass = classElement.Node;
            TextBuffer classBuffer = classElement.File.Buffer;
            string newLine = classBuffer.NewLine;
            string indent = codeClass.Indent + "\t";
            SourceFile definitionFile = classElement.File.Item.ContainingProject.ProjectItems.Items
                .First(item => string.Equals(item.Path, Path.GetFullPath(location), StringComparison.OrdinalIgnoreCase)).Source;
            bool inClass = definitionFile == classElement.File;

            CodeNode anchor = after == null ? null : after.Node;
            int offset;
            if (anchor != null)
                offset = classBuffer.NextLineStart((anchor.Declaration ?? anchor).End);
            else if (Convert.ToInt32(position) == 0)
                offset = classBuffer.NextLineStart(codeClass.BodyOpen);
            else
                offset = classBuffer.LineStart(classBuffer.LineOf(codeClass.BodyClose));

            // The definitions of the class's members in the definition file, found before any edit.
            List<CodeNode> definitions = codeClass.Members.Select(member => member.Definition).Where(definition => definition != null && definition.File == definitionFile).ToList();
            CodeNode anchorDefinition = anchor == null ? null : anchor.File == definitionFile ? anchor : anchor.Definition;
            string text = definitionFile.Buffer.Text;
            int definitionOffset = text.Length;
            string before = text.EndsWith("\n") ? newLine : newLine + newLine;
            string followingText = string.Empty;
            if (anchorDefinition != null)
            {
                definitionOffset = definitionFile.Buffer.NextLineStart(anchorDefinition.End);
                before = newLine;
            }
            else if (definitions.Count > 0 && anchor == null && Convert.ToInt32(position) == 0)
            {
                definitionOffset = definitionFile.Buffer.LineStart(definitionFile.Buffer.LineOf(definitions.Min(definition => definition.Start)));
                before = string.Empty;
                followingText = newLine;
            }
            else if (definitions.Count > 0)
            {
                definitionOffset = definitionFile.Buffer.NextLineStart(definitions.Max(definition => definition.End));
                before = newLine;
            }

            Match access = Regex.Matches(classBuffer.Text.Substring(codeClass.BodyOpen, offset - codeClass.BodyOpen), @"\b(public|private|protected)\s*:(?!:)").LastOrDefault();
            bool isPublic = access == null ? codeClass.Kind == vsCMElement.vsCMElementStruct : access.Groups[1].Value == "public";
            string label = isPublic ? string.Empty : codeClass.Indent + "public:" + newLine;
            string declaration = type + " " + name + "()";
            classBuffer.Insert(offset, label + indent + declaration + (inClass ? newLine + indent + "{" + newLine + indent + "}" : ";") + newLine, null);
            if (inClass)
                return classElement.File.ElementAt(vsCMElement.vsCMElementFunction, offset + label.Length + indent.Length);

            definitionFile.Buffer.Insert(definitionOffset, before + type + " " + codeClass.FullName + "::" + name + "()" + newLine + "{" + newLine + "}" + newLine + followingText, null);
            return definitionFile.ElementAt(vsCMElement.vsCMElementFunction, definitionOffset + before.Length);
        }

        private static List<Token> Tokenize(string text)
        {
            List<Token> tokens = new List<Token>();
            bool lineStart = true;
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                char next = i + 1 < text.Length ? text[i + 1] : '\0';
                if (c == '\n')
                {
                    lineStart = true;
                    i++;
                    continue;
                }
                if (char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }
                // Preprocessor lines, with their backslash continuations, are dropped whole.
                // Nothing is included or expanded, and code in every #if branch is parsed as if
                // all branches were active, unlike Visual Studio's code model, which works on
                // preprocessed code.
                if (c == '#' && lineStart)
                {
                    // A preprocessor line, with its continuation lines.
                    while (i < text.Length && text[i] != '\n')
                    {
                        if (text[i] == '\\' && i + 1 < text.Length && (text[i + 1] == '\r' || text[i + 1] == '\n'))
                            i = text.IndexOf('\n', i) + 1;
                        else
                            i++;
                    }
                    continue;
                }
                lineStart = false;
                if (c == '/' && next == '/')
                {
                    i = text.IndexOf('\n', i) < 0 ? text.Length : text.IndexOf('\n', i);
                    continue;
                }
                if (c == '/' && next == '*')
                {
                    i = text.IndexOf("*/", i + 2, StringComparison.Ordinal) < 0 ? text.Length : text.IndexOf("*/", i + 2, StringComparison.Ordinal) + 2;
                    continue;
                }
                int start = i;
                if (c == '"' || c == '\'')
                {
                    for (i++; i < text.Length && text[i] != c && text[i] != '\n'; i++)
                    {
                        if (text[i] == '\\')
                            i++;
                    }
                    i = Math.Min(i + 1, text.Length);
                }
                else if (char.IsLetterOrDigit(c) || c == '_')
                {
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_' || (char.IsDigit(c) && text[i] == '.')))
                        i++;
                }
                else
                    i += c == ':' && next == ':' ? 2 : 1;
                tokens.Add(new Token { Text = text.Substring(start, i - start), Start = start, End = i });
            }
            return tokens;
        }

        private static bool IsIdentifier(string text)
        {
            return text.Length > 0 && (char.IsLetter(text[0]) || text[0] == '_');
        }

        private string TextOf(int index)
        {
            return index < _tokens.Count ? _tokens[index].Text : string.Empty;
        }

        /// <summary>The index of the bracket that closes the one at index, or the last token.</summary>
        private int Closing(int index)
        {
            string open = TextOf(index);
            string close = open == "(" ? ")" : open == "{" ? "}" : open == "[" ? "]" : ">";
            int depth = 0;
            for (int i = index; i < _tokens.Count; i++)
            {
                if (TextOf(i) == open)
                    depth++;
                else if (TextOf(i) == close && --depth == 0)
                    return i;
            }
            return _tokens.Count - 1;
        }

        /// <summary>The constructs of a scope, up to its closing brace or the end of the text.</summary>
        private List<CodeNode> Scope(ref int i, CodeNode parent, string prefix)
        {
            List<CodeNode> nodes = new List<CodeNode>();
            while (i < _tokens.Count && TextOf(i) != "}")
            {
                string word = TextOf(i);
                if (word == "namespace")
                {
                    int start = i;
                    string name = string.Empty;
                    for (i++; i < _tokens.Count && TextOf(i) != "{" && TextOf(i) != ";"; i++)
                        name += TextOf(i);
                    if (TextOf(i) == ";")
                    {
                        i++;
                        continue;
                    }
                    CodeNode space = NewNode(vsCMElement.vsCMElementNamespace, start, name, parent, prefix);
                    i++;
                    space.Members = Scope(ref i, space, space.FullName + "::");
                    space.End = _tokens[Math.Min(i, _tokens.Count - 1)].End;
                    i++;
                    nodes.Add(space);
                }
                else if (word == "extern" && TextOf(i + 1).StartsWith("\"") && TextOf(i + 2) == "{")
                {
                    i += 3;
                    nodes.AddRange(Scope(ref i, parent, prefix));
                    i++;
                }
                else if ((word == "class" || word == "struct") && IsClassDefinition(i))
                {
                    nodes.Add(Class(ref i, parent, prefix));
                }
                else if ((word == "public" || word == "private" || word == "protected") && TextOf(i + 1) == ":")
                    i += 2;
                else if (word == "template")
                    i = TextOf(i + 1) == "<" ? Closing(i + 1) + 1 : i + 1;
                else if (word == "typedef" || word == "using" || word == "enum" || word == "union" || word == ";")
                    SkipStatement(ref i);
                else
                {
                    CodeNode node = Declaration(ref i, parent, prefix);
                    if (node != null)
                        nodes.Add(node);
                }
            }
            return nodes;
        }

        private bool IsClassDefinition(int i)
        {
            for (; i < _tokens.Count; i++)
            {
                if (TextOf(i) == "{")
                    return true;
                if (TextOf(i) == ";" || TextOf(i) == "(" || TextOf(i) == "}")
                    return false;
            }
            return false;
        }

        private CodeNode Class(ref int i, CodeNode parent, string prefix)
        {
            int start = i;
            string name = string.Empty;
            // The name is the last word before the base classes or the body.
            for (i++; TextOf(i) != "{" && TextOf(i) != ":"; i++)
            {
                if (TextOf(i) == "(")
                    i = Closing(i);
                else if (IsIdentifier(TextOf(i)))
                    name = TextOf(i);
            }
            while (TextOf(i) != "{")
                i++;
            CodeNode codeClass = NewNode(TextOf(start) == "class" ? vsCMElement.vsCMElementClass : vsCMElement.vsCMElementStruct, start, name, parent, prefix);
            codeClass.BodyOpen = _tokens[i].End;
            i++;
            codeClass.Members = Scope(ref i, codeClass, codeClass.FullName + "::");
            int close = Math.Min(i, _tokens.Count - 1);
            codeClass.BodyClose = _tokens[close].Start;
            codeClass.End = _tokens[close].End;
            i++;
            if (TextOf(i) == ";")
                i++;
            return codeClass;
        }

        /// <summary>Skips to the end of a statement, over the braces in it, but not past the end of the scope.</summary>
        private void SkipStatement(ref int i)
        {
            for (; i < _tokens.Count && TextOf(i) != "}"; i++)
            {
                if (TextOf(i) == "{")
                    i = Closing(i);
                else if (TextOf(i) == ";")
                {
                    i++;
                    return;
                }
            }
        }

        /// <summary>A function definition, a member function declaration or a member variable; else null.</summary>
        private CodeNode Declaration(ref int i, CodeNode parent, string prefix)
        {
            int first = i;
            int open = -1;
            for (int k = i; k < _tokens.Count; k++)
            {
                string text = TextOf(k);
                if (text == ";" || text == "{" || text == "}" || text == "=")
                    break;
                if (text == "(")
                {
                    if (k > first && IsIdentifier(TextOf(k - 1)) && !_specifiers.Contains(TextOf(k - 1)))
                    {
                        open = k;
                        break;
                    }
                    k = Closing(k);
                }
            }
            bool inClass = parent != null && (parent.Kind == vsCMElement.vsCMElementClass || parent.Kind == vsCMElement.vsCMElementStruct);
            if (open < 0)
            {
                int last = i;
                SkipStatement(ref i);
                string variable = Enumerable.Range(first, Math.Max(0, i - first)).Select(TextOf).TakeWhile(text => text != "=" && text != "[" && text != ";" && text != "{")
                    .LastOrDefault(IsIdentifier);
                if (!inClass || variable == null || i == last)
                {
                    if (i == last)
                        i++;
                    return null;
                }
                CodeNode field = NewNode(vsCMElement.vsCMElementVariable, first, variable, parent, prefix);
                field.End = _tokens[i - 1].End;
                return field;
            }

            int close = Closing(open);
            int nameIndex = open - 1;
            string name = TextOf(nameIndex);
            if (TextOf(nameIndex - 1) == "~")
                name = "~" + TextOf(--nameIndex + 1);
            List<string> qualifier = new List<string>();
            while (nameIndex - 2 >= first && TextOf(nameIndex - 1) == "::" && IsIdentifier(TextOf(nameIndex - 2)))
            {
                qualifier.Insert(0, TextOf(nameIndex - 2));
                nameIndex -= 2;
            }

            // After the parameters: const, override, "= 0", or a constructor's initializers, up to the body or ";".
            int j = close + 1;
            for (; j < _tokens.Count && TextOf(j) != "{" && TextOf(j) != ";" && TextOf(j) != "}"; j++)
            {
                if (TextOf(j) == "(")
                    j = Closing(j);
                else if (TextOf(j) == ":")
                {
                    for (j++; j < _tokens.Count && TextOf(j) != ";" && TextOf(j) != "}"; j++)
                    {
                        if (TextOf(j) == "(" || (TextOf(j) == "{" && IsIdentifier(TextOf(j - 1))))
                            j = Closing(j);
                        else if (TextOf(j) == "{")
                            break;
                    }
                    break;
                }
            }

            CodeNode function = NewNode(vsCMElement.vsCMElementFunction, first, name, parent, prefix);
            function.NameStart = _tokens[open - 1].Start - (name.StartsWith("~") ? 1 : 0);
            function.NameEnd = _tokens[open - 1].End;
            function.ParametersEnd = _tokens[close].Start;
            // This stub sets the constructor kind only when the name equals the enclosing scope's
            // name. A destructor, and a constructor defined outside its class as "C::C()", both
            // get vsCMFunctionFunction, unlike Visual Studio, which reports vsCMFunctionDestructor
            // and vsCMFunctionConstructor.
            function.FunctionKind = parent != null && name == parent.Name ? vsCMFunction.vsCMFunctionConstructor : vsCMFunction.vsCMFunctionFunction;
            function.Type = TypeOf(Enumerable.Range(first, nameIndex - first).Select(index => _tokens[index]).ToList());
            if (qualifier.Count > 0)
            {
                function.QualifiedClass = prefix + string.Join("::", qualifier);
                function.FullName = function.QualifiedClass + "::" + name;
            }
            if (inClass)
                function.Class = parent;
            function.Parameters = Parameters(open, close, function);
            if (TextOf(j) == "{")
            {
                int end = Closing(j);
                function.BodyOpen = _tokens[j].End;
                function.BodyClose = _tokens[end].Start;
                function.BodyStart = FirstBodyLine(function.BodyOpen);
                function.End = _tokens[end].End;
                i = end + 1;
                return function;
            }
            // A declaration counts only as a class member; outside a class only definitions do.
            function.End = _tokens[Math.Min(j, _tokens.Count - 1)].End;
            i = TextOf(j) == ";" ? j + 1 : j;
            // Outside a class, a declaration without a body yields no element in this stub; only
            // definitions become functions there.
            return inClass ? function : null;
        }

        private List<CodeNode> Parameters(int open, int close, CodeNode function)
        {
            List<CodeNode> parameters = new List<CodeNode>();
            int start = open + 1;
            for (int i = open + 1; i <= close; i++)
            {
                if (TextOf(i) == "(" || TextOf(i) == "<" || TextOf(i) == "[" || TextOf(i) == "{")
                    i = Closing(i);
                else if (TextOf(i) == "," || i == close)
                {
                    List<Token> tokens = _tokens.GetRange(start, i - start);
                    start = i + 1;
                    int equal = tokens.FindIndex(token => token.Text == "=");
                    List<Token> declaration = equal < 0 ? tokens : tokens.GetRange(0, equal);
                    if (declaration.Count == 0 || (declaration.Count == 1 && declaration[0].Text == "void"))
                        continue;
                    int nameIndex = declaration.FindLastIndex(token => token.Text == "[");
                    nameIndex = nameIndex > 0 ? nameIndex - 1 : declaration.Count - 1;
                    bool named = declaration.Count > 1 && IsIdentifier(declaration[nameIndex].Text) && declaration[nameIndex - 1].Text != "::";
                    CodeNode parameter = NewNode(vsCMElement.vsCMElementParameter, 0, named ? declaration[nameIndex].Text : string.Empty, function, string.Empty);
                    parameter.Start = tokens[0].Start;
                    parameter.End = tokens[tokens.Count - 1].End;
                    parameter.NameStart = named ? declaration[nameIndex].Start : parameter.End;
                    parameter.NameEnd = named ? declaration[nameIndex].End : parameter.End;
                    parameter.Type = TypeOf(named ? declaration.GetRange(0, nameIndex) : declaration);
                    parameters.Add(parameter);
                }
            }
            return parameters;
        }

        private CodeNode NewNode(vsCMElement kind, int first, string name, CodeNode parent, string prefix)
        {
            int start = _tokens[first].Start;
            int lineStart = _buffer.LineStart(_buffer.LineOf(start));
            string indent = _buffer.Text.Substring(lineStart, start - lineStart);
            return new CodeNode
            {
                Kind = kind,
                Name = name,
                FullName = prefix + name,
                Start = start,
                End = start,
                Indent = indent.Trim().Length == 0 ? indent : string.Empty,
                Parent = parent
            };
        }

        private int FirstBodyLine(int offset)
        {
            int lineEnd = _buffer.LineEnd(_buffer.LineOf(offset));
            return _buffer.Text.Substring(offset, lineEnd - offset).Trim().Length == 0 ? _buffer.LineStart(_buffer.LineOf(offset) + 1) : offset;
        }

        /// <summary>The type that the tokens name, without the specifiers; "const char *" and the like.</summary>
        private static TypeRef TypeOf(List<Token> tokens)
        {
            string text = string.Empty;
            string previous = string.Empty;
            for (int i = 0; i < tokens.Count; i++)
            {
                string token = tokens[i].Text;
                if (token == "__declspec" || token == "__attribute__")
                {
                    int depth = 0;
                    for (i++; i < tokens.Count; i++)
                    {
                        depth += tokens[i].Text == "(" ? 1 : tokens[i].Text == ")" ? -1 : 0;
                        if (depth == 0)
                            break;
                    }
                    continue;
                }
                if (_specifiers.Contains(token) || token.StartsWith("\""))
                    continue;
                if (text.Length > 0 && token != "::" && previous != "::" && token != "<" && token != ">" && token != "," && previous != "<")
                    text += " ";
                text += token;
                previous = token;
            }
            vsCMTypeRef kind = text.Contains("*") ? vsCMTypeRef.vsCMTypeRefPointer : text switch
            {
                "void" => vsCMTypeRef.vsCMTypeRefVoid,
                "int" => vsCMTypeRef.vsCMTypeRefInt,
                "long" => vsCMTypeRef.vsCMTypeRefLong,
                "short" => vsCMTypeRef.vsCMTypeRefShort,
                "char" => vsCMTypeRef.vsCMTypeRefChar,
                "bool" => vsCMTypeRef.vsCMTypeRefBool,
                "float" => vsCMTypeRef.vsCMTypeRefFloat,
                "double" => vsCMTypeRef.vsCMTypeRefDouble,
                _ => vsCMTypeRef.vsCMTypeRefCodeType
            };
            return new TypeRef(text, text, kind, null);
        }
    }
}
