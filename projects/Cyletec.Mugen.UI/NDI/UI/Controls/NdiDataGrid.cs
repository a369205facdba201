using System.Windows.Controls;
using System.Windows.Input;

namespace Cyletec.NDI.UI.Controls
{
  public class NdiDataGrid : DataGrid
  {
    /// <summary>
    /// base.OnMouseMove is never called, so DataGrid's own mouse-move handling never runs.
    /// </summary>
    protected override void OnMouseMove(MouseEventArgs e)
    {
      //do nothing, making this arrow to return default in setup windows. 
    }
  }
}
