// A replacement of Visual Studio's Microsoft.VisualStudio.VCCodeModel.dll, which no package registry
// serves: the two interfaces of the VC++ code model, with only the members that the library calls.

namespace Microsoft.VisualStudio.VCCodeModel
{
    /// <summary>The code model of a C++ project.</summary>
    public interface VCCodeModel
    {
        /// <summary>Brings the code model up to date with the source files.</summary>
        void Synchronize();
    }

    /// <summary>A C++ function of the code model.</summary>
    public interface VCCodeFunction
    {
        /// <summary>The text between the braces of the function's definition.</summary>
        string BodyText { set; }

        /// <summary>The declaration of the function, up to and with its parameter list.</summary>
        string DeclarationText { get; set; }
    }
}
