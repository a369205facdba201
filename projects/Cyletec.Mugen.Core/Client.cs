using Cyletec.NDI;
using Cyletec.NDI.Utilities;
using Cyletec.NDI.Utilities.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Cyletec.Mugen
{
    internal class Client : IClient
    {
        /// <summary>
        /// Copy buffer size for CopyStream, 1 MiB (1024 * 1024 = 1,048,576 bytes), allocated once
        /// per CopyStream call.
        /// </summary>
        private const uint DOWNLOAD_BUFFER = 1024 * 1024;

        /// <summary>
        /// Running byte count for the whole transfer, including bytes already on disk from a
        /// resumed partial file. CopyStream adds to it and the retry path reports its negation.
        /// </summary>
        private long _bytesreceived;

        // Cancel functionality
        private bool _cancel;
        /// <summary>
        /// Set by GetResponse_Callback when a cancelled transfer finishes. Cancel waits on it, so
        /// it must be Reset before _cancel is raised.
        /// </summary>
        private ManualResetEvent cancelCompleted = new ManualResetEvent(false);
        private object cancellationLock = new object();

        // Retry Downloads
        private uint numberOfRetriesLeft;
        /// <summary>
        /// Number of retries configured. numberOfRetriesLeft counts down from this, and the gap
        /// between the two sets the backoff delay.
        /// </summary>
        private uint numberOfRetries;
        private string _hash;
        private bool _isUpload;

        // Avoid overloading progress event
        private const int MaxProgressUpdateTime = 750; // ms
        private const int CANCEL_TIMEOUT_MS = 1000;
        private const int MAX_CANCEL_ATTEMPTS = 3;

        internal ProgressChangedEventHandler progressHandler { get; set; }
        internal RunWorkerCompletedEventHandler completedHandler { get; set; }


        public bool Completed { get; set; }

        // size of the download to be expected from the server
        // not what has already been transferred locally from a partial
        // download, this is always the complete size of all of the data.
        public long ExpectedSizeToTransfer { get; set; }

        public long LastMeasuredBytesTransferred { get; set; }

        /// <summary>
        /// Setting this also refills the retries left, so assigning it mid-transfer restarts the
        /// retry budget.
        /// </summary>
        public uint NumberOfRetries {
            get => numberOfRetries;
            set
            {
                numberOfRetries = value;
                numberOfRetriesLeft = value;
            }
        }

        public ManualResetEvent DownloadCompletedEvent { get; private set; }
        public Uri remote_url { get; set; }
        public string local_file { get; set; }
        public object userobj { get; set; }

        public string  hash {
            get => _hash;
            set => _hash = value;
        }
        public WebRequest request { get; set; }
        public WebResponse response { get; set; }
        public bool IsBusy { get; private set; }
        public long ContentLength { get; private set; }
        public long TotalBytesTransferred => _bytesreceived;
        public long BytesTransferredBeforeRetry { get; private set; }
        public long LastBytesTransferred { get; private set; }
        public bool in_cache { get; private set; }
        public string content { get; set; }
        public int statuscode { get; set; }
        public string statusmsg { get; set; }
        public uint TransferAttempts { get; private set; }

        public System.Net.ICredentials Credentials { get; set; }
        
        public IList<string> RequestHeaders { get; set; }

        /// <summary>
        /// Only stores the arguments. No request exists until ResetClient runs, which StartDownload
        /// does first.
        /// </summary>
        public Client(Uri remote, string local = null, object obj = null)
        {
            this.remote_url = remote;
            this.local_file = local;
            this.userobj = obj;
            this.DownloadCompletedEvent = new ManualResetEvent(false);
            this.TransferAttempts = 0;
            this.IsBusy = false;
        }

        /// <summary>
        /// Rebuilds the request from scratch. A WebRequest can only be sent once, so every attempt
        /// and every retry needs a fresh one. Cancels first if a transfer is still running.
        /// </summary>
        private void ResetClient()
        {
            // Cancel if resetting while busy
            if (IsBusy)
            {
                Cancel();
            }

            this.DownloadCompletedEvent.Reset();

            this.statuscode = 0;
            this.statusmsg = "Unknown status";

            this._bytesreceived = 0;
            this.Completed = false;

            this.IsBusy = false;
            this.LastBytesTransferred = 0;

            // The HTTP and FTP settings below only apply when the request really is that type. Any
            // other scheme gets the request unchanged.
            this.request = NDIWebUtils.GetNDIWebRequest(this.remote_url);
            if (this.request is HttpWebRequest)
            {
                ((HttpWebRequest)this.request).Headers = new WebHeaderCollection();
                ((HttpWebRequest)this.request).AllowAutoRedirect = true;
                ((HttpWebRequest)this.request).ReadWriteTimeout = 30000;
                ((HttpWebRequest)this.request).KeepAlive = false;
            }
            else if (this.request is FtpWebRequest)
            {
                ((FtpWebRequest)this.request).UseBinary = true;
            }

            if (RequestHeaders != null)
            {
                foreach (string header in RequestHeaders)
                {
                    // Each entry must be a full "Name: value" line, because that is the only form
                    // WebHeaderCollection.Add(string) accepts.
                    request.Headers.Add(header);
                }
            }

            if (this.Credentials != null)
            {
                // When a Basic credential exists it is sent pre-emptively as a header, so there is
                // no 401 round trip first. Otherwise the credentials object is handed to the
                // request, which negotiates itself.
                NetworkCredential cred = this.Credentials.GetCredential(this.remote_url, "Basic");
                if (cred != null)
                {
                    string encoded = cred.UserName + ":" + cred.Password;
                    // Basic auth bytes are taken as ISO-8859-1. Characters outside that charset
                    // are replaced during encoding and will fail authentication.
                    encoded = Convert.ToBase64String(Encoding.GetEncoding("iso-8859-1").GetBytes(encoded));
                    this.request.Headers["Authorization"] = "Basic " + encoded;


                }
                else
                {
                    request.Credentials = this.Credentials;
                }
            }

            if (this.request is HttpWebRequest)
            {
                string useragent = null;
                string AppVersion = Utils.AppVersion.ToString();
                // For an empty AppVersion the slash is left out, giving "NDI (os)" instead of
                // "NDI/ (os)".
                useragent = $"NDI{(AppVersion==String.Empty?String.Empty:@"/")}{AppVersion} ({Environment.OSVersion.ToString()})";
                ((HttpWebRequest)this.request).UserAgent = useragent;
            }
        }

        public string partial(string file)
        {
            // Create a file ID name
            string username;
            try
            {
                username = Environment.UserName.ToLowerInvariant();
            }
            catch
            {
                username = String.Empty;
            }

            string machinename;
            try
            {
                machinename = Environment.MachineName.ToUpperInvariant();
            }
            catch
            {
                machinename = String.Empty;
            }
            return string.Format("{0}.{1}.partial", file, (username + machinename).GetHashCode());
        }

        /// <summary>This file needs to be rewritten from scratch, rather than do a resume on it.</summary>
        private bool IsAlwaysRedownloadableFile(string filename)
        {
            // Matching is by substring on the whole path, so any path containing these names
            // counts, in any directory.
            if (filename.Contains("manifest.xml") == true)
            {
                return true;
            }
            else if (filename.Contains("NDISetup.exe") == true)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Can run on a worker thread too, because the retry path calls it from
        /// GetResponse_Callback. Order matters: reset, count the attempt, mark busy, then look for
        /// resume or cache.
        /// </summary>
        public void StartDownload()
        {
            this.ResetClient();
            this.TransferAttempts++;
            this.IsBusy = true;
            this._cancel = false;
            this._isUpload = false;

            if (this.request == null)
            {
                ArgumentNullException noUrl = new ArgumentNullException(Localization.UpDownloader_NoDownloadUrl);
                Logger.Instance.Log(noUrl, true);
                throw noUrl;
            }

            // if file exists and we are using HTTP, try to resume.
            if ((this.local_file != null) && (this.local_file != "") && (IsAlwaysRedownloadableFile(this.local_file) == false))
            {
                //FileInfo to hold file details
                FileInfo fi = new FileInfo(this.partial(this.local_file));

                // A partial file exists, so resume from its length. The progress event here
                // reports bytes already on disk against a ContentLength that may still be zero,
                // because no response has been read yet.
                if (fi.Exists)
                {
                    // resume
                    if (this.request is System.Net.HttpWebRequest)
                    {
                        ((System.Net.HttpWebRequest)this.request).AddRange(fi.Length);
                        this._bytesreceived = fi.Length;

                        LastBytesTransferred = _bytesreceived;

                        MyProgressChangedEventArgs percentArgs = new MyProgressChangedEventArgs(_bytesreceived, ContentLength, userobj);

                        OnDownloadProgressChanged(percentArgs);
                    }
                    else if (this.request is System.Net.FtpWebRequest)
                    {
                        // If setting the offset throws, fall back to offset 0 so the transfer
                        // still runs from the start.
                        try
                        {
                            ((System.Net.FtpWebRequest)this.request).ContentOffset = (long)fi.Length;
                        }
                        catch
                        {
                            try
                            {
                                ((System.Net.FtpWebRequest)this.request).ContentOffset = 0;
                            }
                            catch { }
                        }
                    }
                    else if (this.request is System.Net.FileWebRequest)
                    {
                        // no resume on local files, just delete the file we attemmpted to resume with, since we are going to get a new one from here.
                        fi.Delete();
                    }
                }
                else
                {
                    // check to see if file is already in the cache
                    fi = new FileInfo(this.local_file);
                    // The final file already exists and there is no partial file, so it counts as
                    // cached. Only HTTP short-circuits here; FTP and file requests still fetch and
                    // overwrite.
                    if (fi.Exists)
                    {
                        this.in_cache = true;

                        if (this.request is System.Net.HttpWebRequest)
                        {
                            // this is being used by rare app updating code, with no expectation that this will actually happen as of right now
                            // 8/22/2014, unclear if this should really be here anymore with IfModified and ETAG support anyways.
                            // We don't actually do http hashing with ETAG support.
                            // This probably only should be used for missing files now, not hashing.
                            try
                            {
                                this.request.Abort();
                            }
                            catch (System.Net.WebException)
                            {
                            }
                            
                            this.statuscode = (int)HttpStatusCode.OK;
                            this.statusmsg = string.Empty; // Do not have a code location that expects a status message to be set in this case

                            // ContentLength has not been read from any response on this path, so
                            // the reported total is whatever value is left from earlier, possibly
                            // 0.
                            this._bytesreceived = this.ContentLength;
                            MyProgressChangedEventArgs percentArgs = new MyProgressChangedEventArgs(_bytesreceived, ContentLength, userobj);
                            this.OnDownloadProgressChanged(percentArgs);
                            this.IsBusy = false;
                            // Completion is signalled synchronously on the caller's thread, and no
                            // worker is queued.
                            this.DownloadCompletedEvent.Set();

                            AsyncCompletedEventArgs compargs = new AsyncCompletedEventArgs(null, _cancel, this.userobj);
                            OnDownloadFileCompleted(compargs);
                            this.Completed = true;
                            return;
                        }

                    }
                }
            }

            // start retrieving the data
            ThreadPool.QueueUserWorkItem(new WaitCallback(GetResponse_Callback));
        }

        /// <summary>
        /// Runs synchronously up to queuing the response read. The request body is written on the
        /// calling thread.
        /// </summary>
        public void StartUpload()
        {
            this.IsBusy = true;
            this._cancel = false;
            this._isUpload = true;

            if (this.request == null)
            {
                ArgumentNullException noUrl = new ArgumentNullException(Localization.UpDownloader_NoUploadUrl);
                Logger.Instance.Log(noUrl, true);
                throw noUrl;
            }

            // Forces POST no matter what the caller set.
            request.Method = WebRequestMethods.Http.Post;

            Stream input = null, output = null;
            long length = 0;
            bool wasCanceled = false;

            input = GetDataStream(false, out length);
            // With no data to send, no body is written but the response is still requested.
            if (length > 0)
            {
                try
                {
                    output = request.GetRequestStream();
                }
                catch (WebException we)
                {
                    if (we.Status == WebExceptionStatus.RequestCanceled)
                    {
                        wasCanceled = true;
                    }
                }

                try
                {
                    if (!wasCanceled)
                    {
                        CopyStream(input, output);
                    }
                }
                catch
                {
                    throw;
                }
                finally
                {
                    if (input != null)
                        try
                        {
                            input.Close();
                        }
                        catch { }

                    if (output != null)
                        try
                        {
                            output.Close();
                        }
                        catch { }
                }
            }

            if (!wasCanceled)
            {
                ThreadPool.QueueUserWorkItem(new WaitCallback(GetResponse_Callback));
            }

        }

        /// <summary>
        /// Runs on a ThreadPool thread. Every exception is caught into error so that completion or
        /// a retry always happens in finally.
        /// </summary>
        private void GetResponse_Callback(object o)
        {
            Exception error = null;

            try
            {
                // No need to count the bytes over if we are just DLing a file to the cache, happens when we detect it already...
                if (ParseStatusCode())
                {
                    bool res = false;

                    using (Stream input = response.GetResponseStream())
                    {
                        using (Stream output = (_isUpload && this.local_file != "") ? Stream.Null : GetDataStream(true))
                        {
                            res = CopyStream(input, output);
                        }
                    }

                    // The .partial file is promoted only after the copy reached end of stream. A
                    // cancelled or short copy leaves the partial file for a later resume.
                    if (res && !_isUpload && File.Exists(partial(this.local_file)))
                    {
                        // Move to Non Partial part of file.
                        try
                        {
                            // Handle overwriting issue that comes up with Directory.Move() not acting like FileMove() when files exist at destination already.
                            if (File.Exists(this.local_file) == true)
                            {
                                // File.Move fails when the destination exists, so delete it first.
                                File.Delete(this.local_file);
                            }
                            File.Move(partial(this.local_file), this.local_file);
                        }
                        catch (IOException io)
                        {
                            // if a failure occurs, check to see if there is another file. More than likely we will hit this locking issue when working in staging teamcity.
                            if (File.Exists(partial(this.local_file)))
                            {
                                // we are going to lose a race for moving a file to be written to a good file, since there is already a file written that we want to be there.
                                // throw out our version
                                try
                                {
                                    File.Delete(partial(this.local_file));
                                }
                                catch (IOException) { }
                            }

                            // if there isn't a file, then we are just getting locked out of writing the file for some reason, so pass this problem along.    
                            if (File.Exists(this.local_file) == false)
                                throw io;
                        }
                    }

                    if (res) // hash if all bytes read were successfully written
                    {
                        using (Stream stream = GetDataStream(false))
                        {
                            try
                            {
                                // Verification is skipped when no hash is set. The hash is checked
                                // against the final file, not the partial.
                                if ((this.hash != null) && stream.CanSeek && stream.CanRead)
                                {
                                    stream.Seek(0, SeekOrigin.Begin);
                                    byte[] array = this.hash.AsBytes();
                                    if (array != null)
                                    {
                                        // SHA-1 is 160 bits, so the decoded hash must be 20 bytes.
                                        int num = SHA1.Create().HashSize / 8;
                                        if (array.Length != num)
                                        {
                                            FormatException hashError = new FormatException(string.Format(Localization.UpDownloader_HashError, num));
                                            Logger.Instance.Log(hashError, true);
                                            throw hashError;
                                        }
                                    }
                                    if (!HashFile(stream, array))
                                    {
                                        // The exception is passed back to the app, so that it knows this was a hashing error and can
                                        // decide whether to redownload the file or not.
                                        DownloaderException hashFail = new DownloaderException(Localization.UpDownloader_HashFail);
                                        Logger.Instance.Log(hashFail, true);
                                        throw hashFail;
                                    }
                                }
                            }
                            finally
                            {
                                stream.Close();
                            }
                        }
                    }
                }
            }
            catch (Exception e) // For async support.  
            {
                error = e;
            }
            finally
            {
                if (response != null)
                {
                    try
                    {
                        response.Close();
                    }
                    catch { }
                }

                this.IsBusy = false;

                // Retry only on error and not on cancel or 401, because retrying bad credentials
                // cannot succeed. The delay grows by 1 s per retry used: 0 s, then 1 s, 2 s and so
                // on.
                if ((!_cancel) && (numberOfRetriesLeft > 0) && (statuscode != (int)HttpStatusCode.Unauthorized) && (error != null))
                {
                    // keep retrying until we use up our retries ...
                    Thread.Sleep(1000 * (int)(NumberOfRetries - numberOfRetriesLeft));
                    numberOfRetriesLeft--;

                    BytesTransferredBeforeRetry = 0;
                    // A negative value tells progress listeners to subtract the bytes counted for
                    // the failed attempt.
                    LastBytesTransferred = this._bytesreceived * -1;

                    MyProgressChangedEventArgs percentArgs = new MyProgressChangedEventArgs(LastBytesTransferred, ContentLength, userobj);

                    if (!_isUpload && error is DownloaderException && File.Exists(this.local_file))
                    {
                        try
                        {
                            File.Delete(this.local_file);
                        }
                        catch { }
                    }

                    error = null;

                    this.OnDownloadProgressChanged(percentArgs);
                    // Starts the next attempt from inside this callback. ResetClient rebuilds the
                    // request and the partial file allows a resume.
                    if (_isUpload)
                    {
                        // The caller's content type goes on the rebuilt request as well.
                        string contentType = this.request.ContentType;
                        this.ResetClient();
                        this.request.ContentType = contentType;
                        this.StartUpload();
                    }
                    else
                    {
                        this.StartDownload();
                    }
                }
                else
                {
                    if (_cancel)
                    {
                        // Releases Cancel, which is waiting on this event.
                        this.cancelCompleted.Set();
                    }

                    BytesTransferredBeforeRetry = 0;
                    this.DownloadCompletedEvent.Set();
                    var completedArgs = new AsyncCompletedEventArgs(error, _cancel, this.userobj);
                    this.OnDownloadFileCompleted(completedArgs);
                    _cancel = false;
                    this.Completed = true;
                }
            }
        }

        /// <summary>
        /// Returns true only when there is a body to copy. It is false on cancel, on 304 and for
        /// HEAD. Status 300 or above throws.
        /// </summary>
        private bool ParseStatusCode()
        {
            bool wasCanceled = false;
            try
            {
                response = request.GetResponse();
            }
            catch (WebException we)
            {
                if (we.Status == WebExceptionStatus.RequestCanceled)
                {
                    wasCanceled = true;
                }
                else if (we.Response != null)
                {
                    // Error statuses such as 404 arrive as WebException. The attached response is
                    // kept so the real status code is recorded and checked below.
                    response = we.Response;
                }
                else
                {
                    this.statusmsg = we.Message;
                    Logger.Instance.Log(we, true);
                    throw;
                }
            }

            if (wasCanceled)
            {
                return false;
            }


            // if ftp, statuscode = FtpWebResponse.Exit, statsmsg = result;
            // if http, statuscode = HTTPWebResponse.StatusCode, statusmsg = HttpWebResponse.StatusDescription;
            if ((response is HttpWebResponse) && (((HttpWebResponse)response).StatusCode == HttpStatusCode.NotModified))
            {
                // we have the file, and server says our version is good (304)... 

                // consider this a complete transfer, so that stuff can move at our end...
                // set the content length and bytes transferred to the file's length.
                FileInfo fi = new FileInfo(this.local_file);
                // On 304 the local file's size becomes ContentLength, and the file must exist or
                // the FileInfo length read throws.
                this.ContentLength = fi.Length;

                // data transfer should never actually have happened, no need to calculated or report progress...
                // consider the transfer complete...
                this.in_cache = true;

                // it cannot be successful if it was already locally cached...

                // consider the transfer complete;
                return false;
            }

            // Defaults to 500 for response types not matched below, so they fail the 300 check.
            this.statuscode = 500;
            this.statusmsg = "Download failed";
            if (response is System.Net.HttpWebResponse)
            {
                this.statuscode = (int)(((System.Net.HttpWebResponse)response).StatusCode);
                this.statusmsg = ((System.Net.HttpWebResponse)response).StatusDescription;
            }
            else if (response is System.Net.FtpWebResponse)
            {
                this.statuscode = (int)(((System.Net.FtpWebResponse)response).StatusCode);
                this.statusmsg = ((System.Net.FtpWebResponse)response).StatusDescription;
            }
            else if (response is System.Net.FileWebResponse)
            {
                this.statuscode = 200;
                this.statusmsg = "Download successful";
            }

            // error out if we don't think things were okay

            // 100's can be ignored for now
            if (this.statuscode >= 300)
            {
                WebException we = new System.Net.WebException(string.Format(Localization.UpDownloader_BadStatusCode, this.statuscode) + Environment.NewLine + "File: " + this.local_file,
                        null, System.Net.WebExceptionStatus.ProtocolError, response);

                Logger.Instance.Log(we, true);
                
                this.statusmsg = we.Message;
                throw we;
            }

            // response.ContentType length tells source size;
            this.ContentLength = response.ContentLength;

            // hack: we only use Content-Length to detect size of data when doing a HTTP HEAD request; in reality a proper request stream returns 0.
            if (request.Method.ToUpper() == "HEAD") return false;

            return true;
        }

        /// <summary>
        /// Blocking cancel. It raises _cancel and waits up to 1000 ms per try for the worker to
        /// confirm. The loop exits after the 4th attempt, so about 4 s at most, and returns whether
        /// or not cancellation finished.
        /// </summary>
        public void Cancel()
        {
            // Checked once without the lock and again inside it, so concurrent callers do not
            // reset the event twice.
            if (!IsBusy || _cancel) { return; }
            lock (this.cancellationLock)
            {
                if (!IsBusy || _cancel) { return; }
                this.cancelCompleted.Reset();
                var cancelSucceeded = false;
                var attempts = 0;
                _cancel = true;

                while (!cancelSucceeded)
                {
                    attempts++;
                    cancelSucceeded = this.cancelCompleted.WaitOne(CANCEL_TIMEOUT_MS);
                    if (attempts > MAX_CANCEL_ATTEMPTS) { break; }
                }
            }
        }

        /// <summary>
        /// Non-blocking cancel. It only raises the flag, and CopyStream stops after its current
        /// chunk.
        /// </summary>
        public void CancelAsync()
        {
            if (!IsBusy || _cancel) { return; }
            lock (this.cancellationLock)
            {
                if (!IsBusy || _cancel) { return; }
                this.cancelCompleted.Reset();
                _cancel = true;
            }
        }

        public event EventHandler<MyProgressChangedEventArgs> DownloadProgressChanged;

        protected virtual void OnDownloadProgressChanged(MyProgressChangedEventArgs e)
        {
            // The legacy handler gets a percentage only, with this client as user state.
            progressHandler?.Invoke(this, new ProgressChangedEventArgs(e.ProgressPercentage, this));

            // Make a temporary copy of the event to avoid possibility of
            // a race condition if the last subscriber unsubscribes
            // immediately after the null check and before the event is raised.
            EventHandler<MyProgressChangedEventArgs> handler = DownloadProgressChanged;

            // Event will be null if there are no subscribers 
            if (handler != null)
            {
                // Use the () operator to raise the event.
                handler(this, e);
            }
        }

        public event AsyncCompletedEventHandler DownloadFileCompleted;

        /// <summary>
        /// The legacy handler gets RunWorkerCompletedEventArgs with the client as Result.
        /// </summary>
        protected virtual void OnDownloadFileCompleted(AsyncCompletedEventArgs e)
        {
            if (this.completedHandler != null)
            {
                var completedArgs = new RunWorkerCompletedEventArgs(this, e.Error, e.Cancelled);
                this.completedHandler.Invoke(this, completedArgs);
            }

            // Make a temporary copy of the event to avoid possibility of
            // a race condition if the last subscriber unsubscribes
            // immediately after the null check and before the event is raised.
            AsyncCompletedEventHandler handler = DownloadFileCompleted;

            // Event will be null if there are no subscribers 
            if (handler != null)
            {
                // Use the () operator to raise the event.
                handler(this, e);
            }
        }

        private bool HashFile(Stream stream, byte[] expectedhash)
        {
            //SHA1!
            byte[] hash = new byte[0];
            try
            {
                hash = SHA1.Create().ComputeHash(stream);
            }
            catch
            {
                return false;
            }

            // A null expectedhash throws here. Validation only ensures that a non-null hash string
            // decodes to 20 bytes.
            if (hash.Length != expectedhash.Length) return false;
            for (int i = 0; i < hash.Length; i++)
            {
                if (hash[i] != expectedhash[i]) return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true only when the input reached end of stream. Cancel leaves bytesRead above 0
        /// and returns false. Closes both streams in every case.
        /// </summary>
        private bool CopyStream(Stream input, Stream output)
        {
            byte[] buffer = new byte[DOWNLOAD_BUFFER];
            int bytesRead = 0;
            long totalbytesread = 0;
            bool error = false;
            DateTime lastprogresscheck = DateTime.Now;
            try
            {
                while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, bytesRead);
                    totalbytesread += bytesRead;
                    this._bytesreceived += bytesRead;

                    // Avoid overloading the progress event
                    if ((DateTime.Now - lastprogresscheck).TotalMilliseconds > MaxProgressUpdateTime)
                    {
                        MyProgressChangedEventArgs percentArgs = new MyProgressChangedEventArgs(this._bytesreceived, ContentLength, userobj);

                        LastBytesTransferred = totalbytesread;
                        totalbytesread = 0;

                        OnDownloadProgressChanged(percentArgs);

                        lastprogresscheck = DateTime.Now;
                    }

                    // check for cancellations
                    if (this._cancel)
                        break;
                }
            }
            catch
            {
                error = true;
                throw;
            }
            finally
            {
                if (!error)
                {
                    // report progress cuz w'eve read everything to the end
                    if (totalbytesread > 0)
                    {
                        MyProgressChangedEventArgs percentArgs = new MyProgressChangedEventArgs(_bytesreceived, ContentLength, userobj);

                        LastBytesTransferred = totalbytesread;
                        totalbytesread = 0;

                        OnDownloadProgressChanged(percentArgs);

                        lastprogresscheck = DateTime.Now;
                    }

                    // With an empty local_file the response went to a MemoryStream. It is rewound
                    // and decoded into content; an upload's request stream is left alone.
                    if (this.local_file == "" && output is MemoryStream)
                    {
                        // Write it into a local string...
                        output.Seek(0, SeekOrigin.Begin);
                        using (var textReader = new StreamReader(output))
                        {
                            this.content = textReader.ReadToEnd();
                        }
                    }
                }

                input.Close();
                output.Close();
            }

            return (bytesRead == 0);
        }

        private Stream GetDataStream(bool isresponse)
        {
            long length = 0;
            return GetDataStream(isresponse, out length);
        }

        /// <summary>
        /// Empty local_file means in-memory transfer. For a response that starts a fresh
        /// MemoryStream; for upload it carries content as ASCII. A null local_file does not take
        /// this branch.
        /// </summary>
        private Stream GetDataStream(bool isresponse, out long length)
        {
            FileStream fs;
            if (this.local_file == "")
            {
                if (isresponse)
                {
                    this.content = "";
                }

                byte[] buffer = Encoding.ASCII.GetBytes(this.content);
                MemoryStream ms = new MemoryStream();
                ms.Write(buffer, 0, buffer.Length);
                ms.Position = 0;

                // This is a character count. It equals the byte count only for ASCII content.
                length = this.content.Length;

                return ms;
            }
            else
            {
                if (isresponse)
                {
                    long foffset = 0;

                    string val = null;
                    if (this.response is System.Net.HttpWebResponse)
                    {
                        val = ((System.Net.HttpWebResponse)this.response).Headers[HttpResponseHeader.ContentRange];
                        // Resume offset comes from "Content-Range: bytes <start>-<end>/<total>".
                        // For example "bytes 500-999/1000" gives 500. A 200 without the header
                        // writes from offset 0.
                        if ((val != null) && (val.Length > 0) && (val.ToLower().StartsWith("bytes ")))
                        {
                            int pos = val.IndexOf('-');
                            if (pos >= 0)
                            {
                                if (!Int64.TryParse(val.Substring("bytes ".Length, pos - "bytes ".Length), out foffset))
                                {
                                    foffset = 0;
                                }
                            }
                        }
                    }
                    else if (this.response is System.Net.FtpWebResponse)
                    {
                        try
                        {
                            foffset = ((System.Net.FtpWebRequest)this.request).ContentOffset;
                        }
                        catch
                        {
                            foffset = 0;
                        }
                    }
                    else if (this.response is System.Net.FileWebResponse)
                    {
                        foffset = 0;
                    }

                    // append to existing file if persent..
                    fs = new FileStream(partial(this.local_file), FileMode.OpenOrCreate, FileAccess.Write);
                    // OpenOrCreate plus Seek overwrites from the offset without truncating. A
                    // partial file longer than the new data keeps its stale tail.
                    fs.Seek(foffset, SeekOrigin.Begin);
                }
                else
                {
                    fs = new FileStream(this.local_file, FileMode.Open);
                }
                length = fs.Length;

                return fs;
            }
        }
    }
}
