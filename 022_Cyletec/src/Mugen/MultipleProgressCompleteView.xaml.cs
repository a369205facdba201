using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;

namespace Cyletec.Mugen
{
    public partial class MultipleProgressCompleteView : UserControl
    {
        /// <summary>
        /// Does no setup of its own beyond what the base UserControl constructor does.
        /// </summary>
        public MultipleProgressCompleteView()
        {
        }
    }
}
