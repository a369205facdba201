/*
 * A GridView that builds its columns from a list of ColumnDescriptor assigned to the
 * ColumnsBinding property. Each time that property gets a new value, every column is cleared and
 * rebuilt. Each new column shows a TextBlock bound to the descriptor's BindingPath, repeats the
 * same value in a tooltip, takes the style from ColumnsTextBlockStyle and registers the path as
 * its sort property. The style is read only while columns are built, so set it before
 * ColumnsBinding: a style changed afterwards does not reach columns that already exist.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Cyletec.Mugen.UI.Common.Helpers;

namespace Cyletec.Mugen.UI
{
    /// <summary>
    /// ListView用ビヘイビアクラス
    /// ListViewにデータを<see cref="IList{ColumnDescriptor}"/>形式で設定すると、
    /// ListViewのデータ形式に沿ったGridViewColumnが生成される
    /// </summary>
    public class GridViewBindableColumns : GridView
    {
        /// <summary>
        /// 列で表示するTextBlockのStyle設定用のプロパティ
        /// </summary>
        public static readonly DependencyProperty ColumnsTextBlockStyleProperty =
            DependencyProperty.RegisterAttached("ColumnsTextBlockStyle",
                typeof(Style), typeof(GridViewBindableColumns), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// ListViewに設定されたTextBlockのStyleを格納
        /// </summary>
        public static void SetColumnsTextBlockStyle(GridViewBindableColumns Element, Style value)
        {
            // Storing the style does not rebuild the columns that already exist.
            Element.SetValue(ColumnsTextBlockStyleProperty, value);
        }

        /// <summary>
        /// ListViewに設定されているTextBlockのStyleを取得
        /// </summary>
        public static Style GetColumnsTextBlockStyle(GridViewBindableColumns Element)
        {
            return (Style)Element.GetValue(ColumnsTextBlockStyleProperty);
        }

        /// <summary>
        /// GridViewに表示するデータの表示順、データバインディング設定用のプロパティ
        /// </summary>
        public static readonly DependencyProperty ColumnsBindingProperty =
            DependencyProperty.RegisterAttached("ColumnsBinding",
                typeof(IList<ColumnDescriptor>), typeof(GridViewBindableColumns),
                new FrameworkPropertyMetadata(default, ColumnsBinding_Changed));

        /// <summary>
        /// GridViewに表示するデータの表示順、データバインディングを格納
        /// </summary>
        public static void SetColumnsBinding(GridViewBindableColumns Element, IList<ColumnDescriptor> value)
        {
            // Only assigning a different value rebuilds the columns. Adding to or removing from
            // the same list instance changes nothing, because the list is not observed.
            Element.SetValue(ColumnsBindingProperty, value);
        }

        /// <summary>
        /// GridViewに表示するデータの表示順、データバインディングを取得
        /// </summary>
        public static IList<ColumnDescriptor> GetColumnsBinding(GridViewBindableColumns Element)
        {
            return (IList<ColumnDescriptor>)Element.GetValue(ColumnsBindingProperty);
        }

        /// <summary>
        /// GridViewに表示するデータ表示用のGridViewColumnを生成する関数。ColumnsBindingが変更されるたびに生成しなおす
        /// </summary>
        private static void ColumnsBinding_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback does nothing on objects that are not GridViewBindableColumns.
            var tHeader = d as GridViewBindableColumns;

            if (tHeader == null)
            {
                return;
            }

            //ColumnsBindingに設定されているIList<ColumnDescriptor>を元にheaderを再生成
            tHeader.Columns.Clear();

            // The old columns are already cleared at this point, so null or a value of any other
            // type leaves the view with no columns.
            if (!(e.NewValue is IList<ColumnDescriptor> tNewColumnds))
            {
                return;
            }

            // Columns appear in the same order as the descriptors in the list.
            foreach (var itm in tNewColumnds)
            {
                tHeader.Columns.Add(ColumnDescriptorToColumn(tHeader, itm));
            }
        }

        public GridViewBindableColumns()
        {
        }

        /// <summary>
        /// ColumnDescriptorからDataTemplate付GridViewColumn作成
        /// </summary>
        private static GridViewColumn ColumnDescriptorToColumn(GridViewBindableColumns TheGridView, ColumnDescriptor TheDescriptor)
        {
            var tDataTemplate = new DataTemplate();
            var tTextBlocFactory = new FrameworkElementFactory(typeof(TextBlock));
            // FallbackValue null makes a path that does not resolve show an empty cell.
            tTextBlocFactory.SetBinding(TextBlock.TextProperty, new Binding(TheDescriptor.BindingPath) { FallbackValue = null });

            //ListViewに設定されたTextBlockのStyle適用
            var tStyle = GetColumnsTextBlockStyle(TheGridView);
            if (tStyle != null)
            {
                tTextBlocFactory.SetValue(TextBlock.StyleProperty, tStyle);
            }

            //TextBlockにバインディングした値をToolTipに設定し、データが見切れない対策
            tTextBlocFactory.SetValue(TextBlock.ToolTipProperty, (new Binding(TheDescriptor.BindingPath) { FallbackValue = null }));

            tDataTemplate.VisualTree = tTextBlocFactory;

            var tResult = new GridViewColumn
            {
                CellTemplate = tDataTemplate
            };
            // The column is sorted by the same path it displays.
            ListViewAPs.SetColumnSortProperty(tResult, TheDescriptor.BindingPath);
            tResult.Header = TheDescriptor.DisplayText;
            // A null or zero width falls back to 250. For example, a Width of null gives 250, 0
            // gives 250 and 120 gives 120.
            tResult.Width = (TheDescriptor.Width ?? 0.0) != 0.0 ? TheDescriptor.Width.Value : 250.0;

            return tResult;
        }
    }
}
