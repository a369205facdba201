/*
 * Reads and writes a release's dashboard groups and items as XML elements. ReadElement handles
 * DashboardGroup and DashboardItem elements by walking their attributes case-insensitively. It
 * registers each result with the dashboard service and returns true, and it returns false for any
 * other element. WriteAllContent emits every group first and then each group's items. Arguments
 * are written as numbered Args attributes, which ReadElement collects back in attribute order.
 */
using System;
using System.Xml;
using Cyletec.NDI.App.Utilities;
using Cyletec.Mugen;
using System.Collections.Generic;
using Cyletec.Mugen.Serializers;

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
            // Matching on lowercased local names makes element and attribute names
            // case-insensitive, so "DashboardGroup" and "dashboardgroup" both match.
            switch (reader.LocalName.ToLowerInvariant())
            {
                case "dashboardgroup":
                    {
                        var group = new DashboardGroup();

                        // Only attributes are consumed here, and the reader is left on the
                        // element's last attribute.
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
                                // An unknown attribute aborts the whole element with a plain
                                // Exception that names it.
                                default:
                                    throw new Exception(
                                        string.Format("Attribute '{0}' not found on element DashboardGroup.", reader.LocalName));
                            }
                        }

                        // The service ignores a group whose name already exists for this release,
                        // so the first DashboardGroup with that name keeps its attributes.
                        _dashboardService.AddGroupToRelease(group, release);
                        return true;
                    }
                case "dashboarditem":
                    {
                        // Args starts empty so that argument attributes can be appended, and
                        // Release comes from the caller rather than from the XML.
                        var item = new DashboardItem()
                        {
                            Release = release,
                            Args = new List<string>()
                        };

                        while (reader.MoveToNextAttribute())
                        {
                            switch (reader.LocalName.ToLowerInvariant())
                            {
                                case "id":
                                    // Guid.Parse throws on a malformed id, which fails the whole
                                    // element.
                                    item.Id = Guid.Parse(reader.Value);
                                    break;
                                case "displaytextja":
                                    item.DisplayTextJa = reader.Value;
                                    break;
                                case "displaytexten":
                                    item.DisplayTextEn = reader.Value;
                                    break;
                                // "handler" is accepted as another name for ItemType, and when
                                // both appear the later attribute wins.
                                case "itemtype":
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
                                    // Any attribute whose lowercased name contains "args" counts
                                    // as an argument and is added in document order. For example,
                                    // Args1="a" Args2="b" gives ["a","b"]. The number in the name
                                    // is never read, so attribute order alone sets the list order.
                                    if (reader.LocalName.ToLowerInvariant().Contains("args"))
                                    {
                                        item.Args.Add(reader.Value);
                                    }
                                    else
                                    {
                                        throw new Exception(
                                            string.Format("Attribute '{0}' not found on element DashboardItem.", reader.LocalName));
                                    }
                                    break;
                            }
                        }

                        // The service skips this item if one with the same group name and display
                        // texts already exists for the release.
                        _dashboardService.AddItemToRelease(item, release);
                        return true;
                    }
            }

            return false;
        }

        public void WriteAllContent(XmlWriter writer, IRelease release)
        {
            // All groups are written before any item.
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

            // Items are fetched group by group. An item whose GroupName matches none of this
            // release's groups is therefore not written. Because group names are unique per
            // release, no item is written twice.
            foreach (var group in groups)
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
                    // Args are numbered from 1, so ["a","b"] becomes Args1="a" Args2="b".
                    // ReadElement rebuilds the list from these attributes in order.
                    if (item.Args != null && item.Args.Count > 0)
                    {
                        int i = 1;
                        foreach (var asdf in item.Args)
                        {
                            writer.WriteAttributeString(string.Format("Args{0}", i++), asdf);
                        }
                    }
                    writer.WriteAttributeString("GroupName", item.GroupName);

                    writer.WriteEndElement();
                }
            }
        }
    }
}
