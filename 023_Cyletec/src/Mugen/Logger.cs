/*
 * Writes timestamped lines to a size-capped local log file and, when client settings allow, sends
 * events, exceptions, traces and metrics to Application Insights through one shared
 * TelemetryClient. A lazily created singleton owns the file handles; its constructor prunes
 * month-old NDI_*.log files and opens a new session file. Each non-empty Log(string…) call and the
 * LogFilePath setter take _syncRoot, which also guards singleton creation, so writes, rollover to
 * _N.log files and path swaps do not interleave with each other. Messages and extra-data values
 * bound for the cloud pass through RemoveBlacklistedText. Each telemetry item also carries common
 * properties: a per-process lifetime GUID, a rising sequence number, an optional issue context,
 * and user, version and OS details.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.DataContracts;

namespace Cyletec.Mugen
{
    public sealed class Logger : ILogger
    {
        /// <summary>
        /// Property keys written by AddTelemetryCommonProperties; extra data that uses one of these
        /// keys collides with the common set when both go into the same Properties dictionary.
        /// </summary>
        private static readonly string ClientLifetimeContextString = "ClientLifetimeContextId";
        private static readonly string SequenceNumberString = "SequenceNumber";
        private static readonly string ClientIssueContextString = "IssueContextId";
        private static readonly string UserName = "UserName";
        private static readonly string ClientVersion = "ClientVersion";
        private static readonly string OSInstalledCulture = "OSInstalledCulture";
        private static readonly string OSVersion = "OSVersion";

        // Fields to support navigation trace logging.
        private static readonly string FullNavigationTraceString = "FullNavigationTrace";
        /// <summary>
        /// Extra-data key that LogSingleScreenExitTrace fills with the screen trace text,
        /// overwriting any value the caller put there.
        /// </summary>
        private static readonly string ScreenNavigationTraceString = "ScreenNavigationTrace";

        /// <summary>
        /// Created once per process when the type is initialized; written to the session file
        /// header and attached to every telemetry item, so all output of one run can be correlated.
        /// </summary>
        private static Guid instrumentationClientLifeTimeContext = Guid.NewGuid();
        /// <summary>
        /// Shared counter behind the SequenceNumber property, read and advanced only under
        /// _sequenceLock in GetSequenceNumber.
        /// </summary>
        private static decimal _sequenceNumber = 0;
        private static object _sequenceLock = new object();

        /// <summary>
        /// Maps text to scrub to its replacement; concurrent so entries can be added or removed
        /// while other threads are logging.
        /// </summary>
        private ConcurrentDictionary<string, string> blacklist = new ConcurrentDictionary<string, string>();
        private string _logdirectory = Utils.NDIApplicationDataFolder;
        private ErrorLevel _errLevel = ErrorLevel.Info;
        /// <summary>
        /// Rollover counter: 0 means the base .log file, N means the file whose name ends in
        /// _N.log.
        /// </summary>
        private ulong _fileIndex = 0;
        /// <summary>
        /// Holds the log path without extension; the constructor turns this prefix into directory +
        /// NDI_ + local start time, and .log or _N.log is appended wherever the path is used.
        /// </summary>
        private string _logFilePath = "NDI_";
        private FileStream _logfileS = null;
        private StreamWriter _logfileSW = null;
        /// <summary>
        /// Size cap in bytes, 1,048,576 by default, checked before each write in Log(string…).
        /// </summary>
        private long _maxFileSize = (1024 * 1024);

        private Microsoft.ApplicationInsights.TelemetryClient telemetryClient = null;

        /// <summary>
        /// volatile so the unlocked null check in Instance sees a fully published instance.
        /// </summary>
        private static volatile Logger _instance;
        /// <summary>
        /// Guards singleton creation and also every file write and path swap, so a thread building
        /// the logger and a thread writing wait on the same lock.
        /// </summary>
        private static object _syncRoot = new object();

        /// <summary>
        /// Runs once, from Instance. If any step here throws, Instance rethrows it as
        /// ApplicationException and _instance stays null, so the next access tries construction
        /// again.
        /// </summary>
        private Logger()
        {
            BlackListedTextRemovalEnabled = true;

            // Initialize the telemetry components with the data needed to instrument incoming calls.            
            this.telemetryClient = new TelemetryClient();

            // Create the logging directory for others to use if it doesn't exist when logger instance is first created
            if (!Directory.Exists(this._logdirectory))
            {
                Directory.CreateDirectory(this._logdirectory);
            }

            // Cleanup old log files older than a month old.
            string[] files = Directory.GetFiles(this._logdirectory);
            // Deletes only files whose names start with NDI_, whose extension is .log in any case,
            // and whose last access is more than a month ago; an IO or access error on one file
            // skips that file and the loop goes on.
            foreach (string file in files)
            {
                try
                {
                    var fileInfo = new FileInfo(file);
                    if (fileInfo.Name.StartsWith("NDI_") && fileInfo.Extension.Equals(".log", StringComparison.InvariantCultureIgnoreCase)) // Is this an old NDI Log File
                    {
                        if (fileInfo.LastAccessTime < DateTime.Now.AddMonths(-1))
                        {
                            fileInfo.Delete();
                        }
                    }
                }
                catch (IOException)
                {
                    // Possibly File in use. Just continue on on a best effort basis.
                }
                catch (UnauthorizedAccessException)
                {
                    // Possibly read-only. Just continue on on a best effort basis.
                }

            }


            _logFilePath = System.IO.Path.Combine(_logdirectory, _logFilePath);
            // Appends the local start time as yyyy-MM-dd--HH-mm-ss-fff, with all three millisecond
            // digits, so sessions started in different milliseconds get distinct files.
            _logFilePath += System.DateTime.Now.ToString("yyyy-MM-dd--HH-mm-ss-fff");
            // Creates or truncates the file, then reopens it for writing with FileShare.ReadWrite
            // so other readers and writers can open it while this session holds it.
            _logfileS = new FileStream(_logFilePath + ".log", FileMode.Create);
            _logfileS.Close();
            _logfileS = new FileStream(_logFilePath + ".log", FileMode.Open, FileAccess.Write, FileShare.ReadWrite);
            _logfileSW = new StreamWriter(_logfileS);
            // Session header; its timestamp is UTC while the file name above uses local time.
            _logfileSW.WriteLine(GetTimestampString() + ":Diagnostics-New session started - version " + Utils.AppVersion);

            // The NewLine inside WriteLine leaves a blank line after the lifetime GUID.
            _logfileSW.WriteLine(GetTimestampString() + ":" + ClientLifetimeContextString + ": " + instrumentationClientLifeTimeContext.ToString() + System.Environment.NewLine);
        }


        /// <summary>
        /// Entry timestamps and telemetry item times all come from here, in UTC.
        /// </summary>
        private DateTime GetTimestamp()
        {
            return DateTime.UtcNow;           
        }

        private string GetTimestampString()
        {
            // FFF drops trailing zeros of the milliseconds, so 120 ms is written as 12 while 5 ms
            // stays 005.
            return GetTimestamp().ToString("yyyy-MM-dd-HH-mm-ss-FFF");
        }

        /// <summary>
        /// Returns the value before incrementing, so the first call in the process yields 0 and the
        /// next 1; the lock keeps two concurrent callers from getting the same number.
        /// </summary>
        private string GetSequenceNumber()
        {
            lock(_sequenceLock)
            {
                return _sequenceNumber++.ToString();
            }
        }

        /// <summary>
        /// Adds the fixed property set to a telemetry item. IssueContextId appears only when
        /// eventContext has a value, and an empty UserName is sent as unknown. If an Add throws,
        /// for example on a key already present, the catch swallows it and the properties after
        /// that point are left out.
        /// </summary>
        private void AddTelemetryCommonProperties(IDictionary<string, string> properties, Guid? eventContext)
        {
            try
            {
                properties.Add(ClientLifetimeContextString, instrumentationClientLifeTimeContext.ToString());
                properties.Add(SequenceNumberString, GetSequenceNumber());
                if (eventContext.HasValue)
                {
                    properties.Add(ClientIssueContextString, eventContext.ToString());
                }

                if (string.IsNullOrEmpty(Utils.UserName))
                {
                    properties.Add(UserName, "unknown");
                }
                else
                {
                    properties.Add(UserName, Utils.UserName);
                }

                properties.Add(ClientVersion, Utils.AppVersion);
                properties.Add(OSVersion, Environment.OSVersion.ToString());
                properties.Add(OSInstalledCulture, System.Globalization.CultureInfo.InstalledUICulture.EnglishName);

            }
            catch (Exception) //lgtm [cs/catch-of-all-exceptions]
            {
                // Do not let any instrumentation parsing errors, break the execution of a call. Just continue.
            }
        }


        /// <summary>
        /// Determines whether or not Logger should attempt to remove blacklisted text. True by default.
        /// </summary>
        public bool BlackListedTextRemovalEnabled { get; set; }

        /// <summary>
        /// Double-checked locking: the outer check skips the lock once the logger exists, the inner
        /// one stops two threads that both saw null from building two loggers. Any construction
        /// failure reaches callers as ApplicationException.
        /// </summary>
        public static Logger Instance
        {

            get
            {

                try
                {
                    if (_instance == null)
                    {
                        lock (_syncRoot)
                        {
                            if (_instance == null)
                            {
                                _instance = new Logger();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new ApplicationException(ex.Message, ex);
                }
                return _instance;
            }
        }

        public ErrorLevel ErrLevel
        {
            get
            {
                return _errLevel;
            }
            set
            {
                _errLevel = value;
            }
        }

        /// <summary>
        /// If setting log file location, Log file location directory needs 
        /// to exist.  Log file will be created with .log extension.
        /// </summary>
        public string LogFilePath
        {
            // Returns the base file name only; after a rollover, writes go to the _N.log file
            // rather than to this path.
            get
            {
                return this._logFilePath + ".log";
            }

            set
            {
                try
                {

                    // value is a path without extension, e.g. logs\run gives logs\run.log and
                    // after rollover logs\run_1.log. The new file is created before the lock, so a
                    // bad path throws here without touching the current writer.
                    FileStream oldfs = new FileStream(value + ".log", FileMode.Create);
                    lock (_syncRoot)
                    {
                        // Closes the writer first so its buffer reaches the old file, then the
                        // stream; the new stream replaces both, and resetting the index makes the
                        // next rollover use _1 again.
                        if ((null != _logfileSW) && (null != _logfileS))
                        {
                            _logfileSW.Close();
                            _logfileS.Close();
                        }
                        this._logFilePath = value;
                        _logfileS = oldfs;
                        _logfileSW = new StreamWriter(_logfileS);
                        if (_fileIndex > 0)
                        {
                            _fileIndex = 0;
                        }

                        // Only the session header is written here, not the lifetime GUID line the
                        // constructor adds.
                        _logfileSW.WriteLine(GetTimestampString() + ":Diagnostics-New session started - version " + Utils.AppVersion);


                    }
                }
                catch (Exception ex)
                {
                    throw new ApplicationException(ex.Message, ex);
                }
            }
        }

        public long MaxFileSize
        {
            get
            {
                return this._maxFileSize;
            }
            set
            {
                this._maxFileSize = value;
            }
        }

        /// <summary>
        /// Null or empty text is rejected with ArgumentNullException and a null replacement is
        /// stored as empty text. Adding text that is already listed replaces its replacement.
        /// </summary>
        public void AddEntryToBlacklist(string text, string replacementText)
        {
            if (string.IsNullOrEmpty(text))
            {
                throw new ArgumentNullException("text");
            }

            if (replacementText == null)
            {
                replacementText = string.Empty;
            }

            blacklist.AddOrUpdate(text, replacementText, (key, originalValue) =>
            {
                return replacementText;
            });
        }

        /// <summary>
        /// Null or empty text is ignored; removing text that is not listed does nothing.
        /// </summary>
        public void RemoveEntryFromBlacklist(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            string value;
            blacklist.TryRemove(text, out value);
        }

        /// <summary>
        /// Sends a named event only when telemetry is enabled without override; nothing is written
        /// to the local file. The event name is sent as given while extra-data values are scrubbed.
        /// The instrumentation key is set just before TrackEvent, so settings changed since the
        /// last call take effect.
        /// </summary>
        public void LogEvent(string eventName, Guid eventContext, IDictionary<string, string> extraData = null)
        {
            if (!IsClientTelemetryEnabled(forceOverride: false))
            {
                return;
            }

            EventTelemetry et = new EventTelemetry();
            et.Name = eventName;
            et.Timestamp = this.GetTimestamp();
            this.AddTelemetryCommonProperties(et.Properties, eventContext);
            this.AddExtraDataToTelemetryProperties(et.Properties, extraData);

            SetTelemetryClient(forceOverride: false);
            telemetryClient.TrackEvent(et);
        }

        /// <summary>
        /// Null or empty input comes back as empty text; when removal is disabled or the blacklist
        /// is empty, the input is returned unchanged.
        /// </summary>
        public string RemoveBlacklistedText(string originalText)
        {
            if (string.IsNullOrEmpty(originalText))
            {
                return string.Empty;
            }

            if (blacklist.Count == 0 || !BlackListedTextRemovalEnabled)
            {
                return originalText;
            }

	    string newText = originalText;

	    // ToList takes a snapshot so concurrent edits do not affect this pass. Each entry works on
	    // the running result, so text produced by one replacement can be matched by a later key,
	    // and ConcurrentDictionary gives the entries no set order.
	    blacklist.ToList().ForEach(kpv =>
	    {
		string key = kpv.Key;
		string value = kpv.Value;
		newText = Utils.TokenReplacement (newText, key, value);
		// For entries whose replacement contains NDIEnvPath_Len, the key is also put through
		// TokenReplacement with (\, /) and then with (/, two backslashes), and that rewritten key
		// is replaced in the text as a second pass.
		if (value.Contains ("NDIEnvPath_Len"))
		{
		    key = Utils.TokenReplacement (key, "\\", "/");
		    key = Utils.TokenReplacement (key, "/", "\\\\");
		    newText = Utils.TokenReplacement (newText, key, value);
		}
	    });
            return newText;
        }

        /// <summary>
        /// Copies extra data into telemetry properties with each value scrubbed; nothing happens if
        /// either dictionary is null. A key already present, such as a common property key, makes
        /// Add throw, and this method does not catch it, so the caller's handling decides the
        /// outcome.
        /// </summary>
        private void AddExtraDataToTelemetryProperties(IDictionary<string, string> properties, IDictionary<string, string> extraData)
        {
            if (properties == null || extraData == null)
            {
                return;
            }

            extraData.ForEach(kvp =>
            {
                properties.Add(kvp.Key, RemoveBlacklistedText(kvp.Value));
            });
        }

        /// <summary>
        /// False when ClientSettings is null, TS is false, TK equals Guid.Empty, or TC is false and
        /// forceOverride is not set; forceOverride only bypasses the TC check.
        /// </summary>
        private bool IsClientTelemetryEnabled(bool forceOverride = false)
        {
            if (Utils.ClientSettings == null || !Utils.ClientSettings.TS || Utils.ClientSettings.TK == Guid.Empty || (!Utils.ClientSettings.TC && !forceOverride))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies TK into the shared client's InstrumentationKey, only when
        /// IsClientTelemetryEnabled passes for the same forceOverride.
        /// </summary>
        private void SetTelemetryClient(bool forceOverride = false)
        {
            if (!IsClientTelemetryEnabled(forceOverride))
            {
                return;
            }

            this.telemetryClient.InstrumentationKey = Utils.ClientSettings.TK.ToString();
        }

        /// <summary>
        /// Writes the exception text to the local file and then, if telemetry passes with the
        /// override, sends it as ExceptionTelemetry. Returns true only when the file write
        /// succeeded and the telemetry step, if it ran, did not throw.
        /// </summary>
        public bool Log(Exception exception, Guid eventContext, IDictionary<string, string> extraData = null, bool flush = true)
        {
            if (exception == null)
            {
                return false;
            }
            
            AggregateException aggExpception = exception as AggregateException;

            StringBuilder builder = new StringBuilder();
            builder.AppendLine("Exception:");
            builder.AppendLine(exception.ToString());

            // For an AggregateException, InnerException is the first of InnerExceptions, so that
            // one appears under both headings.
            if (exception.InnerException != null)
            {
                builder.AppendLine("Inner exception:");
                builder.AppendLine(exception.InnerException.ToString());
            }


            if (aggExpception != null && aggExpception.InnerExceptions != null)
            {
                builder.AppendLine("Inner exceptions:");
                foreach (Exception innerException in aggExpception.InnerExceptions)
                {
                    builder.AppendLine(innerException.ToString());
                }
            }

            bool successfulLogExceptionMessage = false;

            try
            {
                // logToCloud is false so this text is not also sent as a MugenException; the
                // ExceptionTelemetry below covers the cloud. Any failure, including the
                // ApplicationException Log rethrows, leaves the result false.
                successfulLogExceptionMessage = Log(builder.ToString(), eventContext, extraData, ErrorLevel.Error, flush, false);
            }
            catch (Exception)
            {
                // Fail silently.
            }

            // With the override, exceptions are sent even when TC is off, provided the other
            // settings allow telemetry.
            if (IsClientTelemetryEnabled(forceOverride: true))
            {
                try
                {
                    ExceptionTelemetry et = new ExceptionTelemetry();
                    try
                    {
                        // Scrubs messages in place by writing the private _message field of the
                        // exception and of each InnerException down the chain, so the caller's
                        // exception objects change too. GetField returns null when a type has no
                        // such field, and the resulting exception drops into the catch.
                        FieldInfo exceptionmessagefield = exception.GetType().GetField("_message", BindingFlags.NonPublic | BindingFlags.Instance);
                        exceptionmessagefield.SetValue(exception, RemoveBlacklistedText(exception.Message));
                        Exception innerException = exception.InnerException;
                        while (innerException != null)
                        {
                            FieldInfo innerExceptionmessagefield = innerException.GetType().GetField("_message", BindingFlags.NonPublic | BindingFlags.Instance);
                            innerExceptionmessagefield.SetValue(innerException, RemoveBlacklistedText(innerException.Message));
                            innerException = innerException.InnerException;
                        }
                    }
                    catch
                    {
                        // Sends a plain Exception holding the scrubbed ToString text instead,
                        // which loses the original type and stack trace.
                        exception = new Exception(RemoveBlacklistedText(exception.ToString()));
                    }

                    et.Exception = exception;
                    et.Timestamp = this.GetTimestamp();
                    this.AddTelemetryCommonProperties(et.Properties, eventContext);
                    this.AddExtraDataToTelemetryProperties(et.Properties, extraData);
                    SetTelemetryClient(forceOverride: true);
                    telemetryClient.TrackException(et);
                }
                catch (Exception)
                {
                    // A telemetry failure makes the call report false even when the file write
                    // worked.
                    successfulLogExceptionMessage = false;
                    // Fail silently.
                }
            }
            return successfulLogExceptionMessage;
        }

        public bool Log(Exception exception, bool flush = true)
        {
            if (exception == null)
            {
                return false;
            }

            bool result = false;

            try
            {
                // A new context GUID per call; any exception becomes a false result.
                result = Log(exception, Guid.NewGuid(), null, flush);
            }
            catch
            { /* let it pass */}

            // Log Exception to Telemetry, if client enabled            
            return result;
        }

        public bool Log(Exception exception, IDictionary<string, string> extraData, bool flush = true)
        {

            if (exception == null)
            {
                return false;
            }

            bool result = false;

            try
            {
                // Same as the overload above, with extraData passed on.
                result = Log(exception, Guid.NewGuid(), extraData, flush);
            }
            catch
            { /* let it pass */}

            return result;
        }

        /// <summary>
        /// Logs metric to telemetry if available
        /// </summary>
        /// <param name="metric"></param>
        /// <param name="eventContext"></param>
        /// <returns></returns>
        public bool LogMetric(NDIMetric metric, Guid eventContext)
        {
            return LogMetric(metric, eventContext, null);
        }

        /// <summary>
        /// Logs metric to telemetry if available
        /// </summary>
        /// <param name="metric"></param>
        /// <returns></returns>
        public bool LogMetric(NDIMetric metric)
        {
            // A new context GUID is made for each call.
            return LogMetric(metric, Guid.NewGuid(), null);
        }

        /// <summary>
        /// Logs metric to telemetry if available
        /// </summary>
        /// <param name="metric"></param>
        /// <param name="eventContext"></param>
        /// <param name="extraData"></param>
        /// <returns></returns>
        public bool LogMetric(NDIMetric metric, Guid eventContext, IDictionary<string, string> extraData = null)
        {
            // Returns false when telemetry is off without override. On any failure, such as a
            // duplicate property key, the exception goes to Log(Exception), which writes it to the
            // file and may send it as exception telemetry, and false is returned.
            try
            {
                if (!IsClientTelemetryEnabled(forceOverride: false))
                {
                    return false;
                }

                MetricTelemetry mt = new MetricTelemetry();
                mt.Name = metric.Name;
                mt.Max = metric.Max;
                mt.Min = metric.Min;
                mt.Value = metric.Value;
                mt.Timestamp = GetTimestamp();

                this.AddTelemetryCommonProperties(mt.Properties, eventContext);
                if (extraData != null)
                {
                    extraData.ForEach(kvp =>
                    {
                        mt.Properties.Add(kvp.Key, RemoveBlacklistedText(kvp.Value));
                    });
                }

                SetTelemetryClient(forceOverride: false);
                telemetryClient.TrackMetric(mt);
                return true;

            }
            catch (Exception ex)
            {
                Logger.Instance.Log(exception: ex, flush: true);
            }

            return false;
        }

        /// <summary>
        /// A null or empty message returns false without touching the file. Any other failure is
        /// rethrown as ApplicationException, so callers must catch it; the exception overloads do.
        /// </summary>
        public bool Log(string message, Guid eventContext, IDictionary<string, string> extraData = null, ErrorLevel level = ErrorLevel.Info, bool flush = true, bool logToCloud = true)
        {
            try
            {
                bool success = true;


                if (string.IsNullOrEmpty(message))
                {
                    return false;

                }

                // One lock spans the cloud send, rollover and write, so lines and file swaps from
                // different threads keep their order.
                lock (_syncRoot)
                {
                    // Only Error level may bypass the TC setting.
                    bool forceOverride = (level == ErrorLevel.Error);

                    // Log to the cloud if logging is enabled
                    if (logToCloud && IsClientTelemetryEnabled(forceOverride))
                    {
                        // Note that neither debug or verbose messages are logged in an up time configuration
                        switch (level)
                        {
                            // Only Error and Trace go to the cloud; other levels are written to
                            // the file only. Error sends the scrubbed message wrapped in a
                            // MugenException as exception telemetry.
                            case ErrorLevel.Error:
                                {
                                    ExceptionTelemetry et = new ExceptionTelemetry();
                                    et.Exception = new MugenException(RemoveBlacklistedText(message));
                                    et.Timestamp = this.GetTimestamp();

                                    this.AddTelemetryCommonProperties(et.Properties, eventContext);
                                    this.AddExtraDataToTelemetryProperties(et.Properties, extraData);

                                    this.SetTelemetryClient(forceOverride: false);
                                    telemetryClient.TrackException(et);
                                    break;
                                }
                            case ErrorLevel.Trace:
                                {
                                    // LogTrace repeats the enabled check without override and
                                    // scrubs the message itself.
                                    this.LogTrace(eventContext, message, extraData);
                                    break;
                                }
                        }
                    }

                    if (success)
                    {
                        // Rollover check: with the default cap, a file at 1,048,500 bytes and a
                        // 100-character message gives 1,048,600 > 1,048,576, so _1.log is opened,
                        // and _2.log at the next overflow. The sum counts message characters, not
                        // the prefix.
                        if (_logfileS.Length + message.Length > _maxFileSize)
                        {
                            _logfileSW.Close();
                            _logfileS.Close();
                            _fileIndex++;
                            _logfileS = new FileStream(_logFilePath + "_" + _fileIndex + ".log", FileMode.Create);
                            _logfileSW = new StreamWriter(_logfileS);
                        }

                        // GetCallingAssembly names the assembly of this method's caller; through
                        // the wrapper overloads that caller is Logger itself, so this library's
                        // name appears.
                        _logfileSW.WriteLine(GetTimestampString() + ":" + Assembly.GetCallingAssembly().GetName().Name + "-" + message);
                    }

                    // Flush runs inside the lock.
                    if (flush)
                    {
                        // Flushing inside the lock keeps it from running while another thread
                        // swaps the writer.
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
        /// Sends a trace only when enabled without override; a null eventContext leaves out
        /// IssueContextId. Failures return false and never reach the caller.
        /// </summary>
        private bool LogTrace(Guid? eventContext, string message = null, IDictionary<string, string> extraData = null)
        {
            try
            {
                if (!IsClientTelemetryEnabled(forceOverride: false))
                {
                    return false;
                }

                TraceTelemetry tt = new TraceTelemetry();
                tt.Message = RemoveBlacklistedText(message);
                tt.Timestamp = this.GetTimestamp();

                this.AddTelemetryCommonProperties(tt.Properties, eventContext);
                if (extraData != null)
                {
                    extraData.ForEach(kvp =>
                    {                     
                    tt.Properties.Add(kvp.Key, RemoveBlacklistedText(kvp.Value));
                    });
                }

                this.SetTelemetryClient(forceOverride: false);
                telemetryClient.TrackTrace(tt);
                return true;
            }
            catch (Exception) //lgtm [cs/catch-of-all-exceptions]
            {
                // Do not break production on logging erorrs.
            }
            return false;
        }

        /// <summary>
        /// Logs a single screen exit value navigation trace to the screen telemetry channel.
        /// </summary>
        /// <param name="screenTrace">single screen value to be logged</param>
        /// <param name="eventContext">The event context to log this information under.</param>
        /// <param name="extraData">Extra data to attach to this log entry.</param>
        /// <returns></returns>
        public bool LogSingleScreenExitTrace(NDINavigationScreenTrace screenTrace, Guid? eventContext = null, IDictionary<string, string> extraData = null)
        {
            // A provided dictionary is changed in place: the ScreenNavigationTrace key is set in
            // the caller's own object.
            if (extraData == null)
            {
                extraData = new Dictionary<string, string>();
            }

            extraData[ScreenNavigationTraceString] = screenTrace.ToString();
            return LogTrace(eventContext, "Exit (" + screenTrace.ScreenName + ")", extraData);

        }

        /// <summary>
        /// Logs a single screen enter value navigation trace to the screen telemetry channel.
        /// </summary>
        /// <param name="screenTrace">single screen value to be logged</param>
        /// <param name="eventContext">The event context to log this information under.</param>
        /// <returns></returns>
        public bool LogSingleScreenEnterTrace(NDINavigationScreenTrace screenTrace, Guid? eventContext = null)
        {
            return LogTrace(eventContext, "Enter (" + screenTrace.ScreenName + ")");
        }

        /// <summary>
        /// Logs a pop-up as opened in the screen telemetry channel.
        /// </summary>
        /// <param name="name">The display name of the popup in logging.</param>
        /// <param name="extraData">Extra data to attach to this log entry.</param>
        /// <returns></returns>
        public bool LogPopupShow(string name, IDictionary<string, string> extraData = null)
        {
            // No event context is passed, so popup traces carry no IssueContextId.
            return LogTrace(null, "Show (" + name + ")", extraData);
        }

        /// <summary>
        /// Logs a pop-up as closed in the screen telemetry channel.
        /// </summary>
        /// <param name="name">The display name of the popup in logging.</param>
        /// <param name="extraData">Extra data to attach to this log entry.</param>
        /// <returns></returns>
        public bool LogPopupClose(string name, IDictionary<string, string> extraData = null)
        {
            return LogTrace(null, "Close (" + name + ")", extraData);
        }

        /// <summary>
        /// Logs a full navigation trace to the screen telemetry channel.
        /// Note: this log entry is tagged with the extra data key FullNavigationTrace, and has the value of the current navigation trace.  
        /// </summary>
        /// <param name="extraData">Extra data to attach to this log entry.</param>
        public bool LogFullNavigationTrace(IDictionary<string, string> extraData = null)
        {
            if (extraData == null)
            {
                extraData = new Dictionary<string, string>();
            }

            // The navigation text replaces any value the caller stored under FullNavigationTrace,
            // and the same key string is used as the trace message.
            extraData[FullNavigationTraceString] = NDINavigation.Instance.ToString();
            return LogTrace(null, FullNavigationTraceString, extraData);
        }

        public bool Log(string message, ErrorLevel level = ErrorLevel.Info, bool flush = true)
        {
            // Log messages without telemetry context will generate a new context guid

            return Log(message, Guid.NewGuid(), null, level, flush, true);
        }

        public void dumpbin(byte[] buffer, ErrorLevel level)
        {
            // Always throws a MugenException wrapping a NotImplementedException, whatever the
            // arguments.
            Exception e = new NotImplementedException();
            throw new MugenException(e.Message, e);
        }

        /// <summary>
        /// Flushes the telemetry client and the file writer without taking _syncRoot; any exception
        /// returns false instead of propagating.
        /// </summary>
        public bool Flush()
        {
            try
            {
                telemetryClient.Flush();
                _logfileSW.Flush();
                return true;
            }
            catch (Exception) //lgtm [cs/catch-of-all-exceptions]
            { /* let it pass since flush is just a request. If we threw an exception here, then log would fail and that could break the app */}

            return false;
        }

    }
}
