/*
 * Shows a read-only table of bundle conflicts in a popup that has a single OK button. The
 * constructor turns each conflict into one row holding the bundle's name, how many releases
 * conflict and their names. It also sets the popup's title and instruction text. After
 * construction the table does not change, and ConflictTable exposes it.
 */
using Cyletec.NDI.Common;
using Cyletec.NDI.UI;
using Cyletec.NDI.UI.Dialogs;
using System.Collections.Generic;
using System;
using System.Linq;
using Cyletec.NDI.Model;
using Cyletec.Mugen.Extensions;

namespace Cyletec.Mugen
{
    public class DisplayBundleConflictsPopup : Popup
    {
        public DisplayBundleConflictsPopup(IEnumerable<BundleConflict> conflicts)
        {
            // The check runs before any row is built, so a null argument leaves no half-filled
            // table.
            if (conflicts == null) { throw new ArgumentNullException("conflicts"); }

            _dataTable = new List<ConflictDetail>();
            foreach (var conflict in conflicts)
            {
                ConflictDetail detail = new ConflictDetail();

                detail.Name = conflict.Bundle.Name;
                // Number counts the conflicting releases, so a conflict over releases A and B
                // gives Number 2 and Names A, B.
                detail.Number = conflict.Releases.Count();
                // Copying into a new list fixes the names when the popup is built, rather than
                // leaving a lazy query over the conflict.
                detail.Names = new List<string>(conflict.Releases.Select(r => r.Name));

                _dataTable.Add(detail);
            }

            Title = Localization.Titles_BundleConflict;
            Instructions = Localization.Instructions_DeselectConflictingBundles;

			// This is the only button, and it always closes with Okay, so the popup has no cancel
			// result.
			Buttons.Add(new PopupButton(Localization.InstallerViewModel_OK, new RelayCommand(() => this.Close(PopupResult.Okay)), true));
		}

        #region -  Properties -
        public string Instructions { get; set; }

        private readonly IList<ConflictDetail> _dataTable;
        public IEnumerable<ConflictDetail> ConflictTable
        {
            get { return _dataTable; }
        }

        public class ConflictDetail
        { 
            public string Name { get; set; }
            
            public int Number { get; set; }

            public IEnumerable<string> Names { get; set; }
        }
        #endregion
    }
}
