/*
 * Reads and writes a release's dashboard groups and items as XML add-in content, storing what it
 * parses in the dashboard service. ReadElement handles DashboardGroup and DashboardItem elements
 * and returns false for any other element. An unknown attribute throws. WriteAllContent writes all
 * groups first, then each group's items.
 */
using Cyletec.Mugen;
using Cyletec.Mugen.Serializers;
using System;
using System.Collections.Generic;
using System.Xml;

namespace Cyletec.NDI.Core.AddIns.Dashboard
{
	public class DashboardSerializer : IAddInSerializer<IRelease>
	{
		private readonly IDashboardService _dashboardService;

		public DashboardSerializer(IDashboardService dashboardService)
		{
			_dashboardService = dashboardService;
		}

		public bool ReadElement(XmlReader reader, IRelease release)
		{
			switch (reader.LocalName.ToLowerInvariant())
			{
				case "dashboardgroup":
					var group = new DashboardGroup();
					// Attribute names are lower-cased before matching, so Name, name and NAME all
					// match.
					while (reader.MoveToNextAttribute())
					{
						switch (reader.LocalName.ToLowerInvariant())
						{
							case "name":
								group.Name = reader.Value;
								break;

							case "displaytextja":
								group.DisplayTextJa = reader.Value;
								break;

							case "displaytexten":
								group.DisplayTextEn = reader.Value;
								break;

							case "icon":
								group.Icon = reader.Value;
								break;

							default:
								throw new Exception($"Attribute '{reader.LocalName}' not found on element DashboardGroup.");
						}
					}

					// The service skips a group whose Name is already on this release, so a
					// repeated element adds nothing.
					_dashboardService.AddGroupToRelease(group, release);
					return true;

				case "dashboarditem":
					// Args starts empty so that numbered Args attributes can be appended as they
					// are read.
					var item = new DashboardItem
					{
						Release = release,
						Args = new List<string>(),
					};

					while (reader.MoveToNextAttribute())
					{
						switch (reader.LocalName.ToLowerInvariant())
						{
							case "id":
								item.Id = Guid.Parse(reader.Value);
								break;

							case "displaytextja":
								item.DisplayTextJa = reader.Value;
								break;

							case "displaytexten":
								item.DisplayTextEn = reader.Value;
								break;

							case "itemtype":
							// Handler is taken as another name for ItemType, and whichever
							// attribute comes later wins.
							case "handler":
								item.ItemType = reader.Value;
								break;

							case "cmdspecifier":
								item.CmdSpecifier = reader.Value;
								break;

							case "groupname":
								item.GroupName = reader.Value;
								break;

							default:
								// Any name containing args is appended in attribute order, and its
								// number is ignored: Args2 written before Args1 gives the list in
								// reverse.
								if (reader.LocalName.ToLowerInvariant().Contains("args"))
								{
									item.Args.Add(reader.Value);
								}
								else
								{
									throw new Exception($"Attribute '{reader.LocalName}' not found on element DashboardItem.");
								}
								break;
						}
					}

					// The service drops an item whose group name and both display texts match one
					// already stored.
					_dashboardService.AddItemToRelease(item, release);
					return true;

				default:
					return false;
			}
		}

		public void WriteAllContent(XmlWriter writer, IRelease release)
		{
			var groups = _dashboardService.GetGroupsForRelease(release);
			foreach (var group in groups)
			{
				writer.WriteStartElement("DashboardGroup");
				writer.WriteAttributeString("Name", group.Name);
				writer.WriteAttributeString("DisplayTextJa", group.DisplayTextJa);
				writer.WriteAttributeString("DisplayTextEn", group.DisplayTextEn);
				writer.WriteAttributeString("Icon", group.Icon);
				writer.WriteEndElement();
			}

			// Items are reached only through this release's groups, so an item whose GroupName
			// matches none of them is not written.
			foreach (var group in _dashboardService.GetGroupsForRelease(release))
			{
				var items = _dashboardService.GetItemsForGroup(release, group);
				foreach (var item in items)
				{
					writer.WriteStartElement("DashboardItem");
					writer.WriteAttributeString("Id", item.Id.ToString());
					writer.WriteAttributeString("DisplayTextJa", item.DisplayTextJa);
					writer.WriteAttributeString("DisplayTextEn", item.DisplayTextEn);
					writer.WriteAttributeString("ItemType", item.ItemType);
					writer.WriteAttributeString("CmdSpecifier", item.CmdSpecifier);

					// Numbering starts at 1, so two args become Args1 and Args2, which ReadElement
					// reads back in that order.
					var argIndex = 1;
					if (item.Args != null && item.Args.Count > 0)
					{
						foreach (var arg in item.Args)
						{
							writer.WriteAttributeString($"Args{argIndex}", arg);
							argIndex++;
						}
					}

					writer.WriteAttributeString("GroupName", item.GroupName);
					writer.WriteEndElement();
				}
			}
		}
	}
}
