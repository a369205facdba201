using Newtonsoft.Json.Linq;
using Cyletec.Mugen.Extensions;
using Cyletec.NDI.UI;
using Cyletec.NDI.UI.Dialogs;
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Windows.Input;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Popup for comparing the results of roles.
    /// </summary>
    public class CompareRolesPopup : Popup<PopupResult>
    { 
        /// <summary>
        /// Delegate that is for selecting a role.
        /// </summary>
        private Func<IEnumerable<IOption>, Task> _delegate;
        /// <summary>
        /// Null until LoadTable finishes its background work; bindings see the table only once it
        /// is fully built.
        /// </summary>
        private DataTable _dataTable;
        private bool _isLoading;
        /// <summary>
        /// Comma-joined role names, reported through Data; stays empty until LoadTable has run.
        /// </summary>
        private string _rolesFlatList = string.Empty;

        /// <summary>
        /// Popup that compares the package versions selected for each role.
        /// </summary>
        /// <param name="roles">The roles to inspect.</param>
        /// <param name="selectBasedOnRoleDelegate">Delegate that is for selecting a role.</param>
        public CompareRolesPopup(IEnumerable<IOption> roles, Func<IEnumerable<IOption>, Task> selectBasedOnRoleDelegate)
        {
            if (roles == null)
            {
                throw new ArgumentNullException("roles");
            }

            if (selectBasedOnRoleDelegate == null)
            {
                throw new ArgumentNullException("selectBasedOnRoleDelegate");
            }

            _delegate = selectBasedOnRoleDelegate;

            Title = Localization.Titles_BundleContents;

            // Add the OK button
            Buttons.Add(new PopupButton(Localization.InstallerViewModel_OK,
                new RelayCommand(
                    () =>
                    {
                        // The OK command is disabled while IsLoading is true, so the popup cannot
                        // be closed before the table is built.
                        Close(PopupResult.Ok);
                    },
                    () => !IsLoading
                ),
                true
                )
            );

            // LoadTable is async void and is started here without being awaited, so the
            // constructor returns while the table is still loading.
            LoadTable(roles);
        }

        /// <summary>
        /// Loads the table into the UI.
        /// </summary>
        /// <param name="roles">The roles to inspect.</param>
        public async void LoadTable(IEnumerable<IOption> roles)
        {
            // This throws inside an async void method, so the exception goes to the
            // synchronization context rather than to the caller.
            if (roles == null)
            {
                throw new ArgumentNullException("roles");
            }

            IsLoading = true;
            // The table is built off the UI thread. Only the finished table is assigned, on the
            // captured context, so bindings never see a half-filled table.
            ComparisonTable = await Task.Run(async () => 
            {
                _rolesFlatList = string.Join(",", roles.Select(r => r.Name).ToList());

                DataTable foundView = new DataTable();     

                // First column will be pacakge name
                foundView.Columns.Add(Localization.Labels_PackageName);

                // One column for each identity
                foundView.Columns.AddRange(roles.Select(r => new DataColumn(r.Name)).ToArray());

                // for each role
                foreach (var role in roles)
                {                
                    // The delegate runs for one role at a time, before that role's families are
                    // read. It is awaited so each role's ReleaseSelected values are read only
                    // after its selection is done.
                    await _delegate(new List<IOption>() { role });

                    // Only compatible families appear. Distinct drops a family that repeats within
                    // one role, so each role writes a cell at most once per family.
                    foreach (var family in role.GetFamilies(true).Distinct().Where(f => f.FamilyCompatible))
                    {
                        DataRow newRow = null;
                        bool isNewRow = false;

                        // See if this row is has the same package name as the current one
                        foreach (DataRow dr in foundView.Rows)
                        {
                            // Rows are matched on the package-name column by ordinal string
                            // equality, giving one row per family name across all roles. This is a
                            // linear scan, so the cost grows with rows times families.
                            if (dr.ItemArray != null && !(dr.ItemArray[0] is DBNull) && (string)dr.ItemArray[0] == family.Name)
                            {
                                newRow = dr;
                                break;
                            }
                        }

                        // If we didn't find one then add it to the list
                        if (newRow == null)
                        {
                            newRow = foundView.NewRow();
                            newRow[Localization.Labels_PackageName] = family.Name;
                            // A new row is only added after its version cell is set, so a row is
                            // never visible in the table half-filled.
                            isNewRow = true;
                        }

                        // A family with no selected release leaves its cell empty, and the pass
                        // below turns that into "-".
                        if (family.ReleaseSelected != null)
                        {
                            newRow[role.Name] = family.ReleaseSelected.Version;
                        }

                        if (isNewRow)
                        {
                            foundView.Rows.Add(newRow);
                        }
                    }
                }

                // fill any blank table cells with "-"
                foreach (DataRow row in foundView.Rows)
                {
                    if (row.ItemArray != null)
                    {
                        foreach (IOption identity in roles)
                        {
                            // The cast is safe because every column was created without a type and
                            // so holds strings. Both DBNull and empty strings count as blank.
                            if (row[identity.Name] is System.DBNull || string.IsNullOrEmpty((string)row[identity.Name]))
                            {
                                row[identity.Name] = "-";
                            }
                        }
                    }
                }

                return foundView;
            });

            IsLoading = false;
        }

        /// <summary>
        /// Table of package versions, one column per role.
        /// </summary>
        public DataTable ComparisonTable
        {
            get { return _dataTable; }
            set { SetProperty(ref _dataTable, value);}
        }

        /// <summary>
        /// Indicates if the comparison table is being loaded.
        /// </summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            set { SetProperty(ref _isLoading, value); }
        }


        /// <summary>
        /// The output has the form "Title: &lt;title&gt;,Roles: &lt;a,b&gt;".
        /// </summary>
        public override string ToString() => string.Join(",", Data.Select(d => d.Key + ": " + d.Value));

        /// <summary>
        /// Key/value data describing this popup.
        /// </summary>
        public IDictionary<string, string> Data
        {
            get
            {
                return new Dictionary<string, string>
                {
                    { "Title", Title },
                    { "Roles", _rolesFlatList }
                };
            }
        }
    }
}
