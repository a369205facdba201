/*
 * Writes timestamped diagnostic text to a size-capped log file through one process-wide instance,
 * and replaces configured text inside strings. Instance builds the logger on first use; the
 * constructor prunes old NDI_*.log files, opens a new file named after the local start time and
 * writes a session header. Log entries are written, rolled over and flushed inside Log(string,
 * Guid, ...) under _syncRoot, the same lock that guards creation and LogFilePath swaps. The
 * exception overloads format the exception text and pass it to that method, turning its failures
 * into a false result. A blacklist of text-to-replacement pairs drives RemoveBlacklistedText.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;


namespace Cyletec.Mugen
{
    public sealed partial class Logger : ILogger, IDisposable
    {
        /// <summary>
        /// Suffix of the current rollover file: 0 means the base file, and each rollover in Log
        /// increments it before naming the next file.
        /// </summary>
        private ulong _fileIndex;
        private FileStream _logfileS = null;
        private StreamWriter _logfileSW = null;
        /// <summary>
        /// Volatile so the unlocked null check in Instance sees a fully published instance created
        /// under _syncRoot.
        /// </summary>
        private static volatile Logger _instance;
        /// <summary>
        /// Maps text to find onto its replacement; concurrent so entries can be added or removed
        /// while RemoveBlacklistedText runs.
        /// </summary>
        private ConcurrentDictionary<string, string> blacklist = new ConcurrentDictionary<string, string>();
        private readonly static string ClientLifetimeContextString = "ClientLifetimeContextId";
        private readonly static string SequenceNumberString = "SequenceNumber";
        private readonly static string ClientIssueContextString = "IssueContextId";
        private readonly static string ClientVersion = "ClientVersion";
        private readonly static string OSInstalledCulture = "OSInstalledCulture";
        private readonly static string OSVersion = "OSVersion";
        static private Guid instrumentationClientLifeTimeContext = Guid.NewGuid();
        /// <summary>
        /// Shared by every instance and only touched under _sequenceLock in GetSequenceNumber.
        /// </summary>
        static private decimal _sequenceNumber = 0;
        static private object _sequenceLock = new object();
        private string _logdirectory = Utils.NDIApplicationDataFolder;
        private Logger()
        {
            BlackListedTextRemovalEnabled = true;

            if (!FileSystemUtils.DirectoryExists(_logdirectory))
            {
                FileSystemUtils.SafeDirectoryCreate(_logdirectory);
            }

            // Clean up Diagnostics files that haven't been accessed for over a month
            var allDiagnosticsFilePaths = Directory.GetFiles(_logdirectory);
            // Only names starting with "NDI_" and ending in ".log" (any case) are removed, and
            // only when last accessed more than one month ago; an IOException or
            // UnauthorizedAccessException on one file skips just that file.
            foreach (var filePath in allDiagnosticsFilePaths)
            {
                try
                {
                    var fileInfo = new FileInfo(filePath);
                    if (fileInfo.Name.StartsWith("NDI_") && fileInfo.Extension.Equals(".log", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (fileInfo.LastAccessTime < DateTime.Now.AddMonths(-1))
                        {
                            fileInfo.Delete();
                        }
                    }
                }
                catch (IOException)
                {
                    // File locked
                }
                catch (UnauthorizedAccessException)
                {
                    // Read-only
                }
            }

            // Field initializers run before this body, so _logFilePath is still "NDI_" here and
            // becomes that prefix inside the log directory.
            _logFilePath = Path.Combine(_logdirectory, _logFilePath);
            // The file name uses local time with a double dash between date and time, while entry
            // timestamps from GetTimestampString are UTC.
            _logFilePath += DateTime.Now.ToString("yyyy-MM-dd--HH-mm-ss-fff");
            // FileMode.Create makes an empty file, truncating any file of the same name; it is
            // then reopened with FileShare.ReadWrite so other processes can still open the file
            // while the logger keeps writing to it.
            _logfileS = new FileStream(_logFilePath + ".log", FileMode.Create);
            _logfileS.Close();
            _logfileS = new FileStream(_logFilePath + ".log", FileMode.Open, FileAccess.Write, FileShare.ReadWrite);
            _logfileSW = new StreamWriter(_logfileS);

            var sessionStartMessage = GetTimestampString() + ":Diagnostics-New session started - version " + Utils.AppVersion;
            _logfileSW.WriteLine(sessionStartMessage);
            // The trailing Environment.NewLine plus WriteLine leaves a blank line after the
            // header.
            var instrumentationContextMessage = GetTimestampString() + ":" + ClientLifetimeContextString + ": " + instrumentationClientLifeTimeContext + Environment.NewLine;
            _logfileSW.WriteLine(instrumentationContextMessage);
        }

        private DateTime GetTimestamp()
        {
            return DateTime.UtcNow;
        }

        private string GetTimestampString()
        {
            return GetTimestamp().ToString("yyyy-MM-dd-HH-mm-ss-fff");
        }

        /// <summary>
        /// Returns the value before incrementing, so the first call yields "0", the next "1", and
        /// so on across all threads.
        /// </summary>
        private string GetSequenceNumber()
        {
            lock (_sequenceLock)
            {
                var result = _sequenceNumber;
                ++_sequenceNumber;
                return result.ToString();
            }
        }

        /// <summary>
        /// Adding a key that is already present throws, and the empty catch swallows it, so
        /// properties added before the failing key stay in place and the sequence number is still
        /// consumed.
        /// </summary>
        private void AddTelemetryCommonProperties(IDictionary<string, string> properties, Guid? eventContext)
        {
            try
            {
                // There are 2 Guids that are used to identify events. 
                // (1) A Guid used to link events that are caused by the same user action or event in the app.
                //     This allows for connecting events that might be seen in multiple parts of the cloud. 
                // (2) A Guid used to identify the unique LifeTime of the app.
                //     This Guid identifies session of the app and allows for correlating events that might be seen by an issue (crash or perf) event.
                properties.Add(ClientLifetimeContextString, instrumentationClientLifeTimeContext.ToString());
                properties.Add(SequenceNumberString, GetSequenceNumber());

                if (eventContext != null)
                {
                    properties.Add(ClientIssueContextString, eventContext.ToString());
                }

                // Add some generic info useful for context of the app
                properties.Add(ClientVersion, Utils.AppVersion.ToString());
                properties.Add(OSVersion, Environment.OSVersion.ToString());
                properties.Add(OSInstalledCulture, CultureInfo.InstalledUICulture.EnglishName);
            }
            catch (Exception)
            {
            }
        }

        public bool BlackListedTextRemovalEnabled { get; set; }

        public static Logger Instance
        {
            get
            {
                try
                {
                    // Double-checked locking: the outer check skips the lock once the instance
                    // exists, and the inner check stops two threads that both saw null from
                    // creating two loggers.
                    if (_instance == null)
                    {
                        lock (_syncRoot)
                        {
                            if (_instance == null)
                                _instance = new Logger();
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // A failing constructor, for example when the log file cannot be created,
                    // reaches callers as an ApplicationException, and the next access tries again
                    // because _instance is still null.
                    throw new ApplicationException(ex.Message, ex);
                }
                return _instance;
            }
        }

        private static object _syncRoot = new object();

        /// <summary>
        /// Holds the path without the ".log" extension; the getter, the rollover names and the
        /// constructor all append suffixes to it.
        /// </summary>
        private string _logFilePath = "NDI_";

        public ErrorLevel ErrLevel
        {
            get { return _errLevel; }
            set { _errLevel = value; }

        }

        /// <summary>
        /// The value is given without ".log". The new file is created before the lock is taken, so
        /// if that fails the current writer stays in use. Rollover numbering restarts at 0 for the
        /// new path.
        /// </summary>
        public string LogFilePath
        {
            get { return _logFilePath + ".log"; }
            set
            {
                try
                {

                    var stream = new FileStream(value + ".log", FileMode.Create);
                    lock (_syncRoot)
                    {
                        if (_logfileSW != null && _logfileS != null)
                        {
                            _logfileSW.Close();
                            _logfileS.Close();
                        }
                        _logFilePath = value;
                        _logfileS = stream;
                        _logfileSW = new StreamWriter(_logfileS);
                        _fileIndex = 0;
                        var sessionStartMessage = GetTimestampString() + ":Diagnostics-New session started - version " + Utils.AppVersion;
                        _logfileSW.WriteLine(sessionStartMessage);
                    }
                }
                catch (System.Exception ex)
                {
                    throw new ApplicationException(ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// 1 MiB (1,048,576) by default; Log compares against it before each write.
        /// </summary>
        private long _maxFileSize = 1024 * 1024;
        public long MaxFileSize
        {
            get { return _maxFileSize; }
            set { _maxFileSize = value; }
        }

        /// <summary>
        /// An empty or null text throws, a null replacement becomes an empty string, and adding an
        /// existing text replaces its previous replacement.
        /// </summary>
        public void AddEntryToBlacklist(string text, string replacementText)
        {
            if (String.IsNullOrEmpty(text))
            {
                throw new ArgumentNullException("text");
            }

            if (replacementText == null)
            {
                replacementText = string.Empty;
            }

            blacklist.AddOrUpdate(text, replacementText, (key, originalValue) => replacementText);
        }

        public void RemoveEntryFromBlacklist(string text)
        {
            if (String.IsNullOrEmpty(text))
            {
                return;
            }

            string value;
            blacklist.TryRemove(text, out value);
        }

        /// <summary>
        /// Null or empty input returns an empty string rather than null; input is returned
        /// unchanged when the blacklist is empty or removal is disabled.
        /// </summary>
        public string RemoveBlacklistedText(string originalText)
        {
            if (string.IsNullOrEmpty(originalText))
            {
                return string.Empty;
            }

            if (blacklist.Count == 0 || !BlackListedTextRemovalEnabled)
                return originalText;

            var newText = originalText;
            // ToList takes a snapshot, so entries changed during the loop do not affect this pass;
            // replacements apply one after another, so a later entry can match text produced by an
            // earlier one.
            blacklist.ToList().ForEach(kpv =>
            {
                var key = kpv.Key;
                var value = kpv.Value;

                // Sanitize the provided key string.
                newText = Utils.TokenReplacement(newText, key, value);

                // Double escaping for ENVPath as possible cause of tokenization 
                if (value.Contains("NDIEnvPath_Len"))
                {
                    // The key is passed through TokenReplacement with \ to / and then / to \\, so
                    // a key such as C:\a\b is also searched as C:\\a\\b.
                    key = Utils.TokenReplacement(key, @"\", @"/");
                    key = Utils.TokenReplacement(key, @"/", @"\\");
                    newText = Utils.TokenReplacement(newText, key, value);

                }
            });
            return newText;
        }

        /// <summary>
        /// Only values are passed through RemoveBlacklistedText; keys are copied as given, and a
        /// null argument makes this a no-op.
        /// </summary>
        private void AddExtraDataToTelemetryProperties(IDictionary<string, string> properties, IDictionary<string, string> extraData)
        {
            if (properties == null || extraData == null)
            { return; }

            foreach (var item in extraData)
            {
                properties.Add(item.Key, RemoveBlacklistedText(item.Value));
            }
        }

        /// <summary>
        /// Builds one text block from the exception, its direct inner exception and, for an
        /// AggregateException, each inner exception, then logs it at Error level. Null input or any
        /// failure while writing returns false instead of throwing.
        /// </summary>
        public bool Log(Exception exception, Guid eventContext, IDictionary<string, string> extraData = null, bool flush = true)
        {
            if (exception == null)
            {
                return false;
            }

            var aggEx = exception as AggregateException;
            var errorStringToTrace = new StringBuilder();

            // Write in pretty format to the log file
            {
                errorStringToTrace.AppendLine("Exception:");
                errorStringToTrace.AppendLine(exception.ToString());

                if (exception.InnerException != null)
                {
                    errorStringToTrace.AppendLine("Inner exception:");
                    errorStringToTrace.AppendLine(exception.InnerException.ToString());
                }

                if (aggEx != null && aggEx.InnerExceptions != null)
                {
                    errorStringToTrace.AppendLine("Inner exceptions:");
                    foreach (var ex in aggEx.InnerExceptions)
                    {
                        errorStringToTrace.AppendLine(ex.ToString());
                    }
                }
            }

            var retVal = false;
            try
            {
                retVal = Log(errorStringToTrace.ToString(), eventContext, extraData, ErrorLevel.Error, flush, logToCloud: false);
            }
            catch (Exception)
            {
            }

            return retVal;
        }

        /// <summary>
        /// Each call gets a new Guid, so exceptions logged this way share no event context.
        /// </summary>
        public bool Log(Exception exception, bool flush = true)
        {
            if (exception == null)
            {
                return false;
            }

            var retVal = false;
            try
            {
                retVal = Log(exception, Guid.NewGuid(), null, flush);
            }
            catch
            {
            }

            return retVal;
        }

        public bool Log(Exception exception, IDictionary<string, string> extraData, bool flush = true)
        {
            if (exception == null)
            {
                return false;
            }

            var retVal = false;
            try
            {
                retVal = Log(exception, Guid.NewGuid(), extraData, flush);
            }
            catch
            {
            }

            return retVal;
        }

        /// <summary>
        /// Returns false for a null or empty message and true once the entry is written; any I/O
        /// failure is rethrown as ApplicationException. Every message is written to the file
        /// whatever its level; the level only decides which trace event, if any, is also raised.
        /// </summary>
        public bool Log(string message, Guid eventContext, IDictionary<string, string> extraData = null, ErrorLevel level = ErrorLevel.Info, bool flush = true, bool logToCloud = true)
        {
            try
            {
                var isLogfileEnabled = true;
                if (String.IsNullOrEmpty(message))
                {
                    return false;
                }
                lock (_syncRoot)
                {
                    if (isLogfileEnabled)
                    {
                        // Example with the default limit: a file at 1,048,500 bytes and a
                        // 100-character message gives 1,048,600 > 1,048,576, so the writer closes
                        // and output moves to <path>_1.log, then <path>_2.log on the next
                        // rollover.
                        if (_logfileS.Length + message.Length > _maxFileSize)
                        {
                            _logfileSW.Close();
                            _logfileS.Close();
                            _fileIndex++;
                            _logfileS = new FileStream(_logFilePath + "_" + _fileIndex + ".log", FileMode.Create);
                            _logfileSW = new StreamWriter(_logfileS);
                        }
                        _logfileSW.WriteLine(GetTimestampString() + ": " + message);
                    }

                    // Handlers run while _syncRoot is held, so a handler that logs on another
                    // thread and waits for it would block.
                    if (level == ErrorLevel.OutputTrace && StdOutTrace != null)
                    {
                        StdOutTrace(message);
                    }
                    if (level == ErrorLevel.ErrorTrace && StdErrTrace != null)
                    {
                        StdErrTrace(message);
                    }

                    // The flush runs inside the lock, so it cannot overlap a rollover on another
                    // thread; any failure is rethrown as ApplicationException.
                    if (flush)
                    {
                        _logfileSW.Flush();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new ApplicationException(ex.Message, ex);
            }
            return true;
        }

        /// <summary>
        /// Each call gets a new Guid as its event context.
        /// </summary>
        public bool Log(string message, ErrorLevel level = ErrorLevel.Info, bool flush = true)
        {
            return Log(message, Guid.NewGuid(), null, level, flush, logToCloud: true);
        }

        public void dumpbin(byte[] buffer, ErrorLevel level)
        {
            var ex = new NotImplementedException();
            throw new MugenException(ex.Message, ex);
        }

        /// <summary>
        /// Not taken under _syncRoot; any exception, including a call after Dispose has cleared the
        /// writer, returns false.
        /// </summary>
        public bool Flush()
        {
            try
            {
                _logfileSW.Flush();
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        public event TraceHandler StdOutTrace;
        public event TraceHandler StdErrTrace;

        private ErrorLevel _errLevel = ErrorLevel.Info;

        /// <summary>
        /// Clears the writer reference, so a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_logfileSW != null)
            {
                _logfileSW.Close();
                _logfileSW.Dispose();
                _logfileSW = null;
            }
        }
    }
}
