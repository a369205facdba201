/*
 * Describes one list column: its bound property path, an optional width and header text.
 */
namespace Cyletec.Mugen
{
    /// <summary>
    /// 列の表示設定
    /// </summary>
    public class ColumnDescriptor : DisplayTextBase
    {
        public string BindingPath { get; set; }

        public double? Width { get; set; }
    }
}
