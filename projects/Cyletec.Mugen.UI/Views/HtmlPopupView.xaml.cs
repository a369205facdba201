using System.Windows;
using System.Windows.Controls;
using Cyletec.NDI.UI.Dialogs;

namespace Cyletec.Mugen.Views
{
    /// <summary>
    /// HTML popup (HtmlPopup, a family's "more info" text), shown in the main window's popup layer.
    /// A WebBrowser's document cannot be bound, so the popup's HTML is loaded when it arrives.
    /// </summary>
    public partial class HtmlPopupView : UserControl
    {
        public HtmlPopupView()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is HtmlPopup popup && !string.IsNullOrEmpty(popup.Html))
            {
                Browser.NavigateToString(popup.Html);
            }
        }
    }
}
