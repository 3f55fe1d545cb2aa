/*
 * Adds a C# method to a class through the Visual Studio code model and checks existing methods
 * against a function descriptor. AddFunction creates the method, appends each parameter with its
 * modifier stripped, and records an edit point and the modifier text for each one. It then
 * replaces the body, renames the parameters and inserts the function modifiers. MoveCursor must
 * follow AddFunction: it writes the recorded modifiers at the saved edit points and then nulls
 * both lists. The return-type and parameter comparisons both go through CompareTypes, which strips
 * out/ref/params prefixes before comparing type names.
 */
using System;
using EnvDTE;
using EnvDTE80;
using System.Text.RegularExpressions;
using Microsoft.VisualStudio.Shell.Interop;
using System.Runtime.InteropServices;

namespace NationalInstruments.Internal.VSCodeGeneration
{
	/// Class for generating C#
	[ClassInterface(ClassInterfaceType.None)]
	public class CSCodeGenerator : CodeGenerator
	{
		/// <summary>
		/// Edit points at the start of each added parameter. They pair by index with
		/// _parameterModifiers and are consumed by MoveCursor.
		/// </summary>
		private System.Collections.Generic.List<EnvDTE.EditPoint> _parameterEditPoints;
		/// <summary>
		/// Filled in the same loop as _parameterEditPoints, so index i in both lists refers to the
		/// same parameter; entries look like "out ", "ref " or empty.
		/// </summary>
		private System.Collections.Generic.List<string> _parameterModifiers;

		public CSCodeGenerator(EnvDTE._DTE dte)
			: base(dte)
		{
			// Starting with empty lists means a MoveCursor before any AddFunction inserts nothing.
			_parameterEditPoints = new System.Collections.Generic.List<EnvDTE.EditPoint>();
			_parameterModifiers = new System.Collections.Generic.List<string>();
		}

		#region Hook code

		protected override CodeFunction AddFunction(
			FunctionDescriptor function,
			EnvDTE.CodeClass codeClass,
			CodeModel codeModel,
			ProjectItem source,
			TextDocument sourceDoc,
			CodeElement previousElement,
			InsertFunctionOption insertFunctionOption)
		{
			string sourceFile = source.Name;
			CodeFunction createdFunction = null;

			// With no anchor element, InsertAbove passes position 0, which puts the method first
			// in the class. Every other case passes -1, which appends it. When previousElement is
			// set, AddCodeFunction ignores the number and places the method after that element.
			if (previousElement == null && insertFunctionOption == InsertFunctionOption.InsertAbove)
				createdFunction = AddCodeFunction(codeClass, function, previousElement, 0, sourceFile);
			else
				createdFunction = AddCodeFunction(codeClass, function, previousElement, -1, sourceFile);

			FunctionParameters parameters = function.Parameters;
			
			// Fresh lists keep modifiers from an earlier generated function from being reapplied
			// in MoveCursor.
			_parameterEditPoints = new System.Collections.Generic.List<EnvDTE.EditPoint>();
			_parameterModifiers = new System.Collections.Generic.List<string>();

			for (int i = 0; i < parameters.Count; i ++)
			{
				// Parameters are appended in descriptor order, so code parameter i matches
				// descriptor parameter i; ReplaceFunction relies on this when renaming by index.
				_parameterEditPoints.Add(AddParameter(createdFunction, parameters[i]));
				_parameterModifiers.Add(parameters[i].Modifier);
			}

			// Update the body of the function and change the parameter names
			ReplaceFunction(codeClass, createdFunction, function, source, sourceDoc, codeModel);
			// Inserts the descriptor's modifier text right after the "public" that AddCodeFunction
			// always emits.
			AddFunctionModifiers(createdFunction, function.Modifiers, source);
			AddUsingStatements(sourceDoc, function.UsingStatements, FunctionLanguage.LanguageCSharp);

			return createdFunction;
		}

		protected override void MoveCursor(
			CodeFunction func,
			Window sourceWindow,
			TextDocument doc)
		{
			base.MoveCursor(func, sourceWindow, doc);

			// Modifiers are inserted only now, at the edit points taken when each parameter was
			// added.
			for (int i = 0; i < _parameterModifiers.Count; i ++)
				EditPointAsynchronousCall.Insert(
					_parameterEditPoints[i],
					_parameterModifiers[i]);

			// clear the list
			_parameterEditPoints = null;
			// Because the lists are nulled here, each MoveCursor needs a preceding AddFunction to
			// refill them.
			_parameterModifiers = null;
		}
		
		protected override CodeFunction ReplaceFunction(
			CodeClass codeClass,
			CodeFunction func,
			FunctionDescriptor function,
			ProjectItem source,
			TextDocument sourceDoc,
			CodeModel codeModel)
		{
			AddFunctionBody(func, source, function.Body);

			// update the parameter names
			int i=0;
			// Renames by position: the i-th code parameter takes the name of descriptor parameter
			// i.
			foreach(CodeParameter parameter in func.Parameters)
			{
				CodeParameterAsynchronousCall.ChangeName(parameter,function.Parameters[i].Name);
				i++;
			}

			return func;
		}

		/// <summary>
		/// C# performs no type check here; the override is intentionally empty.
		/// </summary>
		protected override void CheckFunctionTypes(
			Project project,
			FunctionDescriptor function)
		{}

		protected override bool CompareReturnType(
			EnvDTE.CodeModel codeModel,
			CodeFunction codeFunction,
			FunctionDescriptor functionDescriptor)
		{
			return CompareTypes(codeFunction.Type, functionDescriptor.ReturnValue, functionDescriptor.ReturnValueString, functionDescriptor.IsReturnValueArray);
		}

		protected override bool CompareParameterType(
			EnvDTE.CodeModel codeModel,
			EnvDTE.CodeParameter codeParameter,
			FunctionParameter functionParameter,
			bool cSharpDistinguishOutAndRef)
		{
			// The type is checked first; the modifier is then read from the parameter's own source
			// text.
			if (!CompareTypes(codeParameter.Type, functionParameter.CodeRefType, functionParameter.TypeString, functionParameter.IsArray))
				return false;

			// Check to see if the modifier matches
			string codeModifierText = EditPointAsynchronousCall.GetText(
				codeParameter.StartPoint.CreateEditPoint(),
				codeParameter.EndPoint);

			// Because && binds tighter than ||, "out " requires the text to start with "out " or
			// "ref ", and additionally with "out " when cSharpDistinguishOutAndRef is set. For
			// example, code "ref int x" passes when the flag is false and fails when it is true.
			// "ref " works the same way.
			if (functionParameter.Modifier == "out ")
			{
				if (cSharpDistinguishOutAndRef && !codeModifierText.StartsWith("out ", StringComparison.Ordinal) ||
					!codeModifierText.StartsWith("out ", StringComparison.Ordinal) && !codeModifierText.StartsWith("ref ", StringComparison.Ordinal) )
					return false;
			}
			else if (functionParameter.Modifier == "ref ")
			{
				if (cSharpDistinguishOutAndRef && !codeModifierText.StartsWith("ref ", StringComparison.Ordinal)
					|| !codeModifierText.StartsWith("out ", StringComparison.Ordinal) && !codeModifierText.StartsWith("ref ", StringComparison.Ordinal))
					return false;
			}
			else if (functionParameter.Modifier == string.Empty)
			{
				// An empty descriptor modifier rejects any out/ref parameter; other modifier
				// values fall through and match.
				if (codeModifierText.StartsWith("out ", StringComparison.Ordinal) || codeModifierText.StartsWith("ref ", StringComparison.Ordinal))
					return false;
			}

			return true;
		}
		#endregion

		#region Helper functions
		protected bool CompareTypes(
			CodeTypeRef codeFuncTypeRef, 
			CodeTypeRef funcDescTypeRef,
			string funcDescTypeStr,
			bool isArray)
		{
			// Without a descriptor type ref, the comparison uses the descriptor's type string:
			// array element names, full names, or the plain type string.
			if (funcDescTypeRef == null)
			{
				if (isArray)
				{
					if (codeFuncTypeRef.TypeKind != vsCMTypeRef.vsCMTypeRefArray) 
						return false;

					if (funcDescTypeStr != codeFuncTypeRef.ElementType.AsFullName) 
						return false;
				}
				else if (codeFuncTypeRef.AsFullName != string.Empty)
				{
					// Nested types written as "Outer+Inner" become "Outer.Inner" to match the code
					// model's full name.
					funcDescTypeStr = funcDescTypeStr.Replace('+', '.');	// replace + with dot for inner classes
					string codeFuncTypeStr = codeFuncTypeRef.AsFullName;
					
					codeFuncTypeStr	= RemoveParamModifiers(codeFuncTypeStr);
					funcDescTypeStr	= RemoveParamModifiers(funcDescTypeStr);
					
					if (!CompareDotNetTypeStrings(funcDescTypeStr, codeFuncTypeStr))
						return false;
				}
				else
				{
					string codeFuncTypeStr = codeFuncTypeRef.AsString;
					if (funcDescTypeStr != codeFuncTypeStr)
					{
						// CSharp stores our return value void as "System.Void" we need to change this to "void" to compare correctly
						bool csVoid = funcDescTypeStr == "System.Void" && codeFuncTypeStr == "void";
						if (!csVoid)
							return false;
					}
				}
			}
			else
			{
				// Compare the CodeTypeRef's
				string codeFuncTypeStr = codeFuncTypeRef.AsString;
				string funcDescTypeRefStr = funcDescTypeRef.AsString;
			
				// Strip off any out or ref modifiers
				codeFuncTypeStr = RemoveParamModifiers(codeFuncTypeStr);
				funcDescTypeRefStr = RemoveParamModifiers(funcDescTypeRefStr);

				// Only the descriptor side is normalised, turning a "String" type into "string".
				funcDescTypeRefStr = StringTypeToLower(funcDescTypeRefStr);
			
				if (!CompareDotNetTypeStrings(funcDescTypeRefStr, codeFuncTypeStr))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Strips at most one leading prefix, case-sensitively: "ref int" gives "int", but "ref out
		/// x" gives "out x".
		/// </summary>
		protected string RemoveParamModifiers(string typeString)
		{
			if (typeString.StartsWith("out ", StringComparison.Ordinal))
				typeString = typeString.Substring("out ".Length);
			else if (typeString.StartsWith("ref ", StringComparison.Ordinal))
				typeString = typeString.Substring("ref ".Length);
			else if (typeString.StartsWith("params ", StringComparison.Ordinal) )
				typeString = typeString.Substring("params ".Length);

			return typeString;
		}

		/// <summary>
		/// Tests only the first word; if it is exactly "String", every "String" in the text is
		/// lowercased. "String[]" becomes "string[]", while "System.String" is unchanged.
		/// </summary>
		protected string StringTypeToLower(string typeString)
		{
			Regex reg = new Regex(@"\w+");
			Match m = reg.Match(typeString);
			if (m.Success && m.Value == "String")
				typeString = typeString.Replace("String", "String".ToLowerInvariant());
	
			return typeString;
		}

		#endregion

		#region Code generation utility functions

		/// <summary>
		/// There are four branches. A null previousElement uses the numeric position; otherwise the
		/// method goes after that element. A null ReturnValue passes the return type as a string
		/// instead of a CodeTypeRef. The method is always public.
		/// </summary>
		protected CodeFunction AddCodeFunction (
				CodeClass codeClass,
				FunctionDescriptor function,
				EnvDTE.CodeElement previousElement,
				int position,
				string sourceFile)
		{
			if (previousElement == null)
			{
				if (function.ReturnValue == null)
					return CodeClassAsynchronousCall.AddFunction(
						codeClass,
						function.Name,
						EnvDTE.vsCMFunction.vsCMFunctionFunction,
						function.ReturnValueString,
						position,
						EnvDTE.vsCMAccess.vsCMAccessPublic,
						sourceFile);
				else
					return CodeClassAsynchronousCall.AddFunction(
						codeClass,
						function.Name,
						EnvDTE.vsCMFunction.vsCMFunctionFunction,
						function.ReturnValue,
						position,
						EnvDTE.vsCMAccess.vsCMAccessPublic,
						sourceFile);
			}
			else
			{
				if (function.ReturnValue == null)
					return CodeClassAsynchronousCall.AddFunction(
						codeClass,
						function.Name,
						EnvDTE.vsCMFunction.vsCMFunctionFunction,
						function.ReturnValueString,
						previousElement,
						EnvDTE.vsCMAccess.vsCMAccessPublic,
						sourceFile);
				else
					return CodeClassAsynchronousCall.AddFunction(
						codeClass,
						function.Name,
						EnvDTE.vsCMFunction.vsCMFunctionFunction,
						function.ReturnValue,
						previousElement,
						EnvDTE.vsCMAccess.vsCMAccessPublic,
						sourceFile);
			}
		}
		
		protected EditPoint AddParameter(
				CodeFunction function,
				FunctionParameter parameter)
		{
			// The modifier is left out of the type here; MoveCursor inserts it later at the
			// returned edit point.
			string paramTypeString = RemoveParamModifiers(parameter.TypeString.Trim());

			CodeParameter codeParameter = CodeFunctionAsynchronousCall.AddParameter(
				function, 
				parameter.Name,
				paramTypeString, 
				-1);

			return EditPointAsynchronousCall.TextPointCreateEditPoint(codeParameter.StartPoint);
		}

		protected void AddFunctionBody(
				CodeFunction function,
				ProjectItem source,
				string functionBody)
		{
			TextPoint start = CodeFunctionAsynchronousCall.GetStartPoint(function);
			TextPoint end = CodeFunctionAsynchronousCall.GetEndPoint(function);
			EditPoint editPoint = EditPointAsynchronousCall.TextPointCreateEditPoint(start);
			EditPoint endPattern = null;
			TextRanges textRanges = null;
			EditPoint beginText = EditPointAsynchronousCall.TextPointCreateEditPoint(start);

			// endPattern receives the end of the first "{" after the function start. Everything
			// from there to the function end is replaced by the body plus a closing brace, and the
			// result is reformatted. If no "{" is found, nothing changes.
			if (EditPointAsynchronousCall.FindPattern(beginText, "{", (int) vsFindOptions.vsFindOptionsNone, ref endPattern, ref textRanges))
			{
				EditPointAsynchronousCall.MoveToPoint(beginText, end);
				// Remove text from { to end of function then add text 
				EditPointAsynchronousCall.Delete(endPattern, beginText);
				EditPointAsynchronousCall.Insert(endPattern, functionBody + "}");
				EditPointAsynchronousCall.SmartFormat(editPoint, endPattern);
			}
		}

		protected void AddFunctionModifiers(
				CodeFunction function,
				string modifiers,
				EnvDTE.ProjectItem source)
		{
			TextPoint start = CodeFunctionAsynchronousCall.GetStartPoint(function);
			EditPoint editPoint = EditPointAsynchronousCall.TextPointCreateEditPoint(start);
			EditPoint endPattern = null;
			TextRanges textRanges = null;
		
			if (EditPointAsynchronousCall.FindPattern(editPoint, "public", (int) vsFindOptions.vsFindOptionsNone, ref endPattern, ref textRanges))
			{
				// Skips the character after "public", so "public void F()" with "static " becomes
				// "public static void F()".
				EditPointAsynchronousCall.CharRight(endPattern, 1);
				EditPointAsynchronousCall.Insert(endPattern, modifiers);
			}
		}
		#endregion
	}
}
