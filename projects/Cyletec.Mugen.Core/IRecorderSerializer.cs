using Cyletec.NDI.Common.Models;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Reads into a concrete Recorder, writes any IRecorder, and can attempt a backup that reports
    /// its file.
    /// </summary>
    public interface IRecorderSerializer
    {
        bool TryMakeBackup(out string backupFile);

        void Read(Recorder recorder);
        bool Write(IRecorder recorder);
    }
}
