// Stand-in of Visual Studio, not Visual Studio: the C# and Visual Basic code model, read by Roslyn from
// the current text of a file; the types come from a compilation of the project's files of that language.
using System;
using System.Collections.Generic;
using System.Linq;
using EnvDTE;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.VisualBasic;
using CS = Microsoft.CodeAnalysis.CSharp.Syntax;
using VB = Microsoft.CodeAnalysis.VisualBasic.Syntax;

namespace VisualStudioStandIn
{
    internal class RoslynCode
    {
        private static readonly SymbolDisplayFormat _fullNameFormat = new SymbolDisplayFormat(
            typeQualificationStyle: SymbolDisplayTypeQualificationStyle.NameAndContainingTypesAndNamespaces,
            genericsOptions: SymbolDisplayGenericsOptions.IncludeTypeParameters);
        private static List<MetadataReference> _references;

        private readonly TextBuffer _buffer;
        private readonly SemanticModel _model;
        private readonly bool _isCSharp;

        private RoslynCode(TextBuffer buffer, SemanticModel model, bool isCSharp)
        {
            _buffer = buffer;
            _model = model;
            _isCSharp = isCSharp;
        }

        /// <summary>The constructs of a C# or Visual Basic file.</summary>
        internal static List<CodeNode> Parse(SourceFile file)
        {
            bool isCSharp = file.Language == CodeModelLanguageConstants.vsCMLanguageCSharp;
            SyntaxTree tree = ParseText(isCSharp, file.Buffer.Text);
            List<SyntaxTree> trees = new List<SyntaxTree> { tree };
            foreach (ProjectItem item in file.Item.ContainingProject.ProjectItems.Items)
            {
                if (item != file.Item && item.Source != null && item.Source.Language == file.Language)
                    trees.Add(ParseText(isCSharp, item.Source.Buffer.Text));
            }
            // Types resolve against the assemblies of the running runtime, gathered once per
            // process, not against the project's own references as in Visual Studio. A type from a
            // library the project references but the runtime lacks is therefore an error type here
            // and maps to vsCMTypeRefOther.
            if (_references == null)
                _references = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")).Split(System.IO.Path.PathSeparator)
                    .Select(path => (MetadataReference)MetadataReference.CreateFromFile(path)).ToList();
            Compilation compilation = isCSharp ? CSharpCompilation.Create("project", trees, _references) :
                (Compilation)VisualBasicCompilation.Create("project", trees, _references);
            return new RoslynCode(file.Buffer, compilation.GetSemanticModel(tree), isCSharp).Children(tree.GetRoot(), null);
        }

        private static SyntaxTree ParseText(bool isCSharp, string text)
        {
            return isCSharp ? CSharpSyntaxTree.ParseText(text) : VisualBasicSyntaxTree.ParseText(text);
        }

        private List<CodeNode> Children(SyntaxNode syntax, CodeNode parent)
        {
            List<CodeNode> nodes = new List<CodeNode>();
            foreach (SyntaxNode child in syntax.ChildNodes())
            {
                CodeNode node = _isCSharp ? CSharpNode(child, parent) : VisualBasicNode(child, parent);
                if (node != null)
                    nodes.Add(node);
            }
            return nodes;
        }

        private CodeNode CSharpNode(SyntaxNode syntax, CodeNode parent)
        {
            switch (syntax)
            {
                case CS.BaseNamespaceDeclarationSyntax space:
                    return WithMembers(NewNode(vsCMElement.vsCMElementNamespace, space, space.Name.ToString(), parent), space);
                case CS.TypeDeclarationSyntax type:
                    CodeNode typeNode = NewNode(type is CS.StructDeclarationSyntax ? vsCMElement.vsCMElementStruct :
                        type is CS.InterfaceDeclarationSyntax ? vsCMElement.vsCMElementInterface : vsCMElement.vsCMElementClass, type, type.Identifier.Text, parent);
                    typeNode.BodyOpen = type.OpenBraceToken.Span.End;
                    typeNode.BodyClose = type.CloseBraceToken.SpanStart;
                    return WithMembers(typeNode, type);
                case CS.EnumDeclarationSyntax enumeration:
                    // An enum gets no members in this stub, unlike the Visual Studio code model,
                    // which lists an enum's members.
                    return NewNode(vsCMElement.vsCMElementEnum, enumeration, enumeration.Identifier.Text, parent);
                case CS.DelegateDeclarationSyntax declaration:
                    return NewNode(vsCMElement.vsCMElementDelegate, declaration, declaration.Identifier.Text, parent);
                case CS.BaseMethodDeclarationSyntax method:
                    SyntaxToken identifier = method is CS.MethodDeclarationSyntax m ? m.Identifier :
                        method is CS.ConstructorDeclarationSyntax c ? c.Identifier : method.GetFirstToken();
                    CodeNode function = NewFunction(method, identifier, method.ParameterList, parent);
                    function.FunctionKind = method is CS.ConstructorDeclarationSyntax ? vsCMFunction.vsCMFunctionConstructor : vsCMFunction.vsCMFunctionFunction;
                    if (method.Body != null)
                    {
                        function.BodyOpen = method.Body.OpenBraceToken.Span.End;
                        function.BodyClose = method.Body.CloseBraceToken.SpanStart;
                        function.BodyStart = FirstBodyLine(function.BodyOpen);
                    }
                    else if (method.ExpressionBody != null)
                        function.BodyStart = method.ExpressionBody.Expression.SpanStart;
                    return function;
                case CS.BasePropertyDeclarationSyntax property:
                    return NewNode(vsCMElement.vsCMElementProperty, property, property.GetLastToken().Text, parent);
                // Event fields also match this case and become variables. A field declaring
                // several variables gives one node, named after its first variable. Visual Studio
                // instead gives events their own element kind and each variable its own element.
                case CS.BaseFieldDeclarationSyntax field:
                    return NewNode(vsCMElement.vsCMElementVariable, field, field.Declaration.Variables.First().Identifier.Text, parent);
                default:
                    return null;
            }
        }

        private CodeNode VisualBasicNode(SyntaxNode syntax, CodeNode parent)
        {
            switch (syntax)
            {
                case VB.NamespaceBlockSyntax space:
                    return WithMembers(NewNode(vsCMElement.vsCMElementNamespace, space, space.NamespaceStatement.Name.ToString(), parent), space);
                case VB.TypeBlockSyntax type:
                    CodeNode typeNode = NewNode(type is VB.ModuleBlockSyntax ? vsCMElement.vsCMElementModule : type is VB.StructureBlockSyntax ? vsCMElement.vsCMElementStruct :
                        type is VB.InterfaceBlockSyntax ? vsCMElement.vsCMElementInterface : vsCMElement.vsCMElementClass, type, type.BlockStatement.Identifier.Text, parent);
                    typeNode.BodyOpen = type.BlockStatement.Span.End;
                    typeNode.BodyClose = type.EndBlockStatement.SpanStart;
                    return WithMembers(typeNode, type);
                case VB.EnumBlockSyntax enumeration:
                    return NewNode(vsCMElement.vsCMElementEnum, enumeration, enumeration.EnumStatement.Identifier.Text, parent);
                case VB.MethodBlockBaseSyntax block:
                    VB.MethodBaseSyntax statement = block.BlockStatement;
                    CodeNode function = NewFunction(block, statement is VB.MethodStatementSyntax named ? named.Identifier : statement.DeclarationKeyword, statement.ParameterList, parent);
                    function.FunctionKind = block is VB.ConstructorBlockSyntax ? vsCMFunction.vsCMFunctionConstructor :
                        block.IsKind(Microsoft.CodeAnalysis.VisualBasic.SyntaxKind.SubBlock) ? vsCMFunction.vsCMFunctionSub : vsCMFunction.vsCMFunctionFunction;
                    function.BodyStart = FirstBodyLine(statement.Span.End);
                    return function;
                case VB.MethodStatementSyntax declaration:
                    return NewFunction(declaration, declaration.Identifier, declaration.ParameterList, parent);
                case VB.PropertyBlockSyntax property:
                    return NewNode(vsCMElement.vsCMElementProperty, property, property.PropertyStatement.Identifier.Text, parent);
                case VB.FieldDeclarationSyntax field:
                    // As in C#, a field line declaring several names gives one node named after
                    // the first, where Visual Studio gives one element per name.
                    return NewNode(vsCMElement.vsCMElementVariable, field, field.Declarators.First().Names.First().Identifier.Text, parent);
                default:
                    return null;
            }
        }

        private CodeNode WithMembers(CodeNode node, SyntaxNode syntax)
        {
            node.Members = Children(syntax, node);
            return node;
        }

        private CodeNode NewFunction(SyntaxNode syntax, SyntaxToken identifier, SyntaxNode parameterList, CodeNode parent)
        {
            CodeNode function = NewNode(vsCMElement.vsCMElementFunction, syntax, identifier.Text, parent);
            function.NameStart = identifier.SpanStart;
            function.NameEnd = identifier.Span.End;
            IMethodSymbol method = _model.GetDeclaredSymbol(syntax) as IMethodSymbol;
            if (method != null)
                function.Type = TypeOf(method.ReturnType);
            if (parameterList == null)
                return function;
            function.ParametersEnd = parameterList.GetLastToken().SpanStart;
            foreach (SyntaxNode parameter in parameterList.ChildNodes())
            {
                SyntaxToken name = parameter is CS.ParameterSyntax csParameter ? csParameter.Identifier : ((VB.ParameterSyntax)parameter).Identifier.Identifier;
                CodeNode node = NewNode(vsCMElement.vsCMElementParameter, parameter, name.Text, function);
                node.NameStart = name.SpanStart;
                node.NameEnd = name.Span.End;
                IParameterSymbol symbol = _model.GetDeclaredSymbol(parameter) as IParameterSymbol;
                if (symbol != null)
                    node.Type = TypeOf(symbol.Type);
                function.Parameters.Add(node);
            }
            return function;
        }

        private CodeNode NewNode(vsCMElement kind, SyntaxNode syntax, string name, CodeNode parent)
        {
            // The construct starts after its attributes.
            int start = syntax.DescendantTokens().First(token => !token.Parent.AncestorsAndSelf().Any(node => node.GetType().Name == "AttributeListSyntax")).SpanStart;
            int lineStart = _buffer.LineStart(_buffer.LineOf(start));
            string indent = _buffer.Text.Substring(lineStart, start - lineStart);
            return new CodeNode
            {
                Kind = kind,
                Name = name,
                FullName = parent == null || kind == vsCMElement.vsCMElementParameter ? name : parent.FullName + "." + name,
                Start = start,
                End = syntax.Span.End,
                Indent = indent.Trim().Length == 0 ? indent : string.Empty,
                Parent = parent
            };
        }

        /// <summary>The start of the line after the body's opening, unless the body goes on on that line.</summary>
        private int FirstBodyLine(int offset)
        {
            int lineEnd = _buffer.LineEnd(_buffer.LineOf(offset));
            return _buffer.Text.Substring(offset, lineEnd - offset).Trim().Length == 0 ? _buffer.LineStart(_buffer.LineOf(offset) + 1) : offset;
        }

        private TypeRef TypeOf(ITypeSymbol type)
        {
            IArrayTypeSymbol array = type as IArrayTypeSymbol;
            return new TypeRef(
                type.ToDisplayString(_isCSharp ? SymbolDisplayFormat.CSharpErrorMessageFormat : SymbolDisplayFormat.VisualBasicErrorMessageFormat),
                type.ToDisplayString(_fullNameFormat),
                array != null ? vsCMTypeRef.vsCMTypeRefArray : TypeKindOf(type),
                array != null ? TypeOf(array.ElementType) : null);
        }

        private static vsCMTypeRef TypeKindOf(ITypeSymbol type)
        {
            switch (type.SpecialType)
            {
                case SpecialType.System_Void: return vsCMTypeRef.vsCMTypeRefVoid;
                case SpecialType.System_Object: return vsCMTypeRef.vsCMTypeRefObject;
                case SpecialType.System_String: return vsCMTypeRef.vsCMTypeRefString;
                case SpecialType.System_Boolean: return vsCMTypeRef.vsCMTypeRefBool;
                case SpecialType.System_Char: return vsCMTypeRef.vsCMTypeRefChar;
                case SpecialType.System_Byte: return vsCMTypeRef.vsCMTypeRefByte;
                case SpecialType.System_Int16: return vsCMTypeRef.vsCMTypeRefShort;
                case SpecialType.System_Int32: return vsCMTypeRef.vsCMTypeRefInt;
                case SpecialType.System_Int64: return vsCMTypeRef.vsCMTypeRefLong;
                case SpecialType.System_Single: return vsCMTypeRef.vsCMTypeRefFloat;
                case SpecialType.System_Double: return vsCMTypeRef.vsCMTypeRefDouble;
                case SpecialType.System_Decimal: return vsCMTypeRef.vsCMTypeRefDecimal;
                default: return type.TypeKind == TypeKind.Error ? vsCMTypeRef.vsCMTypeRefOther : vsCMTypeRef.vsCMTypeRefCodeType;
            }
        }
    }
}
