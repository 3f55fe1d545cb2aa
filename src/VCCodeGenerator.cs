using System;
using System.Collections;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using EnvDTE;

namespace NationalInstruments.Internal.VSCodeGeneration
{
	/// Class for generating C++. A free C function (LanguageC, no class) is written as text and
	/// exported from the DLL; a class member (LanguageVC) is added through the VC++ code model.
	[ClassInterface(ClassInterfaceType.None)]
	public class VCCodeGenerator : CodeGenerator
	{
		private const string _vcCodeModelAssemblyName = "Microsoft.VisualStudio.VCCodeModel";
		private const string _vcCodeModelAssemblyKey = ".0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";
		private const string _vcCodeModelNamespace = "Microsoft.VisualStudio.VCCodeModel.";
		private const string _dteVersionRegex = @"^([0-9]+)\.([0-9]+)";
		private const string _includeRegex = @"^[ \t]*#include[ \t]+(.*?)\r?$";
		private const string _importRegex = @"^[ \t]*#import[ \t]+(.*?)\r?$";

		public VCCodeGenerator(EnvDTE._DTE dte)
			: base(dte)
		{
		}

		#region Hook code

		protected override CodeFunction AddFunction(
			FunctionDescriptor function,
			CodeClass codeClass,
			CodeModel codeModel,
			ProjectItem source,
			TextDocument sourceDoc,
			CodeElement previousElement,
			InsertFunctionOption insertFunctionOption)
		{
			if (codeClass == null)
			{
				// A free C function goes at the end of the file, or above or below the function it
				// was found beside, as Visual Basic functions do.
				string functionText = GetFunctionText(function);
				if (previousElement == null || insertFunctionOption == InsertFunctionOption.AddAtEnd)
					AddTextToEndOfFile(sourceDoc, functionText, true);
				else
					AddFunctionText(sourceDoc, functionText, previousElement as CodeFunction, insertFunctionOption);

				AddIncludeAndImportStatements(sourceDoc, function);
				CodeModelAsynchronousCall.VCSynchronize(codeModel);
				return GetFunction(function, CodeModelAsynchronousCall.GetCodeElements(codeModel), codeModel, true, true);
			}

			// A class member is added after previousElement, or first or last in the class. VC++
			// AddFunction gets a temporary name; the real one is set once the parameters, body and
			// modifiers are in place.
			object position = previousElement;
			if (previousElement == null)
				position = insertFunctionOption == InsertFunctionOption.InsertAbove ? 0 : -1;
			CodeFunction createdFunction = CodeClassAsynchronousCall.AddFunction(
				codeClass,
				GenerateTempFunctionName(codeClass.Members),
				vsCMFunction.vsCMFunctionFunction,
				function.ReturnValueString,
				position,
				vsCMAccess.vsCMAccessPublic,
				ProjectItemAsynchronousCall.GetFileName(source, 1));

			foreach (FunctionParameter parameter in function.Parameters)
				CodeFunctionAsynchronousCall.AddParameter(createdFunction, parameter.Name, parameter.VCTypeString, -1);

			CodeFunctionAsynchronousCall.SetVCFunctionBody(createdFunction, function.Body);
			if (function.Modifiers != string.Empty)
				CodeFunctionAsynchronousCall.SetVCDeclarationText(createdFunction,
					function.Modifiers + CodeFunctionAsynchronousCall.GetVCDeclarationText(createdFunction));
			CodeFunctionAsynchronousCall.SetFunctionName(createdFunction, function.Name);
			FormatFunction(createdFunction);

			AddIncludeAndImportStatements(sourceDoc, function);
			CodeModelAsynchronousCall.VCSynchronize(codeModel);
			return createdFunction;
		}

		protected override CodeFunction ReplaceFunction(
			CodeClass codeClass,
			CodeFunction func,
			FunctionDescriptor function,
			ProjectItem source,
			TextDocument sourceDoc,
			CodeModel codeModel)
		{
			if (codeClass == null)
			{
				// The whole free function is replaced by the new text, then found again.
				AddFunctionText(sourceDoc, GetFunctionText(function), func, InsertFunctionOption.InsertReplace);
				AddIncludeAndImportStatements(sourceDoc, function);
				CodeModelAsynchronousCall.VCSynchronize(codeModel);
				return GetFunction(function, CodeModelAsynchronousCall.GetCodeElements(codeModel), codeModel, true, true);
			}

			// A class member keeps its declaration; its body and parameter names are replaced.
			CodeFunctionAsynchronousCall.SetVCFunctionBody(func, function.Body);
			for (int i = 0; i < function.Parameters.Count; i++)
				CodeParameterAsynchronousCall.ChangeName(CodeFunctionAsynchronousCall.GetParameterItem(func, i + 1), function.Parameters[i].Name);
			FormatFunction(func);

			AddIncludeAndImportStatements(sourceDoc, function);
			CodeModelAsynchronousCall.VCSynchronize(codeModel);
			return func;
		}

		/// <summary>Formats the whole function, whose body came from another place.</summary>
		private void FormatFunction(CodeFunction function)
		{
			EditPoint start = EditPointAsynchronousCall.TextPointCreateEditPoint(CodeFunctionAsynchronousCall.GetStartPoint(function));
			EditPointAsynchronousCall.SmartFormat(start, CodeFunctionAsynchronousCall.GetEndPoint(function));
		}

		#endregion

		#region VC code model types

		/// <summary>The VCCodeFunction type of the VC code model that this Visual Studio runs.</summary>
		public static Type GetVCCodeFunctionType(DTE dte)
		{
			return GetVCCodeModelAssembly(dte).GetType(_vcCodeModelNamespace + "VCCodeFunction", true);
		}

		/// <summary>The VCCodeModel type of the VC code model that this Visual Studio runs.</summary>
		public static Type GetVCCodeModelType(CodeModel codeModel)
		{
			return GetVCCodeModelAssembly(codeModel.DTE).GetType(_vcCodeModelNamespace + "VCCodeModel", true);
		}

		/// <summary>
		/// Loads Microsoft.VisualStudio.VCCodeModel at the version of the running Visual Studio:
		/// DTE version "17.0" gives assembly version 17.0.0.0.
		/// </summary>
		private static Assembly GetVCCodeModelAssembly(DTE dte)
		{
			Match version = Regex.Match(DTEAsynchronousCall.GetVersion((_DTE)dte), _dteVersionRegex);
			return Assembly.Load(_vcCodeModelAssemblyName + ", Version=" + version.Groups[1].Value + StringConstants.Dot +
				version.Groups[2].Value + _vcCodeModelAssemblyKey);
		}

		#endregion

		#region Include and import statements

		/// <summary>The #include statements of a C++ file, each without the #include and any comment.</summary>
		public static IncludeStatements GetIncludeStatements(string fileText)
		{
			IncludeStatements includes = new IncludeStatements();
			foreach (Match match in Regex.Matches(fileText, _includeRegex, RegexOptions.Multiline))
				includes.Add(new IncludeStatement(StringConstants.RemoveExtraWhitespace(
					StringConstants.RemoveComments(match.Groups[1].Value, FunctionLanguage.LanguageVC))));
			return includes;
		}

		/// <summary>The #import statements of a C++ file, each without the #import and any comment.</summary>
		public static ImportStatements GetImportStatements(string fileText)
		{
			ImportStatements imports = new ImportStatements();
			foreach (Match match in Regex.Matches(fileText, _importRegex, RegexOptions.Multiline))
				imports.Add(new ImportStatement(StringConstants.RemoveExtraWhitespace(
					StringConstants.RemoveComments(match.Groups[1].Value, FunctionLanguage.LanguageVC))));
			return imports;
		}

		/// <summary>Adds the function's #include and #import statements that the file lacks at its top.</summary>
		protected void AddIncludeAndImportStatements(TextDocument doc, FunctionDescriptor function)
		{
			EditPoint startEditPoint = EditPointAsynchronousCall.TextPointCreateEditPoint(TextDocumentAsynchronousCall.GetStartPoint(doc));
			string text = EditPointAsynchronousCall.GetText(startEditPoint, TextDocumentAsynchronousCall.GetEndPoint(doc));
			IncludeStatements existingIncludes = GetIncludeStatements(text);
			ImportStatements existingImports = GetImportStatements(text);
			string statements = string.Empty;
			foreach (IncludeStatement include in function.IncludeStatements)
			{
				if (!ContainsStatement(existingIncludes.GetEnumerator(), include))
					statements += StringConstants.Include + include.Text + StringConstants.NewLine;
			}
			foreach (ImportStatement import in function.ImportStatements)
			{
				if (!ContainsStatement(existingImports.GetEnumerator(), import))
					statements += StringConstants.Import + import.FullText + StringConstants.NewLine;
			}
			if (statements != string.Empty)
				EditPointAsynchronousCall.Insert(startEditPoint, statements);
		}

		private static bool ContainsStatement(IEnumerator statements, object statement)
		{
			while (statements.MoveNext())
			{
				if (statements.Current.Equals(statement))
					return true;
			}
			return false;
		}

		#endregion

		#region Code generation utility functions

		/// <summary>
		/// The text of an exported free function, for example
		/// "__declspec(dllexport) int Add(int a, int b)\r\n{ body }\r\n".
		/// </summary>
		protected string GetFunctionText(FunctionDescriptor function)
		{
			StringBuilder functionString = new StringBuilder();
			functionString.Append(StringConstants.DllExport);
			functionString.Append(function.Modifiers);
			functionString.Append(function.ReturnValueString.Trim() + StringConstants.Space + function.Name + StringConstants.OpenParen);
			for (int i = 0; i < function.Parameters.Count; i++)
			{
				if (i > 0)
					functionString.Append(StringConstants.ParamSeparator);
				functionString.Append(function.Parameters[i].VCTypeString + StringConstants.Space + function.Parameters[i].Name);
			}
			functionString.Append(StringConstants.CloseParen + StringConstants.NewLine);
			functionString.Append(StringConstants.OpenBrace + function.Body + StringConstants.CloseBrace + StringConstants.NewLine);
			return functionString.ToString();
		}

		#endregion
	}
}
