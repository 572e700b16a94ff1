using System;
using System.Text;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Security.AccessControl;
using System.Security.Principal;
using FenlaVan.Core;
using FenlaVan.Core.Document;

namespace FenlaVan.Windows
{
    /// <summary>
    /// Big2Win에서 Document의 구간 암호화/압축과 대칭키/공개키 알고리즘을 위한 class
    /// </summary>
    public class Big2WinSecurity
    {
        #region Encrytion/Decryption using AES

        /// <summary>
        /// KeyExchange Algorithm for Symmetric Algorithm
        /// 
        /// Client에서 생성한 대칭형 알고리즘 키를 Server에서 받아갈 때 사용하는 공개키 알고리즘 객체이다
        /// </summary>
        private static AsymmetricAlgorithm KeyExchangeAlgorithm { get; set; }
        /// <summary>
        /// Client에 설정된 Symmetric Algorithm
        /// 
        /// Big2Win Client에서 사용하는 대칭형 암호화 알고리즘
        /// </summary>
        private static SymmetricAlgorithm WinSymmetricAlgorithm { get; set; }
        /// <summary>
        /// Big2Win에서 KeyExcahnge 알고리즘을 설정
        /// 
        /// MCI를 통해서 KeyExcahnge 알고리즘을 가지고 오면 해당 method를 호출해서 설정한다
        /// </summary>
        /// <param name="data">공개키 정보를 담은 문자열 bytes</param>
        public static void SetBig2KeyExchangeAlgorithm(byte[] data)
        {
            // The server public key arrives as UTF-8 RSA key XML.
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.FromXmlString(Encoding.UTF8.GetString(data));
            KeyExchangeAlgorithm = rsa;
        }
        /// <summary>
        /// KeyExcahnge를 이용한 암호화된 WinSymmetricAlgorithm의 key와 iv를 가지고 온다
        /// </summary>
        /// <returns>공개키 암호화된 대칭형 알고리즘의 key와 iv</returns>
        public static byte[] GetEncryptedSymmetricAlgorithm()
        {
            string body;
            // The AES key and IV are made once per process and then reused. Each later call only
            // encrypts the same key again.
            if(WinSymmetricAlgorithm == null)
            {
                WinSymmetricAlgorithm = System.Security.Cryptography.Aes.Create();
                WinSymmetricAlgorithm.GenerateKey();
                WinSymmetricAlgorithm.GenerateIV();
            }
            // Key and IV are joined as base64 text with "^|^". Base64 never contains '^' or '|',
            // so the server can split on it.
            body = Convert.ToBase64String(WinSymmetricAlgorithm.Key) + "^|^" + Convert.ToBase64String(WinSymmetricAlgorithm.IV);
            // false selects PKCS#1 v1.5 padding, and the server must decrypt with the same
            // padding. This throws if SetBig2KeyExchangeAlgorithm has not run yet.
            return ((RSACryptoServiceProvider)KeyExchangeAlgorithm).Encrypt(Encoding.UTF8.GetBytes(body), false);
        }
        /// <summary>
        /// 입력 스트림을 압축하고 암호화하여 출력 스트림으로 출력한다
        /// </summary>
        /// <param name="inStream">압축/암호화할 입력 스트림</param>
        /// <param name="outStream">압축/암호화된 출력 스트림</param>
        public static void Encode(Stream inStream, Stream outStream)
        {
            // Compression runs before encryption. zipStream must be disposed first so its last
            // block is written before the CryptoStream adds its final padding.
            using (CryptoStream crStream = new CryptoStream(outStream, WinSymmetricAlgorithm.CreateEncryptor(), CryptoStreamMode.Write))
            {
                using (GZipStream zipStream = new GZipStream(crStream, CompressionMode.Compress))
                {
                    byte[] buffer = new byte[1000];
                    while (true)
                    {
                        int bytesRead = inStream.Read(buffer, 0, buffer.Length);
                        if (bytesRead > 0)
                        {
                            zipStream.Write(buffer, 0, bytesRead);
                        }
                        else
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Stream으로 들어온 걸 복호화하여 출력
        /// </summary>
        /// <param name="inStream">암호화된 입력 스트림</param>
        /// <param name="outStream">복호화된 결과 스트림</param>
        public static void Decode(Stream inStream, Stream outStream)
        {
            // Must mirror Encode: decrypt first and then decompress, with the same key and IV.
            using (CryptoStream crStream = new CryptoStream(inStream, WinSymmetricAlgorithm.CreateDecryptor(), CryptoStreamMode.Read))
            {
                using (GZipStream zipStream = new GZipStream(crStream, CompressionMode.Decompress))
                {
                    byte[] buffer = new byte[1000];
                    while (true)
                    {
                        int bytesRead = zipStream.Read(buffer, 0, buffer.Length);
                        if (bytesRead > 0)
                        {
                            outStream.Write(buffer, 0, bytesRead);
                        }
                        else
                            break;
                    }
                }
            }
        }

        #endregion

        #region Compress/Decompress using GZip
        /// <summary>
        /// 입력스트림을 압축하여 출력 스트림으로 출력
        /// </summary>
        /// <param name="inStream">압축 처리할 입력 스트림</param>
        /// <param name="outStream">압축 처리된 결과 스트림 </param>
        public static void Compress(Stream inStream, Stream outStream)
        {
            // Disposing the GZipStream also closes outStream.
            using (GZipStream zipStream = new GZipStream(outStream, CompressionMode.Compress))
            {
                byte[] buffer = new byte[1000];
                while (true)
                {
                    int bytesRead = inStream.Read(buffer, 0, buffer.Length);
                    if (bytesRead > 0)
                    {
                        zipStream.Write(buffer, 0, bytesRead);
                    }
                    else
                        break;
                }
            }
        }
        /// <summary>
        /// Stream으로 들어온 걸 압축 해제
        /// </summary>
        /// <param name="inStream">압축된 입력 스트림</param>
        /// <param name="outStream">압축해제된 결과 스트림</param>
        public static void Decompress(Stream inStream, Stream outStream)
        {
            using (GZipStream zipStream = new GZipStream(inStream, CompressionMode.Decompress))
            {
                byte[] buffer = new byte[1000];
                while (true)
                {
                    int bytesRead = zipStream.Read(buffer, 0, buffer.Length);
                    if (bytesRead > 0)
                        outStream.Write(buffer, 0, bytesRead);
                    else
                        break;
                }
            }
        }
        #endregion

        /// <summary>
        /// 전송된 Response xml을 문서로 만들어준다
        /// 
        /// Server에서 전송된 Response를 복호화/압축해제하여 Big2 문서로 만들어 돌려준다
        /// </summary>
        /// <param name="inStream">Network Stream</param>
        /// <returns>Response된 Big2Document</returns>
        public static Big2Document GetResponseDocument(Stream inStream)
        {
            Big2Document doc = new Big2Document();
            // Needs GetEncryptedSymmetricAlgorithm to have run first, or WinSymmetricAlgorithm is
            // null.
            using (CryptoStream crStream = new CryptoStream(inStream, WinSymmetricAlgorithm.CreateDecryptor(), CryptoStreamMode.Read))
            {
                using (GZipStream zipStream = new GZipStream(crStream, CompressionMode.Decompress))
                {
                    doc.Load(zipStream);
                }
            }

            if (Big2WinEnvironment.IsDebug) Big2WinEnvironment.DebugDetailPrint(doc.ToXmlString()) ;
            return doc;
        }

        /// <summary>
        /// Request Document를 을 전송한다
        /// 
        /// Big2 문서를 압축/암호화하여 상대편에게 전송한다
        /// </summary>
        /// <param name="outStream">Network Stream</param>
        /// <param name="orgDoc">전송하려는 Big2Document</param>
        public static void SetRequestDocument(Stream outStream, Big2Document orgDoc)
        {
            if (Big2WinEnvironment.IsDebug) Big2WinEnvironment.DebugDetailPrint(orgDoc.ToXmlString());

            // The nested usings close in reverse order, so GZip is flushed before the cipher is
            // finished. The network stream is closed too.
            using (CryptoStream crStream = new CryptoStream(outStream, WinSymmetricAlgorithm.CreateEncryptor(), CryptoStreamMode.Write))
                using (GZipStream zipStream = new GZipStream(crStream, CompressionMode.Compress))
                    orgDoc.Save(zipStream);
        }
    }
}
