/*
 * A TreeView whose item containers at every depth are NdiTreeListViewItem, each of which reports
 * its nesting Level. The tree also exposes a GridViewColumnCollection as Columns.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cyletec.NDI.UI.Controls
{
    public class NdiTreeListView : TreeView
    {
        static NdiTreeListView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NdiTreeListView), new FrameworkPropertyMetadata(typeof(NdiTreeListView)));
        }

        public GridViewColumnCollection Columns { get; } = new GridViewColumnCollection();

        /// <summary>
        /// An item that is already an NdiTreeListViewItem serves as its own container; any other
        /// item is wrapped in a new one.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new NdiTreeListViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is NdiTreeListViewItem;
        }
    }

    public class NdiTreeListViewItem : TreeViewItem
    {
        private int? _level;

        static NdiTreeListViewItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NdiTreeListViewItem), new FrameworkPropertyMetadata(typeof(NdiTreeListViewItem)));
        }

        /// <summary>
        /// Computed on first read and cached: the parent container's Level plus one, or 0 when the
        /// owner is not an NdiTreeListViewItem, as for top-level items. Example: a grandchild reads
        /// 2. The cache is never reset, even if the item later moves.
        /// </summary>
        public int Level
        {
            get
            {
                if (!_level.HasValue)
                {
                    var parent = ItemsControlFromItemContainer(this) as NdiTreeListViewItem;
                    _level = parent != null ? parent.Level + 1 : 0;
                }

                return _level.Value;
            }
        }

        /// <summary>
        /// Overridden here as well as on the tree, so nested children also get NdiTreeListViewItem
        /// containers.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new NdiTreeListViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is NdiTreeListViewItem;
        }
    }
}
