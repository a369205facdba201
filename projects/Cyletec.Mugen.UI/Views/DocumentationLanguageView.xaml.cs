/*
 * Code-behind of a user control that only loads its markup-defined content.
 */
using System.Windows.Controls;

namespace Cyletec.Mugen.Views
{
    /// <summary>
    /// Documentation language step (DocumentationLanguageViewModel).
    /// </summary>
    public partial class DocumentationLanguageView : UserControl
    {
        public DocumentationLanguageView()
        {
            // InitializeComponent builds the XAML-defined content; without it the control stays
            // empty.
            InitializeComponent();
        }
    }
}
