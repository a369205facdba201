/*
 * Wraps a model item together with selection, enabled and highlight flags, so that list UIs can
 * bind to them. Every property setter goes through Prism's SetProperty, which raises
 * PropertyChanged when the value changes. The extension method reads back the item of the first
 * selected entry.
 */
using System.Collections.Generic;
using System.Linq;
using Prism.Mvvm;

namespace Cyletec.Mugen
{
    public static class SelectableItemExtensions
    {
        /// <summary>
        /// <see cref="IEnumerable&lt;T&gt;"/>の中から<see cref="SelectableItem&lt;T&gt;"/>が<c>IsSelected == true</c>になっているものを取得します。
        /// </summary>
        /// <typeparam name="T">基底モデル</typeparam>
        /// <returns>Itemが<c>true</c>のもの。なければ<c>default</c>。</returns>
        public static T SelectedItem<T>(this IEnumerable<SelectableItem<T>> items)
        {
            // Only the first selected entry counts. If several entries are selected, the rest are
            // ignored.
            var selected = items.FirstOrDefault(i => i.IsSelected);
            if (selected == null)
            {
                // An empty sequence, or one with nothing selected, gives default(T): null for
                // reference types and 0 for int. The caller cannot tell this apart from a selected
                // entry whose Item is itself default.
                return default;
            }

            return selected.Item;
        }
    }

    /// <summary>
    /// 選択可能な要素
    /// </summary>
    /// <typeparam name="T">格納する要素</typeparam>
    public class SelectableItem<T> : BindableBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SelectableItem() { }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="item">格納する要素</param>
        public SelectableItem(T item) { _item = item; }

        /// <summary>
        /// 保持する要素
        /// </summary>
        public T Item
        {
            get { return _item; }
            // SetProperty stores the value and raises PropertyChanged only when the new value
            // differs from the old one.
            set { SetProperty(ref _item, value); }
        }
        private T _item;

        /// <summary>
        /// 選択状態
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }
        }
        private bool _isSelected;

        /// <summary>
        /// 活性状態
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { SetProperty(ref _isEnabled, value); }
        }
        /// <summary>
        /// Items start enabled, while IsSelected and IsHighlighted start false.
        /// </summary>
        private bool _isEnabled = true;

        /// <summary>
        /// ハイライト状態
        /// </summary>
        public bool IsHighlighted
        {
            get { return _isHighlighted; }
            set { SetProperty(ref _isHighlighted, value); }
        }
        private bool _isHighlighted;

        /// <summary>
        /// <see cref="Item"/>の値を文字列にして返す。
        /// </summary>
        public override string ToString()
        {
            // A null item gives an empty string rather than null, so bound text never shows the
            // word null.
            if (_item == null)
            {
                return string.Empty;
            }

            return _item.ToString();
        }
    }
}
