using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using EnvDTE;

namespace NationalInstruments.Internal.VSCodeGeneration
{
	//=====================================================================================
	// TemplateReader class
	//-------------------------------------------------------------------------------------
	/// <summary>This class reads the function of a code template through Visual Studio's
	/// code model, in a temporary project that it removes again.</summary>
	//=====================================================================================
	[ClassInterface(ClassInterfaceType.None)]
	public class TemplateReader
	{
		#region "Private data members."

		private EnvDTE._DTE _dte;
		/// <summary>The folder under which the temporary projects are made.</summary>
		private string _tempProjectsDir;

		private static readonly string[] _csMethodModifiers = { StringConstants.CSAbstractMethodModifier, StringConstants.CSExternMethodModifier,
			StringConstants.CSOverrideMethodModifier, StringConstants.CSStaticMethodModifier, StringConstants.CSVirtualMethodModifier };
		private static readonly string[] _vbMethodModifiers = { StringConstants.VBOverloadsMethodModifier, StringConstants.VBOverridesMethodModifier,
			StringConstants.VBOverridableMethodModifier, StringConstants.VBNotOverridableMethodModifier, StringConstants.VBShadowsMethodModifier,
			StringConstants.VBSharedMethodModifier };
		private static readonly string[] _vcMethodModifiers = { StringConstants.Static.Trim() };
		private static readonly string[] _csParamModifiers = { StringConstants.CSOutParamModifier.Trim(), StringConstants.CSRefParamModifier.Trim(),
			StringConstants.CSParamsParamModifier.Trim() };
		private static readonly string[] _vbParamModifiers = { StringConstants.VBOptionalParamModifier.Trim(), StringConstants.VBByValParamModifier.Trim(),
			StringConstants.VBByRefParamModifier.Trim(), StringConstants.VBParamArrayParamModifier.Trim() };

		#endregion

		#region "Constructors."

		/// <param name="dte">[input]: EnvDTE._DTE object whose solution the temporary project is opened in.</param>
		/// <param name="tempProjectsDir">[input]: The folder to make the temporary project in.</param>
		public TemplateReader(EnvDTE._DTE dte, string tempProjectsDir)
		{
			if (dte == null)
				throw new VSException(VSErrorType.VSDTEIsNullError);

			_dte = dte;
			_tempProjectsDir = tempProjectsDir;
		}

		#endregion

		#region "Public methods."

		/// <summary>Reads the first function of a C#, Visual Basic or C++ source file.</summary>
		/// <param name="templatePath">[input]: The path and name of the template source file.</param>
		public TemplateDescriptor ReadCodeTemplate(string templatePath)
		{
			if (!ProjectController.DoesFileExist(templatePath))
				throw new VSException(VSErrorType.VSSourceNotFoundError, templatePath);

			FunctionLanguage language = Languages.GetSourceLanguage(templatePath);
			if (language == FunctionLanguage.LanguageNone)
				throw new VSException(VSErrorType.VSInvalidFunctionLanguageError, templatePath);

			string projectDir = GetTempProjectDirectory();
			Directory.CreateDirectory(projectDir);
			EnvDTE.Project project = null;
			try
			{
				// The template is read in a project of its own language, so that the code model
				// that Visual Studio gives for it is the one the generators later work with.
				ProjectController projectController = new ProjectController(_dte, CopyProjectTemplate(language, projectDir), true);
				project = projectController.Project;
				EnvDTE.ProjectItem source = projectController.AddSourceToProject(templatePath);
				return ReadTemplate(project, source, language, File.ReadAllText(templatePath));
			}
			finally
			{
				// Leaves the solution as it was.
				if (project != null)
					DTEAsynchronousCall.RemoveProject(_dte, project);
				Directory.Delete(projectDir, true);
			}
		}

		#endregion

		#region "Private methods."

		/// <summary>The first free TSProjectNN folder under the temporary projects folder.</summary>
		private string GetTempProjectDirectory()
		{
			string projectDir;
			int number = 0;
			do
			{
				number++;
				projectDir = Path.Combine(_tempProjectsDir, StringConstants.TempProjectPrefix + number.ToString(StringConstants.DoubleDigitFormat));
			}
			while (Directory.Exists(projectDir) || File.Exists(projectDir));
			return projectDir;
		}

		/// <summary>Copies the language's project template, shipped beside this assembly, into the folder.</summary>
		private string CopyProjectTemplate(FunctionLanguage language, string projectDir)
		{
			string directoryName = StringConstants.CSTempProjDirectoryName;
			string projectName = StringConstants.CSTempProjectName;
			if (language == FunctionLanguage.LanguageVB)
			{
				directoryName = StringConstants.VBTempProjDirectoryName;
				projectName = StringConstants.VBTempProjectName;
			}
			else if (language == FunctionLanguage.LanguageVC)
			{
				directoryName = StringConstants.VCTempProjDirectoryName;
				projectName = StringConstants.VCXTempProjectName;
			}
			string assemblyDir = Path.GetDirectoryName(typeof(TemplateReader).Assembly.Location);
			string projectFile = Path.Combine(projectDir, projectName);
			File.Copy(Path.Combine(assemblyDir, StringConstants.ProjectTemplateSubDir, directoryName, projectName), projectFile);
			return projectFile;
		}

		/// <summary>Fills a template descriptor from the first function of the source.</summary>
		private TemplateDescriptor ReadTemplate(EnvDTE.Project project, EnvDTE.ProjectItem source, FunctionLanguage language, string fileText)
		{
			CodeFunction function = GetFirstFunction(ProjectAsynchronousCall.GetFileCodeModelElements(project, source));
			if (function == null)
				throw new VSException(VSErrorType.VSFunctionNotFoundError, ProjectItemAsynchronousCall.GetFileName(source, 1));

			TemplateDescriptor template = new TemplateDescriptor();
			// A C++ function that belongs to no class is a free C function.
			if (language == FunctionLanguage.LanguageVC && !(function.Collection is CodeClass))
				template.Language = FunctionLanguage.LanguageC;
			else
				template.Language = language;

			// Visual Basic writes the array brackets itself, after the element type.
			CodeTypeRef returnValue = function.Type;
			template.ReturnValue = returnValue;
			template.IsReturnValueArray = returnValue.TypeKind == vsCMTypeRef.vsCMTypeRefArray;
			template.ReturnValueString = template.IsReturnValueArray && language == FunctionLanguage.LanguageVB ?
				returnValue.ElementType.AsString : returnValue.AsString;
			if (language == FunctionLanguage.LanguageVB)
				template.IsVBSub = function.FunctionKind == vsCMFunction.vsCMFunctionSub;

			int count = CodeFunctionAsynchronousCall.GetParameterCount(function);
			for (int index = 1; index <= count; index++)
				template.Parameters.Add(ReadParameter(CodeFunctionAsynchronousCall.GetParameterItem(function, index), language));

			string functionText = GetText(CodeFunctionAsynchronousCall.GetStartPoint(function), CodeFunctionAsynchronousCall.GetEndPoint(function));
			int bodyStart;
			int bodyEnd;
			if (language == FunctionLanguage.LanguageVB)
			{
				// From the end of the signature line up to End Function or End Sub.
				bodyStart = functionText.IndexOf(StringConstants.SingleNewLine, StringComparison.Ordinal);
				if (bodyStart > 0 && functionText[bodyStart - 1] == '\r')
					bodyStart--;
				bodyEnd = functionText.LastIndexOf(template.IsVBSub ? StringConstants.VBEndSub : StringConstants.VBEndFunction, StringComparison.Ordinal);
				template.Modifiers = GetModifiers(functionText.Substring(0, bodyStart), _vbMethodModifiers);
			}
			else
			{
				// The text between the braces.
				bodyStart = functionText.IndexOf(StringConstants.OpenBrace, StringComparison.Ordinal) + 1;
				bodyEnd = functionText.LastIndexOf(StringConstants.CloseBrace, StringComparison.Ordinal);
				string declaration = functionText.Substring(0, functionText.IndexOf(StringConstants.OpenParen, StringComparison.Ordinal));
				template.Modifiers = GetModifiers(declaration, language == FunctionLanguage.LanguageCSharp ? _csMethodModifiers : _vcMethodModifiers);
			}
			template.Body = functionText.Substring(bodyStart, bodyEnd - bodyStart);

			if (language == FunctionLanguage.LanguageVC)
			{
				template.IncludeStatements = VCCodeGenerator.GetIncludeStatements(fileText);
				template.ImportStatements = VCCodeGenerator.GetImportStatements(fileText);
			}
			else
			{
				int insertLine = 1;
				template.UsingStatements = CodeGenerator.GetCurrentUsingStatements(fileText, language, ref insertLine);
			}
			return template;
		}

		/// <summary>Reads a parameter's name, type, modifier and, in Visual Basic, its default value.</summary>
		private FunctionParameter ReadParameter(CodeParameter codeParameter, FunctionLanguage language)
		{
			CodeTypeRef type = codeParameter.Type;
			string parameterText = GetText(codeParameter.StartPoint, codeParameter.EndPoint);
			FunctionParameter parameter;
			if (language == FunctionLanguage.LanguageVC)
			{
				parameter = new FunctionParameter(codeParameter.Name, type.AsString);
			}
			else
			{
				parameter = new FunctionParameter(codeParameter.Name, type);
				parameter.Modifier = GetModifiers(parameterText, language == FunctionLanguage.LanguageVB ? _vbParamModifiers : _csParamModifiers);
			}
			parameter.IsArray = type.TypeKind == vsCMTypeRef.vsCMTypeRefArray;
			if (language == FunctionLanguage.LanguageVB)
			{
				if (parameter.IsArray)
					parameter.TypeString = type.ElementType.AsString;
				int equal = parameterText.IndexOf(StringConstants.Equal, StringComparison.Ordinal);
				if (equal >= 0)
					parameter.DefaultValue = parameterText.Substring(equal + 1).Trim();
			}
			return parameter;
		}

		/// <summary>The first function of the elements, searched depth first through namespaces and classes.</summary>
		private static CodeFunction GetFirstFunction(CodeElements elements)
		{
			foreach (CodeElement element in elements)
			{
				CodeFunction function = null;
				if (element.Kind == vsCMElement.vsCMElementFunction)
					function = element as CodeFunction;
				else if (element.Kind == vsCMElement.vsCMElementNamespace)
					function = GetFirstFunction((element as CodeNamespace).Members);
				else if (element.Kind == vsCMElement.vsCMElementClass)
					function = GetFirstFunction((element as CodeClass).Members);
				if (function != null)
					return function;
			}
			return null;
		}

		/// <summary>The words of the text that are modifiers, in their order, each with its trailing space.</summary>
		private static string GetModifiers(string text, string[] modifiers)
		{
			string result = string.Empty;
			foreach (string word in Regex.Split(text, @"\W+"))
			{
				if (Array.IndexOf(modifiers, word) >= 0)
					result += word + StringConstants.Space;
			}
			return result;
		}

		private static string GetText(TextPoint startPoint, TextPoint endPoint)
		{
			return EditPointAsynchronousCall.GetText(EditPointAsynchronousCall.TextPointCreateEditPoint(startPoint), endPoint);
		}

		#endregion
	}
}
