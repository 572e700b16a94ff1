/*
 * Keeps a flat string-to-string settings map in one file at Big2WinEnvironment.ConfFilePath,
 * AES-encrypted once Init has run. Init derives the key and IV from the machine's Ethernet adapter
 * addresses plus a caller string, and Save and Load share that static state. If Init was never
 * called, both read and write plain bytes. Load reverses Save's key=Base64; text and returns an
 * empty map on any failure.
 */
#region Using
using System;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Linq;
#endregion

namespace FenlaVan.Windows.Manager
{

public static class Big2WinConfigManager
{
    #region 속성
    static byte[] SymmetricKey { get; set; }
    static byte[] SymmetricIV { get; set; }
    static string AlgorithmName { get; set; }
    static SymmetricAlgorithm Big2SymmetricAlgorithm { get; set; }
    #endregion

    #region 생성자/소멸자
    /// <summary>
    /// Deterministic, so the same Ethernet adapters and the same clientKeyWeight give the same key
    /// and IV on every call.
    /// </summary>
    public static void Init(string clientKeyWeight) {
        AlgorithmName = "Aes";
        Big2SymmetricAlgorithm = Aes.Create();
        Big2SymmetricAlgorithm.GenerateIV();
        Big2SymmetricAlgorithm.GenerateKey();
        // The generated IV and key are used only for their lengths, which are 16 and 32 bytes with
        // Aes defaults.
        SymmetricIV = new byte[Big2SymmetricAlgorithm.IV.Length];
        SymmetricKey = new byte[Big2SymmetricAlgorithm.Key.Length];

        byte[] passwdBytes = null;
        using (MemoryStream ms = new MemoryStream()) {
            List<NetworkInterface> networkInterfaces = new List<NetworkInterface>();
            foreach (NetworkInterface nif in NetworkInterface.GetAllNetworkInterfaces()) {
                if (nif.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                    networkInterfaces.Add(nif);
            }
            // Sorting by Id keeps the byte order stable whatever order the system lists the
            // adapters in.
            var sortNetworkInterfaces = networkInterfaces.OrderBy(nif => nif.Id);
            foreach (var nif in sortNetworkInterfaces) {
                passwdBytes = nif.GetPhysicalAddress().GetAddressBytes();
                ms.Write(passwdBytes, 0, passwdBytes.Length);
            }

            // The trailing run of SymmetricKey.Length 'J' characters makes the buffer at least as
            // long as the key, so the copies below cannot run short even when there are no
            // Ethernet adapters.
            passwdBytes = Encoding.Default.GetBytes(clientKeyWeight + "CONFIG_KEY_SALT_PLACEHOLDER" + new string('J', SymmetricKey.Length));
            ms.Write(passwdBytes, 0, passwdBytes.Length);

            passwdBytes = ms.ToArray();
        }
        // Key and IV both start at the beginning of the same buffer. For example, two 6-byte
        // addresses fill the first 12 bytes of each, and the encoded string supplies the rest.
        Array.Copy(passwdBytes, SymmetricKey, SymmetricKey.Length);
        Array.Copy(passwdBytes, SymmetricIV, SymmetricIV.Length);
    }
    #endregion

    #region Public 메소드
    /// <summary>
    /// Whether the settings file has been saved.
    /// </summary>
    public static bool Exists {
        get { return File.Exists(Big2WinEnvironment.ConfFilePath); }
    }

    /// <summary>
    /// Values are stored as Base64 of their UTF-16 bytes, so they may contain '=' or ';'. Keys are
    /// written raw and must not. For example, {"id":"ab"} becomes "id=YQBiAA==;".
    /// </summary>
    public static void Save(Dictionary<string, string> keyValues) {
        var strBuf = new StringBuilder();
        foreach (var keyValue in keyValues)
            strBuf.Append(keyValue.Key + "=" + Convert.ToBase64String(Encoding.Unicode.GetBytes(keyValue.Value)) + ";");
        
        using (MemoryStream inStream = new MemoryStream(Encoding.Unicode.GetBytes(strBuf.ToString()))) {
            using (FileStream outStream = new FileStream(Big2WinEnvironment.ConfFilePath, FileMode.Create, FileAccess.Write)) {
                if (Big2SymmetricAlgorithm != null) {
                    // Disposing the CryptoStream writes the final padded block, so the file is
                    // complete only once this block ends.
                    using (CryptoStream cs = new CryptoStream(outStream, Big2SymmetricAlgorithm.CreateEncryptor(SymmetricKey, SymmetricIV), CryptoStreamMode.Write)) {
                        MoveData(inStream, cs);
                    }
                } else {
                    MoveData(inStream, outStream);
                }
            }
        }
    }

    /// <summary>
    /// If the file is missing, or if decryption, decoding or parsing throws, Load returns an empty
    /// map and drops any entries it read before the failure.
    /// </summary>
    public static Dictionary<string, string> Load() {
        var returnValue = new Dictionary<string, string>();
        try {
            if (File.Exists(Big2WinEnvironment.ConfFilePath)) {
                using (MemoryStream outStream = new MemoryStream()) {
                    string[] propStrs = null;
                    using (FileStream inStream = new FileStream(Big2WinEnvironment.ConfFilePath, FileMode.Open, FileAccess.Read)) {
                        if (Big2SymmetricAlgorithm != null) {
                            using (CryptoStream cs = new CryptoStream(inStream, Big2SymmetricAlgorithm.CreateDecryptor(SymmetricKey, SymmetricIV), CryptoStreamMode.Read)) {
                                MoveData(cs, outStream);
                            }
                        } else {
                            MoveData(inStream, outStream);
                        }
                    }
                    propStrs = Encoding.Unicode.GetString(outStream.ToArray()).Split(new String[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var propStr in propStrs) {
                        // Splitting into at most two parts keeps the Base64 '=' padding in the
                        // value. An empty value yields one part, so that entry is dropped, and a
                        // repeated key keeps its first value.
                        var keyValueStr = propStr.Split(new String[] { "=" }, 2, StringSplitOptions.RemoveEmptyEntries);
                        if (keyValueStr.Length == 2) {
                            if (!returnValue.ContainsKey(keyValueStr[0])) {
                                returnValue.Add(keyValueStr[0], Encoding.Unicode.GetString(Convert.FromBase64String(keyValueStr[1])));
                            }
                        }
                    }
                }
            }
        } catch {
            returnValue = new Dictionary<string, string>();
        }
        return returnValue;
    }
    #endregion

    #region Private 메소드
    /// <summary>
    /// Copies in chunks of up to 1000 bytes until Read returns 0, and leaves both streams open.
    /// </summary>
    private static void MoveData(Stream inStream, Stream outStream) {
        byte[] buf = new byte[1000];
        int cntRead = 0;
        while (true) {
            cntRead = inStream.Read(buf, 0, buf.Length);
            if (cntRead < 1)  break;
            outStream.Write(buf, 0, cntRead);
        }
    }

    #endregion
}
}
