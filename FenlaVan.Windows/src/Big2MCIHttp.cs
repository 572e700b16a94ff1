/*
 * Moves documents and files between this client and a server over plain HTTP. The constructor runs
 * Init, which fetches the server's public key, posts the encrypted symmetric-key handshake and
 * reads configuration from the JSON reply. After that, Login, RequestDocument and the upload and
 * download methods all send their data through GetHttpRequest. That method shares one cookie
 * container per instance, sends a GET when there is no content and a POST when there is, and
 * answers any failure by re-initializing and logging in. The first Login starts a background
 * thread that sends a keep-alive touch after 180 idle seconds, for as long as this instance is the
 * environment's current transport.
 */
using System;
using System.IO;
using System.Text;
using System.Data;
using System.Net;
using System.Web;

using System.Collections.Generic;

using FenlaVan.Core;
using FenlaVan.Core.Document;
using FenlaVan.Windows.Manager;
using System.Threading;

namespace FenlaVan.Windows
{
    public class Big2MCIHttp : Big2MCI
    {
        /// <summary>
        /// Backing field for Seqno, the counter RequestDocument writes into each request header.
        /// Init resets it to 0, so a re-initialized transport numbers its requests from 1 again.
        /// </summary>
        private int _Seqno = 0;

        public Big2MCIHttp()
        {
            this.Init();
        }

        public int Seqno {
            get { return _Seqno; }
            private set { _Seqno = value; }
        }

        /// <summary>
        /// Every request of this instance uses this container, so cookies the server sets during
        /// the handshake or login are sent on later calls. Init replaces it, so a re-init starts
        /// with no cookies.
        /// </summary>
        private CookieContainer CookieContainer { get; set; }
        /// <summary>
        /// Component table taken from the handshake reply and held until CheckComponent passes it
        /// on. It stays null when that reply was empty or had no such table.
        /// </summary>
        private DataTable TableSYSENVMEDIACOMPONENT { get; set; }
        /// <summary>
        /// Static, so all instances and threads share it. Only the catch block in GetHttpRequest
        /// changes it: one failure sets it and re-logs in, and the next failure clears it.
        /// </summary>
        private static bool _IsRetryLogin = false;
        private Thread TouchThread { get; set; }


        /// <summary>
        /// The order of steps matters: the server's public key must be handed to Big2WinSecurity
        /// before the encrypted symmetric key is produced for the handshake post. Its counter and
        /// cookies are reset first, so the handshake runs in a fresh session.
        /// </summary>
        public override void Init()
        {
            _Seqno = 0;
            this.CookieContainer = new CookieContainer();

            byte[] resData = null;
            // No content is passed, so GetHttpRequest sends this as a GET.
            resData = this.GetHttpRequest("FenlaVan/GetPublicKey");

            Big2WinSecurity.SetBig2KeyExchangeAlgorithm(resData);

            byte[] reqKeyHandShakeData = Big2WinSecurity.GetEncryptedSymmetricAlgorithm();
            DataSet resDataSet = null;
            // The handshake bytes are posted, and the reply body is parsed as JSON into a DataSet
            // whose named tables are read below.
            resData = this.GetHttpRequest("FenlaVan/SetKeyHandshake", reqKeyHandShakeData);
            using (MemoryStream sr = new MemoryStream(resData))
            {
                resDataSet = Big2Utility.MakeDataSetFromJson(sr);
            }

            if (resDataSet != null)
            {
                DataTable tableCONF = resDataSet.Tables["CONF"];
                if (tableCONF != null)
                {
                    // Each CONF row is a KEY/VALUE pair. Only LoginStyleClient is picked out here,
                    // and if several rows carry that key, the last one wins.
                    foreach (DataRow row in tableCONF.Rows)
                    {
                        string strKey = row["KEY"].ToString();
                        string strValue = row["VALUE"].ToString();

                        if (strKey == "LoginStyleClient") this.LoginStyleName = strValue;
                    }
                }

                this.TableSYSENVMEDIACOMPONENT = resDataSet.Tables["SYSENVMEDIACOMPONENT"];

                // The whole CONF table is handed to the environment. It can be null here when the
                // reply had no CONF table.
                Big2WinEnvironment.SetLoginClientInfoByTable(tableCONF, "KEY", "VALUE");
            }
        }

        /// <summary>
        /// Uses the table that Init kept, so CheckComponent has to follow Init. When the handshake
        /// reply had no component table, null is passed on.
        /// </summary>
        public override void CheckComponent()
        {
            Big2WinSysComponentManager.Init(this.TableSYSENVMEDIACOMPONENT);
        }

        /// <summary>
        /// Wraps the request into a stream with SetRequestDocument, posts it, and unwraps the reply
        /// with GetResponseDocument. The environment is updated only when IsOK accepts the reply,
        /// but the reply is returned either way, so the caller sees a rejected login.
        /// </summary>
        public override Big2Document Login(Big2Document reqDoc)
        {
            Big2Document resDoc = null;
            using (MemoryStream reqMS = new MemoryStream())
            {
                Big2WinSecurity.SetRequestDocument(reqMS, reqDoc);
                byte[] reqData = reqMS.ToArray();
                reqData = this.GetHttpRequest("FenlaVan/Login", reqData);
                using (MemoryStream resMS = new MemoryStream(reqData))
                {
                    resDoc = Big2WinSecurity.GetResponseDocument(resMS);
                }
            }
            if (Big2Utility.IsOK(resDoc))
            {
                Big2WinEnvironment.Login(resDoc);
            }

            // One keep-alive thread per transport, however often it logs in again.
            if (TouchThread == null)
            {
                // The thread is a background thread, so it does not keep the process alive once
                // the foreground threads end.
                TouchThread = new Thread(new ThreadStart(Touch));
                TouchThread.IsBackground = true;

                TouchThread.Start();
            }
       
            return resDoc;
        }

        /// <summary>
        /// Polls once a second and sends only while IsSessionAutoDelay is set and the last request
        /// is more than 180 seconds old. Example: with the last request at time t, a ClientTime of
        /// t+181 s sends a touch, while t+180 s does not, because the comparison is strict.
        /// </summary>
        private void Touch()
        {
            // Ends once a re-initialization has put a new transport in this one's place.
            while (Big2WinEnvironment.MCI == this)
            {
                if (Big2WinEnvironment.IsSessionAutoDelay
                    && Big2WinEnvironment.LastRequestDateTime.AddSeconds(180) < Big2WinEnvironment.ClientTime)
                {
                    try
                    {
                        // Builds a minimal transaction with JobId "Sys" and TxId "System.Touch".
                        // It is sent directly rather than through RequestDocument, so it takes no
                        // Seqno, shows no processing message and has no file check.
                        Big2Document big2Doc = new Big2Document();
                        Big2Tx big2Tx = new Big2Tx(big2Doc, "0");
                        big2Tx.Control = new Big2TxControl(big2Doc);
                        big2Tx.Control.JobId = "Sys";
                        big2Tx.Control.TxId = "System.Touch";
                        big2Tx.Control.TxName = "Touch";

                        big2Doc = Big2WinUtility.MakeSimpleDocument(big2Tx, EnumBig2ProcType.None);

                        // The timestamp is updated before sending, so the next touch waits another
                        // 180 seconds whether or not this one succeeds.
                        Big2WinEnvironment.LastRequestDateTime = Big2WinEnvironment.ClientTime;

                        using (MemoryStream reqMS = new MemoryStream())
                        {
                            string tempKey = null;
                            if (Big2WinEnvironment.IsTrace)
                            {
                                big2Doc.Header.IsTrace = true;
                                tempKey = big2Doc.TraceStart("Client", Big2WinEnvironment.ClientTime);
                            }

                            Big2WinSecurity.SetRequestDocument(reqMS, big2Doc);
                            byte[] reqData = reqMS.ToArray();
                            reqData = this.GetHttpRequest("FenlaVan/RequestDocument", reqData);

                            using (MemoryStream resMS = new MemoryStream(reqData))
                            {
                                // The reply is unwrapped and traced when tracing is on, but
                                // otherwise discarded.
                                big2Doc = Big2WinSecurity.GetResponseDocument(resMS);
                                if (Big2WinEnvironment.IsTrace)
                                {
                                    big2Doc.TraceEnd(tempKey, Big2WinEnvironment.ClientTime);
                                    Big2WinEnvironment.DebugTrace(big2Doc);
                                }
                            }
                        }
                    }
                    catch
                    {
                        // Any failure leads to ReInitAndLogin, and errors from that call are
                        // swallowed so the loop keeps running. If a new transport takes this one's
                        // place, the loop condition ends the thread.
                        try
                        {
                            Big2WinEnvironment.ReInitAndLogin();
                        }
                        catch { }
                    }
                }

                // One-second poll interval, so a touch goes out at most about one second after the
                // 180-second threshold passes.
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Stamps the header, checks and uploads any referenced local files, posts the wrapped
        /// document and returns the unwrapped reply. Processed runs in the finally block, so the
        /// processing indicator is cleared even when a step throws.
        /// </summary>
        public override Big2Document RequestDocument(Big2Document big2Doc)
        {
            Big2WinEnvironment.Processing("Server Processing ...");

            try
            {
                // The counter is incremented before anything is sent, so the first request carries
                // 1, and a request that fails later still uses up its number.
                Seqno++;

                big2Doc.Header.Seqno = Seqno;
                big2Doc.Header.TxDateTime = Big2WinEnvironment.ClientTime;
                if (big2Doc.Body != null)
                {
                    // Every path returned by CheckFileType must exist before any upload starts, so
                    // one missing file throws Sys-NotFoundFile and nothing is sent.
                    List<string> listFileType = big2Doc.CheckFileType();
                    if (listFileType != null && listFileType.Count > 0)
                    {
                        foreach (string path in listFileType)
                        {
                            if (!File.Exists(path)) throw new Big2Exception("Sys-NotFoundFile", path, "Not Found File");
                        }

                        // Files are uploaded only for the Source and All process types. Each one
                        // goes with style "Temp", encoded, and tagged with the header's UploadGuid
                        // as FileGroupId and its local path as FilePath.
                        if (big2Doc.Header.ProcType == EnumBig2ProcType.Source || big2Doc.Header.ProcType == EnumBig2ProcType.All)
                        {
                            foreach (string path in listFileType)
                            {
                                Dictionary<string, string> dicKeys = new Dictionary<string, string>();
                                dicKeys.Add("FileGroupId", big2Doc.Header.UploadGuid);
                                dicKeys.Add("FilePath", path);
                                // Upload runs its own Processing/Processed pair, nested inside
                                // this method's pair.
                                this.Upload("Temp", true, dicKeys, path);
                            }
                        }
                    }
                }

                // Recording the time here keeps the Touch thread from sending keep-alives while
                // regular requests are flowing.
                Big2WinEnvironment.LastRequestDateTime = Big2WinEnvironment.ClientTime;
                using (MemoryStream reqMS = new MemoryStream())
                {
                    string tempKey = null;
                    // The trace flag is set before wrapping so it travels with the request. The
                    // key from TraceStart is matched to TraceEnd on the reply.
                    if (Big2WinEnvironment.IsTrace)
                    {
                        big2Doc.Header.IsTrace = true;
                        tempKey = big2Doc.TraceStart("Client", Big2WinEnvironment.ClientTime);
                    }

                    Big2WinSecurity.SetRequestDocument(reqMS, big2Doc);
                    byte[] reqData = reqMS.ToArray();
                    reqData = this.GetHttpRequest("FenlaVan/RequestDocument", reqData);

                    using (MemoryStream resMS = new MemoryStream(reqData))
                    {
                        big2Doc = Big2WinSecurity.GetResponseDocument(resMS);
                        if (Big2WinEnvironment.IsTrace)
                        {
                            big2Doc.TraceEnd(tempKey, Big2WinEnvironment.ClientTime);
                            Big2WinEnvironment.DebugTrace(big2Doc);
                        }
                        return big2Doc;
                    }
                }
            }
            finally
            {
                Big2WinEnvironment.Processed();
            }
        }

        public override IAsyncResult BeginRequest(Big2Document big2Doc)
        {
            return null;
        }

        public override Big2Document EndRequest(IAsyncResult ar)
        {
            return null;
        }
        /// <summary>
        /// Joins the key-value pairs as "k=v;" and URL-encodes them into KeyValue. Example: {A:1,
        /// B:2} gives "A=1;B=2;", which is sent as "A%3d1%3bB%3d2%3b". downloadStyle itself is not
        /// encoded.
        /// </summary>
        public override byte[] DownloadDirect(string downloadStyle, bool isUseEncode, Dictionary<string, string> keyValues)
        {
            Big2WinEnvironment.Processing("Downloding ...");

            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    StringBuilder sb = new StringBuilder();
                    if (keyValues != null)
                    {
                        foreach (KeyValuePair<string, string> item in keyValues)
                        {
                            sb.Append(item.Key + "=" + item.Value + ";");
                        }
                    }

                    // There is no content, so this goes out as a GET. An empty body comes back as
                    // null, which the next line returns to the caller.
                    byte[] temp = this.GetHttpRequest("FenlaVan/Download?DownloadStyle=" + downloadStyle + "&KeyValue=" + HttpUtility.UrlEncode(sb.ToString()));

                    if (temp == null) return null;
                    using (MemoryStream sms = new MemoryStream(temp))
                    {
                        using (MemoryStream rms = new MemoryStream())
                        {
                            // Decode or Decompress is chosen by isUseEncode, matching the
                            // Encode/Compress choice that Upload makes for the same flag.
                            if (isUseEncode)
                            {
                                Big2WinSecurity.Decode(sms, rms);
                            }
                            else
                            {
                                Big2WinSecurity.Decompress(sms, rms);
                            }

                            return rms.ToArray();
                        }
                    }
                }
            }
            finally
            {
                Big2WinEnvironment.Processed();
            }
        }

        public override IAsyncResult BeginDownloadDirect(string downloadStyle, bool isUseEncode, Dictionary<string, string> keyValues)
        {
            return null;
        }

        public override byte[] EndDownloadDirect(IAsyncResult ar)
        {
            return null;
        }

        /// <summary>
        /// Same request and decoding as DownloadDirect, but the result is written to path, and the
        /// target directory is created when it does not exist.
        /// </summary>
        public override void Download(string downloadStyle, bool isUseEncode, Dictionary<string, string> keyValues, string path)
        {
            Big2WinEnvironment.Processing("Downloding ...");

            try
            {
                StringBuilder sb = new StringBuilder();
                if (keyValues != null)
                {
                    foreach (KeyValuePair<string, string> item in keyValues)
                    {
                        sb.Append(item.Key + "=" + item.Value + ";");
                    }
                }

                byte[] temp = this.GetHttpRequest("FenlaVan/Download?DownloadStyle=" + downloadStyle + "&KeyValue=" + HttpUtility.UrlEncode(sb.ToString()));
                if (temp == null) return;
                using (MemoryStream sms = new MemoryStream(temp))
                {
                    using (MemoryStream rms = new MemoryStream())
                    {
                        if (isUseEncode)
                        {
                            Big2WinSecurity.Decode(sms, rms);
                        }
                        else
                        {
                            Big2WinSecurity.Decompress(sms, rms);
                        }

                        if (!Directory.Exists(Path.GetDirectoryName(path))) Directory.CreateDirectory(Path.GetDirectoryName(path));
                        using (MemoryStream wms = new MemoryStream(rms.ToArray()))
                        {
                            // A file is created or overwritten only when the decoded result has
                            // bytes. An empty result leaves any existing file untouched.
                            if (wms.Length > 0)
                            {
                                using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
                                {
                                    // Copies the decoded bytes to the file in 1000-byte chunks
                                    // until Read returns 0.
                                    byte[] buff = new byte[1000];
                                    while (true)
                                    {
                                        int len = wms.Read(buff, 0, buff.Length);
                                        if (len > 0)
                                        {
                                            fs.Write(buff, 0, len);
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                Big2WinEnvironment.Processed();
            }
        }

        public override IAsyncResult BeginDownload(string downloadStyle, bool isUseEncode, Dictionary<string, string> keyValues, string path)
        {
            return null;
        }

        public override void EndDownload(IAsyncResult ar)
        {
        }

        /// <summary>
        /// Does not go through GetHttpRequest: it targets upgradeUrl instead of SiteUrl, calls
        /// FenlaVanDownload.aspx, sets no cookie container or timeout, and has no re-login on
        /// failure. The body is decompressed as gzip directly rather than through Big2WinSecurity.
        /// </summary>
        public override byte[] DownloadForUpgrade(string upgradeUrl, Dictionary<string, string> keyValues)
        {
            Big2WinEnvironment.Processing("Downloding For Upgrading ...");

            try
            {
                StringBuilder sb = new StringBuilder();
                if (keyValues != null)
                {
                    foreach (KeyValuePair<string, string> item in keyValues)
                    {
                        sb.Append(item.Key + "=" + item.Value + ";");
                    }
                }
                // IsOldFormatYn=N is always appended after the caller's pairs, so it reaches the
                // server even when keyValues is null.
                sb.Append("IsOldFormatYn=N;");

                HttpWebRequest req;
                req = WebRequest.Create("http://" + upgradeUrl + "/FenlaVanDownload.aspx?DownloadStyle=Upgrade&KeyValue=" + HttpUtility.UrlEncode(sb.ToString())) as HttpWebRequest;
                req.Method = "Get";

                HttpWebResponse rsp = null;

                try
                {
                    if(Big2WinEnvironment.IsDebug) Big2WinEnvironment.DebugPrintWithTime("Upgrade Url [" + upgradeUrl + "]");
                    rsp = req.GetResponse() as HttpWebResponse;
                    if (Big2WinEnvironment.IsDebug) Big2WinEnvironment.DebugPrintWithTime("Document Response [ " + rsp.ContentLength + " ]");

                    // GetResponse throws WebException for error statuses, so this check catches
                    // other non-200 replies that still succeed, such as 204.
                    if (rsp.StatusCode != HttpStatusCode.OK)
                    {
                        throw new Big2Exception("Sys-HttpStatusNotOK");
                    }

                    // Only an explicit zero length returns null. An unknown length of -1 is still
                    // read.
                    if (rsp.ContentLength == 0) return null;

                    byte[] buff = new byte[1000];
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (System.IO.Compression.GZipStream srs = new System.IO.Compression.GZipStream(rsp.GetResponseStream(), System.IO.Compression.CompressionMode.Decompress))
                        {
                            buff = new byte[1000];
                            while (true)
                            {
                                int len = srs.Read(buff, 0, buff.Length);
                                if (len > 0)
                                {
                                    ms.Write(buff, 0, len);
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }

                        // A body that decompresses to nothing is treated as an error here, unlike
                        // GetHttpRequest, which returns null in that case.
                        if (ms.ToArray().Length < 1) throw new Big2Exception("Sys-UpgradeResponse");

                        return ms.ToArray();
                    }

                }
                catch (Exception ex)
                {
                    throw ex;
                }

                finally
                {
                    // The response is closed on every path, including the early null return and
                    // exceptions.
                    if (rsp != null) rsp.Close();
                }
            }
            finally
            {
                Big2WinEnvironment.Processed();
            }
        }

        /// <summary>
        /// Reads the whole file, encodes or compresses it into memory, then posts it with the style
        /// and key-value query. The server's reply is ignored. A missing file throws before any
        /// request is made.
        /// </summary>
        public override void Upload(string uploadStyle, bool isUseEncode, Dictionary<string, string> keyValues, string path)
        {
            Big2WinEnvironment.Processing("Uploading ...");

            try
            {
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        if (isUseEncode)
                        {
                            Big2WinSecurity.Encode(fs, ms);
                        }
                        else
                        {
                            Big2WinSecurity.Compress(fs, ms);
                        }

                        StringBuilder sb = new StringBuilder();
                        if (keyValues != null)
                        {
                            foreach (KeyValuePair<string, string> item in keyValues)
                            {
                                sb.Append(item.Key + "=" + item.Value + ";");
                            }                            
                        }

                        // The whole transformed file is sent as one body. Since content is
                        // non-null, GetHttpRequest uses POST.
                        byte[] temp = ms.ToArray();
                        this.GetHttpRequest("FenlaVan/Upload?UploadStyle=" + uploadStyle + "&KeyValue=" + HttpUtility.UrlEncode(sb.ToString()), temp);

                    }
                }
            }
            finally
            {
                Big2WinEnvironment.Processed();
            }
        }

        public override IAsyncResult BeginUpload(string uploadStyle, bool isUseEncode, Dictionary<string, string> keyValues, string path)
        {
            return null;
        }

        public override void EndUpload(IAsyncResult ar)
        {
        }

        public override void Close()
        {
        }

        #region INTERNAL
        /// <summary>
        /// Uses the environment's SiteUrl with no body, so the request is a GET.
        /// </summary>
        internal byte[] GetHttpRequest(string url)
        {
            return this.GetHttpRequest(Big2WinEnvironment.SiteUrl, url, null);
        }

        /// <summary>
        /// Uses the environment's SiteUrl. A non-null content makes the request a POST.
        /// </summary>
        internal byte[] GetHttpRequest(string url, byte[] content)
        {
            return this.GetHttpRequest(Big2WinEnvironment.SiteUrl, url, content);
        }


        internal byte[] GetHttpRequest(string site, string url, byte[] content)
        {
            HttpWebRequest req = WebRequest.Create("http://" + site + url) as HttpWebRequest;
            req.Method = "Get";
            req.CookieContainer = this.CookieContainer;
            req.Timeout = 180 * 1000;
            HttpWebResponse rsp = null;

            try
            {
                int iSize = 0;
                // Content switches the request to POST with content type "Plain/Text". The body is
                // copied in 1000-byte chunks, and iSize counts the bytes only for the debug line.
                if (content != null)
                {
                    req.Method = "Post";
                    req.ContentType = "Plain/Text";

                    using (MemoryStream sr = new MemoryStream(content))
                    {
                        using (Stream sw = req.GetRequestStream())
                        {
                            byte[] reqBuff = new byte[1000];
                            while (true)
                            {
                                int temp = sr.Read(reqBuff, 0, reqBuff.Length);
                                if (temp > 0)
                                {
                                    iSize += temp;
                                    sw.Write(reqBuff, 0, temp);
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
                if (Big2WinEnvironment.IsDebug) Big2WinEnvironment.DebugPrintWithTime("URL [" + site + url + "]" + Environment.NewLine + "    Document Request [ " + iSize.ToString() + " ]");

                rsp = req.GetResponse() as HttpWebResponse;
                if (Big2WinEnvironment.IsDebug) Big2WinEnvironment.DebugPrintWithTime("Document Response [ " + rsp.ContentLength + " ]");

                // Any non-200 status becomes Sys-HttpStatusNotOK, which the catch below turns into
                // a re-login exception like any other failure.
                if (rsp.StatusCode != HttpStatusCode.OK)
                {
                    throw new Big2Exception("Sys-HttpStatusNotOK");
                }

                // A zero-length header, or a body that reads as empty, yields null. Callers get
                // null, never an empty array, for an empty reply.
                if (rsp.ContentLength == 0) return null;


                byte[] buff = new byte[1000];
                using (MemoryStream ms = new MemoryStream())
                {
                    using (Stream srs = rsp.GetResponseStream())
                    {
                        while (true)
                        {
                            int len = srs.Read(buff, 0, buff.Length);
                            if (len > 0)
                            {
                                ms.Write(buff, 0, len);
                            }
                            else
                            {
                                break;
                            }
                        }

                        if (ms.ToArray().Length < 1) return null;

                        return ms.ToArray();
                    }
                }
            }
            catch
            {
                // Every exception, including the status error above, is replaced. On the first
                // failure the flag is set, ReInitAndLogin runs, and Sys-ReStart is thrown. On the
                // next failure the flag is cleared and Sys-ReLogin is thrown. The original
                // exception is not passed on.
                if (!_IsRetryLogin)
                {
                    _IsRetryLogin = true;
                    Big2WinEnvironment.ReInitAndLogin();
                    throw new Big2Exception("Sys-ReStart");
                }
                else
                {
                    _IsRetryLogin = false;
                    throw new Big2Exception("Sys-ReLogin");
                }
            }
            finally
            {
                // The response is closed whether the call returned, returned null or threw.
                if (rsp != null) rsp.Close();
            }
        }

        /// <summary>
        /// Same as Upload, but the source is the first len bytes of buff instead of a file. The
        /// MemoryStream constructor throws when len exceeds the buffer's length.
        /// </summary>
        public override void UploadFile(string uploadStyle, bool isUseEncode, Dictionary<string, string> keyValues, byte[] buff, int len)
        {
            Big2WinEnvironment.Processing("Uploading ...");

            try
            {
                using (MemoryStream fs = new MemoryStream(buff, 0, len))
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        if (isUseEncode)
                        {
                            Big2WinSecurity.Encode(fs, ms);
                        }
                        else
                        {
                            Big2WinSecurity.Compress(fs, ms);
                        }

                        StringBuilder sb = new StringBuilder();
                        if (keyValues != null)
                        {
                            foreach (KeyValuePair<string, string> item in keyValues)
                            {
                                sb.Append(item.Key + "=" + item.Value + ";");
                            }
                        }

                        // Posts the encoded or compressed bytes with the style and key-value
                        // query. The reply is ignored.
                        this.GetHttpRequest("FenlaVan/Upload?UploadStyle=" + uploadStyle + "&KeyValue=" + HttpUtility.UrlEncode(sb.ToString()), ms.ToArray());
                    }
                }
            }
            finally
            {
                Big2WinEnvironment.Processed();
            }
        }

        /// <summary>
        /// Same request and decoding as DownloadDirect: the pairs are joined as "k=v;" and
        /// URL-encoded, an empty reply returns null, and otherwise the bytes are decoded or
        /// decompressed according to isUseEncode.
        /// </summary>
        public override byte[] DownloadFile(string downloadStyle, bool isUseEncode, Dictionary<string, string> keyValues)
        {
            Big2WinEnvironment.Processing("Downloding ...");

            try
            {
                StringBuilder sb = new StringBuilder();
                if (keyValues != null)
                {
                    foreach (KeyValuePair<string, string> item in keyValues)
                    {
                        sb.Append(item.Key + "=" + item.Value + ";");
                    }
                }

                byte[] temp = this.GetHttpRequest("FenlaVan/Download?DownloadStyle=" + downloadStyle + "&KeyValue=" + HttpUtility.UrlEncode(sb.ToString()));

                if (temp == null) return null;
                using (MemoryStream sms = new MemoryStream(temp))
                {
                    using (MemoryStream rms = new MemoryStream())
                    {
                        if (isUseEncode)
                        {
                            Big2WinSecurity.Decode(sms, rms);
                        }
                        else
                        {
                            Big2WinSecurity.Decompress(sms, rms);
                        }

                        return rms.ToArray();
                    }
                }
            }
            finally
            {
                Big2WinEnvironment.Processed();
            }
        }

        #endregion
    }
}
