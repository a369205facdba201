namespace Cyletec.Mugen
{
    /// <summary>
    /// Marks a view model (dialogs and wizard nodes).
    /// </summary>
    public interface IViewModel
    {
    }
}
