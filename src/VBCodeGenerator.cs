using System.Linq;
using System.Text;
using System;
using System.Runtime.InteropServices;

namespace NationalInstruments.Internal.VSCodeGeneration
{
    /// <summary>
    /// This class in the sample "Function wizard" plug-in provides all the functionality
    /// needed to place Visual Basic .Net code into a project.  In particular, 
    /// it provides the base functionality that is needed to place .Net code (VB or C#)
    /// into a project.  Visual Basic .Net specific functionality is the 
    /// <see cref="GetFunctionText">GetFunctionText</see>, which places Visual Basic specific syntax 
    /// around a function body to provide the full definition of a function.  For C#
    /// this class is overwritten by the class <see cref="CSCodeGenerator">CSCodeGenerator</see> 
    /// to provide C# specific code placement. 
    /// <para/>
    /// C# is different then Visual Basic because C# does not allow function 
    /// creation in a namespace only in a class.  
    /// So there may be some FunctionWizard 
    /// Visual Basic specific functionality that is in the base 
    /// <see cref="CodeGenerator">CodeGenerator</see> class.  
    /// <para/>
    /// This class overwrites the <see cref="CodeGenerator">CodeGenerator</see> base class methods 
    /// <see cref="AddFunction">AddFunction</see>, 
    /// <see cref="ReplaceFunction">ReplaceFunction</see>, and 
    /// <see cref="CompareReturnType">CompareReturnType</see>.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class VBCodeGenerator : CodeGenerator
    {
	    #region Constructors	
        /// <summary>
        /// Constructor creates a instance of the object and sets the environment's DTE object.
        /// </summary>
        public VBCodeGenerator(EnvDTE._DTE dte) : base (dte)
        {
        }
        #endregion

	    #region Methods

        /// <summary>
        /// Inserts the Visual Basic Net function in the project.  This class is called from 
        /// AddFunctionToTargetFunction in the CodeGenerator class as part of the function placement 
        /// mediation between C# and Visual Basic code generators.
        /// </summary>
        /// <param name="function">contains the function data.</param>
        /// <param name="codeClass">The code class that corresponds to the PanelGUID.  If PanelGUID is 
        /// empty then the codeClass is the codeClass of the selected code, which is the source parameter.</param>
        /// <param name="codeModel">code model object is a common property for all project items.</param>
        /// <param name="source">the source project item corresponds to the file.</param>
        /// <param name="sourceDoc">if the source text file is not open then this open text file is used 
        /// instead.</param>
        /// <param name="previousElement">is the of the selected code.</param>
        /// <param name="insertFunctionOption">determines if the function comes before or after the previousElement.</param>
        /// <returns>A new function.</returns>
        protected override EnvDTE.CodeFunction AddFunction(FunctionDescriptor function, EnvDTE.CodeClass codeClass, 
                                                      EnvDTE.CodeModel codeModel, EnvDTE.ProjectItem source, 
                                                      EnvDTE.TextDocument sourceDoc, EnvDTE.CodeElement previousElement,
                                                      InsertFunctionOption insertFunctionOption)
        {

            // The result is not used, but the call still runs against codeClass.Members, so
            // codeClass must not be null here.
            GenerateTempFunctionName(codeClass.Members);
            string functionText = GetFunctionText(function);
            EnvDTE.CodeFunction newFunction;

            // With no element to anchor to, or when AddAtEnd is asked for, the text is appended at
            // the end of the class. Otherwise it goes before, after or in place of
            // previousElement.
            if (previousElement == null || insertFunctionOption == InsertFunctionOption.AddAtEnd) 
            {
                AddNewCodeFunction(functionText, codeClass);
            } 
            else 
            {
                // The as cast gives null if previousElement is not a function, and that null is
                // passed on to AddFunctionText.
                EnvDTE.CodeFunction previousFunction = previousElement as EnvDTE.CodeFunction;
                AddFunctionText(sourceDoc, 
                                functionText, 
                                previousFunction, 
                                insertFunctionOption);
            }

            //Add using statements
            AddUsingStatements(sourceDoc, function.UsingStatements, FunctionLanguage.LanguageVB);

            // The new function is found again by descriptor after insertion, because the text
            // insert does not return a code element.
            newFunction = null;
            if (codeClass == null) 
            {
                // With no class, the search runs over the whole code model's top-level elements.
                newFunction = GetFunction(function, codeModel.CodeElements, codeModel, true, true);
            }
            else 
            {
                newFunction = GetFunction(function, codeClass.Members, codeModel, true, true);
            }

            return newFunction;

        }

        /// <summary>
        /// Replaces the Visual Basic Net function in the project.  This class is called from 
        /// ReplaceFunctionInTargetFunction in the CodeGenerator class as part of the function placement 
        /// mediation between C# and Visual Basic code generators.
        /// </summary>
        /// <param name="codeClass">The code class that corresponds to the PanelGUID.  If PanelGUID is 
        /// empty then the codeClass is the codeClass of the selected code, which is the source parameter.</param>
        /// <param name="func">The function that is to be replaced.</param>
        /// <param name="function">contains the the new function data.</param>
        /// <param name="source">the source project item corresponds to the file.</param>
        /// <param name="sourceDoc">if the source text file is not open then this open text file is used 
        /// instead.</param>
        /// <param name="codeModel">code model object is a common property for all project items.</param>
        /// <returns>The new function that replaced the function previously there.</returns>
        protected override EnvDTE.CodeFunction ReplaceFunction(EnvDTE.CodeClass codeClass, EnvDTE.CodeFunction func, 
                                                              FunctionDescriptor function, EnvDTE.ProjectItem source,
                                                              EnvDTE.TextDocument sourceDoc, EnvDTE.CodeModel codeModel)
        {

            string functionText = GetFunctionText(function);

            // Replacement is done as a text edit over func's range, and then the result is looked
            // up again by descriptor.
            AddFunctionText(sourceDoc, functionText, func, InsertFunctionOption.InsertReplace);

            //Add using statements
            AddUsingStatements(sourceDoc, function.UsingStatements, FunctionLanguage.LanguageVB);

            return GetFunction(function, codeClass.Members, codeModel, true, true);

        }

        /// <summary>
        /// This method is place holder useful for C# where functions can only be placed 
        /// in classes.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="function">contains the function data.</param>
        protected override void CheckFunctionTypes(EnvDTE.Project project, FunctionDescriptor function)
        {
        }

        /// <summary>
        /// Compares code function's return type with return type specified by the function descriptor.
        /// Returns true if the types are the same.  Note: typeRef.AsFullName
        /// doesn't work for VS.net since AsFullName always returns the same string given a given type 
        /// regardless of the full path name has been given with the function definition.
        /// </summary>
        /// <param name="codeModel">Allows creation of elements and points in a code window.</param>
        /// <param name="codeFunction">The code element that we are comparing it against.</param>
        /// <param name="functionDescriptor">The function that is to be compared.</param>
        /// <returns>True if the types are the same.</returns>
        protected override bool CompareReturnType(EnvDTE.CodeModel codeModel, 
                                                 EnvDTE.CodeFunction codeFunction, 
                                                         FunctionDescriptor functionDescriptor)
        {
            // Return values are compared with the same rules as parameters, including the array
            // check and '+' to '.' nesting normalisation.
            return CompareTypes(codeFunction.Type, functionDescriptor.ReturnValue, 
                functionDescriptor.ReturnValueString, functionDescriptor.IsReturnValueArray);
        }

        /// <summary>
        /// Compares code function's return type with the parameter type specified by the function descriptor.
        /// Returns true if the types are the same. Note: typeRef.AsFullName
        /// doesn't work for VS.net since AsFullName always returns the same string given a given type 
        /// regardless of the full path name has been given with the function definition.
        /// </summary>
        /// <param name="codeModel">Allows creation of elements and points in a code window.</param>
        /// <param name="codeParameter">The code element that we are comparing it against.</param>
        /// <param name="functionParameter">The function parameter that is to be compared.</param>
        /// <param name="cSharpDistinguishOutAndRef">Allows C# to distinguish between out and
        /// ref parameters.  Visual Basic treats these types as the same, so this variable is ignored
        /// in this class.  This is a case where there is not a one to one mapping between 
        /// C# and Visual Basic.</param>
        /// <returns>True if the types are the same.</returns>
        protected override bool CompareParameterType(EnvDTE.CodeModel codeModel, EnvDTE.CodeParameter codeParameter, 
                                                    FunctionParameter functionParameter, 
                                                    bool cSharpDistinguishOutAndRef)
        {

            // cSharpDistinguishOutAndRef is not passed on, so ByRef-style differences never affect
            // the result here.
            return CompareTypes(codeParameter.Type, functionParameter.CodeRefType, 
                functionParameter.TypeString, functionParameter.IsArray);
        }

        /// <summary>
        /// This does the defining of the function, so it can get placed into code.  
        ///<example>
        /// Public Function dog(ByVal x As Integer) As Boolean
        ///</example>
        /// </summary>
        /// <param name="function">contains the function data.</param>
        /// <returns>The function define string.</returns>
        protected string GetFunctionText(FunctionDescriptor function)
        {
            
            // Put the function defintion together
            StringBuilder functionString = new StringBuilder();
            // Example: name dog, one parameter "ByVal " x of Integer, return Boolean gives "Public
            // Function dog (ByVal x As Integer) As Boolean", followed by the body and "End
            // Function".
            functionString.Append("Public ");

            //Only add modifier if not a blank string
            if (function.Modifiers != String.Empty) {
                // Modifiers are appended as they are, so they must carry their own trailing space.
                // The same holds for parameter modifiers below.
                functionString.Append(function.Modifiers);
            }
            if (function.IsVBSub) 
            {
                functionString.Append("Sub ");
            }
            else 
            {
                functionString.Append("Function ");
            }

            functionString.Append(function.Name);

            // The space before the parenthesis is kept, so the output reads "dog (" and not
            // "dog(".
            functionString.Append(" (");

            FunctionParameters parameters = function.Parameters;
            int parmCount = 0;
                    
            foreach (FunctionParameter functionParameter in parameters) 
            {
                //Only add a comma if there is more then one parameter
                if (parmCount > 0) 
                {
                    functionString.Append(", ");
                }
                parmCount++;

                //Only add modifier if not a blank string
                if (functionParameter.Modifier != String.Empty) {
                    functionString.Append(functionParameter.Modifier);
                }
                functionString.Append(functionParameter.Name + " As " + 
                                     functionParameter.TypeString);
                // Array brackets are added to the parameters of functions and subs alike.
                if (functionParameter.CodeRefType != null) 
                {
                    if (functionParameter.CodeRefType.TypeKind == EnvDTE.vsCMTypeRef.vsCMTypeRefArray) 
                    {
                        functionString.Append("()");
                    }
                }
                //Only add default value if not a blank string
                if (functionParameter.DefaultValue != String.Empty) {
                    functionString.Append(" = " + functionParameter.DefaultValue);
                }
            }

            functionString.Append(")");

            //Add in the return value
            if (!function.IsVBSub) 
            {
                // When the return type is vsCMTypeRefObject, no As clause is written at all.
                if(function.ReturnValue == null || function.ReturnValue.TypeKind != EnvDTE.vsCMTypeRef.vsCMTypeRefObject)
                {
                    // The descriptor spells no return value as "Void". Writing it would give "As
                    // Void", which is not a VB type.
                    if(function.ReturnValueString != "Void")
                    {
                        functionString.Append (" As " + function.ReturnValueString);
                        if(function.ReturnValue != null && function.ReturnValue.TypeKind == EnvDTE.vsCMTypeRef.vsCMTypeRefArray)
                        {
                            functionString.Append("()");
                        }
                    }
                }
            }
            // Nothing is inserted between the signature and the body, so Body has to start with
            // its own line break and end with one before the End clause.
            functionString.Append(function.Body);
            //add End clause.
            if (function.IsVBSub) 
            {
                functionString.Append("End Sub");
            }
            else 
            {
                functionString.Append("End Function");
            }

            // Ends with CRLF so the next insertion starts on a fresh line.
            functionString.Append(StringConstants.NewLine);
            
            return functionString.ToString();   
        }

        /// <summary>
        /// Compares the type of the code function's type ref with the parameter types specified by 
        /// the function descriptor's type ref. Returns true if the types are the same.
        /// </summary>
        /// <param name="codeFuncTypeRef">The code function's type ref.</param>
        /// <param name="funcDescTypeRef">The function's type ref.</param>
        /// <param name="funcDescTypeStr">The function's type in a string format. This parameter is needed because we
        /// need to check if the function's type is empty check.</param>
        /// <param name="isArray">Indicates whether the type is an array or not.</param>
        /// <returns>True if the types are the same.</returns>
        protected bool CompareTypes(EnvDTE.CodeTypeRef codeFuncTypeRef, EnvDTE.CodeTypeRef funcDescTypeRef, 
                                string funcDescTypeStr, bool isArray)
        {
            // Reflection writes nested types as Outer+Inner, while the code model writes
            // Outer.Inner.
            funcDescTypeStr = funcDescTypeStr.Replace('+', '.');
            if (isArray)
            {
                // Array-ness must match on both sides before names are compared.
                if (codeFuncTypeRef.TypeKind != EnvDTE.vsCMTypeRef.vsCMTypeRefArray)
                {
                    return false;
                }

                //Compare C# variable type with FDTypeRef variable type: the descriptor names the
                // element type, which GetFunctionText writes before "()".
                if ((funcDescTypeStr != codeFuncTypeRef.ElementType.AsString) &&
                   (funcDescTypeStr != codeFuncTypeRef.ElementType.AsFullName))
                {
                    return false;
                }
            }
            else
            {
                if (codeFuncTypeRef.TypeKind == EnvDTE.vsCMTypeRef.vsCMTypeRefArray)
                {
                    return false;
                }

                // An empty descriptor type matches only a void code type.
                if (funcDescTypeStr == String.Empty)
                {
                    if (codeFuncTypeRef.TypeKind != EnvDTE.vsCMTypeRef.vsCMTypeRefVoid)
                    {
                        return false;
                    }
                }
                //Compare C# variable type with function descriptor variable type
                else if ((funcDescTypeStr != codeFuncTypeRef.AsString) &&
                        (funcDescTypeStr != codeFuncTypeRef.AsFullName))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Adds a new code function to the end of a class.
        /// </summary>
        /// <param name="functionString">
        /// The function string.
        /// </param>
        /// <param name="codeClass">
        /// The code class.
        /// </param>
        protected void AddNewCodeFunction(string functionString, EnvDTE.CodeClass codeClass)
        {
            // The insertion goes at the start of the class's last line, so the new function lands
            // before its closing statement.
            EnvDTE.TextPoint endPoint = CodeClassAsynchronousCall.GetEndPoint(codeClass);

            // Get text document and get a edit point of where to insert the new function
            EnvDTE.EditPoint editPoint = EditPointAsynchronousCall.TextPointCreateEditPoint(endPoint);

            // Place the Point at the begining of the line				
            EditPointAsynchronousCall.StartOfLine(editPoint);

            // Save where the new function should be placed.
            EnvDTE.EditPoint functionStartPoint = EditPointAsynchronousCall.CreateEditPoint(editPoint);

            EditPointAsynchronousCall.Insert(editPoint, functionString + StringConstants.NewLine);
            // Formats only the inserted range, from the saved start to where editPoint ended up
            // after Insert.
            EditPointAsynchronousCall.SmartFormat(functionStartPoint, editPoint);

        }

        #endregion
    }
}
