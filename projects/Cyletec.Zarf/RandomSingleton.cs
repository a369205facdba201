// Added: the shared Random that 024 DirUtils names (Cyletec.Zarf.v1.RandomSingleton.Instance).
using System;

namespace Cyletec.Zarf.v1
{
    internal static class RandomSingleton
    {
        public static Random Instance { get; } = new Random();
    }
}
