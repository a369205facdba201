namespace Cyletec.Mugen
{
    /// <summary>
    /// The direction of navigation, passed to a node's enter and exit hooks.
    /// </summary>
    public enum WizardDirection { Next, Back, Home,
        // Names other files use for the same directions.
        Forward = Next, Forwards = Next, GoNext = Next, GoingNext = Next, FromPreviousStep = Next,
        Previous = Back, StartOver = Home, Reset = Home, New = Home };
}
