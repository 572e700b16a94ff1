using System;
using System.Data;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using FenlaVan.Core.Document;

namespace FenlaVan.Core
{
    public static class Big2Utility
    {
        /// <summary>
        /// Base64 of the SHA-256 of the bytes; the server sends the same as IMGHASH.
        /// </summary>
        public static string GetHash(byte[] data)
        {
            return Convert.ToBase64String(SHA256.HashData(data));
        }

        /// <summary>
        /// A reply is OK when the server set its header's ResultCd to "OK".
        /// </summary>
        public static bool IsOK(Big2Document big2Doc)
        {
            return big2Doc != null && big2Doc.Header != null && big2Doc.Header.ResultCd == "OK";
        }

        /// <summary>
        /// Reads a DataSet written in the JSON form of a document's Data: {"Tables":[...],"TableRelations":[...]}.
        /// </summary>
        public static DataSet MakeDataSetFromJson(Stream stream)
        {
            Big2Login login = new Big2Login(new Big2Document());
            using (JsonTextReader reader = new JsonTextReader(new StreamReader(stream, Encoding.UTF8)))
            {
                login.ParseFromJsonData(reader);
            }
            return login.Data;
        }
    }
}
