/*
 * Keeps dashboard groups and items in memory per release id and launches items through launchers
 * picked by item type. EnsureRelease creates empty lists for a release before every add or query,
 * so the indexers never miss. Adding skips duplicates: groups by name, items by group name and
 * display texts.
 */
using Cyletec.Mugen;
using Cyletec.NDI.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cyletec.NDI.Core.AddIns.Dashboard
{
	public class DashboardService : IDashboardService
	{
		private readonly IDashboardLauncherFactory _launcherFactory;
		private readonly IDictionary<Guid, IList<DashboardGroup>> _groups = new Dictionary<Guid, IList<DashboardGroup>>();
		private readonly IDictionary<Guid, IList<DashboardItem>> _items = new Dictionary<Guid, IList<DashboardItem>>();

		public DashboardService(IDashboardLauncherFactory launcherFactory)
		{
			_launcherFactory = launcherFactory;
		}

		public void AddGroupToRelease(DashboardGroup group, IRelease release)
		{
			EnsureRelease(release);
			if (_groups[release.Id].Any(g => g.Name == group.Name))
			{
				return;
			}
			_groups[release.Id].Add(group);
		}

		public void AddItemToRelease(DashboardItem item, IRelease release)
		{
			EnsureRelease(release);
			// An item counts as present even when its Id, args or command differ.
			if (_items[release.Id].Any(i => ItemsEqual(i, item)))
			{
				return;
			}
			_items[release.Id].Add(item);
		}

		private bool ItemsEqual(DashboardItem item1, DashboardItem item2)
		{
			if (item1 == null || item2 == null) { return false; }
			return item1.GroupName == item2.GroupName && DisplayTextEqual(item1.DisplayTextJa, item2.DisplayTextJa) && DisplayTextEqual(item1.DisplayTextEn, item2.DisplayTextEn);
		}

		public bool DisplayTextEqual(string text1, string text2)
		{
			// Null and empty count as equal, so (null, "") gives true. Otherwise plain string
			// equality applies, so (null, "x") gives false.
			if (string.IsNullOrEmpty(text1) && string.IsNullOrEmpty(text2))
			{
				return true;
			}

			//if those are not empty then we can compare the text and return the result
			return text1 == text2;
		}

		public IEnumerable<DashboardGroup> GetGroupsForRelease(IRelease release)
		{
			EnsureRelease(release);
			return _groups[release.Id];
		}

		public IEnumerable<DashboardItem> GetItemsForGroup(IRelease release, DashboardGroup group)
		{
			EnsureRelease(release);
			return _items[release.Id].Where(i => i.GroupName == group.Name);
		}

		public Task LaunchItemAsync(DashboardItem item, IEnvironmentInfo environment)
		{
			Argument.ValidateNotNull(() => item);
			Argument.ValidateNotNull(() => environment);

			try
			{
				// A failure here, such as a failed container resolve, falls into the general catch
				// and becomes a DashboardException.
				var launcher = _launcherFactory.GetLauncher(item.ItemType);

				return launcher.LaunchAsync(item, environment);
			}
			catch (DashboardException de)
			{
				// A DashboardException is logged and rethrown unchanged, keeping its message. Any
				// other exception is replaced by a generic localized one.
				Logger.Instance.Log(de, true);
				throw;
			}
			catch (Exception e)
			{
				Logger.Instance.Log(e, true);
				throw new DashboardException(Localization.Errors_ItemCouldNotLaunched);
			}
		}

		public DashboardGroup GetGroupByName(string groupName)
		{
			// Searches the groups of every release and returns the first with that name, or null.
			return _groups.SelectMany(g => g.Value).FirstOrDefault(g => g.Name == groupName);
		}

		private void EnsureRelease(IRelease release)
		{
			if (!_items.ContainsKey(release.Id) || _items[release.Id] == null)
			{
				_items[release.Id] = new List<DashboardItem>();
			}

			if (!_groups.ContainsKey(release.Id) || _groups[release.Id] == null)
			{
				_groups[release.Id] = new List<DashboardGroup>();
			}
		}
	}
}
