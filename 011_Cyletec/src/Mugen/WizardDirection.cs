namespace Cyletec.Mugen
{
    /// <summary>
    /// The direction of navigation, passed to a node's enter and exit hooks.
    /// </summary>
    public enum WizardDirection { Next, Back, Home };
}
