/*
 * Holds a command type, the chosen method and its already-converted argument array, then calls
 * that method on an instance resolved from the Unity container. IsAsync picks the entry point: an
 * awaitable return goes through InvokeAsync, which awaits it as Task<CommandOutput>, while any
 * other return goes through Invoke and is cast straight to CommandOutput.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Cyletec.Mugen;
using Unity;

namespace Cyletec.DevInterface.CommandlineParser
{
    public sealed class CommandInvoker
    {
        private readonly IUnityContainer _services;

        // Captured after all dust settles - simplified at this point
        public Type Type { get; set; } = null;
        public MethodInfo FunctionToInvoke { get; set; } = null;
        /// <summary>
        /// A return type with a public GetAwaiter method counts as awaitable; with no method set
        /// this is false.
        /// </summary>
        public bool IsAsync { get { return FunctionToInvoke != null && FunctionToInvoke.ReturnType.GetMethod("GetAwaiter") != null; } }
        public object[] Parameters { get; set; } = null;

        public CommandInvoker(Type t, MethodInfo func, object[] parameters, IUnityContainer services)
        {
            this.Type = t;
            this.FunctionToInvoke = func;
            this.Parameters = parameters;
            _services = services;
        }

        public CommandOutput Invoke()
        {
            // problem if 't' doesn't have a ctor that's DI friendly
            var invoke_on_me = GetInstance(Type);
            return (CommandOutput)FunctionToInvoke.Invoke(invoke_on_me, Parameters);
        }

        public async Task<CommandOutput> InvokeAsync()
        {
            // problem if 't' doesn't have a ctor that's DI friendly
            var invoke_on_me = GetInstance(Type);

            // Any null argument aborts before the call. Invoke has no such check.
            if (Parameters.Any(p => p == null))
                throw new Exception(string.Format(Localization.Cmd2_CLP_Cmd_MissingParam_Error, FunctionToInvoke.Name));

            return await (Task<CommandOutput>)FunctionToInvoke.Invoke(invoke_on_me, Parameters);
        }

        public object GetInstance(Type t)
        {
            // Each invocation asks the container again, so what comes back depends on how the type
            // is registered.
            var inst = _services.Resolve(t);
            return inst;
        }
    }
}
