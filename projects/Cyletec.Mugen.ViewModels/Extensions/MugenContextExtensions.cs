namespace Cyletec.Mugen.Extensions
{
    public static class MugenContextExtensions
    {
        /// <summary>Whether any release of the context is selected past its compatibility or dependency rules.</summary>
        public static bool HasUnsafePackage(this IMugenContext context)
        {
            return context.Releases.HasUnsafePackage();
        }
    }
}
