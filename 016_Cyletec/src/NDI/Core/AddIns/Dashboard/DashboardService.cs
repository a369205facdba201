/*
 * Keeps each release's dashboard groups and items in two dictionaries keyed by release id. It
 * launches items through launchers that are chosen by item type. EnsureRelease runs first in every
 * per-release method and creates empty lists, so lookups by release id do not miss. Adding a group
 * skips any name already present for that release. Adding an item skips one that has the same
 * group name and display texts. Launch failures are logged and rethrown as a DashboardException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyletec.Mugen;
using Cyletec.NDI.Common.Application;
using Cyletec.NDI.Utilities;

namespace Cyletec.NDI.Core.AddIns.Dashboard
{
    public class DashboardService : IDashboardService
    {
        private readonly IDashboardLauncherFactory _launcherFactory;
        /// <summary>
        /// Groups for each release id; EnsureRelease creates each list the first time a release is
        /// seen.
        /// </summary>
        private readonly IDictionary<Guid, IList<DashboardGroup>> _groups
            = new Dictionary<Guid, IList<DashboardGroup>>();
        /// <summary>
        /// Items for each release id are stored in one flat list, and GetItemsForGroup filters them
        /// by group name.
        /// </summary>
        private readonly IDictionary<Guid, IList<DashboardItem>> _items
            = new Dictionary<Guid, IList<DashboardItem>>();

        public DashboardService(IDashboardLauncherFactory launcherFactory)
        {
            _launcherFactory = launcherFactory;
        }

        public void AddGroupToRelease(DashboardGroup group, IRelease release)
        {
            EnsureRelease(release);

            // Names are compared with ordinal ==, so "Tools" and "tools" are different groups. The
            // first group added under a name keeps its icon and texts.
            if (_groups[release.Id].Any(g => g.Name == group.Name))
            {
                return;
            }

            _groups[release.Id].Add(group);
        }

        public void AddItemToRelease(DashboardItem item, IRelease release)
        {
            EnsureRelease(release);

            // The item's Id, type, command and arguments are not part of the duplicate test. Two
            // items in the same group with equal display texts count as one, and the later one is
            // dropped.
            if (_items[release.Id].Any(i => ItemsEqual(i, item)))
            {
                return;
            }

            _items[release.Id].Add(item);
        }

        private bool ItemsEqual(DashboardItem item1, DashboardItem item2)
        {
            // A null on either side counts as different, so a null item is never treated as a
            // duplicate.
            if(item1 == null || item2 == null)
            {
                return false;
            }

            return 
                item1.GroupName == item2.GroupName &&
                DisplayTextEqual(item1.DisplayTextJa, item2.DisplayTextJa) &&
                DisplayTextEqual(item1.DisplayTextEn, item2.DisplayTextEn);
        }

        public bool DisplayTextEqual(string text1, string text2)
        {
            // Null and empty count as the same here, so (null, "") is equal. ("a", null) falls
            // through to == and is not equal.
            if (String.IsNullOrEmpty(text1) && String.IsNullOrEmpty(text2))
            {
                //You could argue that this logic should return false, but since
                //any item added to the dashboard by the ZARF ought to be in at
                //least one language, it should never hit this case.
                return true; 
            }

            return text1 == text2;
        }

        public IEnumerable<DashboardGroup> GetGroupsForRelease(IRelease release)
        {
            EnsureRelease(release);

            // Returns the stored list itself, not a copy.
            return _groups[release.Id];
        }

        public IEnumerable<DashboardItem> GetItemsForGroup(IRelease release, DashboardGroup group)
        {
            EnsureRelease(release);

            // The Where filter is lazy and runs only when the result is enumerated. Items added
            // after this call still show up.
            return _items[release.Id].Where(i => i.GroupName == group.Name);
        }

        #region Launching

        public Task LaunchItemAsync(DashboardItem item, IEnvironmentInfo environment)
        {
            Argument.ValidateNotNull(() => item);
            Argument.ValidateNotNull(() => environment);

            try
            {
                // ItemType doubles as the container registration name, so a failed resolve lands
                // in the general catch below.
                var launcher = _launcherFactory.GetLauncher(item.ItemType);
                // Only synchronous failures are caught here. A returned task that faults later
                // passes its exception straight to whoever awaits it.
                return launcher.LaunchAsync(item, environment);
            }
            catch (DashboardException dx)
            {
                Logger.Instance.Log(dx, true);
                // A DashboardException keeps its own message, while any other exception is
                // replaced with a localized one.
                throw; // allow decorators up-stream to respond 
            }
            catch (Exception x)
            {
                Logger.Instance.Log(x, true);
                throw new DashboardException(Localization.Errors_ItemCouldNotLaunched);
            }
        }

        #endregion

        public DashboardGroup GetGroupByName(string groupName)
        {
            // Searches every release's groups and returns the first name match in dictionary
            // enumeration order, or null when nothing matches.
            return _groups.SelectMany(g => g.Value)
                          .FirstOrDefault(g => g.Name == groupName);
        }

        /// <summary>
        /// Handles both a missing key and a key mapped to null. release must be non-null, because
        /// release.Id is read.
        /// </summary>
        private void EnsureRelease(IRelease release)
        {
            if (!_items.ContainsKey(release.Id) ||
                _items[release.Id] == null)
            {
                _items[release.Id] = new List<DashboardItem>();
            }

            if (!_groups.ContainsKey(release.Id) ||
                _groups[release.Id] == null)
            {
                _groups[release.Id] = new List<DashboardGroup>();
            }
        }
    }
}
