namespace Cyletec.Mugen
{
    /// <summary>
    /// A release's compatibility list: the same shape as a dependency (release refs), read by
    /// CompatibilitySerializer into a Dependency.
    /// </summary>
    public interface ICompatibility : IDependency
    {
    }
}
