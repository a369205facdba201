using System;
using Cyletec.NDI.Utilities;
using Cyletec.NDI.Utilities.Extensions;
using Cyletec.NDI.Utilities.ApplicationMetadata;
using System.IO;
using System.Text;
using System.Collections.Generic;
using Cyletec.NDI.Utilities.Collections;
using System.Collections.Concurrent;
using System.Linq;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Process-wide singleton writing timestamped lines to rolling files under the application data
    /// folder; the cloud path reports itself disabled.
    /// </summary>
    public sealed class Logger : ILogger
    {
        private static readonly string ClientLifetimeContextString = "ClientLifetimeContextId";
        private static readonly string SequenceNumberString = "SequenceNumber";
        private static readonly string ClientIssueContextString = "IssueContextId";
        private static readonly string ClientVersion = "ClientVersion";
        private static readonly string OSInstalledCulture = "OSInstalledCulture";
        private static readonly string OSVersion = "OSVersion";
        private static readonly string FullNavigationTraceString = "FullNavigationTrace";
        private static readonly string ScreenNavigationTraceString = "ScreenNavigationTrace";

        private ConcurrentDictionary<string, string> blacklist = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// One id per process, written at session start and added to common properties to tie
        /// entries together.
        /// </summary>
        private static Guid instrumentationClientLifeTimeContext = Guid.NewGuid();
        private static decimal _sequenceNumber = 0M;
        private static object _sequenceLock = new object();

		private ulong _fileIndex;
        private string _logdirectory = Utils.NDIApplicationDataFolder;
        private ErrorLevel _errLevel = ErrorLevel.Info;
        private FileStream _logfileS;
        private StreamWriter _logfileSW;
        private string _logFilePath = @"NDI_";
        private static volatile Logger _instance;
        private static object _syncRoot = new object();
        /// <summary>
        /// Default rollover size of 1 MiB.
        /// </summary>
        private long _maxFileSize = 1024 * 1024;

        private Logger()
        {
            BlackListedTextRemovalEnabled = true;

            if (!Directory.Exists(_logdirectory))
            {
                Directory.CreateDirectory(_logdirectory);
            }

            // Removes NDI_*.log files not accessed for a month; files that can't be deleted are
            // left for a later start.
            foreach (var filename in Directory.GetFiles(_logdirectory))
            {
                try
                {
                    FileInfo filenameInfo = new FileInfo(filename);
                    if (
                                (filenameInfo.Name.StartsWith("NDI_")) && (filenameInfo.Extension.Equals(".log", StringComparison.InvariantCultureIgnoreCase)) && 
                                (filenameInfo.LastAccessTime < DateTime.Now.AddMonths(-1)))
                    {
                        filenameInfo.Delete();
                    }
                }
                catch (IOException)
                {
                    // ignored
                }
                catch (UnauthorizedAccessException)
                {
                    // ignored
                }
            }

            _logFilePath = Path.Combine(_logdirectory, _logFilePath);
            _logFilePath += DateTime.Now.ToString("yyyy-MM-dd--HH-mm-ss-fff");
            // Created then reopened for write with ReadWrite sharing, so other tools can read the
            // log while it is being written.
            _logfileS = new FileStream(_logFilePath + ".log", FileMode.Create);
            _logfileS.Close();
            _logfileS = new FileStream(_logFilePath + ".log", FileMode.Open, FileAccess.Write, FileShare.ReadWrite);
            _logfileSW = new StreamWriter(_logfileS);
			_logfileSW.WriteLine(GetTimestampString() + ":Diagnostics-New session started - version " + Utils.AppVersion);
            _logfileSW.WriteLine(GetTimestampString() + ":" + ClientLifetimeContextString + ": " + instrumentationClientLifeTimeContext.ToString() + Environment.NewLine);
		}

        private DateTime GetTimestamp()
        {
            return DateTime.UtcNow;
        }

        private String GetTimestampString()
        {
            return GetTimestamp().ToString("yyyy-MM-dd-HH-mm-ss-fff");
        }

        /// <summary>
        /// Locked so concurrent callers each get a distinct, increasing number.
        /// </summary>
        private String GetSequenceNumber()
        {
            lock (_sequenceLock)
            {
                return _sequenceNumber++.ToString();
            }
        }

        /// <summary>
        /// Add throws on duplicate keys; the catch then drops the remaining properties, so a
        /// caller's extraData must not reuse these names.
        /// </summary>
        private void AddTelemetryCommonProperties(IDictionary<string, string> properties, Guid? eventContext)
        {
            try
            { 
                properties.Add(ClientLifetimeContextString, instrumentationClientLifeTimeContext.ToString());
                properties.Add(SequenceNumberString, GetSequenceNumber());

                if (eventContext != null)
                {
                    properties.Add(ClientIssueContextString, eventContext.ToString());
                }

                properties.Add(ClientVersion, Utils.AppVersion);
                properties.Add(OSVersion, Environment.OSVersion.ToString());
                properties.Add(OSInstalledCulture, System.Globalization.CultureInfo.InstalledUICulture.EnglishName);
            }
            catch(Exception )
            {

            }

        }

        /// <summary>
        /// Whether blacklisted text is replaced in telemetry values. Enabled by default.
        /// </summary>
        public bool BlackListedTextRemovalEnabled { get; set; }

        public static Logger Instance
        {
            get
            {
                try
                {
                    // double-checked locking so the singleton is only created once
                    if (_instance == null)
                    {
                        // The null check is repeated under the lock so only the first waiting
                        // thread constructs.
                        lock (_syncRoot)
                        {
                            if (_instance == null)
                            {
                                _instance = new Logger();
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Failures in the constructor, such as an unwritable folder, surface as
                    // ApplicationException.
                    throw new ApplicationException(e.Message, e);
                }

                return _instance;
            }
        }

		public ErrorLevel ErrLevel
		{
			set { _errLevel = value; }
			get { return _errLevel; }
		}

        public event TraceHandler StdOutTrace;
        public event TraceHandler StdErrTrace;

        public string LogFilePath
        {
            get
            {
                return _logFilePath + ".log";
            }
            set
            {
                try
                {
                    // The new file is created outside the lock, so a bad path throws before the
                    // current writer is touched.
                    FileStream new_file = new FileStream(value + ".log", FileMode.Create);

                    lock (_syncRoot)
                    {
                        if (null != _logfileSW)
                        {
                            if (_logfileS != null)
                            {
                                _logfileSW.Close();
                                _logfileS.Close();
                            }
                        }

                        _logFilePath = value;
                        _logfileS = new_file;
                        _logfileSW = new StreamWriter(_logfileS);
                        // Rollover numbering restarts for the new base path.
                        _fileIndex = 0;
						_logfileSW.WriteLine(GetTimestampString() + ":Diagnostics-New session started - version " + Utils.AppVersion);
					}
                }
                catch (Exception e)
                {
                    throw new ApplicationException(e.Message, e);
                }
            }

        }

        public long MaxFileSize
        {
            set { _maxFileSize = value; }
            get { return _maxFileSize; }
        }

        /// <summary>
        /// Adding an existing text replaces its replacement; a null replacement means the text is
        /// deleted.
        /// </summary>
        public void AddEntryToBlacklist(string text, string replacementText)
        {
            if (String.IsNullOrEmpty(text))
                throw new ArgumentNullException("text");
            if (null == replacementText)
                replacementText = String.Empty;
            blacklist.AddOrUpdate(text, replacementText, (key, originalValue) => replacementText);
        }

        public void RemoveEntryFromBlacklist(string text)
        {
            if(String.IsNullOrEmpty(text))
                return;
            string originalValue;
            blacklist.TryRemove(text, out originalValue);
        }

        public void dumpbin(Byte[] buffer, ErrorLevel level)
        {
            var newException = new NotImplementedException();
            throw new MugenException(newException.Message, newException);
        }

        public void LogEvent(string eventName, Guid eventContext, IDictionary<string, string> extraData = null)
        {
            IsClientTelemetryEnabled();
        }

        /// <summary>
        /// RemoveBlacklistedText receives a string and runs a find and replace for each find 
        /// token and replace token in the blacklist
        /// </summary>
        /// <param name="originalText"></param>
        /// <returns>originalText with strings from the blacklist removed</returns>
        public string RemoveBlacklistedText(string originalText)
        {
            // Null and empty input both return an empty string.
            if (string.IsNullOrEmpty(originalText))
            {
                return string.Empty;
            }
            if (blacklist.Count == 0 || !BlackListedTextRemovalEnabled)
            {
                return originalText;
            }

            string newText = originalText;

            // Entries are applied in dictionary order, so overlapping tokens can give different
            // results.
            blacklist.ToList().ForEach(kpv =>
            {
                string find_token = kpv.Key;
                string replace_token = kpv.Value;

                newText = Utils.TokenReplacement(newText, find_token, replace_token);

                // For replacements containing that marker, the find token is also tried with each
                // backslash turned into a doubled backslash, for example a\b becoming a\\b.
                if (replace_token.Contains("NDIEnvPath_Len"))
                {
                    find_token = Utils.TokenReplacement(find_token, @"\", "/");
                    find_token = Utils.TokenReplacement(find_token, "/", @"\\");
                    newText = Utils.TokenReplacement(newText, find_token, replace_token);
                }
            });
            return newText;
        }

        /// <summary>
        /// AddExtraDataToTelemetryProperties adds every entry of the extraData dictionary to the properties dictionary,
        /// with blacklisted text removed from the values.
        /// </summary>
        /// <param name="properties"></param> Used as the properties dictionary in Telemetry calls. Nothing is added if null.
        /// <param name="extraData"></param> Used to get some values to properties. CAN BE NULL
        private void AddExtraDataToTelemetryProperties(IDictionary<string, string> properties, IDictionary<string,string> extraData)
        {
            if (null == properties || null == extraData)
            {
                return;
            }
            
            // Properties.Add throws if extraData repeats a key already present.
            extraData.ForEach(kvp=> properties.Add(kvp.Key, RemoveBlacklistedText(kvp.Value)));
        }

        /// <summary>
        /// Always false, so every cloud branch below is skipped.
        /// </summary>
        private bool IsClientTelemetryEnabled(bool forceOverride = false)
        {
            return false;
        }

        private void SetTelemetryClient(bool forceOverride = false)
        {
            IsClientTelemetryEnabled(forceOverride);
        }


        /// <summary>
        /// Logs an exception and issue context, with optional extra data.
        /// </summary>
        /// <remarks>
        /// <para>
        /// The exception is written to the local file log only.
        /// </para>
        /// </remarks>
        /// <param name="exception">The exception.</param>
        /// <param name="eventContext">The issue context.</param>
        /// <param name="extraData">Extra data to log with the exception.</param>
        /// <param name="flush">Flush local file log.</param>
        /// <returns>False if there's an issue with the file logging or invalid parameters passed. True otherwise.</returns>
        public bool Log(Exception exception, Guid eventContext, IDictionary<string, string> extraData = null, bool flush = true)
        {
            if (exception == null)
            {
                return false;
            }

            // An AggregateException appears in full, then again as its first inner exception and
            // each listed inner exception.
            AggregateException ae = exception as AggregateException;
            StringBuilder message = new StringBuilder();

            message.AppendLine("Exception:");
            message.AppendLine(exception.ToString());

            if (null != exception.InnerException)
            {
                message.AppendLine("Inner exception:");
                message.AppendLine(exception.InnerException.ToString());
            }

            // Log aggregate exceptions separately
            if (ae != null && ae.InnerExceptions != null)
            {
                message.AppendLine("Inner exceptions:");
                foreach (var ex in ae.InnerExceptions)
                {
                    message.AppendLine(ex.ToString());
                }
            }

            bool returnValue = false;

            try
            {
                // logToCloud is false, so the exception goes only to the local file.
                returnValue = Log(message.ToString(), eventContext, extraData, ErrorLevel.Error, flush, false);
            }
            // ignored - if not able to log to file
            catch (Exception)
            {
            }

            return returnValue;
        }

        public bool Log(Exception exception, bool flush = true)
        {
            if (exception == null)
            {
                return false;
            }

            bool returnValue = false;

            try
            {
                returnValue = Log(exception, Guid.NewGuid(), null, flush);
            }
            catch
            {
            }

            return returnValue;
        }

        public bool Log(Exception exception, IDictionary<string, string> extraData, bool flush = true)
        {
            if (exception == null)
            {
                return false;
            }

            bool returnValue = false;

            try
            {
                returnValue = Log(exception, Guid.NewGuid(), extraData, flush);
            }
            catch
            {
            }

            return returnValue;
        }

        public bool LogMetric(NDIMetric metric, Guid eventContext)
        {
            return LogMetric(metric, eventContext, null);
        }

        public bool LogMetric(NDIMetric metric)
        {
            return LogMetric(metric, Guid.NewGuid(), null);
        }

        /// <summary>
        /// Does nothing yet and always returns true.
        /// </summary>
        public bool LogMetric(NDIMetric metric, Guid eventContext, IDictionary<string, string> extraData = null)
        {
            try
            {
                return true;
            }
            catch (Exception e)
            {
                Instance.Log(e);
            }

            return false;
        }

        /// <summary>
        /// Logs the specified message to file and, if telemetry is enabled, to telemetry cloud endpoint.
        /// Logs to either the app default filename or the path set 
        /// in LogFilePath property.
        /// </summary>
        /// <remarks>
        /// This method will always throw an exception if one occurs, as the logger is the first 
        /// point of failure reporting and we don't want to swallow exceptions that occur trying to
        /// log other exceptions. If a need arises to log without throwing an exception, this 
        /// behaviour may be changed.
        /// </remarks>
        /// <param name="message">The message to log.</param>  
        /// <param name="level">The level of this message (example: Error, Debug).</param>
        /// <param name="flush">True if the log should be immediately written to file. If false, there may be a delay in writing the log message out.</param>
        /// <param name="logToCloud">True if the message should also go to the telemetry end point, false if only local file.</param>
        /// <returns>True on success, false otherwise.</returns>
        public bool Log(string message, Guid eventContext, IDictionary<string, string> extraData = null, ErrorLevel level = ErrorLevel.Info, bool flush = true, bool logToCloud = true)
        {
            try
            {
                bool logToFile = true;
                if (string.IsNullOrEmpty(message))
                {
                    return false;
                }

                    // File writes, rollover and trace events are serialized on the same lock used
                    // for instance creation.
                    lock (_syncRoot)
                {
                    bool forceOverride = (level == ErrorLevel.Error);
                    
                    if (logToCloud && IsClientTelemetryEnabled(forceOverride))
                    {
                        switch (level)
                        {
                            case ErrorLevel.Info:
                            {
                                break;
                            }
                            case ErrorLevel.CyletecTrace:
                            {
                                LogTrace(eventContext, message, extraData);
                                break;
                            }
                        }
                    }

                    if (logToFile)
                    {
                        // Start a new file once the current one would exceed the maximum size
                        if (_logfileS.Length + message.Length > _maxFileSize)
                        {
                            _logfileSW.Close();
                            _logfileS.Close();
                            _fileIndex++;
                            // Rolled files are named from the base path, for example
                            // NDI_<stamp>_1.log then _2.log.
                            _logfileS = new FileStream(_logFilePath + "_" + _fileIndex + ".log", FileMode.Create);
                            _logfileSW = new StreamWriter(_logfileS);
                        }
                        _logfileSW.WriteLine(GetTimestampString() + ": " + message);
                    }

                    // Trace handlers run inside the lock, so a handler that logs from another
                    // thread will wait.
                    if ((level == ErrorLevel.OutputTrace) && (StdOutTrace != null))
                    {
                        StdOutTrace(message);
                    }

                    if ((level == ErrorLevel.ErrorTrace) && (StdErrTrace != null))
                    {
                        StdErrTrace(message);
                    }
                }

                // The flush takes the same lock, so it cannot race with a concurrent rollover.
                if (flush)
                {
                    lock (_syncRoot)
                    {
                        _logfileSW.Flush();
                    }
                }
            }
            catch (Exception e)
            {
                // Any write failure reaches callers as ApplicationException, unlike the exception
                // overloads, which swallow it.
                throw new ApplicationException(e.Message, e);
            }

            return true;
        }

        private bool LogTrace(Guid? eventContext, string message = null, IDictionary<string, string> extraData = null)
        {
            try
            {
                if (!IsClientTelemetryEnabled())
                {
                    return false;
                }
                return true;
            }
            catch (Exception )
            {
            }

            return false;
        }

        /// <summary>
        /// The screen trace is serialized into extraData, which is created when null and changed in
        /// place when passed in.
        /// </summary>
        public bool LogSingleScreenExitTrace(NDINavigationScreenTrace screenTrace, Guid? eventContext = null, IDictionary<string,string> extraData = null)
        {
            if (null == extraData)
                extraData = new Dictionary<string,string>();
            extraData[ScreenNavigationTraceString] = screenTrace.ToString();
            return LogTrace(eventContext, "Exit ("+screenTrace.ScreenName+")", extraData);
        }

        public bool LogSingleScreenEnterTrace(NDINavigationScreenTrace screenTrace, Guid? eventContext = null)
        {
            return LogTrace(eventContext, "Enter (" + screenTrace.ScreenName + ")", null);
        }

        public bool LogPopupShow(string name, IDictionary<string,string> extraData = null)
        {
            return LogTrace(null, "Show ("+name+")", extraData);
        }

        public bool LogPopupClose(string name, IDictionary<string, string> extraData = null)
        {
            return LogTrace(null, "Close (" + name + ")", extraData);
        }

        /// <summary>
        /// Attaches the full navigation flow as JSON to the caller's extraData.
        /// </summary>
        public bool LogFullNavigationTrace(IDictionary<string, string> extraData = null)
        {
            if (null == extraData)
                extraData = new Dictionary<string, string>();
            extraData[FullNavigationTraceString] = NDINavigation.Instance.ToString();
            return LogTrace(null, FullNavigationTraceString, extraData);
        }

        /// <summary>
        /// Logs a message
        /// </summary>
        /// <param name="message">The message to log.</param>
        /// <param name="level">The level of this message (example: Error, Debug).</param>
        /// <param name="flush">True if the log should be immediately written to file. If false, there may be a delay in writing the log message out.</param>
        /// <returns>True on success, false otherwise.</returns>
        public bool Log(string message, ErrorLevel level = ErrorLevel.Info, bool flush = true)
        {
            // Each message gets a fresh context, so separate messages are not linked.
            return Log(message, Guid.NewGuid(), null, level, flush, true);
        }

        /// <summary>
        /// Flushes all writers.
        /// </summary>
        /// <returns>True on success, false otherwise.</returns>
        public bool Flush()
        {
            try
            {
                _logfileSW.Flush();
                return true;
            }
            catch (Exception)
            {
                // ignored
            }

            return false;
        }
    }
}
