/*
 * Stores per-user files under a user directory and can encrypt both their contents and their
 * names. Init picks the directory from the run mode, company id and user id. Outside Developer
 * mode, Init also creates an AES instance and fills the key and IV from bytes built out of a
 * user-info value and those ids. Save and Load map a logical name through MakeFullFileName, then
 * call SaveDierct or LoadDirect. MakeFullFileName encrypts and Base64-encodes the name whenever
 * the algorithm exists. The home path and the algorithm are static and stay unset until Init runs.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using FenlaVan.Core;

namespace FenlaVan.Windows.Manager
{
    public static class Big2WinUserRepositoryManager
    {
        private static string UserRepositoryHome { get; set; }

        private static byte[] SymmetricKey { get; set; }
        private static byte[] SymmetricIV { get; set; }
        private static string AlgorithmName { get; set; }
        private static SymmetricAlgorithm Big2SymmetricAlgorithm { get; set; }

        public static void Init()
        {
            if (Big2Environment.RunMode == EnumBig2RunMode.Developer)
            {
                // 개발자 모드 ...
                UserRepositoryHome = Big2WinEnvironment.ExecHomePath + "/User/" + Big2WinEnvironment.CoId + "_" + Big2WinEnvironment.UserId + "/";
            }
            else
            {
                UserRepositoryHome = Big2WinEnvironment.HomePath + "/User/" + Big2WinEnvironment.CoId + "_" + Big2WinEnvironment.UserId + "/";

                string KeyWeight = Big2WinEnvironment.GetUserInfo("KeyWeightStr");

                Big2SymmetricAlgorithm = Aes.Create();
                // The generated key and IV only set the array sizes below; the values actually
                // used are filled in from bytes derived afterwards.
                Big2SymmetricAlgorithm.GenerateIV();
                Big2SymmetricAlgorithm.GenerateKey();

                SymmetricIV = new byte[Big2SymmetricAlgorithm.IV.Length];
                SymmetricKey = new byte[Big2SymmetricAlgorithm.Key.Length];

                // The key is the first Key.Length bytes of KeyWeight + a fixed literal + CoId +
                // UserId + one 'J' per key byte. The padding keeps the encoded text at least that
                // long, so Array.Copy never runs short. With the default AES sizes the key takes
                // 32 bytes and the IV 16, and both start from the same prefix.
                byte[] bufTemp = System.Text.Encoding.Default.GetBytes(KeyWeight + "KEY_SALT_PLACEHOLDER" + Big2WinEnvironment.CoId + Big2WinEnvironment.UserId + new string('J', SymmetricKey.Length));
                Array.Copy(bufTemp, SymmetricKey, SymmetricKey.Length);

                bufTemp = System.Text.Encoding.Default.GetBytes(KeyWeight + "KEY_SALT_PLACEHOLDER" + Big2WinEnvironment.CoId + Big2WinEnvironment.UserId + new string('J', SymmetricIV.Length));
                Array.Copy(bufTemp, SymmetricIV, SymmetricIV.Length);
            }

            // The directory is created in both modes. In Developer mode the algorithm stays null,
            // so files are written in plain form under their plain names.
            if (!Directory.Exists(UserRepositoryHome))
            {
                Directory.CreateDirectory(UserRepositoryHome);
            }
        }

        public static void Save(string name, string content)
        {
            // Text content is stored as UTF-8 bytes.
            using (MemoryStream stm = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(content)))
            {
                Save(name, stm);
            }
        }

        public static void Save(string name, byte[] content)
        {
            using (MemoryStream stm = new MemoryStream(content))
            {
                Save(name, stm);
            }
        }

        /// <summary>
        /// Save
        /// </summary>
        /// <param name="name"></param>
        /// <param name="inStream"></param>
        public static void Save(string name, Stream inStream)
        {
            // SaveDierct closes inStream in every case, including when the write fails.
            SaveDierct(MakeFullFileName(name), inStream);
        }

        /// <summary>
        /// SaveDierct
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="inStream"></param>
        public static void SaveDierct(string fileName, Stream inStream)
        {
            Stream outStream = null;
            Stream enStream = null;

            try
            {
                string DirPath = Path.GetDirectoryName(fileName);

                // GetDirectoryName returns an empty string for a bare file name, and in that case
                // no directory is created.
                if (DirPath.Length > 0)
                {
                    if (!Directory.Exists(DirPath))
                    {
                        Directory.CreateDirectory(DirPath);
                    }
                }

                // The existing file is deleted first so that CreateNew can succeed. If the write
                // then fails, the old copy is already gone.
                if (File.Exists(fileName)) File.Delete(fileName);

                outStream = new FileStream(fileName, FileMode.CreateNew);
                if (Big2SymmetricAlgorithm != null)
                {
                    enStream = new CryptoStream(outStream, Big2SymmetricAlgorithm.CreateEncryptor(SymmetricKey, SymmetricIV), CryptoStreamMode.Write);
                    MoveData(inStream, enStream);
                }
                else
                {
                    MoveData(inStream, outStream);
                }
            }
            finally
            {
                if (inStream != null) inStream.Close();
                // The CryptoStream is closed before the file stream because closing it writes the
                // final padded block.
                if (enStream != null) enStream.Close();
                if (outStream != null) outStream.Close();

                // The last-write time is set to the client clock whenever the file exists, even
                // after a failed write.
                if (File.Exists(fileName))
                    File.SetLastWriteTime(fileName, Big2WinEnvironment.ClientTime);
            }
        }

        /// <summary>
        /// Load
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static byte[] Load(string name)
        {
            return LoadDirect(MakeFullFileName(name));
        }

        /// <summary>
        /// LoadDirect
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static byte[] LoadDirect(string fileName)
        {
            Stream inStream = null;
            Stream enStream = null;
            MemoryStream outStream = null;

            byte[] buff = null;

            try
            {
                // A missing file returns null rather than throwing.
                if (File.Exists(fileName))
                {
                    inStream = new FileStream(fileName, FileMode.Open);
                    outStream = new MemoryStream();
                    if (Big2SymmetricAlgorithm != null)
                    {
                        enStream = new CryptoStream(inStream, Big2SymmetricAlgorithm.CreateDecryptor(SymmetricKey, SymmetricIV), CryptoStreamMode.Read);
                        MoveData(enStream, outStream);
                    }
                    else
                    {
                        MoveData(inStream, outStream);
                    }

                    buff = new byte[outStream.Length];
                    // GetBuffer can be longer than the data, so only Length bytes are copied.
                    Array.Copy(outStream.GetBuffer(), buff, outStream.Length);
                }
            }
            finally
            {
                if (inStream != null) inStream.Close();
                if (enStream != null) enStream.Close();
                if (outStream != null) outStream.Close();
            }

            return buff;
        }

        private static void MoveData(Stream inStream, Stream outStream)
        {
            int iLen;
            // Copies in 1000-byte chunks and stops when Read returns 0.
            byte[] buff = new byte[1000];
            while (true)
            {
                iLen = inStream.Read(buff, 0, buff.Length);
                if (iLen < 1) break;
                outStream.Write(buff, 0, iLen);
            }
        }

        /// <summary>
        /// MakeFullFileName
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string MakeFullFileName(string fileName)
        {
            return MakeFullFileName(fileName, "");
        }

        /// <summary>
        /// Example: in Developer mode "a.xml" with path "" becomes UserRepositoryHome + "a.xml".
        /// Otherwise the encrypted name gets the fixed suffix, added with a separating dot unless
        /// the name already ends in one.
        /// </summary>
        public static string MakeFullFileName(string fileName, string path)
        {
            string sFullPath = null;
            if (Big2Environment.RunMode == EnumBig2RunMode.Developer)
            {
                sFullPath = UserRepositoryHome + path + fileName;
            }
            else
            {
                sFullPath = UserRepositoryHome + path + EncFileName(fileName);
                if (Big2SymmetricAlgorithm != null)
                {
                    if (!sFullPath.EndsWith("."))
                        sFullPath += ".Norrivan";
                    else
                        sFullPath += "Norrivan";
                }
            }
            return sFullPath;
        }

        private static string EncFileName(string fileName)
        {
            string enFileName = fileName;

            // The name is encrypted with the same key and IV as file contents, so a given name
            // always maps to the same file name for the same Init state.
            if (Big2SymmetricAlgorithm != null)
            {
                using (MemoryStream msx = new MemoryStream(System.Text.Encoding.Default.GetBytes(enFileName)))
                {
                    using (MemoryStream msy = new MemoryStream())
                    {
                        byte[] buff = new byte[100];
                        long rLen = 0;
                        long fLen = msx.Length;
                        int iLen;

                        CryptoStream cst = new CryptoStream(msy, Big2SymmetricAlgorithm.CreateEncryptor(SymmetricKey, SymmetricIV), CryptoStreamMode.Write);
                        // Reads the whole name in chunks of up to 100 bytes. Close writes the
                        // final block; it also closes msy, whose ToArray still works afterwards.
                        while (rLen < fLen)
                        {
                            iLen = msx.Read(buff, 0, 100);
                            cst.Write(buff, 0, iLen);
                            rLen += iLen;
                        }
                        cst.Close();
                        // Base64 '/' is replaced by '^' so the result stays a single path segment.
                        enFileName = Convert.ToBase64String(msy.ToArray()).Replace("/", "^");
                    }
                }
            }
            return enFileName;
        }
    }
}
