/*
 * Runs a client session against Big2Channel, using in-memory streams at every step. Init runs from
 * the constructor: it performs the key exchange between Big2WinSecurity and Big2Channel, creates
 * the session dictionary that every later channel call receives, and reads start-up configuration
 * from the handshake reply. Document requests are encoded by Big2WinSecurity, sent through
 * Big2Channel and decoded back, each stamped with an increasing sequence number. Downloads are
 * decoded or decompressed after transfer, and uploads are encoded or compressed before it. Close
 * resets the counter and sets the session dictionary to null, and Init rebuilds both.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Sockets;
using System.Text;

using FenlaVan.Channel;
using FenlaVan.Core;
using FenlaVan.Core.Document;
using FenlaVan.Core.Job.Tx;
using FenlaVan.Windows;

using System.Xml.Serialization;

namespace FenlaVan.Windows
{
    public class Big2MCIDirect : Big2MCI
    {
        /// <summary>
        /// Per-session request counter. RequestDocument increments it before stamping, so the first
        /// request after Init carries 1; Init and Close reset it to 0.
        /// </summary>
        private int _Seqno = 0;

        /// <summary>
        /// The same dictionary instance is passed to SetKeyHandshake and then to every request,
        /// upload and download made through Big2Channel by this class.
        /// </summary>
        private Dictionary<string, object> _SessionItems = null;

        public Big2MCIDirect()
        {
            Init();
        }

        public int Seqno
        {
            get { return _Seqno; }
            private set { _Seqno = value; }
        }

        private Dictionary<string, object> SessionItems
        {
            get { return _SessionItems; }
        }

        /// <summary>
        /// Media component table taken from the handshake reply by Init and handed to the component
        /// manager by CheckComponent. It stays null if the reply carried no such table or could not
        /// be turned into a DataSet.
        /// </summary>
        private DataTable TableSYSENVMEDIACOMPONENT { get; set; }



        /// <summary>
        /// The steps run in sequence. The channel's asymmetric algorithm data is written into a
        /// stream and passed to Big2WinSecurity, which then supplies the encrypted symmetric key
        /// sent in the "Win" handshake. The handshake reply is JSON that is parsed into a DataSet
        /// of configuration tables.
        /// </summary>
        public override void Init()
        {
            _Seqno = 0;
            // A fresh dictionary replaces any previous one, so the handshake starts from empty
            // session state.
            _SessionItems = new Dictionary<string, object>();
            using (MemoryStream stm = new MemoryStream())
            {
                Big2Channel.GetAsymmetricAlgorithm(stm);
                Big2WinSecurity.SetBig2KeyExchangeAlgorithm(stm.ToArray());
            }

            byte[] bufEncSymmKey = Big2WinSecurity.GetEncryptedSymmetricAlgorithm();

            DataSet ds = null;

            using (MemoryStream stm = new MemoryStream())
            {
                using (MemoryStream stmInKey = new MemoryStream(bufEncSymmKey))
                {
                    Big2Channel.SetKeyHandshake("Win", stmInKey, stm, SessionItems);
                }

                // Writing left the reply stream at its end, so it is rewound here and the JSON
                // parser reads from the first byte.
                stm.Seek(0, SeekOrigin.Begin);

                ds = Big2Utility.MakeDataSetFromJson(stm);

            }

            // 초기 정보 Setting ...

            if (ds != null)
            {
                // CONF holds KEY/VALUE rows. Only LoginStyleClient is applied in the loop; the
                // whole table is then passed on to the environment below.
                DataTable table = ds.Tables["CONF"];
                if (table != null)
                {
                    foreach (DataRow row in table.Rows)
                    {
                        string key = row["KEY"].ToString();
                        string value = row["VALUE"].ToString();

                        if (key == "LoginStyleClient")
                        {
                            LoginStyleName = value;
                        }
                    }
                }

                TableSYSENVMEDIACOMPONENT = ds.Tables["SYSENVMEDIACOMPONENT"];

                // This call also runs when CONF is missing, and table is then null.
                Big2WinEnvironment.SetLoginClientInfoByTable(table, "KEY", "VALUE");
            }
        }

        public override void CheckComponent()
        {
            // Uses the table captured by Init, so it receives null if the handshake reply had no
            // SYSENVMEDIACOMPONENT table.
            Windows.Manager.Big2WinSysComponentManager.Init(TableSYSENVMEDIACOMPONENT);
        }

        /// <summary>
        /// Performs the same encode, send and decode round trip as RequestDocument, but it adds no
        /// sequence number, timestamp, file check or trace. The environment's login state is
        /// updated only when Big2Utility.IsOK accepts the response.
        /// </summary>
        public override Big2Document Login(Big2Document reqDoc)
        {
            Big2Document resDoc = null;

            using (MemoryStream inStream = new MemoryStream())
            {
                Big2WinSecurity.SetRequestDocument(inStream, reqDoc);

                // The encoded request is copied to an array and reopened as a new read stream, so
                // the channel reads it from position 0 rather than from where the writer stopped.
                byte[] inBuffer = inStream.ToArray();

                using (MemoryStream inStreamX = new MemoryStream(inBuffer))
                {
                    using (MemoryStream outStreamX = new MemoryStream())
                    {
                        Big2Channel.RequestDocument(inStreamX, outStreamX, SessionItems);
                        inBuffer = outStreamX.ToArray();

                        using (MemoryStream inStreamY = new MemoryStream(inBuffer))
                        {
                            resDoc = Big2WinSecurity.GetResponseDocument(inStreamY);
                        }
                    }
                }
            }

            if (Big2Utility.IsOK(resDoc))
            {
                Big2WinEnvironment.Login(resDoc);
            }

            return resDoc;
        }

        /// <summary>
        /// Stamps the header, uploads any attached files, then makes the round trip. For example,
        /// the third call on a session sets Header.Seqno to 3. The returned document is the one
        /// decoded from the reply, not the argument.
        /// </summary>
        public override Big2Document RequestDocument(Big2Document big2Doc)
        {
            // The counter advances before the file check, so a request that throws on a missing
            // file still uses up a sequence number.
            Seqno++;
            big2Doc.Header.Seqno = this.Seqno;
            big2Doc.Header.TxDateTime = Big2WinEnvironment.ClientTime;
            if (big2Doc.Body != null)
            {
                // 파일 타입의 Big2Document 이다 ...
                List<string> lstFilePath = big2Doc.CheckFileType();
                // Every listed path is checked before any upload begins. One missing file aborts
                // the request with Sys-NotFoundFile before anything is sent.
                if (lstFilePath != null && lstFilePath.Count > 0)
                {
                    // 파일 존재 체크 ...
                    foreach (string path in lstFilePath)
                    {
                        if (!File.Exists(path))
                            throw new Big2Exception("Sys-NotFoundFile", path, "Not Found File");
                    }

                    // Files are uploaded only for the two upload procedure types. Each one goes to
                    // the Temp style with encoding on, tagged with the header's UploadGuid as
                    // FileGroupId and with its own path as FilePath.
                    if (big2Doc.Header.ProcType == EnumBig2ProcType.UploadFile || big2Doc.Header.ProcType == EnumBig2ProcType.UploadFilePrimary)
                    {
                        // 파일 업로드 ...
                        foreach (string path in lstFilePath)
                        {
                            var keyValues = new Dictionary<string, string>();
                            keyValues.Add("FileGroupId", big2Doc.Header.UploadGuid);
                            keyValues.Add("FilePath", path);
                            Upload("Temp", true, keyValues, path);
                        }
                    }
                }
            }

            // Recorded before sending, so it reflects the attempt even if the channel call throws.
            Big2WinEnvironment.LastRequestDateTime = Big2WinEnvironment.ClientTime;
            using (MemoryStream inStream = new MemoryStream())
            {
                string TraceSeq = null;
                // With tracing on, the outgoing header is flagged and a trace entry is opened. Its
                // id is later closed on the decoded response.
                if (Big2WinEnvironment.IsTrace)
                {
                    big2Doc.Header.IsTrace = true;
                    TraceSeq = big2Doc.TraceStart("Client", Big2WinEnvironment.ClientTime);
                }
                Big2WinSecurity.SetRequestDocument(inStream, big2Doc);

                using (MemoryStream inStreamX = new MemoryStream(inStream.ToArray()))
                {
                    using (MemoryStream outStreamX = new MemoryStream())
                    {
                        Big2Channel.RequestDocument(inStreamX, outStreamX, SessionItems);
                        using (MemoryStream inStreamY = new MemoryStream(outStreamX.ToArray()))
                        {
                            big2Doc = Big2WinSecurity.GetResponseDocument(inStreamY);
                            
                            // TraceEnd is called on the decoded response document, using the id
                            // returned by TraceStart on the request.
                            if (Big2WinEnvironment.IsTrace)
                            {
                                big2Doc.TraceEnd(TraceSeq, Big2WinEnvironment.ClientTime);
                                Big2WinEnvironment.DebugTrace(big2Doc);
                            }

                            return big2Doc;
                        }
                    }
                }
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
        /// Downloads into memory, then reverses the transfer encoding: Decode when isUseEncode is
        /// true, otherwise Decompress. Returns the resulting bytes. DownloadFile follows exactly
        /// the same steps.
        /// </summary>
        public override byte[] DownloadDirect(string downloadStyle, bool isUseEncode, Dictionary<string, string> keyValues)
        {
            using (MemoryStream outStreamX = new MemoryStream())
            {
                Big2Channel.Download(downloadStyle, keyValues, outStreamX, SessionItems);
                using (MemoryStream inStreamX = new MemoryStream(outStreamX.ToArray()))
                {
                    using (MemoryStream outStreamY = new MemoryStream())
                    {
                        if (isUseEncode)
                            Big2WinSecurity.Decode(inStreamX, outStreamY);
                        else
                            Big2WinSecurity.Decompress(inStreamX, outStreamY);

                        return outStreamY.ToArray();
                    }
                }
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
        /// Uses the same transfer and decoding as DownloadDirect, then writes the bytes to path,
        /// creating the parent directory if needed.
        /// </summary>
        public override void Download(string downloadStyle, bool isUseEncode, Dictionary<string, string> keyValues, string path)
        {
            using (MemoryStream outStreamX = new MemoryStream())
            {
                Big2Channel.Download(downloadStyle, keyValues, outStreamX, SessionItems);
                using (MemoryStream inStreamX = new MemoryStream(outStreamX.ToArray()))
                {
                    using (MemoryStream outStreamY = new MemoryStream())
                    {
                        if (isUseEncode)
                            Big2WinSecurity.Decode(inStreamX, outStreamY);
                        else
                            Big2WinSecurity.Decompress(inStreamX, outStreamY);

                        // 특정 경로 ...
                        if (!Directory.Exists(Path.GetDirectoryName(path)))
                            Directory.CreateDirectory(Path.GetDirectoryName(path));

                        using (MemoryStream inStreamY = new MemoryStream(outStreamY.ToArray()))
                        {
                            // An empty result writes no file, so any existing file at path is left
                            // as it was. Otherwise FileMode.Create replaces the file's contents.
                            if (inStreamY.Length > 0)
                            {
                                using (FileStream fstm = new FileStream(path, FileMode.Create, FileAccess.Write))
                                {
                                    // Copies in 1000-byte chunks until Read returns 0.
                                    byte[] buff = new byte[1000];
                                    while (true)
                                    {
                                        int fLen = inStreamY.Read(buff, 0, buff.Length);
                                        if (fLen <= 0)
                                            break;

                                        fstm.Write(buff, 0, fLen);
                                    }
                                }
                            }
                        }

                    }
                }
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
        /// Uses the fixed Upgrade download style. The reply is read as raw GZip and inflated here,
        /// not through Big2WinSecurity.
        /// </summary>
        public override byte[] DownloadForUpgrade(string upgradeUrl, Dictionary<string, string> keyValues)
        {
            using (MemoryStream outStreamX = new MemoryStream())
            {
                Big2Channel.Download("Upgrade", keyValues, outStreamX, SessionItems);
                using (MemoryStream inStreamX = new MemoryStream(outStreamX.ToArray()))
                {
                    // Upgrade 의 경우는 Encoding 을 수행하지 않는다 ...
                    byte[] buff = new byte[1000];
                    using (MemoryStream outStreamY = new MemoryStream())
                    {
                        using (GZipStream zStrm = new GZipStream(inStreamX, CompressionMode.Decompress))
                        {
                            buff = new byte[1000];
                            while (true)
                            {
                                int oLen = zStrm.Read(buff, 0, buff.Length);
                                if (oLen <= 0)
                                    break;

                                outStreamY.Write(buff, 0, oLen);
                            }
                        }

                        // An empty inflated result counts as a failed upgrade response and raises
                        // Sys-UpgradeResponse.
                        if (outStreamY.ToArray().Length < 1)
                            throw new Big2Exception("Sys-UpgradeResponse");

                        byte[] upgradeBuffer = outStreamY.ToArray();

                        return upgradeBuffer;

                    }
                }
            }
        }

        /// <summary>
        /// Reads the whole file at path, encodes or compresses it in memory, then sends the result
        /// under uploadStyle. The file is opened read-only, and FileStream throws if it does not
        /// exist.
        /// </summary>
        public override void Upload(string uploadStyle, bool isUseEncode, Dictionary<string, string> keyValues, string path)
        {
            using (FileStream inStreamX = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                using (MemoryStream outStreamX = new MemoryStream())
                {
                    if (isUseEncode)
                        Big2WinSecurity.Encode(inStreamX, outStreamX);
                    else
                        Big2WinSecurity.Compress(inStreamX, outStreamX);

                    using (MemoryStream inStreamY = new MemoryStream(outStreamX.ToArray()))
                    {
                        Big2Channel.Upload(uploadStyle, keyValues, inStreamY, SessionItems);
                    }
                }
            }
        }

        public override IAsyncResult BeginUpload(string uploadStyle, bool isUseEncode, Dictionary<string, string> keyValues, string path)
        {
            return null;
        }

        public override void EndUpload(IAsyncResult ar)
        {
        }

        /// <summary>
        /// Only the counter and the session dictionary are reset; Big2WinSecurity is not called
        /// here.
        /// </summary>
        public override void Close()
        {
            _Seqno = 0;
            _SessionItems = null;
        }


        /// <summary>
        /// Works like Upload, but takes the first len bytes of buff instead of a file. The
        /// MemoryStream constructor throws if len exceeds buff.Length.
        /// </summary>
        public override void UploadFile(string uploadStyle, bool isUseEncode, Dictionary<string, string> keyValues, byte[] buff, int len)
        {
            using (MemoryStream inStreamX = new MemoryStream(buff, 0, len))
            {
                using (MemoryStream outStreamX = new MemoryStream())
                {
                    if (isUseEncode)
                        Big2WinSecurity.Encode(inStreamX, outStreamX);
                    else
                        Big2WinSecurity.Compress(inStreamX, outStreamX);

                    using (MemoryStream inStreamY = new MemoryStream(outStreamX.ToArray()))
                    {
                        Big2Channel.Upload(uploadStyle, keyValues, inStreamY, SessionItems);
                    }
                }
            }
        }

        public override byte[] DownloadFile(string downloadStyle, bool isUseEncode, Dictionary<string, string> keyValues)
        {
            using (MemoryStream outStreamX = new MemoryStream())
            {
                Big2Channel.Download(downloadStyle, keyValues, outStreamX, SessionItems);
                using (MemoryStream inStreamX = new MemoryStream(outStreamX.ToArray()))
                {
                    using (MemoryStream outStreamY = new MemoryStream())
                    {
                        if (isUseEncode)
                            Big2WinSecurity.Decode(inStreamX, outStreamY);
                        else
                            Big2WinSecurity.Decompress(inStreamX, outStreamY);

                        return outStreamY.ToArray();
                    }
                }
            }
        }
    }
}
