// Stand-in of Visual Studio, not Visual Studio: the C++ code model (to come).
using System.Collections.Generic;

namespace VisualStudioStandIn
{
    internal static class CppCode
    {
        internal static List<CodeNode> Parse(string text)
        {
            return new List<CodeNode>();
        }

        internal static CodeElement AddMemberFunction(CodeElement codeClass, string name, string type, object position, string location)
        {
            throw AutomationObject.Failure("C++ is not read yet");
        }
    }
}
