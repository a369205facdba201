using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Prism.Mvvm;

namespace Cyletec.Mugen
{
    /// <summary>
    /// A bindable object that validates itself: <see cref="Validate"/> asks <see cref="OnValidate"/>
    /// for the current errors (property name to message) and publishes them through
    /// <see cref="INotifyDataErrorInfo"/>.
    /// </summary>
    public abstract class BindableErrorBase : BindableBase, INotifyDataErrorInfo
    {
        private IDictionary<string, string> _errors = new Dictionary<string, string>();

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public bool HasErrors
        {
            get { return _errors.Count > 0; }
        }

        public IEnumerable GetErrors(string propertyName)
        {
            string error;
            if (propertyName != null && _errors.TryGetValue(propertyName, out error))
            {
                return new[] { error };
            }

            return Enumerable.Empty<string>();
        }

        /// <summary>
        /// Returns the errors of the current state. Overrides add theirs to the dictionary the base
        /// returns (empty here).
        /// </summary>
        protected virtual IDictionary<string, string> OnValidate()
        {
            return new Dictionary<string, string>();
        }

        /// <summary>
        /// Recomputes the errors and raises ErrorsChanged for every property whose error came or went
        /// or changed.
        /// </summary>
        public void Validate()
        {
            var oldErrors = _errors;
            _errors = OnValidate() ?? new Dictionary<string, string>();

            var changed = oldErrors.Keys.Union(_errors.Keys).Where(key =>
            {
                string oldError, newError;
                oldErrors.TryGetValue(key, out oldError);
                _errors.TryGetValue(key, out newError);
                return oldError != newError;
            }).ToList();

            foreach (var propertyName in changed)
            {
                ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            }

            if (changed.Count > 0)
            {
                OnPropertyChanged(nameof(HasErrors));
            }
        }
    }
}
