// Stand-in for the Windows API Code Pack (Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogFilter):
// a named list of file extensions offered by an open dialog.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public class CommonFileDialogFilter
    {
        private readonly List<string> _patterns;

        /// <summary>
        /// extensionList holds one or more extensions separated by ',' or ';', each written as
        /// "ext", ".ext" or "*.ext"; "*" or "*.*" stands for all files.
        /// </summary>
        public CommonFileDialogFilter(string rawDisplayName, string extensionList)
        {
            RawDisplayName = rawDisplayName ?? string.Empty;
            _patterns = (extensionList ?? string.Empty)
                .Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(e => e.Trim().TrimStart('*').TrimStart('.'))
                .Where(e => e.Length > 0)
                .Select(e => e == "*" ? "*.*" : "*." + e)
                .ToList();
            if (_patterns.Count == 0)
                _patterns.Add("*.*");
        }

        public string RawDisplayName { get; }

        /// <summary>The filter in the "Name (*.a;*.b)|*.a;*.b" form of the Win32 open dialog.</summary>
        internal string ToWin32Filter()
        {
            string patterns = string.Join(";", _patterns);
            return $"{RawDisplayName} ({patterns})|{patterns}";
        }
    }
}
