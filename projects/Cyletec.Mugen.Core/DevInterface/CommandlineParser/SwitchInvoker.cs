using System;
using System.Collections.Generic;
using Cyletec.Mugen;
using Unity;

namespace Cyletec.DevInterface.CommandlineParser
{
    public sealed class SwitchInvoker
    {
        private readonly IUnityContainer _services;

        /// <summary>
        /// This static cache is shared by all Parser instances. Every switch type resolves to one
        /// object for the life of the process, so later runs reuse it, and the dictionary is not
        /// locked.
        /// </summary>
        private static Dictionary<Type, object> s_cached_objects = new Dictionary<Type, object>();

        public SwitchInvoker(Type t, bool val, IUnityContainer services)
        {
            Type = t;
            Value = val;
            _services = services;
        }

        public Type Type { get; set; }
        public bool Value { get; set; }

        /// <summary>
        /// Performs all of the 'quiet' invocations before the 'loud' commands start running
        /// </summary>
        public void Invoke()
        {
            // We maintain a cache of the previous switch object instances so that
            // any command can interrogate the results of a non-default behavior switch.
            // Not doing this cache means we forget everything switch-like that we did, right before
            // any given command runs. You don't need an instance of any given switch as part of the command, 
            // though.
            
            // Need to prepare an instance of the object and insert all of the DI services
            // that the derived class has decorated as 'imports'/'depenencies
            if (s_cached_objects.ContainsKey(Type) == false)
            {
                var switch_obj = _services.Resolve(Type);
                s_cached_objects.Add(Type, switch_obj);
            }

            // retrieve the switch obj, send in the right value for the switch
            var dbg_helper = s_cached_objects[Type];
            // The switch type must have a public ProcessSwitch(bool) method. Otherwise GetMethod
            // returns null and this line throws.
            Type.GetMethod("ProcessSwitch", new Type[] { typeof(bool) }).Invoke(dbg_helper, new object[] { Value });
        }
    }
}
