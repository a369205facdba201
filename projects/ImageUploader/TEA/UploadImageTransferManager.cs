/*===========================================================================
 * File : UploadImageTransferManager.cs
 * Desc : Image File Transfer Manager
 *==========================================================================*/

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Threading;
using System.Text.RegularExpressions;

namespace TEA
{
    /// <summary>
    /// Upload処理ハンドラ
    /// </summary>
    public class UploadImageTransferManager
    {
        //定数フィールド
        private const int RequestTimeoutMs = 20000;
        protected const int tcp_SendTimeout       = 2000;                              // TCP送信タイムアウト
        protected const int tcp_ReceiveTimeout    = 2000;                              // TCP受信タイムアウト
        protected const int tcp_TestTargetPort    = 80;                                // 80番ポートに接続を行い、IPアドレスを取得

        //フィールド
        public string ipaddr;												        //指定されたIPアドレスを格納する
        /// <summary>
        /// Body of the most recent small POST, stored by PostRequestAsync so that
        /// WritePostDataAsync can write it once the request stream is ready. Only one such request
        /// can be in flight at a time, because a second call would replace this value.
        /// </summary>
        private string postValueData = "";
        /// <summary>
        /// Shift_JIS-decoded response text from the most recent small POST, filled in by
        /// receiveResponseDataAsync. GetPrmHTML, GetLoadedBankNum and GetLoadedBankInfoList read it
        /// after dataReady has been signalled.
        /// </summary>
        private string receiveData = "";
        private string url;
        /// <summary>
        /// Multipart delimiter made once per instance and reused by the upload and by the
        /// setup-page request.
        /// </summary>
        private string boundary;
        private UploadFileInfo[] _imageFiles;
        private System.Text.Encoding enc;
        /// <summary>
        /// Turns the callback-based small POSTs into blocking calls. Callers reset it, start the
        /// request and wait on it; receiveResponseDataAsync sets it after storing receiveData.
        /// AutoReset releases one waiter per Set.
        /// </summary>
        private EventWaitHandle dataReady = new EventWaitHandle(false, EventResetMode.AutoReset);
        /// <summary>
        /// Size of the read buffer used to copy each upload source into the request stream, 131072
        /// bytes per write.
        /// </summary>
        private int bufSize = 131072; //128KB
        /// <summary>
        /// Multipart header bytes built by postDataGen in startUpload and written first by
        /// receiveRequestStream.
        /// </summary>
        private byte[] startData;
        /// <summary>
        /// Closing delimiter bytes, written after all file data.
        /// </summary>
        private byte[] endData;
        /// <summary>
        /// Set from outside to request cancellation. receiveRequestStream checks it before every
        /// buffer read and clears it once it has acted on it.
        /// </summary>
        public bool uploadCancel;

        /// <summary>
        /// Owning form. It receives progress, button state and completion calls, and it caches the
        /// bank size in curBankSize and prmUpdated.
        /// </summary>
        private frmUploadImageFile frm;

        //TCPクラスフィールド初期化
        protected bool tcp_useAdmin;                                                 // adminユーザーのログインを行うかどうか

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="_frm"></param>
        /// <param name="_ipaddr"></param>
        public UploadImageTransferManager(frmUploadImageFile _frm,string _ipaddr )
        {
            ipaddr = _ipaddr;
            // Every request URL is built from this base by appending a CGI path such as
            // /upload_image.cgi or /setup.cgi.
            url = "http://" + ipaddr;
            enc = Encoding.GetEncoding("shift_jis");
            // Environment.TickCount makes the delimiter differ between instances. All requests
            // from one instance share it.
            boundary = "--------------" + Environment.TickCount.ToString();
            _imageFiles = null;
            frm = _frm;
        }
        /// <summary>
        /// デストラクタ
        /// </summary>
        ~UploadImageTransferManager()
        {
        }
        /// <summary>
        /// request.Writeで送るためのデータ作成
        /// </summary>
        /// <param name="valueName"></param>
        /// <param name="_value"></param>
        /// <param name="_boundary"></param>
        /// <param name="_filePath"></param>
        /// <param name="fileSizeInBytes"></param>
        /// <returns></returns>
        public object postDataGen(string valueName, string _value, string _boundary, string _filePath, long fileSizeInBytes)
        {
            // Builds three parts in order: the caller's named value, a fixed func field, and the
            // header of the file part. The file bytes themselves are not included; the caller
            // streams them between the start and end arrays.
            string s = "";
            s += "--" + _boundary + "\r\n";
            s += "Content-Disposition: form-data; name=\"" + valueName + "\"\r\n\r\n";
            s += _value + "\r\n";
            // Uses the instance field boundary rather than _boundary. startUpload passes that same
            // field as _boundary, so all delimiters in the body match.
            s += "--" + boundary + "\r\n";
            s += "Content-Disposition: form-data; name=\"func\"\r\n\r\n";
            s += "disc_img_upl\r\n";
            s += "--" + _boundary + "\r\n";
            s += "Content-Disposition: form-data; name=\"filename\"; filename=\"" + _filePath + "\"\r\n";
            s += "Content-Type: application/octet-stream\r\n";
            // The single file part declares the combined length of all sources. startUpload passes
            // totalBytes, the sum of every UploadFileInfo.Length, so all files are sent back to
            // back as one part.
            s += "Content-Length: " + fileSizeInBytes + "\r\n\r\n";

            //先頭部
            byte[] postHeaderBytes = enc.GetBytes(s);
            //末尾部
            s = "";
            // Closing delimiter, with a leading CRLF to end the file data and a trailing "--" that
            // ends the multipart body.
            s = "\r\n--" + _boundary + "--\r\n";
            byte[] boundaryBytes = enc.GetBytes(s);

            // Returned as an anonymous object typed as object. startUpload therefore reads start
            // and end back through reflection.
            return new { start = postHeaderBytes, end = boundaryBytes };
        }

        /// <summary>
        /// Returns true when the payload is too large, that is, when FileLength exceeds the byte
        /// limit from getCurrentMaxNumFile. For example, with a cached bank size of 25 the limit is
        /// 25*1024^3+32768 = 26843578368. If the bank size could not be read, the limit is negative
        /// and every length is rejected.
        /// </summary>
        public bool fileSizeCheck(long FileLength)
        {
            long bankNum = getCurrentMaxNumFile(frm);
            System.Console.WriteLine("BankSize " + bankNum.ToString());
            System.Console.WriteLine("ImageFileSize " + FileLength.ToString());
            if (FileLength > bankNum)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// アップロード開始
        /// </summary>
        public void startUpload(UploadFileInfo[] _imageFiles,string bankNum)
        {
            // Upload endpoint on the device; it is appended to url below.
            string relativeUrl = "/upload_image.cgi";

            //ファイルの総量を取得
            long totalBytes = 0;
            // The total is needed before any data is sent. ContentLength must be known because
            // write buffering is disabled further down.
            foreach (UploadFileInfo f in _imageFiles)
            {
                totalBytes += f.Length;
            }

            // The start and end arrays are cleared so that a failed size check cannot leave data
            // from an earlier call behind.
            startData = null;
            endData = null;

            //POST先
            string URL = url + relativeUrl;
            HttpWebRequest request = (HttpWebRequest)System.Net.WebRequest.Create(URL);

            //リクエストの設定
            request.Method = "POST";
            // The same boundary is passed to postDataGen, so the header and the body agree on the
            // delimiter.
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            request.KeepAlive = true;
            request.PreAuthenticate = true;

            NetworkCredential nc;
            // When tcp_useAdmin is set, fixed account credentials are used. Otherwise the user
            // name and the password are both the hex string built from the local address by
            // GetNetworkCreds.
            if (tcp_useAdmin)
                nc = new NetworkCredential("mion", "<PASSWORD>");
            else
            {
                string networkCredential = GetNetworkCreds(URL);
                nc = new NetworkCredential(networkCredential, networkCredential);
            }
            request.Credentials = nc;
            request.Proxy = null;

            // Without buffering, HttpWebRequest streams the body directly. This needs
            // ContentLength to be set before the request stream is obtained, which is why the
            // length is computed inside the try below.
            request.AllowWriteStreamBuffering = false;

            try
            {
                // An oversized payload throws ArgumentException. It is caught at the handler
                // below, which prints the message and returns before _imageFiles is stored or any
                // request stream is opened.
                if (fileSizeCheck(totalBytes))
                {
                    throw new ArgumentException("Selected file has too large size.");
                }

                var data = postDataGen("bankno", bankNum, boundary, "MION.BIN", totalBytes);
                // Reflection is required because postDataGen returns object. The property names
                // "start" and "end" must match the anonymous type it creates.
                startData = (byte[])data.GetType().GetProperty("start").GetValue(data, null);
                endData = (byte[])data.GetType().GetProperty("end").GetValue(data, null);

                // The length is header bytes plus all file bytes plus closing bytes. It must equal
                // exactly what receiveRequestStream writes.
                request.ContentLength = startData.Length + totalBytes + endData.Length;
            }
            catch (FileNotFoundException)
            {
                Console.WriteLine("File not found.");
                // A missing file or directory ends the whole process with exit code 1 rather than
                // reporting back to the form.
                System.Environment.Exit(1);
            }
            catch (ArgumentException str)
            {
                Console.WriteLine(str.Message);
                return;
            }
            catch (DirectoryNotFoundException)
            {
                Console.WriteLine("File not found.");
                System.Environment.Exit(1);
            }

            // Stored before starting the asynchronous stream request, because the callback reads
            // this field rather than the parameter.
            this._imageFiles = _imageFiles;
            request.BeginGetRequestStream(receiveRequestStream, request);
        }

        /// <summary>
        /// HTTPストリームを非同期で取得し、ペイロードを送信する
        /// </summary>
        /// <param name="asynchronousResult"></param>
        private void receiveRequestStream(IAsyncResult asynchronousResult)
        {
            // Local cancel flag. It is set to 1 when uploadCancel is seen, then used to skip the
            // remaining files, the summaries and the response step.
            int cancelUpload = 0;
            WebRequest request = (WebRequest)asynchronousResult.AsyncState;
            Stream stream = null;
            FileStream fs = null;

            // The total is recomputed from the same sources so that the progress percentage
            // matches the ContentLength set in startUpload.
            long totalBytes = 0;
            long numBytesSent = 0;

            // Used for statistics
            Stopwatch program_execution = new Stopwatch();

            //総量を計算
            foreach (UploadFileInfo f in _imageFiles)
            {
                totalBytes += f.Length;
            }

            try
            {
                byte[] buf = new byte[bufSize];
                stream = request.EndGetRequestStream(asynchronousResult);

                // The multipart header must precede all file bytes. The stopwatch starts after it,
                // so the timing covers only file data.
                stream.Write(startData, 0, startData.Length);

                // Start statistics timing
                program_execution.Start();

                //１ファイルごとに書き込む
                foreach (UploadFileInfo f in _imageFiles)
                {
                    long fileBytesSent = 0;

                    //キャンセルが押されてたら終了
                    if (cancelUpload == 1)
                    {
                        break;
                    }

                    // close previous iteration's file, if any
                    if (fs != null)
                    {
                        fs.Close();
                        fs = null;
                    }
                    // if we have a file, try to skip past its header
                    if (f.FileName != null)
                    {
                        // For a file on disk, reading starts after SkippedBytes header bytes.
                        // Those bytes are not counted in fileBytesSent.
                        fs = new System.IO.FileStream(f.FileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                        if (f.SkippedBytes > 0)
                        {
                            Console.WriteLine("Upload Progress: File {0} skipping {1} header bytes", f.FileName, f.SkippedBytes);
                            fs.Seek((long)f.SkippedBytes, SeekOrigin.Begin);
                        }
                    } else {
                        // A source with no FileName is read from memory; its read position is
                        // reset so that it is sent from the beginning.
                        f.ResetMemBufRead();
                    }

                    int iRead = 0;
                    while(true)
                    {
                        // Cancellation is checked between buffer reads, so it takes effect within
                        // one buffer (131072 bytes) of the request. The form is notified and the
                        // request stream is closed at once.
                        if (uploadCancel)
                        {
                            cancelUpload = 1;
                            frm.CancelUpload();
                            uploadCancel = false;
                            stream.Close();
                            break;
                        }
                        // read into the buffer
                        if(fs != null) {
                            // A zero-length read marks the end of the current source and ends the
                            // inner loop.
                            iRead = fs.Read(buf, 0, buf.Length);
                        } else {
                            iRead = f.ReadMemBuf(buf);
                        }
                        if (iRead == 0)
                        {
                            break;               // done with file
                        }
                        //ストリームに書き込み
                        stream.Write(buf, 0, iRead);
                        //ファイルごとの量と全体の量を計算
                        numBytesSent += iRead;
                        // The form progress is a percentage of bytes sent over totalBytes. For
                        // example, 65536 of 262144 bytes gives 25. The division only happens after
                        // a non-zero read.
                        fileBytesSent += iRead;

                        //UIに書き込み
                        frm.setUploadProgressBar((int)(numBytesSent * 100 / totalBytes));
                        frm.setUploadFrmInfoLabel(numBytesSent.ToString() + " / " + totalBytes.ToString());
                    }

                    // reached the end of a file; summary to console
                    if (cancelUpload == 0)
                    {
                        // The per-source summary is printed only for sources that finished without
                        // cancellation.
                        string filename = f.FileName != null ? ("File:" + f.FileName) : ("**MemoryBuffer**");
                        Console.WriteLine("Upload Progress: {0} finished with {1} bytes", filename, fileBytesSent);
                    }
                }

                // Speed is computed with integer division before multiplying. For example,
                // 10000000 bytes in 4000 ms gives 2500*1000 = 2500000 bytes/s. Math.Max avoids
                // division by zero for runs under 1 ms.
                if (cancelUpload == 0)
                {
                    // Stop statistics timing
                    program_execution.Stop();
                    // Output
                    Console.WriteLine("Upload speed: {0} bytes/s", totalBytes / Math.Max(1, program_execution.ElapsedMilliseconds) * 1000);

                    // The bar is forced to 100 so that rounding in the integer percentage cannot
                    // leave it short.
                    frm.setUploadProgressBar(100);
                }
                //endブロックを書き込む
                stream.Write(endData, 0, endData.Length);
            }
            catch (Exception exc)
            {
                // Any failure while writing reports an unsuccessful finish to the form and skips
                // the response step. The finally block still closes the file and the stream.
                Console.WriteLine("ImageUploader: upload caught exception {0}", exc.ToString());
                frm.FinishUpload(false);
                return;
            }
            finally
            {
                // Runs on success, cancellation and exception alike, so the open source file and
                // the request stream are always released.
                if (fs != null)
                {
                    fs.Close();
                    fs = null;
                }
                if (stream != null)
                {
                    stream.Close();
                }
            }

            // The response is requested only when every byte was written. A cancelled upload
            // reports failure directly.
            if(cancelUpload == 0)
                request.BeginGetResponse(receiveResponse, request);
            else
            {
                Console.WriteLine("ImageUploader: Upload was canceled");
                frm.FinishUpload(false);
            }
        }

        /// <summary>
        /// レスポンスを非同期で受信する
        /// </summary>
        /// <param name="asynchronousResult"></param>
        private void receiveResponse(IAsyncResult asynchronousResult)
        {
            // The whole response body is decoded as Shift_JIS, and the network objects are closed
            // before the text is scanned.
            WebRequest request = (WebRequest)asynchronousResult.AsyncState;
            WebResponse response = request.EndGetResponse(asynchronousResult);
            Stream stream = response.GetResponseStream();
            StreamReader reader = new StreamReader(stream, enc);
            string srtreader = reader.ReadToEnd();
            StringReader strreader = new StringReader(srtreader);
            reader.Close();
            stream.Close();
            response.Close();

            // Success is recognised only if some line of the response contains "Complete".
            // Otherwise the process exits with -1.
            if (SearchLine(ref strreader, "Complete") < 0)
            {
                Console.WriteLine("");
                Console.WriteLine("Failed.");
                Environment.Exit(-1);
            }

            // After a confirmed upload, the form's action buttons are disabled before completion
            // is reported.
            frm.setActionBtAvailability(false);
            frm.FinishUpload(true);                
        }

        ///<summary>
        ///ディスクイメージの削除をします
        ///</summary>
        public void delImage(int bankNum)
        {
            // Uses the blocking pattern: reset the event, clear the stored response, post, then
            // wait up to RequestTimeoutMs. A timeout exits the process.
            dataReady.Reset();
            receiveData = "";
            // The empty boundary passed below makes PostRequestAsync send this body as
            // application/x-www-form-urlencoded.
            string stringToPost = "bank=" + bankNum.ToString() + "\r\n";
            PostRequestAsync(stringToPost, url + "/do_del_img.cgi", "");
            if (!dataReady.WaitOne(RequestTimeoutMs, false))
            {
                Console.WriteLine("ERROR: Image Uploader HTTP request timeout");
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// 現在格納されているバンクの番号を取得する
        /// </summary>
        /// <returns></returns>
        public List<int> GetLoadedBankNum()
        {
            // Fetches the page for bank 0; the bank numbers are parsed from the receiveData it
            // stores.
            GetBankHTML(0);

            string htmlSrc = receiveData;
            List<int> Num = new List<int>();

            StringReader str = null;
            string srtline = "";
            int bankNum = 0;

            try
            {
                str = new StringReader(htmlSrc);
                // SearchLine leaves the reader just past the line containing "disp_bank", so the
                // loop reads the option lines that follow, up to "</select>".
                if (0 == SearchLine(ref str, "disp_bank"))
                {
                    // Each line is split on double quotes and the second piece is parsed. For
                    // example, <option value="3"> splits into "<option value=", "3", ">" and
                    // yields 3. Negative values are skipped.
                    while ((srtline = str.ReadLine()).IndexOf("</select>") < 0)
                    {
                        if ((bankNum = int.Parse(srtline.Split(new char[] { '"' })[1])) >= 0)
                        {
                            Num.Add(bankNum);
                        }
                    }
                }
            }
            finally
            {
                if (str != null)
                {
                    str.Close();
                }
            }

            return Num;
        }

        /// <summary>
        /// バンクが登録されているなら、そのバンクの情報のリストを返す
        /// </summary>
        /// <param name="num">バンク番号</param>
        /// <returns></returns>
        public string[] GetLoadedBankInfoList(int num)
        {
            string[] listColumns = new string[0];
            List<string> dataList = new List<string>();

            // Fetches the page for the requested bank into receiveData before parsing it.
            GetBankHTML(num);

            dataList = GetLoadedBankInfo(receiveData);
            // The bank number is placed first, so the array holds the number followed by the five
            // field values in searchWrds order.
            dataList.Insert(0, num.ToString());

            listColumns = dataList.ToArray();

            return listColumns;
        }
        /// <summary>
        /// バンクモードから現在格納されているバンクの情報を取得する
        /// </summary>
        /// <param name="htmlSrc"></param>
        private List<string> GetLoadedBankInfo(string htmlSrc)
        {           
            string infoLineStr = "";
            string[] trimedInfoStr = new string[0];
            string[] trimTgtWrds = new string[] { "<td>", "</td>" };
            // The labels are searched in this order through one shared reader. Each search starts
            // after the previous match, so the page must list them in this sequence.
            string[] searchWrds = new string[] {
                "Identification Code", "Title Key", "Disc Total Number",
                "Header Flag", "Disc Mark"
            };

            List<string> dataList = new List<string>();
 
            StringReader strReader = null;

            try
            {
                strReader = new StringReader(htmlSrc);

                foreach (string wrd in searchWrds)
                {
                    infoLineStr = "";

                    // When a label is not found, GetLine consumes the rest of the input and
                    // returns an empty string. Every later label then also yields an empty value,
                    // but the list still gets one entry per label.
                    infoLineStr = GetLine(ref strReader, wrd);
                    // Removing the cell tags leaves the label and its value. For example,
                    // <td>Title Key</td><td>ABC</td> becomes "Title Key", "ABC", and index 1 is
                    // kept. Fewer than two pieces stores an empty value.
                    trimedInfoStr = infoLineStr.Split(trimTgtWrds, StringSplitOptions.RemoveEmptyEntries);

                    if (trimedInfoStr.Length < 2)
                    {
                        infoLineStr = "";
                    }
                    else
                    {
                        infoLineStr = trimedInfoStr[1];
                    }

                    dataList.Add(infoLineStr);
                }
            }
            finally
            {
                if (strReader != null)
                {
                    strReader.Close();
                }
            }

            return dataList;

        }

        /// <summary>
        /// 文字列一致検索
        /// </summary>
        /// <param name="src"></param>
        /// <param name="targetWord"></param>
        /// <returns></returns>
        private string GetLine(ref StringReader src, string targetWord)
        {
            // Advances the caller's reader until a line containing targetWord is found and returns
            // that line; the reader stays positioned after it. Returns an empty string at end of
            // input.
            string buffer = "";

            while ((buffer = src.ReadLine()) != null)
            {
                if (buffer.IndexOf(targetWord) != -1)
                {
                    return buffer;
                }
            }

            return "";
        }
        //文字列一致検索
        private int SearchLine(ref StringReader src, string targetWord)
        {
            // Same scan as GetLine, but it returns 0 when found and -1 at end of input. The reader
            // is left after the matching line or at the end.
            string buffer = "";
            while ((buffer = src.ReadLine()) != null)
            {
                if (buffer.IndexOf(targetWord) != -1)
                {
                    return 0;
                }
            }
            return -1;
        }

        /// <summary>
        /// バンク容量情報を取得する
        /// </summary>
        /// <param name="frm"></param>
        /// <param name="str"></param>
        /// <returns></returns>
        private int getBankSize(frmUploadImageFile frm, string str)
        {
            // The page is scanned for the line with this quoted id. The next line containing
            // "selected" is then matched against regPattern, capturing the digits before "GB". For
            // example, <option value="3" selected>25GB yields 25.
            const string targetSetting = "\"id_26\"";                   // 目的の設定項目
            const string regPattern = "<option value=\"[\\d]+\" selected>(?<bank>[\\d]+)GB";
            string srtline = "";
            StringReader strreader = null;

            Regex optReg = new Regex(regPattern);

            int bankSize = -1;

            try
            {
                strreader = new StringReader(str);

                // テキストを検索
                if (SearchLine(ref strreader, targetSetting) < 0)
                {   // 見つかりません
                    // Exceptions thrown here and at the unmatched regex are caught below, which
                    // exits the process. The only way -1 is returned is a matched size that is not
                    // in the accepted list.
                    throw new ArgumentException();
                }

                // 目的の行を取得
                srtline = GetLine(ref strreader, "selected");

                // 行を正規表現でマッチング
                Match match = optReg.Match(srtline);
                if (match.Success)
                {
                    int _bankSize = Convert.ToInt32(match.Groups["bank"].Value);

                    // A matched size is accepted only if it equals one of these values. Otherwise
                    // bankSize stays -1.
                    int[] bankSizeRawData = { 25, 5, 9, 12, 14, 16, 18, 21 };
                    foreach (int data in bankSizeRawData)
                    {
                        if (_bankSize == data)
                        {
                            bankSize = _bankSize;
                        }
                    }
                  }
                  else
                  {
                      throw new ArgumentException();
                  }
            }
            catch (Exception)
            {
                Console.WriteLine("Error: Could not get BankSizeNum");
                System.Environment.Exit(-1);
            }
            finally
            {
                if (strreader != null)
                {
                    strreader.Close();
                }
            }

            return bankSize;
        }

        public long getCurrentMaxBankNum(frmUploadImageFile frm)
        {
            // Integer division of a fixed byte count by the current per-bank limit, minus one.
            return ((320072933888/ getCurrentMaxNumFile(frm)) - 1);
        }

        public long getCurrentMaxNumFile(frmUploadImageFile frm)
        {
            // The cached curBankSize is reused when it is positive and prmUpdated is set.
            // Otherwise the setup page is fetched and parsed, with the form's action buttons
            // disabled first.
            if (frm.curBankSize <= 0 || !frm.prmUpdated)
            {
                frm.setActionBtAvailability(false);
                string _str = GetPrmHTML();
                int bankSizeNum = getBankSize(frm, _str);

                if (bankSizeNum >= 0)
                {
                    frm.curBankSize = bankSizeNum;
                    frm.prmUpdated = true;
                }
                else
                {
                    System.Console.WriteLine("cannot get bank size.");
                    frm.curBankSize = -1;
                    // With a bank size of -1 the result is -1*1024^3+32768 = -1073709056.
                    // fileSizeCheck then rejects any size.
                    return (long)(frm.curBankSize * Math.Pow(1024, 3) + 32768);
                }
            }

            // The per-bank byte limit is the bank size in GiB plus 32768 bytes. For example, 25
            // gives 26843578368.
            return (long)(frm.curBankSize * Math.Pow(1024, 3) + 32768) ;
        }

        /// <summary>
        /// SetupHTMLを取得する
        /// </summary>
        /// <returns></returns>
        private string GetPrmHTML()
        {
            // A multipart body with the single field op=1, posted to setup.cgi. The response text
            // is returned from receiveData once the event is set, or the process exits after
            // RequestTimeoutMs.
            dataReady.Reset();
            receiveData = "";
            string stringToPost = "";
            stringToPost += "--" + boundary + "\r\n";
            stringToPost += "Content-Disposition: form-data; name=\"op\"\r\n\r\n";
            stringToPost += "1\r\n";
            stringToPost += "--" + boundary + "--\r\n\r\n";
            PostRequestAsync(stringToPost, url + "/setup.cgi", boundary);
            if (!dataReady.WaitOne(RequestTimeoutMs, false))
            {
                Console.WriteLine("ERROR: Image Uploader HTTP request timeout");
                Environment.Exit(1);
            }

            return receiveData;
        }

        /// <summary>
        /// コンテンツ情報取得のための要求を行う。バンクの数に対応
        /// </summary>
        /// <param name="bankNum">バンク数の内、どのバンクか表現する</param>
        /// <returns></returns>
        public void GetBankHTML(int bankNum)
        {
            // Unlike delImage and GetPrmHTML, this does not clear receiveData. Callers read the
            // value left by receiveResponseDataAsync after the wait succeeds.
            dataReady.Reset();
            string stringToPost = "";
            stringToPost = "disp_bank=" + bankNum.ToString() + "\r\n";
            PostRequestAsync(stringToPost, url + "/upload.cgi", "");
            if (!dataReady.WaitOne(RequestTimeoutMs, false))
            {
                Console.WriteLine("ERROR: Image Uploader HTTP request timeout");
                Environment.Exit(1);
            }
        }
        /// <summary>
        /// ネットワーク資格情報を作成する
        /// </summary>
        /// <param name="_url"></param>
        /// <returns></returns>
        private string GetNetworkCreds(string _url)
        {
            // Opens a TCP connection to the device's port 80 only to learn which local address the
            // operating system chose for that route.
            string networkCredentials = "";

            try
            {
                IPAddress adr;
                TcpClient tcp_client = null;
                Uri url = new Uri(_url);
                // TcpClientクラスのインスタンスを作成(TCPでサーバ接続)
                tcp_client = new TcpClient(url.Host, tcp_TestTargetPort);

                // 受送信タイムアウト
                tcp_client.SendTimeout      = tcp_SendTimeout;
                tcp_client.ReceiveTimeout   = tcp_ReceiveTimeout;

                // ルーティング設定のアドレスを取得して、資格情報を作成
                IPEndPoint endPoint = (IPEndPoint)tcp_client.Client.LocalEndPoint;
                adr = endPoint.Address;
                string[] ip = adr.ToString().Split('.');
                int p1, p2, p3, p4;
                p1 = int.Parse(ip[0]);
                p2 = int.Parse(ip[1]);
                p3 = int.Parse(ip[2]);
                p4 = int.Parse(ip[3]);
                networkCredentials = p4.ToString("x2") + p3.ToString("x2") + p2.ToString("x2") + p1.ToString("x2");
            }
            catch (Exception e)
            {   // エラー
                Console.WriteLine("Exception!!!(TCP). Unable to convert hostname into IP address");
                Console.WriteLine(e);
                Environment.Exit(1);
            }

            return networkCredentials;
        }

        /// <summary>
        /// セットアップHTMLのPOSTと走査を行う
        /// </summary>
        /// <param name="_postValueData">POSTデータ</param>
        /// <param name="_url">URL</param>
        /// <param name="_boundary"></param>
        /// <returns></returns>
        public void PostRequestAsync(string _postValueData,string _url, string _boundary)
        {
            //指定したURLへのWebRequestの作成
            HttpWebRequest request = (HttpWebRequest)System.Net.WebRequest.Create(_url);

            //リクエストの設定
            request.Method = "POST";
            // An empty boundary selects a form-urlencoded content type; any other value selects
            // multipart with that boundary.
            if(_boundary != "")
                request.ContentType = "multipart/form-data; boundary=" + _boundary;
            else
                request.ContentType = "application/x-www-form-urlencoded";

            request.PreAuthenticate = true;

            NetworkCredential nc;
            if (tcp_useAdmin)
                nc = new NetworkCredential("mion", "<PASSWORD>");
            else
            {
                string networkCredential = GetNetworkCreds(_url);
                nc = new NetworkCredential(networkCredential, networkCredential);
            }

            request.Credentials = nc;
            request.Proxy = null;
            request.KeepAlive = true;
            request.Timeout = 1000;
            
            //POST
            postValueData = _postValueData;
            request.BeginGetRequestStream(WritePostDataAsync, request);
        }

        /// <summary>
        /// ポスト先のストリームにデータを書き込む
        /// </summary>
        /// <param name="asynchronousResult"></param>
        private void WritePostDataAsync(IAsyncResult asynchronousResult)
        {
            //リクエスト情報を取得
            WebRequest request = (WebRequest)asynchronousResult.AsyncState;

            Stream stream = null;
            try
            {
                stream = request.EndGetRequestStream(asynchronousResult);
            }
            //エラー処理
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Environment.Exit(1);
            }

            //データ書き込み
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(postValueData);
            writer.Close();
            stream.Close();

            request.BeginGetResponse(receiveResponseDataAsync, request);
          }

        /// <summary>
        /// コンテンツストリーム情報を非同時で受信
        /// </summary>
        /// <param name="asynchronousResult"></param>
        private void receiveResponseDataAsync(IAsyncResult asynchronousResult)
        {
            try
            {
                WebRequest request = (WebRequest)asynchronousResult.AsyncState;
                WebResponse response = request.EndGetResponse(asynchronousResult);
                Stream stream = response.GetResponseStream();
                // The response is decoded as Shift_JIS and stored for the waiting caller. The
                // event is set only after receiveData is assigned, so the waiter never sees a
                // partial value.
                StreamReader reader = new StreamReader(stream, System.Text.Encoding.GetEncoding("shift_jis"));
                receiveData = reader.ReadToEnd();
                reader.Close();
                stream.Close();
                response.Close();

                dataReady.Set();
            }
            //エラー処理
            catch (Exception e)
            {
                // A failed response ends the process instead of returning, so the waiting caller
                // is never released with stale data.
                Console.WriteLine(e.Message);
                Environment.Exit(1);
            }

          }
      }
}
