/*
 * Keeps named most-recently-used string lists, each capped at a maximum count, and stores them
 * together in one MRU.xml file in the application data folder, with one child element per list
 * name holding Item elements. Load appends the items of one named list from the file. Add moves an
 * item to the front and trims the tail. Save rewrites the file with this list first and copies
 * every other list over from the old file. The static helpers build a temporary instance for a
 * single load, add or save, and one lock shared by all instances in the process serializes file
 * access.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Cyletec.Mugen;

namespace Cyletec.Mugen
{
    public class MRU
    {
        /// <summary>
        /// Static, so Load and Save on different instances in this process never touch MRU.xml at
        /// the same time.
        /// </summary>
        private static object _syncLock = new object();
        /// <summary>
        /// Maximum number of entries Add keeps; Load does not trim to it.
        /// </summary>
        private int _items;
        private string _name;
        private List<string> _list;

        /// <summary>
        /// Capacity is preallocated from items, so a negative count makes the List constructor
        /// throw. Without a name, Load reads nothing and Save writes nothing.
        /// </summary>
        public MRU(String name = null, int items = 10)
        {
            _items = items;
            _name = name;
            _list = new List<string>(_items);
        }

        public static List<string> LoadImmediate(String name = null)
        {
            MRU r = new MRU(name);
            return r.Load();
        }

        /// <summary>
        /// Appends to the existing in-memory list rather than replacing it, and returns that same
        /// list instance. Any read or parse failure is swallowed, keeping whatever items were added
        /// before it.
        /// </summary>
        public List<string> Load(String name = null)
        {

            string curName = null;

            if (name == null) name = _name;
            // With no name from the argument or the constructor there is no list to look up, so
            // the current list is returned as is.
            if (name == null) return _list;

            String mruFile = Path.Combine(Utils.NDIApplicationDataFolder, "MRU.xml");
            if (!File.Exists(mruFile)) return _list;

            lock (_syncLock)
            {
                try
                {
                    using (XmlReader reader = XmlReader.Create(mruFile))
                    {
                        //Iterate through the tree
                        while (reader.Read())
                        {
                            if (!reader.IsStartElement()) continue;
                            // Only start elements below the root count, because the MRULists root
                            // sits at depth 0.
                            if (reader.Depth <= 0) continue;

                            // Example: for <MRULists><Recent><Item>a</Item></Recent></MRULists>,
                            // Recent (depth 1) sets curName, then Item (depth 2) is added only
                            // when the requested name is Recent.
                            if (reader.LocalName == "Item")
                            {
                                if (curName == name) // Is this our list?
                                {
                                    // A failure reading one item's text skips that item but keeps
                                    // scanning.
                                    try
                                    {
                                        var f = reader.ReadString();
                                        _list.Add(f);
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                            else
                            {
                                // Any non-Item element names the list whose Item elements follow
                                // it.
                                curName = reader.LocalName;
                            }
                        }
                    }
                }
                catch
                {
                }
            }
            return _list;
        }

        /// <summary>
        /// Returns false without touching the file for a null name or a null or empty list.
        /// </summary>
        public static bool SaveImmediate(String name = null, List<string> list = null)
        {
            if (name == null) return false;
            if (list == null || list.Count == 0) return false;
            MRU r = new MRU(name);
            // Walks backward because Add inserts at the front: for [a, b, c] it adds c, b, a,
            // leaving [a, b, c]. Lists longer than the default ten entries keep only their first
            // ten.
            for (var i = list.Count - 1; i >= 0; i--)
            {
                r.Add(list[i]);
            }
            return r.Save();
        }

        /// <summary>
        /// Returns false when there is no name or the list is empty, so an empty list never clears
        /// the stored one. The name becomes an element name, so it must be a valid XML name or the
        /// writer throws and Save returns false.
        /// </summary>
        public bool Save(String name = null)
        {
            if (name == null) name = _name;
            if (name == null) return false;
            if (_list.Count == 0) return false;

            lock (_syncLock)
            {
                String tempFile = String.Empty;
                String mruFile = String.Empty;
                try
                {
                    String folder = Utils.NDIApplicationDataFolder;
                    FileSystemUtils.SafeDirectoryCreate(folder);
                    mruFile = Path.Combine(folder, "MRU.xml");
                    // Output goes to a side file and is copied over MRU.xml only after the whole
                    // document is written, so a failure mid-write leaves the old file in place.
                    tempFile = Path.Combine(folder, "MRU.xml.new");

                    XmlWriterSettings settings = new XmlWriterSettings {Indent = true, NewLineOnAttributes = true};

                    using (XmlWriter writer = XmlWriter.Create(tempFile, settings))
                    {
                        writer.WriteStartDocument();
                        writer.WriteStartElement("MRULists");
                        // This list is written first, so it comes before every list copied from
                        // the old file.
                        writer.WriteStartElement(name);

#pragma warning disable IDE0007 // Use implicit type
                        foreach (String item in _list)
#pragma warning restore IDE0007 // Use implicit type
                        {
                            writer.WriteElementString("Item", item);
                        }
                        writer.WriteEndElement(); // This list
                        writer.Flush();

                        try
                        {
                            // Now add all the other lists
                            XmlReaderSettings readerSettings = new XmlReaderSettings { IgnoreWhitespace = true };
                            using (XmlReader reader = XmlReader.Create(mruFile, readerSettings))
                            {
                                // Moves onto the first node, such as the XML declaration, so
                                // ReadStartElement can consume the root and land on the first
                                // list.
                                reader.Read();
                                reader.ReadStartElement("MRULists");

                                // WriteNode and Skip each advance past one whole list element; the
                                // loop ends at the closing MRULists tag at depth 0. The stored
                                // copy of this list is skipped because the new copy was already
                                // written.
                                while (!reader.EOF && reader.Depth > 0)
                                {
                                    if (reader.LocalName == name)
                                    {
                                        reader.Skip();
                                    }
                                    else
                                    {
                                        writer.WriteNode(reader, true);
                                        writer.Flush();
                                    }
                                }
                            }
                        }
                        catch
                        {
                            // This is ok, file doesn't exist or is corrupt
                        }

                        writer.Flush();
                        writer.WriteEndElement(); // Should be the end of MRULists
                        writer.WriteEndDocument();
                    }

                    FileSystemUtils.SafeFileCopy(tempFile, mruFile, overwrite: true);
                }
                catch
                {
                    // Don't bring this down for this!
                    return false;
                }
                finally
                {
                    // Runs after success as well, when the side file has already been copied.
                    FileSystemUtils.SafeFileDelete(tempFile);
                }
            }
            return true;
        }

        /// <summary>
        /// With no name, Load and Save do nothing, so the returned list only holds list and item in
        /// memory.
        /// </summary>
        public static List<string> AddImmediate(string item, List<String> list = null)
        {
            return AddImmediate(null, item, list);
        }

        /// <summary>
        /// Loads the stored list, moves the given entries to the front in their original order,
        /// then puts item first and saves. Example: stored [x, y], list [a, b], item c gives [c, a,
        /// b, x, y].
        /// </summary>
        public static List<string> AddImmediate(String name, string item, List<String> list = null)
        {
            MRU r = new MRU(name);
            r.Load();

            if (list != null)
            {
                for (var i = list.Count - 1; i >= 0; i--)
                {
                    r.Add(list[i]);
                }
            }

            r.Add(item);
            r.Save();
            return r._list;
        }

        public List<string> Add(string item)
        {
            return Add(null, item);
        }

        public List<string> Add(String name, string item)
        {

            if (name == null)
            {
                name = _name;
            }

            // A null item is logged and thrown; an empty one is ignored.
            if (item == null)
            {
                var ex = new ArgumentNullException("item");
                Logger.Instance.Log(ex, true);
                throw ex;
            }
            if (item == String.Empty) // Can't have it blank
            {
                return _list;
            }
            // Removing first keeps entries unique: adding b to [a, b, c] yields [b, a, c], not a
            // second b.
            _list.Remove(item);
            _list.Insert(0, item);

            // Example: with the default of 10, an eleventh entry triggers RemoveRange(10, 1),
            // dropping the oldest entry at the end.
            if (_list.Count > _items)
            {
                _list.RemoveRange(_items, _list.Count - _items);
            }

            return _list;
        }
    }
}
