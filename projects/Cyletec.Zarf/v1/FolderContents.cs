/*
 * Holds FileInventory entries, kept sorted and unique by SortedSet's default comparer.
 */
using System.Collections.Generic;

namespace Cyletec.Zarf.v1 {
    public class FolderContents : SortedSet<FileInventory> {
        /// <summary>
        /// Passing no comparer means FileInventory's own comparison decides order and duplicates.
        /// </summary>
        public FolderContents() { }
    }
}
