/*
 * Base class for language-specific code generators that find, insert, replace and navigate to
 * functions in a Visual Studio project through the EnvDTE code model. The public methods usually
 * narrow the search to the members of the class named by a FunctionDescriptor. GetFunctionElement
 * then walks those elements, and ValidatePrototype checks class, name, optional return type and
 * parameters through virtual compare hooks. Derived classes override those hooks as well as
 * AddFunction and ReplaceFunction. The protected text helpers append text, add missing using or
 * Imports lines, and place function text around an existing function.
 */
using System;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using EnvDTE;

namespace NationalInstruments.Internal.VSCodeGeneration
{
    #region CodeGenerator
    [ClassInterface(ClassInterfaceType.None)]
    abstract public class CodeGenerator
    {
        /// <summary>
        /// Set once by the constructor, which throws VSDTEIsNullError on null, so later code can
        /// use it without a null check.
        /// </summary>
        protected _DTE _dte = null;
        /// <summary>
        /// GetCurrentUsingStatements puts the trimmed keyword between these two pieces. The
        /// resulting pattern matches optional leading whitespace, then the keyword, and captures
        /// the rest of the line as group 1.
        /// </summary>
        private static string _usingStatementRegexStart = "^\\s*";
        private static string _usingStatementRegexEnd = "(.*)";
        /// <summary>
        /// Matches a line whose first non-space text is //, so those lines can be passed over while
        /// scanning the block of using statements.
        /// </summary>
        private static string _commentRegex = "^\\s*\\/\\/.*";
        public CodeGenerator(_DTE dte)
        {
            if (dte == null)
            {
                throw new VSException(VSErrorType.VSDTEIsNullError);
            }
            _dte = dte;
        }

        /// <summary>
        /// Adds the specified function in the codeModel. Needs to be overridden in any derived class that supports
        /// language 
        /// </summary>
        /// <param name="function"></param>
        /// <param name="codeModel"></param>
        /// <param name="source"></param> 
        /// <param name="sourceDoc"></param>
        /// <returns></returns>
        virtual protected CodeFunction AddFunction(FunctionDescriptor function, CodeClass codeClass, CodeModel codeModel, ProjectItem source, TextDocument sourceDoc, CodeElement previousElement, InsertFunctionOption insertFunctionOption)
        {
            // The base returns null, and Insert then skips moving the cursor; the actual text
            // insertion comes from derived overrides.
            return null;
        }

        /// <summary>
        /// Replaces the specified codeFunction with a new function.
        /// </summary>
        /// <param name="func"></param>
        /// <param name="function"></param>
        /// <param name="source"></param> 
        /// <param name="sourceDoc"></param>
        /// <returns></returns>
        virtual protected CodeFunction ReplaceFunction(CodeClass codeClass, CodeFunction func, FunctionDescriptor function, ProjectItem source, TextDocument sourceDoc, CodeModel codeModel)
        {
            // The base also returns null here, so a replace through a generator without an
            // override edits nothing and leaves the cursor where it was.
            return null;
        }

        virtual protected void CheckFunctionTypes(Project project, FunctionDescriptor function)
        {
            // Implemented by subclasses as needed.
        }
        /// <summary>
        /// Returning true means the base never rejects a match on return type, even when
        /// checkReturnType is set.
        /// </summary>
        virtual protected bool CompareReturnType(CodeModel codeModel, CodeFunction codeFunction, FunctionDescriptor functionDescriptor)
        {
            return true;
        }
        /// <summary>
        /// Accepts every parameter as well, so without an override only class, name and parameter
        /// count decide a match.
        /// </summary>
        virtual protected bool CompareParameterType(CodeModel codeModel, CodeParameter codeParameter, FunctionParameter functionParameter,
            bool cSharpDistinguishOutAndRef)
        {
            return true;
        }

        /// <summary>
        /// Insert function into project.
        /// </summary>
        /// <param name="function"></param>
        /// <param name="sourceWindow"></param>
        /// <param name="insertOption"></param>
        /// <param name="newFunctionName"></param>
        virtual public void Insert(Project project, FunctionDescriptor function,
            Window sourceWindow, InsertFunctionOption insertOption, string newFunctionName)
        {
            // InsertReplace needs an existing match and rewrites it. InsertAbove and InsertBelow
            // add a renamed copy beside the match. Any other option, such as InsertNewFunction,
            // adds the function only when no match exists. In each case the cursor moves to the
            // result whenever the derived add or replace returns one.
            CodeFunction func = null;
            CodeElement insertElement = null;
            CodeModel codeModel = null;
            CodeClass codeClass = null;
            if (function.Language == FunctionLanguage.LanguageNone)
            {
                throw new VSException(VSErrorType.VSInvalidFunctionLanguageError, function.Name);
            }

            CodeElements codeElements = GetProjectElements(project);
            // The class is looked up for every language except C, and for C only when a class is
            // named. GetClass throws VSClassNotFoundError if the class is missing.
            if (function.Language != FunctionLanguage.LanguageC || function.Class != string.Empty)
            {
                codeClass = GetClass(function.Class, codeElements);
            }
            // codeElements still holds the project-level collection at this point; the next step
            // replaces it with the class members.
            codeModel = codeElements.Parent as CodeModel;
            if (function.Language != FunctionLanguage.LanguageC || function.Class != string.Empty)
            {
                codeElements = codeClass.Members;
            }
            TextDocument doc = null;

            try
            {
                // Return types are ignored here while out and ref are told apart. The not-found
                // error is tolerated unless replacing, which leaves func null. Because
                // insertElement is passed by reference, the value GetFunctionElement gave it
                // survives the error.
                func = GetFunction(function, codeElements, ProjectAsynchronousCall.GetCodeModel(project), insertOption, out insertElement, false, true);
            }
            catch (VSException)
            {
                if (insertOption == InsertFunctionOption.InsertReplace)
                {
                    throw;
                }
            }
            doc = ProjectItemAsynchronousCall.GetTextDocument(sourceWindow.ProjectItem);

            if (insertOption == InsertFunctionOption.InsertReplace)
            {
                // The replace actually occurs in the following method.
                func = ReplaceFunction(codeClass, func, function, sourceWindow.ProjectItem, doc, codeModel);
            }
            else if (insertOption == InsertFunctionOption.InsertAbove || insertOption == InsertFunctionOption.InsertBelow)
            {
                //Need to generate a new unique function name
                if (newFunctionName == string.Empty)
                {
                    function.Name = GenerateFunctionNameFromCodeElements(codeElements, ProjectAsynchronousCall.GetCodeModel(project), function, false, true);
                }
                else
                {
                    function.Name = newFunctionName;
                }
                // insertElement is the anchor that the search above left for the chosen option.
                func = AddFunction(function, codeClass, codeModel, sourceWindow.ProjectItem, doc, insertElement, insertOption);
            }
            else
            {
                // A match in this branch means the function already exists, which is an error for
                // a plain insert.
                if (func != null)
                {
                    throw new VSException(VSErrorType.VSFunctionAlreadyExistsError, function.Name);
                }
                // No anchor element is passed, so placement is left to the derived AddFunction.
                func = AddFunction(function, codeClass, codeModel, sourceWindow.ProjectItem, doc, null, insertOption);
            }
            if (func != null)
            {
                MoveCursor(func, sourceWindow, doc);
            }
        }

        /// <summary>
        /// Finds the specified function in the project and opens the file at the location of the function.
        /// </summary>
        /// <param name="project"></param>
        /// <param name="function"></param>
        public void GoToFunction(Project project, Window sourceWindow, FunctionDescriptor function)
        {
            // For C the search covers only the code elements of the source window's file, and the
            // descriptor's class is not looked up. Other languages search the members of the named
            // class across the project. Return types are compared and out and ref are treated
            // alike.
            CodeElements codeElements = null;

            if (function.Language == FunctionLanguage.LanguageC)
            {
                ProjectItem source = sourceWindow.ProjectItem;
                // Increased performance by just doing the file only
                codeElements = GetFileCodeElements(project, source);
            }
            else
            {
                codeElements = GetProjectElements(project);

                CodeClass codeClass = GetClass(function.Class, codeElements);
                codeElements = codeClass.Members;
            }
            CodeFunction func = GetFunction(function, codeElements, ProjectAsynchronousCall.GetCodeModel(project), true, false);
            // GetFunction throws when nothing matches, so this branch runs when the match lies in
            // a project item other than the source window's. The derived type check may throw
            // first; otherwise the same search is repeated and VSFunctionNotFoundError follows if
            // it still misses.
            if (func == null || func.ProjectItem != sourceWindow.ProjectItem)
            {
                CheckFunctionTypes(project, function);						// Throw VS exception if function descriptor language or return type is bad

                func = GetFunction(function, codeElements, ProjectAsynchronousCall.GetCodeModel(project), true, false);
                if (func == null || func.ProjectItem != sourceWindow.ProjectItem)
                {
                    throw new VSException(VSErrorType.VSFunctionNotFoundError, function.Name);
                }
            }
            TextDocument doc = ProjectItemAsynchronousCall.GetTextDocument(sourceWindow.ProjectItem);
            MoveCursor(func, sourceWindow, doc);
        }

        /// <summary>
        /// Checks whether a function exists and finds the project item that holds it
        /// </summary>
        /// <param name="project"></param>
        /// <param name="function"></param>
        /// <param name="actualSource"></param>
        public bool DoesFunctionExist(Project project, FunctionDescriptor function, bool checkReturnType, bool cSharpDistinguishOutAndRef, out ProjectItem actualSource)
        {
            // The search flags come from the caller. A missing class still throws
            // VSClassNotFoundError, but a missing function gives false.
            CodeFunction codeFunction = null;
            actualSource = null;

            CodeElements codeElements = GetProjectElements(project);
            CodeClass codeClass = null;
            if (function.Language != FunctionLanguage.LanguageC || function.Class != string.Empty)
            {
                codeClass = GetClass(function.Class, codeElements);
                codeElements = codeClass.Members;
            }
            bool exists = DoesFunctionExistInCodeElements(codeElements, ProjectAsynchronousCall.GetCodeModel(project), function, checkReturnType, cSharpDistinguishOutAndRef, out codeFunction);

            // set source
            if (codeFunction != null)
            {
                // actualSource is the matched function's item. Without a match it is the class's
                // item for languages other than C; for C it stays null.
                actualSource = codeFunction.ProjectItem;
            }
            else if (function.Language != FunctionLanguage.LanguageC)
            {
                actualSource = codeClass.ProjectItem;
            }

            return exists;
        }

        public string GenerateNewFunctionName(Project project, FunctionDescriptor function, bool checkReturnType, bool cSharpDistinguishOutAndRef)
        {
            // Uses the same scope rule as Insert, so candidate names are checked against the class
            // members or, for a classless C function, the whole project.
            CodeElements codeElements = GetProjectElements(project);
            if (function.Language != FunctionLanguage.LanguageC || function.Class != string.Empty)
            {
                CodeClass codeClass = GetClass(function.Class, codeElements);
                codeElements = codeClass.Members;
            }
            return GenerateFunctionNameFromCodeElements(codeElements, ProjectAsynchronousCall.GetCodeModel(project), function, checkReturnType, cSharpDistinguishOutAndRef);
        }

        virtual protected void MoveCursor(CodeFunction func, Window sourceWindow, TextDocument doc)
        {
            // Activate the source window.
            WindowAsynchronousCall.Activate(sourceWindow);
            // Go to the new function.
            TextPoint startPoint = CodeFunctionAsynchronousCall.GetStartPoint(func, vsCMPart.vsCMPartWhole);
            // The caret goes to the function's start, then to its body start, and ends on the
            // first non-blank text of that body line.
            TextDocumentAsynchronousCall.SelectionMoveToPoint(doc, startPoint, false);

            TextPoint bodyStartPoint = CodeFunctionAsynchronousCall.GetStartPoint(func, vsCMPart.vsCMPartBody);
            TextDocumentAsynchronousCall.SelectionMoveToPoint(doc, bodyStartPoint, false);
            TextDocumentAsynchronousCall.SelectionStartOfLine(doc, vsStartOfLineOptions.vsStartOfLineOptionsFirstText, false);
        }

        /// <summary>
        /// Wraps GetFunctionElement so that a miss becomes VSFunctionNotFoundError; neither
        /// overload returns null.
        /// </summary>
        protected CodeFunction GetFunction(FunctionDescriptor function, CodeElements codeElements, CodeModel codeModel, InsertFunctionOption insertOption, out CodeElement insertElement, bool checkReturnType, bool cSharpDistinguishOutAndRef)
        {
            CodeFunction func = GetFunctionElement(codeElements, function, codeModel, insertOption, out insertElement, checkReturnType, cSharpDistinguishOutAndRef);
            if (func == null)
            {
                throw new VSException(VSErrorType.VSFunctionNotFoundError, function.Name);
            }
            return func;
        }
        protected CodeFunction GetFunction(FunctionDescriptor function, CodeElements codeElements, CodeModel codeModel, bool checkReturnType, bool cSharpDistinguishOutAndRef)
        {
            CodeElement insertElement = null;
            // With InsertNewFunction, insertElement is set only for a VB or C match, and this
            // overload discards it anyway.
            return GetFunction(function, codeElements, codeModel, InsertFunctionOption.InsertNewFunction, out insertElement, checkReturnType, cSharpDistinguishOutAndRef);
        }
        protected CodeClass GetClass(string className, CodeElements ce)
        {
            CodeClass cls = GetClassElement(ce, className);
            if (cls == null)
            {
                throw new VSException(VSErrorType.VSClassNotFoundError, className);
            }
            return cls;
        }
        protected FunctionLanguage GetFunctionLanguage(string lang)
        {
            // Maps code model language identifier strings to FunctionLanguage. No string maps to
            // LanguageC, and any unknown value gives LanguageNone.
            FunctionLanguage language = FunctionLanguage.LanguageNone;
            if (lang == "{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}")
            {
                language = FunctionLanguage.LanguageCSharp;
            }
            else if (lang == "{B5E9BD33-6D3E-4B5D-925E-8A43B79820B4}")
            {
                language = FunctionLanguage.LanguageVB;
            }
            else if (lang == "{B5E9BD32-6D3E-4B5D-925E-8A43B79820B4}")
            {
                language = FunctionLanguage.LanguageVC;
            }
            return language;
        }
        protected CodeClass GetClassElement(CodeElements ce, string className)
        {
            // Returns the first class in enumeration order whose short or full name equals
            // className. Namespaces are entered only for the identifiers that GetFunctionLanguage
            // maps to C# and VB, and C++ member functions defined outside their class lead back to
            // that class.
            foreach (CodeElement e in ce)
            {
                vsCMElement element = e.Kind;
                if (element == vsCMElement.vsCMElementClass)
                {
                    CodeClass cls = e as CodeClass;
                    // can happen with enums in VB
                    if (cls != null && (e.Name == className || e.FullName == className))
                    {
                        return cls;
                    }
                }
                else if (element == vsCMElement.vsCMElementNamespace)
                {
                    CodeNamespace ns = e as CodeNamespace;
                    if (ns != null && (ns.Language == "{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}" || ns.Language == "{B5E9BD33-6D3E-4B5D-925E-8A43B79820B4}"))
                    {
                        // The name is split at its first dot, so Outer.Inner.Cls inside namespace
                        // Outer recurses with Inner.Cls, removing one namespace per level. The
                        // recursive result, null included, is returned at once, so later sibling
                        // elements are not tried.
                        int index = className.IndexOf(".", StringComparison.Ordinal);
                        if (index >= 0)
                        {
                            // Parse the namespace from the class name
                            string namespaceName = className.Substring(0, index);
                            if (ns.Name == namespaceName)
                            {
                                if (className.Length > index + 1)
                                {
                                    // Parse the class name from the string
                                    className = className.Substring(index + 1);
                                    // Go into the namespace and find the class in it
                                    return GetClassElement(ns.Members, className);
                                }
                            }
                        }
                    }
                }
                else if (element == vsCMElement.vsCMElementFunction)
                {
                    // C++ functions defined outside the class or struct are not found as part
                    // of the element tree, so the class is taken from the function's collection.
                    CodeFunction cf = e as CodeFunction;
                    // For className Shape, a C++ function whose full name starts with Shape::
                    // returns its containing collection cast to CodeClass. If that collection is
                    // not a CodeClass, the method returns null right here.
                    if (cf != null && cf.Language == "{B5E9BD32-6D3E-4B5D-925E-8A43B79820B4}" &&
                        cf.FullName.StartsWith(className + "::", StringComparison.Ordinal))
                    {
                        return cf.Collection as CodeClass;
                    }
                }
            }
            return null;
        }
        protected CodeFunction GetFunctionElement(CodeElements ce, FunctionDescriptor function, CodeModel codeModel, InsertFunctionOption insertOption, out CodeElement insertElement, bool checkReturnType, bool cSharpDistinguishOutAndRef)
        {
            // Returns the first function that ValidatePrototype accepts, scanning in order. For
            // InsertBelow, and for any VB or C match, insertElement is the match itself. For
            // InsertAbove it is the element just before the match: members A, B, F with a match on
            // F give B, a match on the first element leaves null, and no match leaves the last
            // element.
            insertElement = null;
            foreach (CodeElement c in ce)
            {
                vsCMElement element = c.Kind;
                if (element == vsCMElement.vsCMElementFunction)
                {
                    // When the collection's parent is not a class the class name stays empty, so
                    // functions there can never match a descriptor for a language other than C.
                    CodeClass parentClass = ce.Parent as CodeClass;
                    CodeFunction cf = c as CodeFunction;
                    string cName = string.Empty;
                    if (parentClass == null)
                    {
                        if (function.Language == FunctionLanguage.LanguageC)
                        {
                            // Special case for C++.  The parent is null because it is defined out-of-class.
                            // Using code model to model the fact that you will be replacing toplevel functions in C++
                            cName = GetClassName(cf.FullName);
                        }
                    }
                    else
                    {
                        cName = parentClass.FullName;
                    }
                    if (ValidatePrototype(cName, cf, function, codeModel, checkReturnType, cSharpDistinguishOutAndRef))
                    {
                        if (insertOption == InsertFunctionOption.InsertBelow || function.Language == FunctionLanguage.LanguageVB || function.Language == FunctionLanguage.LanguageC)
                        {
                            insertElement = c;
                        }
                        return cf;
                    }
                }
                if (insertOption == InsertFunctionOption.InsertAbove)
                {
                    insertElement = c;
                }
            }
            return null;
        }

        /// <summary>
        /// all uses of project.CodeModel can be used by the derived class to have the subclass strip out the CodeElements that 
        /// are not suitable for the particular language.
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        virtual protected CodeElements GetProjectElements(Project project)
        {
            return ProjectAsynchronousCall.GetCodeModelElements(project);
        }

        virtual protected CodeElements GetFileCodeElements(Project project, ProjectItem source)
        {
            // GoToFunction's file-only C search goes through this hook, so a derived class can
            // filter that scope too.
            return ProjectAsynchronousCall.GetFileCodeModelElements(project, source);
        }
        protected bool ValidatePrototype(string className, CodeFunction func, FunctionDescriptor tsFunc, CodeModel codeModel, bool checkReturnType, bool cSharpDistinguishOutAndRef)
        {
            // Returns true only when class, name, the optional return type and every parameter in
            // order all match; a null descriptor never matches.
            if (tsFunc == null)
            {
                return false;
            }
            if (tsFunc.Language != FunctionLanguage.LanguageC || tsFunc.Class != string.Empty)
            {
                if (className == string.Empty) return false;
                // The comparison uses the parent's FullName, so for a member of Ns.Shape the
                // descriptor's Class must be Ns.Shape, even though GetClassElement also finds that
                // class by its short name Shape.
                if (className != tsFunc.Class) return false;
            }
            else
            {
                // A classless C descriptor matches only free functions, whose class name is empty.
                if (className != string.Empty) return false;
            }
            if (func.Name != tsFunc.Name) return false;
            if (checkReturnType == true && !CompareReturnType(codeModel, func, tsFunc))
                return false;

            // Counts must agree before any type is compared. The code model numbers parameters
            // from 1, hence i + 1 against the descriptor's list, which starts at 0.
            if (CodeFunctionAsynchronousCall.GetParameterCount(func) != tsFunc.Parameters.Count) return false;
            for (int i = 0; i < tsFunc.Parameters.Count; ++i)
            {
                CodeParameter param = CodeFunctionAsynchronousCall.GetParameterItem(func, i + 1);
                FunctionParameter fp = tsFunc.Parameters[i];
                if (!CompareParameterType(codeModel, param, fp, cSharpDistinguishOutAndRef))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Checks if the function name specified already exists in the classname in the codeElements
        /// </summary>
        /// <param name="codeElements"></param>
        /// <param name="functionName"></param>
        /// <returns></returns>
        protected bool DoesFunctionNameExist(CodeElements codeElements, string functionName)
        {
            // Matches on name alone, so an overload with any parameters makes the name taken.
            foreach (CodeElement c in codeElements)
            {
                vsCMElement element = c.Kind;

                if (element == vsCMElement.vsCMElementFunction)
                {
                    CodeFunction cf = c as CodeFunction;
                    if (cf.Name == functionName)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        protected string GenerateTempFunctionName(CodeElements codeElements)
        {
            int id = 1;
            // Counts up from 1 and returns the first unused name: if TSGeneratedFunctionPrefix
            // followed by 1 and by 2 both exist, the result ends in 3.
            while (DoesFunctionNameExist(codeElements, StringConstants.TSGeneratedFunctionPrefix + id.ToString()))
                id++;

            return StringConstants.TSGeneratedFunctionPrefix + id.ToString();
        }


        protected bool DoesFunctionExistInCodeElements(CodeElements codeElements, CodeModel codeModel, FunctionDescriptor function,
            bool checkReturnType, bool cSharpDistinguishOutAndRef, out CodeFunction func)
        {
            bool exists = false;
            func = null;
            try
            {
                // Only a not-found error becomes false; any other VSException still propagates.
                func = GetFunction(function, codeElements, codeModel, checkReturnType, cSharpDistinguishOutAndRef);
                if (func != null)
                {
                    exists = true;
                }
            }
            catch (VSException ex)
            {
                if (ex.ErrorCode != VSErrorType.VSFunctionNotFoundError)
                {
                    throw;
                }
            }
            return exists;
        }

        protected string GenerateFunctionNameFromCodeElements(CodeElements codeElements, CodeModel codeModel, FunctionDescriptor function,
            bool checkReturnType, bool cSharpDistinguishOutAndRef)
        {
            // Each candidate differs from the descriptor only in its name. A candidate is
            // therefore taken only when a function with that name also matches the class and
            // parameters, and a same-named overload with other parameters does not block it.
            string newFunctionName = string.Empty;
            System.Numerics.BigInteger iter;
            bool exists = true;
            // RightToLeft takes all the trailing digits as the number. "Step12" gives the prefix
            // "Step" and the number 12, so the next tries are Step12, Step13 and so on.
            Regex numberRegex = new Regex("(.*)([0-9]+)", RegexOptions.RightToLeft);
            System.Text.RegularExpressions.Match numberMatch = numberRegex.Match(function.Name);
            string unnumberedProposedFunctionName;
            string numberAsString;
            if (numberMatch.Success == true)
            {
                unnumberedProposedFunctionName = numberMatch.Groups[1].Value;
                numberAsString = numberMatch.Groups[2].Value;
                // The number may be of any length. A name without a trailing digit starts at
                // 1, so "Step" is tried as "Step1" and the bare name is never tried.
                iter = System.Numerics.BigInteger.Parse(numberAsString);
            }
            else
            {
                unnumberedProposedFunctionName = function.Name;
                iter = 1;
            }
            while (exists)
            {
                // Leading zeros are lost in parsing, so Step007 is tried as Step7, Step8 and so
                // on. iter grows after each check, and the first candidate without a match is
                // returned.
                newFunctionName = unnumberedProposedFunctionName + iter.ToString();
                //Check Name
                FunctionDescriptor descriptor = new FunctionDescriptor(function);
                descriptor.Name = newFunctionName;
                CodeFunction func = null;
                exists = DoesFunctionExistInCodeElements(codeElements, codeModel, descriptor, checkReturnType, cSharpDistinguishOutAndRef, out func);
                iter++;
            }
            return newFunctionName;
        }

        protected void AddTextToEndOfFile(TextDocument doc, string text, bool format)
        {
            // Move to the end of the file.
            EditPoint endPoint = TextDocumentAsynchronousCall.EndPointCreateEditPoint(doc);
            // saveLocation keeps the end position from before the insert, so formatting covers the
            // range from there to endPoint.
            EditPoint saveLocation = EditPointAsynchronousCall.CreateEditPoint(endPoint);
            // Put the new function after an empty line.
            if (endPoint.LineCharOffset > 1)
            {
                text = StringConstants.NewLine + text;
            }
            EditPointAsynchronousCall.Insert(endPoint, StringConstants.NewLine + text);
            if (format)
            {
                EditPointAsynchronousCall.SmartFormat(saveLocation, endPoint);
            }
        }

        protected internal static UsingStatements GetCurrentUsingStatements(string fileText, FunctionLanguage language, ref int insertLine)
        {
            // Collects each matching line with the using keyword (Imports for VB) from the top of
            // the text and moves insertLine past the last one found; insertLine keeps the caller's
            // value if none is found.
            UsingStatements usingStatements = new UsingStatements();
            string usingString = StringConstants.Using;
            if (language == FunctionLanguage.LanguageVB)
            {
                usingString = StringConstants.VBImports;
            }
            char[] splitChars = StringConstants.SingleNewLine.ToCharArray();
            string[] allFileLines = fileText.Split(splitChars);
            Regex regEx = new Regex(_usingStatementRegexStart + usingString.Trim() + _usingStatementRegexEnd);
            Regex commentEx = new Regex(_commentRegex);
            int currentLine = 1;
            foreach (string line in allFileLines)
            {
                currentLine++;
                System.Text.RegularExpressions.Match match = regEx.Match(line);
                if (match.Success)
                {
                    UsingStatement usingStatement = new UsingStatement(match.Groups[1].Value.Trim());
                    usingStatements.Add(usingStatement);
                    insertLine = currentLine;
                }
                else if (line.Trim() != string.Empty && language != FunctionLanguage.LanguageVB)  // no empty lines allowed any place but at the top for TestStand sections(not C).
                {
                    // Outside VB the scan stops at the first line that is not blank, not a using
                    // line and not a // comment. VB text never enters this branch, so it is
                    // scanned to the end.
                    match = commentEx.Match(line);
                    if (!match.Success)
                    {
                        break;														// If its not a comment and not whitespace then jump out
                    }
                }

            }
            return usingStatements;
        }

        protected void AddUsingStatements(TextDocument doc, UsingStatements usingStatements,
            FunctionLanguage language)
        {
            string usingString = StringConstants.Using;
            if (language == FunctionLanguage.LanguageVB)
            {
                usingString = StringConstants.VBImports;
            }
            if (usingStatements.Count > 0)
            {
                int insertLine = 1;
                TextPoint startPoint = TextDocumentAsynchronousCall.GetStartPoint(doc);
                EditPoint startEditPoint = EditPointAsynchronousCall.TextPointCreateEditPoint(startPoint);
                TextPoint endPoint = TextDocumentAsynchronousCall.GetEndPoint(doc);
                string text = EditPointAsynchronousCall.GetText(startEditPoint, endPoint);
                UsingStatements existingUsingStatements = GetCurrentUsingStatements(text, language, ref insertLine);
                string usingStatementsToString = "";
                // Entries are checked only against statements already in the file, so an entry
                // listed twice in usingStatements is written twice.
                foreach (UsingStatement statement in usingStatements)
                {
                    if (!DoesUsingStatementExist(existingUsingStatements, statement, language))
                    {
                        usingStatementsToString += usingString + statement.Text + StringConstants.NewLine;
                    }
                }
                EditPointAsynchronousCall.MoveToLineAndOffset(startEditPoint, insertLine, 1);
                EditPointAsynchronousCall.Insert(startEditPoint, usingStatementsToString);
            }
        }

        protected bool DoesUsingStatementExist(UsingStatements existingUsingStatements, UsingStatement usingStatement, FunctionLanguage language)
        {
            foreach (UsingStatement existingStatement in existingUsingStatements)
            {
                // Two statements match when == holds or when their texts agree after
                // RemoveExtraWhitespace and then RemoveComments for the language.
                string newUsing = StringConstants.RemoveComments(StringConstants.RemoveExtraWhitespace(usingStatement.Text), language);
                string existingUsing = StringConstants.RemoveComments(StringConstants.RemoveExtraWhitespace(existingStatement.Text), language);
                if (existingStatement == usingStatement || existingUsing == newUsing)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Does comparison between types strings using if or contained in appropriate circumstances.
        /// </summary>
        /// <param name="newTypeString"></param>
        /// <param name="existingTypeString"></param>
        /// <returns></returns>
        protected bool CompareDotNetTypeStrings(string newTypeString, string existingTypeString)
        {
            // Accepts an exact trimmed match, or an existing type that is the new name with a
            // namespace in front. New String matches existing System.String but not the other way
            // round, and the comparison is case-sensitive.
            if (existingTypeString.Trim() == newTypeString.Trim())
            {
                return true;
            }
            else if (existingTypeString.Trim().EndsWith("." + newTypeString.Trim(), StringComparison.Ordinal))
            {
                return true;
            }
            return false;
        }

        protected string GetClassName(string fullName)
        {
            string className = string.Empty;
            int subClass = fullName.LastIndexOf("::", StringComparison.Ordinal);
            // subClass must be above 0, so a name that starts with ::, such as ::Run, gives an
            // empty class name.
            if (subClass > 0)
                className = fullName.Substring(0, subClass);
            return className;
        }

        protected void AddFunctionText(TextDocument sourceDoc, string functionString, CodeFunction insertFunctionLoc, InsertFunctionOption insertOption)
        {
            TextPoint startPoint = null;
            TextPoint endPoint = null;
            EditPoint startEditPoint = null;
            EditPoint endEditPoint = null;

            // first get the start and endpoints for the insert location
            if (insertFunctionLoc == null)
            {
                // The rest of the code from below will ensure that this function is never
                // called when the insertFunctionLoc is null and the insertOption is InsertReplace
                // Since the insertOption InsertReplace is the only place where we can't just
                // end up at the end of the file. In reality if InsertReplace we'll never be at end
                // of file because there must be a function name to replace.
                startPoint = TextDocumentAsynchronousCall.GetStartPoint(sourceDoc);
                endPoint = TextDocumentAsynchronousCall.GetEndPoint(sourceDoc);
            }
            else
            {
                startPoint = CodeFunctionAsynchronousCall.GetStartPoint(insertFunctionLoc);
                endPoint = CodeFunctionAsynchronousCall.GetEndPoint(insertFunctionLoc);
            }

            if (insertOption == InsertFunctionOption.InsertReplace)
            {
                // Both edit points start at the function's start. The end point is moved to the
                // function's end, the range between them is deleted, and the new text is written
                // at the end point. The start point marks the beginning of the range to format.
                endEditPoint = EditPointAsynchronousCall.TextPointCreateEditPoint(startPoint);
                startEditPoint = EditPointAsynchronousCall.CreateEditPoint(endEditPoint);
                EditPointAsynchronousCall.MoveToPoint(endEditPoint, endPoint);
                EditPointAsynchronousCall.Delete(startEditPoint, endEditPoint);
                EditPointAsynchronousCall.Insert(endEditPoint, functionString);
            }
            else if (insertOption == InsertFunctionOption.InsertBelow)
            {
                // The text goes at the start of the line after the function's last line, with a
                // line break in front.
                endEditPoint = EditPointAsynchronousCall.TextPointCreateEditPoint(endPoint);
                EditPointAsynchronousCall.LineDown(endEditPoint, 1);
                EditPointAsynchronousCall.StartOfLine(endEditPoint);
                startEditPoint = EditPointAsynchronousCall.CreateEditPoint(endEditPoint);
                EditPointAsynchronousCall.Insert(endEditPoint, StringConstants.NewLine + functionString);
            }
            else if (insertOption == InsertFunctionOption.InsertAbove)
            {
                // The text goes at the start of the function's first line, followed by a line
                // break, which pushes the function down.
                endEditPoint = EditPointAsynchronousCall.TextPointCreateEditPoint(startPoint);
                EditPointAsynchronousCall.StartOfLine(endEditPoint);
                startEditPoint = EditPointAsynchronousCall.CreateEditPoint(endEditPoint);
                EditPointAsynchronousCall.Insert(endEditPoint, functionString + StringConstants.NewLine);
            }
            else
            {
                // Any other option, InsertNewFunction included, returns without editing or
                // formatting.
                return;
            }

            // startEditPoint was copied before the insert, so formatting runs from the insertion
            // spot to endEditPoint.
            EditPointAsynchronousCall.SmartFormat(startEditPoint, endEditPoint);
        }
    }
    #endregion
}
