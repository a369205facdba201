/*
 * Holds a Japanese and an English text and serves whichever one fits the current UI culture,
 * falling back to the other language.
 */
using System.Globalization;

namespace Cyletec.Mugen
{
    public abstract class DisplayTextBase
    {
        public string DisplayTextJa { get; set; }

        public string DisplayTextEn { get; set; }

        /// <summary>
        /// 現在のUIカルチャに応じたテキストを返します。
        /// </summary>
        public string DisplayText
        {
            get
            {
                // On a "ja" UI culture an empty Japanese text falls back to English. On any other
                // culture an empty English text falls back to Japanese, so a text set in only one
                // language still shows.
                if (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ja")
                {
                    if (!string.IsNullOrEmpty(DisplayTextJa))
                    {
                        return DisplayTextJa;
                    }
                    else
                    {
                        return DisplayTextEn;
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(DisplayTextEn))
                    {
                        return DisplayTextJa;
                    }
                    else
                    {
                        return DisplayTextEn;
                    }
                }
            }
            set
            {
                // Only the slot for the current culture is written, and the other language keeps
                // its value.
                if (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ja")
                {
                    DisplayTextJa = value;
                }
                else
                {
                    DisplayTextEn = value;
                }
            }
        }
    }
}
