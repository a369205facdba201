using CP0004_ACMvm;
using Microsoft.Practices.Unity;
using Cyletec.NDI.Localization;
using Cyletec.NDI.Logger;
using Cyletec.NDI.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Cyletec.Mugen
{
    public partial class EulaControl : UserControl
    {
        /// <summary>
        /// Only loads the XAML; textblockEULA gets no text here.
        /// </summary>
        public EulaControl()
        {
            InitializeComponent();
        }
    }
}
