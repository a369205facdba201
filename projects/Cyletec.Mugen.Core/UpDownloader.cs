/*
 * Creates, tracks and cancels transfer clients, and wraps them in status objects that callers can
 * wait on. A URL is resolved against the optional base URI and a file name against the cache
 * directory, then the new Client gets credentials and headers from Server, is added to Clients and
 * is started. Server must be set before any Download or Upload call, because
 * configureClientForServer reads it unconditionally. XferStatus subscribes to a client's progress
 * and completion events, and its constructor blocks until the first progress report or the finish,
 * whichever comes first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using Cyletec.NDI;
using Cyletec.NDI.Common.Models;

namespace Cyletec.Mugen
{
    public class UpDownloader : IUpDownloader
    {
        // The base URI everything should be relative to
        // if set, URIs are assumed to be relative
        internal Uri _base_uri { get; set; }

        // Where downloads go locally
        internal string _cache_path { get; set; }

        /// <summary>
        /// Every client made by Download or Upload is added here before it starts, so Cancel can
        /// find it while it runs. Cancel removes one client and CancelAll clears the list; neither
        /// waits for the transfers to stop.
        /// </summary>
        public IList<IClient> Clients { get; set; }

        /// <summary>
        /// Supplies per-URI credentials and the extra headers for each new client, and answers
        /// IsAuthenticated when no clients exist.
        /// </summary>
        public IServerInfo Server { get; set; }

        // Initialization methods
        public UpDownloader()
        {

            init();
        }

        // returns true if the server has been authenticated, by checking
        // to see if there has been a 401 authentication request returned 
        // by any of the clients, otherwise it returns true
        public bool IsAuthenticated 
        {
            // Outcomes by case: Server and Clients both null gives false. Server set and Clients
            // null or empty gives Server.IsAuthenticated. In every other case the answer is true
            // unless some client recorded a 401. So with Server null and an empty list, Any finds
            // nothing and the result is true.
            get
            {
                if ((this.Server == null) && (this.Clients == null))
                {
                    return false;
                }

                if (Server != null)
                {
                    if ((Clients == null) || (Clients.Count == 0))
                    {
                        return Server.IsAuthenticated;
                    }
                }

                // return the opposite of what Any returns
                return !this.Clients.Any(c => c.statuscode == (int)HttpStatusCode.Unauthorized);
            }
        }

        private void init()
        {
            this.Clients = new List<IClient>();
            this._base_uri = null;
            // Assigning through the property, not the field, makes the setter create the temp
            // directory if it is missing and store its full path.
            this.CacheLocation = System.IO.Path.GetTempPath();

            // These ServicePointManager limits are process-wide, so they apply to every WebRequest
            // in the application, not only to these clients.
            ServicePointManager.DefaultConnectionLimit = 1000;
            ServicePointManager.MaxServicePoints = 1000;
        }

        /// <summary>
        /// The values are only stored here. The client applies them when ResetClient builds its
        /// request: Basic credentials become an Authorization header and each "Key: Value" string
        /// is added with Headers.Add.
        /// </summary>
        private void configureClientForServer(Client client, Uri remote)
        {
            System.Net.ICredentials credentials = this.Server.GetCredentials(remote);
            client.Credentials = credentials;            
            client.RequestHeaders = Server.GetHeadersEx().Select(h => h.Key + ": " + h.Value).ToList();
        }

        /// <summary>
        /// A null url gives null and no client. Any other url goes through CanonicalizeUri and
        /// CanonicalizeFile, which can throw for a malformed URI or for a file name that escapes
        /// the cache.
        /// </summary>
        internal Client create_client(string url, string file = null, object userobj = null)
        {
            Client c = null;
            if (url != null)
            {
                Uri uri = CanonicalizeUri(url);
                string local = CanonicalizeFile(file, uri);
                c = new Client(uri, local, userobj);

                configureClientForServer(c, uri);
            }
            return c;
        }

        public string BaseUrl
        {
            get
            {
                if (this._base_uri == null)
                    return null;

                return this._base_uri.ToString();
            }
            // A null or unparsable value makes the Uri constructor throw, and the error is
            // rethrown as a logged WebException. The previous base URI stays in place.
            set
            {
                try
                {
                    this._base_uri = new Uri(value);
                }
                catch (Exception e)
                {
                    WebException baseUriError = new WebException(string.Format(Localization.UpDownloader_BaseUriError, value), e);
                    Logger.Instance.Log(baseUriError, true);
                    throw baseUriError;
                }
            }
        }

        public string CacheLocation
        {
            get { return this._cache_path; }
            // ArgumentNullException must be caught before ArgumentException because it derives
            // from it. A null or empty value falls back to the temp path, other invalid paths are
            // rethrown with a localized message, and any remaining failure is wrapped in a
            // WebException.
            set
            {
                try
                {
                    string path = Path.GetFullPath(value);
                    FileInfo fi = new FileInfo(path);
                    if (!Directory.Exists(path)) Directory.CreateDirectory(path);
                    this._cache_path = path;
                }
                catch (UnauthorizedAccessException ua)
                {
                    UnauthorizedAccessException permissionsError = new UnauthorizedAccessException(string.Format(Localization.UpDownloader_CachePermissions, value), ua);
                    Logger.Instance.Log(permissionsError, true);
                    throw permissionsError;
                }
                catch (ArgumentNullException)
                {
                    CacheLocation = Path.GetTempPath();
                }
                catch (ArgumentException invaliddir)
                {
                    if (String.IsNullOrEmpty(value))
                    {
                        CacheLocation = Path.GetTempPath();
                        return;
                    }
                    else
                    {
                        ArgumentException invalidError = new ArgumentException(string.Format(Localization.UpDownloader_CacheInvalid, value), invaliddir);
                        Logger.Instance.Log(invalidError, true);
                        throw invalidError;
                    }

                }
                catch (Exception e)
                {
                    WebException cacheError = new WebException(string.Format(Localization.UpDownloader_CacheError, value), e);
                    Logger.Instance.Log(cacheError, true);
                    throw cacheError;
                }
            }
        }

        private Uri CanonicalizeUri(string url)
        {
            // is this absolute?
            if (this._base_uri != null)
            {
                return new Uri(this._base_uri, url);
            }

            return new Uri(url);
        }

        /// <summary>
        /// An empty string is returned as is, so the transfer goes through a MemoryStream and the
        /// content property instead of a file. A null file takes its name from the last segment of
        /// the URI path, and "NDI_download.dat" is used when that is empty.
        /// </summary>
        private string CanonicalizeFile(string file, Uri uri = null)
        {
            string name = null;

            // if you have explicity setup as DlUpload.Download(url,"")
            // then you want to handle the file yourself, and probably want all the data slammed into the object
            // if you simply do DlUpload.Download(url), you want a default behavior
            // of putting it in the system temp dir.
            if (file == "") return file;

            if (file != null)
            {
                name = file;
            }
            else if (uri != null)
            {
                name = Path.GetFileName(uri.LocalPath);
            }

            if (String.IsNullOrEmpty(name))
            {
                name = "NDI_download.dat";
            }

            string cacheRoot = Path.GetFullPath(this.CacheLocation);
            string fullPath = Path.GetFullPath(Path.Combine(cacheRoot, name));

            // The trailing separator keeps a sibling folder from passing the prefix test: with
            // root "C:\Temp", the path "C:\Temp2\x" fails. Path.Combine returns a rooted name
            // unchanged and GetFullPath collapses "..", so "..\x.dat" resolves to "C:\x.dat" and
            // is rejected.
            string cachePrefix = cacheRoot.EndsWith(Path.DirectorySeparatorChar.ToString()) ? cacheRoot : cacheRoot + Path.DirectorySeparatorChar;
            if (!fullPath.StartsWith(cachePrefix, StringComparison.OrdinalIgnoreCase))
            {
                ArgumentException outsideCache = new ArgumentException(string.Format("File '{0}' resolves outside the cache location '{1}'.", file, cacheRoot), "file");
                Logger.Instance.Log(outsideCache, true);
                throw outsideCache;
            }

            return fullPath;
        }

        public IXferStatus Download(string url, string file)
        {
            return Download(new Piece(url, file));
        }

        /// <summary>
        /// Runs the full overload with no handlers and autoStart true, then blocks inside the
        /// XferStatus constructor until the client reports progress or completes.
        /// </summary>
        public IXferStatus Download(IFile piece)
        {
            if (piece == null) { throw new ArgumentNullException("piece"); }
            Client client = (Client)Download(string.IsNullOrEmpty(piece.Url) ? string.Empty : piece.Url, null, null, piece.FileName);
            client.hash = piece.SHA1; // assign hash to client
            return new XferStatus(client);
        }

        public IClient Download(string url, RunWorkerCompletedEventHandler completedHandler, ProgressChangedEventHandler progressHandler, string file, bool autoStart = true, object userobj = null)
        {
            return Download(new Piece(url, file), completedHandler, progressHandler, autoStart, userobj);
        }

        public IClient Download(IFile piece, RunWorkerCompletedEventHandler completedHandler, ProgressChangedEventHandler progressHandler, bool autoStart = true, object userobj = null)
        {
            if (piece == null) { throw new ArgumentNullException("piece"); }
            // A missing Url becomes an empty string, so a base URI, when one is set, is used as
            // the download address.
            Client c = create_client(string.IsNullOrEmpty(piece.Url) ? string.Empty : piece.Url, piece.FileName, userobj);
            c.hash = piece.SHA1; // assign hash to client
            if (c == null)
            {
                ArgumentNullException noUrl = new ArgumentNullException("url", Localization.UpDownloader_NoDownloadUrl);
                Logger.Instance.Log(noUrl, true);
                throw noUrl;
            }

            c.completedHandler = completedHandler;
            c.progressHandler = progressHandler;

            // The client is added before it starts, so a cache hit that completes inside
            // StartDownload still leaves it listed.
            Clients.Add(c);

            // With autoStart false the caller must call StartDownload on the returned client.
            // Until then IsBusy stays false.
            if (autoStart)
            {
                c.StartDownload();
            }

            return c;
        }

        public IXferStatus Upload(string url, string file)
        {
            return new XferStatus((Client)Upload(url, null, null, file));
        }

        /// <summary>
        /// StartUpload writes the file, or the content string when file is empty, to the request
        /// stream on the calling thread. Only the response is read on the thread pool.
        /// </summary>
        public IClient Upload(string url, RunWorkerCompletedEventHandler completedHandler = null, ProgressChangedEventHandler progressHandler = null, string file = null)
        {
            Client c = create_client(url, file, null);
            if (c == null)
            {
                ArgumentNullException noUrl = new ArgumentNullException("url", Localization.UpDownloader_NoUploadUrl);
                Logger.Instance.Log(noUrl, true);
                throw noUrl;
            }

            c.request.Method = WebRequestMethods.Http.Post;
            c.request.ContentType = "application/x-www-form-urlencoded";

            c.completedHandler = completedHandler;
            c.progressHandler = progressHandler;

            Clients.Add(c);
            c.StartUpload();

            return c;
        }

        /// <summary>
        /// CancelAsync only sets the client's cancel flag and returns. CopyStream checks that flag
        /// after each chunk, so the completion event still fires later with Cancelled set, even
        /// though the client is already off the list.
        /// </summary>
        public void Cancel(IClient client)
        {
            if (Clients.Contains(client))
            {
                if (client.request != null)
                {
                    client.CancelAsync();
                }
                Clients.Remove(client);
            }
        }

        public void CancelAll()
        {
            foreach (Client c in Clients)
            {
                if ((c != null) && (c.request != null))
                {
                    c.CancelAsync();
                }
            }

            Clients.Clear();
        }
    }
}

namespace Cyletec.Mugen
{
    /// <summary>
    /// Gives a synchronous view of one client: progress percent, size, code, status and the last
    /// error, plus iscomplete for waiting on the end.
    /// </summary>
    public class XferStatus : IXferStatus
    {
        public IClient client { get; private set; }
        public float progress { get; private set; }
        public long size { get; private set; }
        public int code { get; private set; }
        public Exception lastException { get; private set; }
        public string status { get; private set; }
        public System.Threading.ManualResetEvent iscomplete { get; private set; }
        /// <summary>
        /// Set by the first progress event or by OnComplete. The constructor waits on it, so it is
        /// never exposed to callers.
        /// </summary>
        private System.Threading.ManualResetEvent isconnected;

        public Uri remote_url 
        {
            get 
            {
                // Address gives the URI after any redirect the request followed, while RequestUri
                // is the one it was created with.
                if(this.client.request is HttpWebRequest)
                { 
                    return ((HttpWebRequest)this.client.request).Address;
                }
                // else
                return this.client.request.RequestUri;
            }
        }

        public string local_file 
        {
            get
            { return client.local_file; }
        }

        public string content
        {
            get
            { return client.content; }
        }

        internal XferStatus(Client client)
        {
            this.client = client;
            this.iscomplete = new System.Threading.ManualResetEvent(false);
            this.isconnected = new System.Threading.ManualResetEvent(false);
            this.progress = 0;
            this.size = 0;

            // A busy client is hooked for events, and its current ContentLength is usually still 0
            // before a response arrives. A client that is not busy, such as a cache hit, is
            // finished at once.
            if (client.IsBusy)
            {
                this.size = client.ContentLength;

                client.DownloadProgressChanged += new EventHandler<MyProgressChangedEventArgs>
                        (XferProgress);
                client.DownloadFileCompleted += new AsyncCompletedEventHandler
                        (XferDone);
            }
            if (!client.IsBusy)
            {
                OnComplete();
            }

            //sync wait for connection complete
            this.isconnected.WaitOne();
        }

        public void abort()
        {
            if (this.client != null)
            {
                ((Client)this.client).Cancel();
            }
        }

        /// <summary>
        /// A response of any other type, including null, gives code 0 and "000 Unknown".
        /// </summary>
        private void SetCode(WebResponse response)
        {
            // if ftp, code = FtpWebResponse.Exit, statsmsg = result;
            // if http, code = HTTPWebResponse.StatusCode, statusmsg = HttpWebResponse.StatusDescription;
            if (response is System.Net.HttpWebResponse)
            {
                this.code = (int)(((System.Net.HttpWebResponse)response).StatusCode);
                this.status = ((System.Net.HttpWebResponse)response).StatusDescription;
            }
            else if (response is System.Net.FtpWebResponse)
            {
                this.code = (int)(((System.Net.FtpWebResponse)response).StatusCode);
                this.status = ((System.Net.FtpWebResponse)response).StatusDescription;
            }
            else if (response is System.Net.FileWebResponse)
            {
                this.code = 200;
                this.status = "200 OK, or at least, I hope so...";
            }
            else
            {
                this.code = 0;
                this.status = "000 Unknown";
            }
        }

        public void XferProgress(object sender, MyProgressChangedEventArgs e)
        {
            // ProgressPercentage truncates: 300 of 1200 bytes gives 25, and a total of 0 or less
            // gives 0.
            this.progress = e.ProgressPercentage;
            this.size = e.TotalBytesToReceive;

            //get response
            SetCode(this.client.response);

            //connected
            this.isconnected.Set();
        }
        public void XferDone(object sender, AsyncCompletedEventArgs e)
        {
            //if success, capture code & status, notify that done...
            //if failure, capture exception, capture code & status (is that possible?)
            if (e.Error != null)
            {
                // The exception is kept as it is. For code and status, a WebException's own
                // Response is used, while any other error fails the cast and is wrapped in a new
                // WebException with no response, which yields 500.
                this.lastException = e.Error;

                WebException we;
                try
                {
                    we = (WebException)e.Error;
                }
                catch
                {
                    we = new WebException(string.Format(Localization.UpDownloader_TransferError, this.client.request.RequestUri.ToString()), e.Error);                    
                }

                WebResponse resp = we.Response;
                if (resp == null)
                {
                    this.code = (int)HttpStatusCode.InternalServerError;
                    this.status = "Internal Server Error";
                }
                else
                {
                    SetCode(resp);
                }
            }

            OnComplete();
        }

        /// <summary>
        /// Progress is set to 100 even after a failure, and both events are released so a
        /// constructor still waiting on isconnected can return.
        /// </summary>
        private void OnComplete()
        {
            if (this.client.response != null)
            {

                this.client.response.Close();
                // A code still at 0 means no progress event or error set it, so it is read from
                // the response closed just above.
                if (this.code == 0)
                {
                    // if someone else clears the client.reponse buffer before calling us, we need this to save us....
                    SetCode(this.client.response);
                }
            }

            this.progress = 100;
            this.iscomplete.Set();
            this.isconnected.Set();
        }
    }
}
