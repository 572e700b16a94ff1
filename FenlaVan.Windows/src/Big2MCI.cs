using System;
using System.Collections.Generic;
using FenlaVan.Core.Document;

namespace FenlaVan.Windows
{
    /// <summary>
    /// The transport between the client and the server (MCI): key exchange, login, documents and files.
    /// Big2MCIHttp goes over HTTP, Big2MCIDirect calls the server's channel in the same process.
    /// </summary>
    public abstract class Big2MCI
    {
        /// <summary>
        /// The login style the server gives in its key handshake (CONF key "LoginStyleClient").
        /// </summary>
        public string LoginStyleName { get; protected set; }

        public abstract void Init();
        public abstract void CheckComponent();
        public abstract Big2Document Login(Big2Document reqDoc);
        public abstract Big2Document RequestDocument(Big2Document big2Doc);
        public abstract IAsyncResult BeginRequest(Big2Document big2Doc);
        public abstract Big2Document EndRequest(IAsyncResult ar);
        public abstract byte[] DownloadDirect(string downloadStyle, bool isUseEncode, Dictionary<string, string> keyValues);
        public abstract IAsyncResult BeginDownloadDirect(string downloadStyle, bool isUseEncode, Dictionary<string, string> keyValues);
        public abstract byte[] EndDownloadDirect(IAsyncResult ar);
        public abstract void Download(string downloadStyle, bool isUseEncode, Dictionary<string, string> keyValues, string path);
        public abstract IAsyncResult BeginDownload(string downloadStyle, bool isUseEncode, Dictionary<string, string> keyValues, string path);
        public abstract void EndDownload(IAsyncResult ar);
        public abstract byte[] DownloadForUpgrade(string upgradeUrl, Dictionary<string, string> keyValues);
        public abstract void Upload(string uploadStyle, bool isUseEncode, Dictionary<string, string> keyValues, string path);
        public abstract IAsyncResult BeginUpload(string uploadStyle, bool isUseEncode, Dictionary<string, string> keyValues, string path);
        public abstract void EndUpload(IAsyncResult ar);
        public abstract void Close();
        public abstract void UploadFile(string uploadStyle, bool isUseEncode, Dictionary<string, string> keyValues, byte[] buff, int len);
        public abstract byte[] DownloadFile(string downloadStyle, bool isUseEncode, Dictionary<string, string> keyValues);
    }
}
