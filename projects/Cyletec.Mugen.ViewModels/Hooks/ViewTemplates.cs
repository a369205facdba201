using System;
using System.Collections.Generic;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Ties a view model type to the view that shows it. The WPF layer sets <see cref="Registrar"/>
    /// to its DataTemplateManager.RegisterTemplate when the program starts; the pairs registered
    /// before that (tab modules register theirs while they are built) are passed on then. Without
    /// WPF (the command-line program) nothing is shown, so the pairs are only kept.
    /// </summary>
    public static class ViewTemplates
    {
        private static readonly List<Tuple<Type, Type>> Pending = new List<Tuple<Type, Type>>();
        private static Action<Type, Type> _registrar;

        /// <summary>Registers a view model type with its view type (DataTemplateManager.RegisterTemplate).</summary>
        public static Action<Type, Type> Registrar
        {
            get { return _registrar; }
            set
            {
                _registrar = value;
                lock (Pending)
                {
                    if (_registrar != null)
                    {
                        Pending.ForEach(p => _registrar(p.Item1, p.Item2));
                        Pending.Clear();
                    }
                }
            }
        }

        public static void RegisterTemplate(Type viewModelType, Type viewType)
        {
            var registrar = _registrar;
            if (registrar != null)
            {
                registrar(viewModelType, viewType);
                return;
            }

            lock (Pending)
            {
                if (!Pending.Exists(p => p.Item1 == viewModelType))
                {
                    Pending.Add(Tuple.Create(viewModelType, viewType));
                }
            }
        }

        /// <summary>The view is looked up by its full type name (ReflectionHelper.GetTypeByName).</summary>
        public static void RegisterTemplate(Type viewModelType, string viewTypeName)
        {
            RegisterTemplate(viewModelType, ReflectionHelper.GetTypeByName(viewTypeName));
        }
    }
}
