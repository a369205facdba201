/*
 * Turns an HTML string into a WPF FlowDocument for binding. The HTML is converted to XAML markup,
 * empty paragraph elements are stripped, and the markup is parsed into objects. When the result is
 * a FlowDocument, it takes the application's regular font and default size from resources. Every
 * hyperlink in its logical tree is then wired to open http and https links outside the
 * application. Conversion works one way only.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Navigation;

namespace Cyletec.Mugen.UI.Converters
{
    public class HtmlToFlowDocumentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // This is the exact self-closing text that is removed from the generated XAML before
            // parsing, so those empty paragraphs never become Paragraph objects.
            var _Paragraph = "<Paragraph />";

            var _Value = XamlReader.Parse(
                HTMLConverter.HtmlToXamlConverter.ConvertHtmlToXaml(value.ToString(), true)
                    .Replace(_Paragraph, string.Empty));


            if (_Value is FlowDocument)
            {
                var _Document = (FlowDocument)_Value;

                // FindResource throws if a key is missing, while the as-cast gives null if the
                // resource is not a FontFamily.
                _Document.FontFamily = Application.Current.FindResource("FontRegular") as System.Windows.Media.FontFamily;
                _Document.FontSize = (double)Application.Current.FindResource("DefaultFontSize");

                SubscribeToAllHyperlinks(_Document);
            }

            return _Value;
        }

        private void SubscribeToAllHyperlinks(FlowDocument flowDocument)
        {
            // GetVisuals walks the whole logical tree, so hyperlinks nested at any depth inside
            // paragraphs or spans are found, not only direct children.
            foreach (var _Hyperlink in GetVisuals(flowDocument).OfType<Hyperlink>())
            {
                _Hyperlink.RequestNavigate += LinkRequestNavigate;
            }
        }

        /// <summary>
        /// This is a lazy depth-first, pre-order walk: each child is yielded before its own
        /// descendants, recursing once per level of nesting.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<DependencyObject> GetVisuals(DependencyObject root)
        {
            foreach (var _Child in LogicalTreeHelper.GetChildren(root).OfType<DependencyObject>())
            {
                yield return _Child;

                foreach (var _Descendant in GetVisuals(_Child))
                {
                    yield return _Descendant;
                }
            }
        }

        private void LinkRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                var _Uri = e.Uri;

                // Only absolute http or https URIs are opened; null, relative or other-scheme
                // links return here, and the finally block still marks them handled.
                if (_Uri == null || !_Uri.IsAbsoluteUri ||
                    (_Uri.Scheme != Uri.UriSchemeHttp && _Uri.Scheme != Uri.UriSchemeHttps))
                {
                    return;
                }

                // UseShellExecute lets the operating system pass the URL to the default browser
                // instead of treating it as an executable path.
                var _ProcessInfo = new ProcessStartInfo()
                {
                    UseShellExecute = true,
                    FileName = _Uri.AbsoluteUri
                };

                var _Process = new Process()
                {
                    StartInfo = _ProcessInfo
                };

                _Process.Start();
            }

            catch (Exception)
            {
            }

            finally
            {
                // Handled is set on every path, including rejected links and failed starts, so the
                // event stops routing further.
                e.Handled = true;
            }

        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
