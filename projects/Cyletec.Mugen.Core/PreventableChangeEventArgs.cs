using System;
using System.Linq;

namespace Cyletec.Mugen
{
    public class PreventableChangeEventArgs
    {
        private bool _PreventChange = false;
        private bool _AcceptAllChanges = false;

        /// <summary>
        /// When set to true, this will prevent or undo the change in question. 
        /// This may not manually be set to false, and will throw 
        /// a System.ArugmentException if it is attempted to be done. 
        /// </summary>
        public bool PreventChange
        {
            get => _PreventChange;
            set
            {
                // Both flags only go one way: once set to true they stay true, and assigning false
                // always throws.
                if (value == false)
                {
                    throw new ArgumentException("PreventableChangeEventArgs.PreventChange may not manually be set to false.");
                }
                _PreventChange = value;
            }
        }

        /// <summary>
        /// For assemblies that subscribe to this event, setting this to true 
        /// will prevent all future events from occuring, and will also
        /// send an abort request for the event triggered. 
        /// </summary>
        public bool AcceptAllChanges
        {
            get => _AcceptAllChanges;
            set
            {
                if (value == false)
                {
                    throw new ArgumentException("PreventableChangeEventArgs.AcceptAllChanges may not manually be set to false.");
                }
                _AcceptAllChanges = value;
            }
        }
    }
}
