/*
 * A popup that describes one bundle: its title, its description and two tables built from the
 * bundle's installer state for a given installation sequence. The first table holds the bundle's
 * own contents, the second the dependencies it adds. Each row links a release family to the
 * release the bundle pins and the release that will actually install, plus the first selection
 * error matching either. Row flags mark substitutions and errors, and BundleModified sums them up
 * over the contents table.
 */
using Cyletec.NDI.UI;
using Cyletec.NDI.UI.Dialogs;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Input;
using Cyletec.Mugen.Extensions;

namespace Cyletec.Mugen
{
    public class BundleDetailsPopup : StandardPopup
    {
        #region -  Constructor -
        private readonly IEnumerable<SelectionException> _errors;

        public BundleDetailsPopup(IBundle bundle, IEnumerable<IRelease> installationSequence, IEnumerable<SelectionException> errors)
        {
            // This must be set before BuildTables, because CreateDetail reads it; a null sequence
            // would make FirstOrDefault throw ArgumentNullException.
            _errors = errors;

            Title = bundle.Name;

            Buttons.Add(new PopupButton(Localization.InstallerViewModel_OK, new RelayCommand(() => Close(PopupResult.Okay)), true));

            BuildTables(bundle, installationSequence);

            Description = bundle.Description;
        }

        #endregion

        private void BuildTables(IBundle bundle, IEnumerable<IRelease> installationSequence)
        {
            List<BundleDetail> detailsTable = new List<BundleDetail>();
            List<BundleDetail> additionsTable = new List<BundleDetail>();

            var installerState = bundle.GetInstallerState(installationSequence);

            // If no installer state comes back, both tables become empty lists rather than null,
            // so AnyAdditions and BundleModified can still enumerate them.
            if (installerState != null)
            {
                installerState.Contents.ToList().ForEach(s => detailsTable.Add(CreateDetail(s)));
                installerState.Dependencies.ToList().ForEach(s => additionsTable.Add(CreateDetail(s)));
            }

            DetailsTable = detailsTable;
            AdditionsTable = additionsTable;

        }

        private BundleDetail CreateDetail(Extensions.BundleReleaseState releaseState)
        {
            BundleDetail detail = new BundleDetail();

            IFamily releaseFamily = releaseState.Family;

            detail.Name = releaseFamily.Name;
            detail.Description = releaseFamily.Description;
            detail.BundleRelease = releaseState.BundleRelease;
            // A row counts as a family only when the bundle pins no specific release for it.
            detail.IsFamily = (releaseState.BundleRelease == null);
            
            detail.InstallationRelease = releaseState.InstallationRelease;
            
            // An error matches on the family's Id or on the pinned release's Id, and the first
            // match wins.
            detail.Exception = _errors.FirstOrDefault(e => (e.Id == releaseFamily.Id || (detail.BundleRelease != null && detail.BundleRelease.Id == e.Id)));

            return detail;
        }

        public override string ToString()
        {
            // Each Data entry becomes key: value, and the entries are joined with commas.
            return string.Join(",", Data.Select(d => d.Key + ": " + d.Value));
        }

        #region -  Properties -
        public IEnumerable<BundleDetail> _detailsTable;
        public IEnumerable<BundleDetail> DetailsTable
        {
            get { return _detailsTable; }
            set { SetProperty(ref _detailsTable, value); }
        }

        public IEnumerable<BundleDetail> _additionsTable;
        public IEnumerable<BundleDetail> AdditionsTable
        {
            get { return _additionsTable; }
            set { SetProperty(ref _additionsTable, value); }
        }

        public bool AnyAdditions
        {
            get { return _additionsTable.Any(); }
        }

        public string Description { get; set; }

        public bool BundleModified
        {
            // Only content rows count. The bundle is modified when a row has no installation
            // release, or when the pinned and installed releases differ, for example pinned 1.2
            // but installing 1.3.
            get { return (DetailsTable.Select(t => t.InstallationRelease).Where(s => s == null).Any() || DetailsTable.Select(t => t.IsSubstituted).Where(s => s == true).Any()); }
        }

        public IDictionary<string, string> Data
        {
            get { return new Dictionary<string, string>() { { "Title", Title }, { "Bundle", _bundleName } }; }
        }

        private string _bundleName = string.Empty;

        public class BundleDetail
        {
            public string Name { get; set; }

            public IRelease BundleRelease { get; set; }

            public IRelease InstallationRelease { get; set; }

            public string Description { get; set; }

            public bool IsFamily { get; set; }

            public Exception Exception { get; set; }

            /// <summary>
            /// A substituted row never shows as an exception, even when an error matched it.
            /// </summary>
            public bool IsException { get { return (Exception != null && !IsSubstituted); } }

            /// <summary>
            /// The test compares references through the interface, so two distinct objects for the
            /// same release still count as a substitution.
            /// </summary>
            public bool IsSubstituted { get { return (BundleRelease != null && InstallationRelease != null && BundleRelease != InstallationRelease); } }

            public string VersionToolTip
            {
                get
                {
                    if (IsSubstituted)
                    {
                        // The tooltip receives the pinned version first and then the version that
                        // will install.
                        return string.Format(Localization.ToolTips_VersionSubstitution, BundleRelease.DisplayVersion, InstallationRelease.DisplayVersion);
                    }
                    else
                    {
                        return Localization.ToolTips_BundleVersion;
                    }
                }
            }
        }
        #endregion
    }
}
