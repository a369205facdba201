/*
 * Orders options by Name using the given culture, ignoring case.
 */
using Cyletec.NDI.UI.Dialogs;
using System;
using Cyletec.NDI.UI;
using System.Collections.Generic;

namespace Cyletec.Mugen
{
    class OptionNameComparer : IComparer<IOption>
    {
        private System.Globalization.CultureInfo _ci;

        public OptionNameComparer(System.Globalization.CultureInfo ci)
        {
            _ci = ci;
        }

        public int Compare(IOption x, IOption y)
        {
            // A new culture-aware, case-insensitive comparer is created on every call.
            return System.StringComparer.Create(_ci, true).Compare(x.Name, y.Name);
        }

    }
}
