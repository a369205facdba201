using System.Collections.Generic;
using System.Collections.Specialized;

namespace Cyletec.Zarf.v1
{
    /// <summary>
    /// One file entry in the in-depth inventory. Origin points to the master copy when the same
    /// file appears in several places in the container, and is null for the master itself.
    /// </summary>
    public class z1InDepthFileRecord
    {
        // This record keeps track of...
        // - a file's own sha1 (get via IleInfo.Filename)
        // - a file's relative path in the zarf vs its relative path on the device
        // - a reference to its master copy, where exactly the same file exists in multiple locations in the same zarf container
        // - a file's signature values

        public string Filename { get; set; }

        public string RelativePath { get; set; }

        /// <summary>
        /// A reference to another record, so copies share one master instead of duplicating its
        /// data.
        /// </summary>
        public z1InDepthFileRecord Origin { get; set; }

        public string Sha1 { get; set; }

        public long Size { get; set; }
    };

    /// <summary>
    /// In-memory inventory of a zarf container and every archive nested in it, however many levels
    /// deep.
    /// </summary>
    public class Zarf1ZarfInventory
    {
        /// <summary>
        /// Array with a record for each entry recorded in the manifest.  For each sub-item in an archive we'll
        /// record a separate entry.  For a zarfndi, whatever is in "zarf/ndi/input" will get an entry, as will
        /// anything in "archive1.zar", as will each item inside of that zarf archive, however many levels deep.
        /// 
        /// Keep in mind that most zarfndi are going to have... let's say one +./zarf folder. And within that
        /// there will be around 10 entries, and then six more zars.  That archive folder will have around ten
        /// entries with two or three archives in it.  In short, the ZarfNdi will probably be only 25 entries 
        /// while the deep zarf archives will have hundreds or thousands of entries
        /// </summary>
        public StringCollection AllPathAndFilenameComponents { get; set; }

        /// <summary>
        /// The per-file keys held in the key index.
        /// </summary>
        public StringCollection AllFileKeys { get; set; }

        /// <summary>
        /// Both indexes map a key to a collection, because one filename or file key can occur in
        /// several places.
        /// </summary>
        private SortedDictionary<string, ICollection<z1InDepthFileRecord>> InventoryViaFileKey { get; set; }

        private SortedDictionary<string, ICollection<z1InDepthFileRecord>> InventoryViaFilename { get; set; }
    }
}
