/*
 * Passes the arguments to a new EntryPoint and returns its awaited result as the process exit
 * code.
 */
using System;
using System.Threading.Tasks;
using Cyletec.DevInterface.CommandlineParser;
using Unity;
using Cyletec.Mugen;

namespace Cyletec.DevInterface.CommandLineApp
{
    public class Program
    {
        [STAThread]
        public static async Task<int> Main(string[] args)
        {
            return await new EntryPoint().Run(args);
        }
    }

    /// <summary>
    /// Lets extensions like GetDataContext reach the recorder.
    /// </summary>
    public interface IApplication
    {
        IGlobalAppState GS { get; set; }
        Task StartSessionAsync();
        IRecorder Recorder { get; }
        IUnityContainer Services { get; }
    }
}
