/*
 * Attached property that, when true on a Hyperlink, opens the link's URI through the shell on a
 * navigation request and marks the request handled. The change callback always detaches the
 * handler and reattaches it only for true, so setting false removes it.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Navigation;
namespace Cyletec.Mugen.UI.Common.Helpers
{
    public static class HyperlinkAPs
    {
        public static readonly DependencyProperty OpenUriOnRequestNavigateProperty =
           DependencyProperty.RegisterAttached(
               "OpenUriOnRequestNavigate",
               typeof(bool),
               typeof(HyperlinkAPs),
               new FrameworkPropertyMetadata(false, OpenUriOnRequestNavigate_Changed));

        public static void SetOpenUriOnRequestNavigate(Hyperlink Element, bool value)
        {
            Element.SetValue(OpenUriOnRequestNavigateProperty, value);
        }
        public static bool GetOpenUriOnRequestNavigate(Hyperlink Element)
        {
            return (bool)Element.GetValue(OpenUriOnRequestNavigateProperty);
        }
        private static void OpenUriOnRequestNavigate_Changed(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var theHyperlink = d as Hyperlink;

            if (theHyperlink == null) throw new ArgumentNullException();


            // Removing before adding keeps at most one subscription per hyperlink, and removing a
            // handler that was never added does nothing.
            theHyperlink.RequestNavigate -= TheHyperlink_RequestNavigate;
            if (((bool)e.NewValue) == true)
            {
                theHyperlink.RequestNavigate += TheHyperlink_RequestNavigate;
            }
        }

        private static void TheHyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The absolute URI string of any scheme is passed to Process.Start as is; AbsoluteUri
            // throws for a relative URI.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
    }
}
