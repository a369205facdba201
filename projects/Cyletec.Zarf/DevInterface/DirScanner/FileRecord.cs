/*
 * Captures a file's full path, bare name, UTC last-write time and length once at construction, and
 * hashes its content with SHA-1 on a background task that starts at most once per record. The hash
 * is read through the interface, through ToString, or joined with the size as a signature. A
 * forced value can stand in for the hash in OptionalSHA1 and ToString until CalculatedSignature
 * clears it. Reading a hash blocks until hashing ends, and a hash that is unavailable or failed
 * reads as a fixed error text.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Cyletec.NDI.Utilities;

namespace Cyletec.DevInterface.DirScanner
{
   public class FileRecord : IFileRecord
    {
        /// <summary>
        /// Returned in place of a hash whenever no computed value can be produced.
        /// </summary>
        private const string HASH_ERROR = "** ERROR: NOT AVAILABLE **";
        private string m_full_path;
        private string m_exposed_path;
        private long m_lastWriteTimeUTC;
        private long m_size;
        /// <summary>
        /// Created and started by SetSHACalculatorTask, so it stays null until CalculateSHA1 or
        /// CalculatedSignature is first called.
        /// </summary>
        private Task<string> m_sha1_calculated;
        private string m_sha1_forced;

        private object syncLock = new object();

        /// <summary>
        /// With the override allowed, a non-empty forced value wins. Otherwise a started task that
        /// has not already faulted or been cancelled is waited on, and a fault raised during that
        /// wait also becomes HASH_ERROR. A record whose hash was never requested yields HASH_ERROR
        /// and does not start the work.
        /// </summary>
        private string sha1(bool respectShaOverride = true)
        {
            if (respectShaOverride && !string.IsNullOrEmpty(m_sha1_forced))
                return m_sha1_forced;

            if (m_sha1_calculated != null && !m_sha1_calculated.IsFaulted && !m_sha1_calculated.IsCanceled
                && m_sha1_calculated.Status != TaskStatus.Created)
            {
                try
                {
                    m_sha1_calculated.Wait();
                    return m_sha1_calculated.Result;
                }
                catch (AggregateException)
                {
                    return HASH_ERROR;
                }
            }

            return HASH_ERROR;
        }

        private void init(FileInfo fi)
        {
            m_full_path = fi.FullName;
            m_exposed_path = fi.Name;
            // Stored in DateTime binary form, which DateTime.FromBinary turns back into the UTC
            // time.
            m_lastWriteTimeUTC = fi.LastWriteTimeUtc.ToBinary();
            // FileInfo.Length throws FileNotFoundException when the file does not exist, so a
            // FileInfo for a missing file fails here.
            m_size = fi.Length;
        }

        public FileRecord(string fullFileName)
        {
            // An empty string raises ArgumentNullException just as null does; a missing file or a
            // directory path raises ArgumentException, because File.Exists is false for both.
            if (string.IsNullOrEmpty(fullFileName)) throw new ArgumentNullException(String.Format(Cyletec.Zarf.v1.Resources.Messages.ExceptionString, "fullFileName"));
            if (!File.Exists(fullFileName)) throw new ArgumentException(String.Format(Cyletec.Zarf.v1.Resources.Messages.ExceptionString, "fullFileName"));
            var fi = new FileInfo(fullFileName);
            init(fi);
        }

        public FileRecord(FileInfo fileInfo)
        {
            if (fileInfo == null) throw new ArgumentNullException(String.Format(Cyletec.Zarf.v1.Resources.Messages.ExceptionString, "fileInfo"));
            init(fileInfo);
        }

        /// <summary>
        /// Clears any forced value for good, starts hashing if needed and blocks until it ends. For
        /// example, size 1024 gives the hex hash followed by ".1024", or HASH_ERROR followed by
        /// ".1024" if hashing failed.
        /// </summary>
        public string CalculatedSignature
        {
            get
            {
                m_sha1_forced = null;
                SetSHACalculatorTask();
                return (sha1(false) + "." + m_size);
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            if (!string.IsNullOrEmpty(sha1()))
                sb.AppendFormat("sha1[{0}] ", sha1());

            // The size is padded to 11 characters, so 1024 prints with seven leading spaces inside
            // sz[].
            sb.AppendFormat("wt[{2}] sz[{1, 11}] nm[{0}]", m_exposed_path, m_size, m_lastWriteTimeUTC);

            return sb.ToString();
        }

        private void SetSHACalculatorTask()
        {
            lock (syncLock)
            {
                // The lock makes concurrent callers share one task instead of each one reading the
                // file.
                if (m_sha1_calculated == null)
                {
                    Task<string> t = new Task<string>(() =>
                    {

                        using (var s = new FileStream(m_full_path, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            return SHA1Util.SHA1HashStream(s);
                        }
                    }, TaskCreationOptions.LongRunning);
                    t.Start();
                    m_sha1_calculated = t;
                }
            }
        }

        /// <summary>
        /// FileName is the name we would go by should it be found on-disk
        /// </summary>
        string IFileRecord.FileName
        {
            get 
            {                
                return m_exposed_path;
            }
        }

        string IFileRecord.OptionalSHA1
        {
            get 
            {
                return sha1();                
            }
        }

        long IFileRecord.LastWriteTimeUTC
        {
            get { return m_lastWriteTimeUTC; }
        }

        long IFileRecord.Size
        {
            get { return m_size; }
        }

        Task<string> IFileRecord.CalculateSHA1()
        {
            SetSHACalculatorTask();
            return m_sha1_calculated;
        }

        /// <summary>
        /// A null or empty value turns the override off, because sha1 ignores it.
        /// </summary>
        void IFileRecord.ForceSHA1ToSpecificValue(string value)
        {
            m_sha1_forced = value;
        }
    }
}
