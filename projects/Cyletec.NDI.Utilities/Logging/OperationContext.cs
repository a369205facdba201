/*
 * Identifies the operation a log entry belongs to, with id, name, parent id and correlation
 * fields. Combine layers a more specific instance over this one, taking each non-null field.
 * GenerateFromStack fills name and ids from the calling method and its caller. The static
 * call-context methods store one instance under a fixed key in the logical call context, so code
 * further down the same logical flow can read it back without passing it along.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.Tracing;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;

namespace Cyletec.NDI.Utilities.Logging
{
    [Serializable]
    [EventData]
    public class OperationContext
    {
        /// <summary>
        /// Fixed key under which the instance is stored; Add, Get and Clear must all use the same
        /// key.
        /// </summary>
        private const string CallContextKey = "NDI.OperationContext";

        public string CorrelationVector { get; set; }

        public string Id { get; set; }

        public string Name { get; set; }

        public string ParentId { get; set; }

        public string SyntheticSource { get; set; }

        /// <summary>
        /// Null in moreSpecific falls back to this instance's value; any other value, even empty,
        /// wins.
        /// </summary>
        public OperationContext Combine(OperationContext moreSpecific)
        {
            return new OperationContext
            {
                CorrelationVector = moreSpecific.CorrelationVector != null ? moreSpecific.CorrelationVector : this.CorrelationVector,
                Id = moreSpecific.Id != null ? moreSpecific.Id : this.Id,
                Name = moreSpecific.Name != null ? moreSpecific.Name : this.Name,
                ParentId = moreSpecific.ParentId != null ? moreSpecific.ParentId : this.ParentId,
                SyntheticSource = moreSpecific.SyntheticSource != null ? moreSpecific.SyntheticSource : this.SyntheticSource,
            };
        }

        /// <summary>
        /// Generates the Context of the calling method - the method that call GenerateFromStack()
        /// 
        /// The parent is set to the calling method, i.e. calling method that called GenerateFromStack()'s method.
        /// </summary>
        /// <returns></returns>
        public static OperationContext GenerateFromStack()
        {
            // Frame 1 is the method that called GenerateFromStack and frame 2 is its caller. If
            // Foo.Run(int) is called from Bar.Main, Name is "Foo.Run", Id is the full type name
            // plus ".Run(Int32)", and ParentId describes Main the same way. JIT inlining can
            // remove frames and shift which methods are found.
            MethodBase callingMethod = new StackFrame(1, false).GetMethod();
            MethodBase parentMethod = new StackFrame(2, false).GetMethod();

            return new OperationContext
            {
                Name = String.Format("{0}.{1}", callingMethod.DeclaringType.Name, callingMethod.Name),
                Id = String.Format("{0}.{1}({2})", callingMethod.DeclaringType.FullName, callingMethod.Name, String.Join(",", callingMethod.GetParameters().Select(x => x.ParameterType.Name))),
                ParentId = String.Format("{0}.{1}({2})", parentMethod.DeclaringType.FullName, parentMethod.Name, String.Join(",", parentMethod.GetParameters().Select(x => x.ParameterType.Name)))
            };
        }

        /// <summary>
        /// Returns null when nothing was stored or the stored value is of another type.
        /// </summary>
        public static OperationContext GetFromCallContext()
        {
            return CallContext.LogicalGetData(CallContextKey) as OperationContext;
        }

        /// <summary>
        /// Logical call context data flows to async continuations and to threads started after this
        /// call.
        /// </summary>
        public static void AddToCallContext(OperationContext operationContext)
        {
            CallContext.LogicalSetData(CallContextKey, operationContext);
        }

        /// <summary>
        /// Sets the slot to null instead of removing it, so GetFromCallContext returns null
        /// afterwards.
        /// </summary>
        public static void ClearCallContext()
        {
            CallContext.LogicalSetData(CallContextKey, null);
        }
    }
}
