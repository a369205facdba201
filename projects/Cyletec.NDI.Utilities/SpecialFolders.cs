using System;

namespace Cyletec.NDI.Utilities {
  public class SpecialFolders : ISpecialFolders {
    public static ISpecialFolders Instance { get; private set; }

    /// <summary>
    /// Runs once before first use of the type, so Instance is never null when read.
    /// </summary>
    static SpecialFolders() {
      Initialize(new SpecialFolders());
    }

    /// <summary>
    /// Private, so Instance cannot be swapped from outside this class.
    /// </summary>
    private static void Initialize(ISpecialFolders specialFolders) {
      Instance = specialFolders;
    }

    public string LocalApplicationData {
      get {
        // Resolved on every read; nothing is cached.
        return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
      }
    }

    public string ApplicationRoot {
      get {
        // The folder of the entry program; a host without one (a test runner) gives its base folder.
        var entry = System.Reflection.Assembly.GetEntryAssembly();
        return entry != null ? System.IO.Path.GetDirectoryName(entry.Location) : AppDomain.CurrentDomain.BaseDirectory;
      }
    }
  }
}
