/*
 * Turns a Base64-encoded path string into geometry with NDI.UI.SVG.PathDataFromBase64, for binding
 * to a Path's Data. When the input is not a string, or decoding throws, the converter returns a
 * list holding the application's "HammerIcon" geometry instead.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows;

namespace Cyletec.Mugen.UI.Converters
{
    /// <summary>
    /// Base64エンコードされたパスデータをGeometryに変換してPathアイコンのDataにバインディングさせるための
    /// ValueConvertor
    /// </summary>
    public class Base64ToGeometryConverter : IValueConverter
    {
        /// <summary>
        /// The static constructor runs on first use of the type and looks up "HammerIcon" from
        /// Application.Current. An application and that resource must therefore exist by then,
        /// because FindResource throws when a key is not found.
        /// </summary>
        static Base64ToGeometryConverter()
        {
            //なにもPath情報がとれないときの初期化値
            DefaultIcon = new List<Geometry>
            {
                (Geometry)(Application.Current.FindResource("HammerIcon") as StreamGeometry)
            };
        }

        //なにもPath情報がとれないときの初期化値
        static readonly List<Geometry> DefaultIcon;

        /// <summary>
        /// アイコンに選択されたパス部分を表示するバインディングで使われるValueConverter
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            //文字列でなかったらデフォルトのアイコンを返して終了
            if (!(value is string TheEncodedData))
            {
                // A null value also ends up here.
                return DefaultIcon;
            }

            try
            {
                //Base64をGeometryに変換して取得
                return NDI.UI.SVG.PathDataFromBase64(TheEncodedData);
            }
            catch { /* 何もしない、デフォルトのアイコンで返る*/}

            // Any exception during decoding ends here, giving the same fallback as a non-string
            // input.
            return DefaultIcon;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The conversion is one-way only.
            throw new NotSupportedException();
        }
    }
}
