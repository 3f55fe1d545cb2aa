// Stand-in of Visual Studio, not Visual Studio: exposes the stand-in's plain objects as the EnvDTE
// interfaces that the library calls, one DispatchProxy per object.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace VisualStudioStandIn
{
    /// <summary>A stand-in object; Proxy is the one EnvDTE interface object that stands for it.</summary>
    public abstract class AutomationObject
    {
        private object _proxy;

        /// <summary>The interface the proxy implements.</summary>
        protected abstract Type InterfaceType { get; }

        public object Proxy
        {
            get { return _proxy ?? (_proxy = AutomationProxy.Create(InterfaceType, this)); }
        }

        internal static object Wrap(object value)
        {
            AutomationObject automationObject = value as AutomationObject;
            return automationObject == null ? value : automationObject.Proxy;
        }

        internal static object Unwrap(object value)
        {
            AutomationProxy proxy = value as AutomationProxy;
            return proxy == null ? value : proxy.Target;
        }

        /// <summary>The item at a one-based index, as Visual Studio's collections count.</summary>
        internal static T ItemAt<T>(IList<T> items, object index)
        {
            int position = Convert.ToInt32(index);
            if (position < 1 || position > items.Count)
                throw Failure("There is no item " + index + " in the collection");
            return items[position - 1];
        }

        /// <summary>The HRESULT E_FAIL error that Visual Studio gives for a call it cannot do.</summary>
        internal static COMException Failure(string message)
        {
            return new COMException(message, unchecked((int)0x80004005));
        }
    }

    /// <summary>Calls the member of the same name and parameter count on the target object.</summary>
    public class AutomationProxy : DispatchProxy
    {
        private static readonly ConcurrentDictionary<(Type, string, int), MethodInfo> _methods = new ConcurrentDictionary<(Type, string, int), MethodInfo>();

        internal object Target { get; private set; }

        internal static object Create(Type interfaceType, object target)
        {
            AutomationProxy proxy = (AutomationProxy)DispatchProxy.Create(interfaceType, typeof(AutomationProxy));
            proxy.Target = target;
            return proxy;
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            MethodInfo targetMethod = _methods.GetOrAdd((Target.GetType(), method.Name, args.Length), key =>
                key.Item1.GetMethods().FirstOrDefault(m => m.Name == key.Item2 && m.GetParameters().Length == key.Item3));
            if (targetMethod == null)
                throw new COMException("The Visual Studio stand-in has no " + method.DeclaringType.Name + "." + method.Name, unchecked((int)0x80004001));

            object[] targetArgs = args.Select(AutomationObject.Unwrap).ToArray();
            object result;
            try
            {
                result = targetMethod.Invoke(Target, targetArgs);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            // ref and out arguments go back to the caller as interface objects too.
            ParameterInfo[] parameters = method.GetParameters();
            for (int i = 0; i < args.Length; i++)
            {
                if (parameters[i].ParameterType.IsByRef)
                    args[i] = AutomationObject.Wrap(targetArgs[i]);
            }
            return AutomationObject.Wrap(result);
        }
    }

    /// <summary>What a text point of the stand-in is: an edit point, and the selection's active point.</summary>
    public interface IPoint : EnvDTE.EditPoint, EnvDTE.VirtualPoint
    {
    }

    // What the code elements of each kind are: the library casts an element to each of these.
    public interface ICodeNamespaceElement : EnvDTE.CodeElement, EnvDTE.CodeNamespace
    {
    }

    public interface ICodeClassElement : EnvDTE.CodeElement, EnvDTE.CodeClass
    {
    }

    /// <summary>A C++ class, which is the collection of its member functions too.</summary>
    public interface IVCCodeClassElement : ICodeClassElement, EnvDTE.CodeElements
    {
    }

    public interface ICodeFunctionElement : EnvDTE.CodeElement, EnvDTE.CodeFunction
    {
    }

    public interface IVCCodeFunctionElement : ICodeFunctionElement, Microsoft.VisualStudio.VCCodeModel.VCCodeFunction
    {
    }

    public interface ICodeParameterElement : EnvDTE.CodeElement, EnvDTE.CodeParameter
    {
    }

    /// <summary>The code model of a C++ project, which is also a VC++ code model.</summary>
    public interface IVCCodeModel : EnvDTE.CodeModel, Microsoft.VisualStudio.VCCodeModel.VCCodeModel
    {
    }
}
