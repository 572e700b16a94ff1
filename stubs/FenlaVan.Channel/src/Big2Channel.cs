// Stand-in for the Data Suite server's channel (FenlaVan.Channel.Big2Channel): the server side of the
// FenlaVan protocol, called in-process by Big2MCIDirect and over HTTP through FenlaVan.Agent. It answers
// from its data folder (Data/, beside this assembly, or the agent's --data folder).
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

using Newtonsoft.Json;

using FenlaVan.Core;
using FenlaVan.Core.Document;
using FenlaVan.Core.Job.Tx;

namespace FenlaVan.Channel
{
    public static class Big2Channel
    {
        private const string KeyItem = "Big2Channel.Key";
        private const string IVItem = "Big2Channel.IV";
        private const string LoginItem = "Big2Channel.LoginId";
        private const string UploadItem = "Big2Channel.Uploads";

        /// <summary>
        /// The server's key pair; clients encrypt their AES key and IV with its public half.
        /// </summary>
        private static readonly RSA _KeyExchange = RSA.Create(2048);

        /// <summary>
        /// The data folder: users, jobs, roles, code lists and files.
        /// </summary>
        internal static string DataPath { get; set; } = Path.Combine(Path.GetDirectoryName(typeof(Big2Channel).Assembly.Location), "Data");

        /// <summary>
        /// One line per request; the agent sets it to the console.
        /// </summary>
        internal static TextWriter Log { get; set; } = TextWriter.Null;

        /// <summary>
        /// Writes the public key as UTF-8 RSA key XML.
        /// </summary>
        public static void GetAsymmetricAlgorithm(Stream output)
        {
            byte[] buff = Encoding.UTF8.GetBytes(_KeyExchange.ToXmlString(false));
            output.Write(buff, 0, buff.Length);
            WriteLog("GetPublicKey");
        }

        /// <summary>
        /// Takes the client's AES key and IV ("b64key^|^b64iv", RSA PKCS#1 v1.5) into the session and answers
        /// with the client settings (CONF) and the common components (SYSENVMEDIACOMPONENT).
        /// </summary>
        public static void SetKeyHandshake(string clientKind, Stream encryptedKeyIn, Stream output, Dictionary<string, object> sessionItems)
        {
            string keyIV = Encoding.UTF8.GetString(_KeyExchange.Decrypt(ReadAll(encryptedKeyIn), RSAEncryptionPadding.Pkcs1));
            string[] parts = keyIV.Split("^|^");
            sessionItems[KeyItem] = Convert.FromBase64String(parts[0]);
            sessionItems[IVItem] = Convert.FromBase64String(parts[1]);
            sessionItems.Remove(LoginItem);

            DataSet channel = ReadData("Channel.xml");
            DataSet ds = new DataSet();
            ds.Tables.Add(channel.Tables["CONF"].Copy());
            DataTable components = NewTable(ds, "SYSENVMEDIACOMPONENT", "COMPONENTKINDID", "COMPONENTID", "SYSCOMPONENTFILENAME", "IMGHASH", "IMGLEN");
            foreach (DataRow row in channel.Tables["COMPONENT"].Rows)
            {
                string fileName = row["SYSCOMPONENTFILENAME"].ToString();
                AddFileRow(components, DataFile("Components", fileName), row["COMPONENTKINDID"], row["COMPONENTID"], fileName);
            }

            WriteJson(output, ds);
            WriteLog("SetKeyHandshake " + clientKind);
        }

        /// <summary>
        /// Answers a request document: a login, a logoff, a touch or a transaction.
        /// </summary>
        public static void RequestDocument(Stream input, Stream output, Dictionary<string, object> sessionItems)
        {
            Big2Document reqDoc = new Big2Document();
            using (CryptoStream crStream = new CryptoStream(input, GetAes(sessionItems).CreateDecryptor(), CryptoStreamMode.Read))
            {
                using (GZipStream zipStream = new GZipStream(crStream, CompressionMode.Decompress))
                {
                    reqDoc.Load(zipStream);
                }
            }

            Big2Document resDoc;
            if (reqDoc.Header.DocType == EnumBig2DocType.Logoff)
                resDoc = Logoff(reqDoc, sessionItems);
            else if (reqDoc.Header.ProcType == EnumBig2ProcType.Login)
                resDoc = Login(reqDoc, sessionItems);
            else
                resDoc = Answer(reqDoc, sessionItems);

            using (CryptoStream crStream = new CryptoStream(output, GetAes(sessionItems).CreateEncryptor(), CryptoStreamMode.Write, true))
            {
                using (GZipStream zipStream = new GZipStream(crStream, CompressionMode.Compress))
                {
                    resDoc.Save(zipStream);
                }
            }
        }

        /// <summary>
        /// Writes a file of the data folder, AES+gzip for the styles the client decodes and gzip only for the
        /// others; a file that is not there, or not the logged-in user's, writes nothing.
        /// </summary>
        public static void Download(string style, Dictionary<string, string> keyValues, Stream output, Dictionary<string, object> sessionItems)
        {
            string path = null;
            bool isEncode = true;
            DataSet user = sessionItems.ContainsKey(LoginItem) ? ReadUser((string)sessionItems[LoginItem]) : null;
            switch (style)
            {
                case "CommonComponent":
                    path = DataFile("Components", Value(keyValues, "FileName"));
                    isEncode = false;
                    break;
                case "JobImageLang":
                    if (HasJob(user, Value(keyValues, "JobId")))
                        path = DataFile("Jobs", Value(keyValues, "JobId"), "Job.xml");
                    break;
                case "CoImage":
                    if (HasJob(user, Value(keyValues, "ObjId")) && Value(keyValues, "CoId") == UserInfo(user, "CoId"))
                        path = DataFile("Jobs", Value(keyValues, "ObjId"), "CoJob." + Value(keyValues, "CoId") + ".xml");
                    break;
                case "Role":
                    if (HasRow(user, "USERROLE", "ROLEID", Value(keyValues, "RoleId")))
                        path = DataFile("Roles", Value(keyValues, "RoleId") + ".xml");
                    break;
                case "JobCodeList":
                    if (HasJob(user, Value(keyValues, "JobId")))
                        path = DataFile("Jobs", Value(keyValues, "JobId"), "CodeList.xml");
                    break;
                case "JobImage":
                    if (HasJob(user, Value(keyValues, "JobId")))
                    {
                        path = DataFile("Jobs", Value(keyValues, "JobId"), "Ctl", Value(keyValues, "ObjId"));
                        if (path != null && !File.Exists(path))
                            path = DataFile("Jobs", Value(keyValues, "JobId"), "Image", Value(keyValues, "ObjId"));
                    }
                    isEncode = Value(keyValues, "EncodeYn") == "Y";
                    break;
            }

            if (path == null || !File.Exists(path))
            {
                WriteLog("Download " + style + " " + KeyValueText(keyValues) + " not found");
                return;
            }

            byte[] content = File.ReadAllBytes(path);
            using (MemoryStream stm = new MemoryStream(content))
            {
                if (isEncode)
                    Encode(stm, output, sessionItems);
                else
                    Compress(stm, output);
            }
            WriteLog("Download " + style + " " + KeyValueText(keyValues) + " " + content.Length + " bytes");
        }

        /// <summary>
        /// Keeps an uploaded file (AES+gzip) in the session under its FileGroupId and path, for the request
        /// document that follows.
        /// </summary>
        public static void Upload(string style, Dictionary<string, string> keyValues, Stream input, Dictionary<string, object> sessionItems)
        {
            byte[] content;
            using (MemoryStream stm = new MemoryStream())
            {
                using (CryptoStream crStream = new CryptoStream(input, GetAes(sessionItems).CreateDecryptor(), CryptoStreamMode.Read))
                {
                    using (GZipStream zipStream = new GZipStream(crStream, CompressionMode.Decompress))
                    {
                        zipStream.CopyTo(stm);
                    }
                }
                content = stm.ToArray();
            }

            if (!sessionItems.ContainsKey(UploadItem))
                sessionItems[UploadItem] = new Dictionary<string, Dictionary<string, byte[]>>();
            Dictionary<string, Dictionary<string, byte[]>> uploads = (Dictionary<string, Dictionary<string, byte[]>>)sessionItems[UploadItem];
            string fileGroupId = Value(keyValues, "FileGroupId") ?? "";
            if (!uploads.ContainsKey(fileGroupId))
                uploads[fileGroupId] = new Dictionary<string, byte[]>();
            uploads[fileGroupId][Value(keyValues, "FilePath") ?? ""] = content;

            WriteLog("Upload " + style + " " + KeyValueText(keyValues) + " " + content.Length + " bytes");
        }

        #region request documents

        /// <summary>
        /// Checks LOGINID/PASSWD of table Default against the user's file; the reply carries the login tables
        /// made from that user's data, or no body when refused.
        /// </summary>
        private static Big2Document Login(Big2Document doc, Dictionary<string, object> sessionItems)
        {
            DataRow login = doc.Body.Login.Data.Tables["Default"].Rows[0];
            string loginId = login["LOGINID"].ToString();
            string passwd = login["PASSWD"].ToString();

            DataSet user = ReadUser(loginId);
            if (user != null && user.Tables["LOGIN"].Rows[0]["PASSWD"].ToString() == passwd)
            {
                sessionItems[LoginItem] = loginId;
                doc.Body.Login.Data = MakeLoginData(loginId, passwd, user);
                WriteLog("Login " + loginId + " OK");
                return Reply(doc, "OK");
            }

            sessionItems.Remove(LoginItem);
            doc.Body = null;
            WriteLog("Login " + loginId + " refused");
            return Reply(doc, "Sys-LoginFail");
        }

        private static Big2Document Logoff(Big2Document doc, Dictionary<string, object> sessionItems)
        {
            object loginId;
            sessionItems.TryGetValue(LoginItem, out loginId);
            sessionItems.Remove(LoginItem);
            sessionItems.Remove(UploadItem);

            WriteLog("Logoff " + (loginId ?? "(not logged in)"));
            return Reply(doc, "OK");
        }

        /// <summary>
        /// Touch is always answered; a transaction needs a login and a transaction of one of the user's
        /// enabled jobs. The request goes back as the answer.
        /// </summary>
        private static Big2Document Answer(Big2Document doc, Dictionary<string, object> sessionItems)
        {
            Big2TxControl control = doc.Body != null && doc.Body.Simple != null && doc.Body.Simple.Tx != null ? doc.Body.Simple.Tx.Control : null;
            string jobId = control != null ? control.JobId : null;
            string txId = control != null ? control.TxId : null;

            string resultCd = "OK";
            if (txId != "System.Touch")
            {
                DataSet user = sessionItems.ContainsKey(LoginItem) ? ReadUser((string)sessionItems[LoginItem]) : null;
                if (user == null)
                    resultCd = "Sys-NotLogin";
                else if (!IsEnabled(user, jobId) || !HasTx(jobId, txId))
                    resultCd = "Sys-UnknownTx";
            }

            int fileCount = 0;
            if (sessionItems.ContainsKey(UploadItem) && doc.Header.UploadGuid != null)
            {
                Dictionary<string, Dictionary<string, byte[]>> uploads = (Dictionary<string, Dictionary<string, byte[]>>)sessionItems[UploadItem];
                if (uploads.ContainsKey(doc.Header.UploadGuid))
                    fileCount = uploads[doc.Header.UploadGuid].Count;
            }

            WriteLog((txId == "System.Touch" ? "Touch" : "Tx " + jobId + "/" + txId) + " " + resultCd + (fileCount > 0 ? " with " + fileCount + " file(s)" : ""));
            return Reply(doc, resultCd);
        }

        /// <summary>
        /// Turns the request into its reply: the server's time and the result.
        /// </summary>
        private static Big2Document Reply(Big2Document doc, string resultCd)
        {
            doc.Header.ReqType = EnumBig2ReqType.Response;
            doc.Header.TxDateTime = DateTime.Now;
            doc.Header.ResultCd = resultCd;
            return doc;
        }

        #endregion

        #region login tables

        /// <summary>
        /// Default (echo), USERINFO, COMPONENT, USERROLE, VERCTL and JOBCOMMON, with the hash and length of
        /// every file they name.
        /// </summary>
        private static DataSet MakeLoginData(string loginId, string passwd, DataSet user)
        {
            DataSet ds = new DataSet();

            DataTable table = NewTable(ds, "Default", "LOGINID", "PASSWD");
            table.Rows.Add(loginId, passwd);

            table = NewTable(ds, "USERINFO", "KEY", "VALUE");
            foreach (DataRow row in user.Tables["USERINFO"].Rows)
                table.Rows.Add(row["KEY"], row["VALUE"]);

            DataSet channel = ReadData("Channel.xml");
            table = NewTable(ds, "COMPONENT", "COMPONENTKINDID", "COMPONENTID", "SYSCOMPONENTFILENAME", "IMGHASH", "IMGLEN");
            foreach (DataRow row in channel.Tables["COMPONENT"].Rows)
            {
                string fileName = row["SYSCOMPONENTFILENAME"].ToString();
                AddFileRow(table, DataFile("Components", fileName), row["COMPONENTKINDID"], row["COMPONENTID"], fileName);
            }

            table = NewTable(ds, "USERROLE", "ROLEID", "IMGHASH", "IMGLEN");
            if (user.Tables.Contains("USERROLE"))
            {
                foreach (DataRow row in user.Tables["USERROLE"].Rows)
                    AddFileRow(table, DataFile("Roles", row["ROLEID"] + ".xml"), row["ROLEID"]);
            }

            DataTable verctl = NewTable(ds, "VERCTL", "JOBID", "OBJID", "IMGHASH", "IMGLEN", "ENABLEYN");
            DataTable jobCommon = NewTable(ds, "JOBCOMMON", "JOBID", "OBJKINDCD", "OBJID", "JOBFILEID", "FILENAME", "IMGHASH", "IMGLEN");
            string coId = UserInfo(user, "CoId");
            foreach (DataRow row in user.Tables["USERJOB"].Rows)
            {
                string jobId = row["JOBID"].ToString();
                AddFileRow(verctl, DataFile("Jobs", jobId, "Job.xml"), jobId, "JOBTX").SetField("ENABLEYN", row["ENABLEYN"]);
                AddFileRow(verctl, DataFile("Jobs", jobId, "CoJob." + coId + ".xml"), jobId, "COJOBTX");
                AddFileRow(verctl, DataFile("Jobs", jobId, "CodeList.xml"), jobId, "JOBCODE");

                foreach (string kind in new string[] { "Ctl", "Image" })
                {
                    string folder = DataFile("Jobs", jobId, kind);
                    if (!Directory.Exists(folder))
                        continue;
                    string[] files = Directory.GetFiles(folder);
                    Array.Sort(files, StringComparer.Ordinal);
                    foreach (string file in files)
                    {
                        string fileName = Path.GetFileName(file);
                        AddFileRow(jobCommon, file, jobId, kind == "Ctl" ? "CTL" : "COMIMG", fileName, fileName, fileName);
                    }
                }
            }
            return ds;
        }

        private static DataTable NewTable(DataSet ds, string name, params string[] columns)
        {
            DataTable table = ds.Tables.Add(name);
            foreach (string column in columns)
                table.Columns.Add(column);
            return table;
        }

        /// <summary>
        /// Adds a row of the given leading values with the file's IMGHASH and IMGLEN; a missing file adds
        /// none (returns a detached row).
        /// </summary>
        private static DataRow AddFileRow(DataTable table, string path, params object[] values)
        {
            DataRow row = table.NewRow();
            if (path == null || !File.Exists(path))
                return row;

            for (int i = 0; i < values.Length; i++)
                row[i] = values[i];
            byte[] content = File.ReadAllBytes(path);
            row["IMGHASH"] = Big2Utility.GetHash(content);
            row["IMGLEN"] = content.Length.ToString();
            table.Rows.Add(row);
            return row;
        }

        #endregion

        #region data folder

        /// <summary>
        /// A path in the data folder; null when a part is empty or not a plain name.
        /// </summary>
        private static string DataFile(params string[] names)
        {
            foreach (string name in names)
            {
                if (string.IsNullOrEmpty(name) || name == ".." || name != Path.GetFileName(name))
                    return null;
            }
            return Path.Combine(DataPath, Path.Combine(names));
        }

        private static DataSet ReadData(string fileName)
        {
            DataSet ds = new DataSet();
            ds.ReadXml(DataFile(fileName));
            return ds;
        }

        /// <summary>
        /// The user's file Users/{loginId}.xml (tables LOGIN, USERINFO, USERROLE, USERJOB), or null.
        /// </summary>
        private static DataSet ReadUser(string loginId)
        {
            string path = DataFile("Users", loginId + ".xml");
            if (path == null || !File.Exists(path))
                return null;
            DataSet ds = new DataSet();
            ds.ReadXml(path);
            return ds;
        }

        private static string UserInfo(DataSet user, string key)
        {
            if (user == null)
                return null;
            foreach (DataRow row in user.Tables["USERINFO"].Rows)
            {
                if (row["KEY"].ToString() == key)
                    return row["VALUE"].ToString();
            }
            return null;
        }

        private static bool HasRow(DataSet user, string tableName, string column, string value)
        {
            if (user == null || value == null || !user.Tables.Contains(tableName))
                return false;
            foreach (DataRow row in user.Tables[tableName].Rows)
            {
                if (row[column].ToString() == value)
                    return true;
            }
            return false;
        }

        private static bool HasJob(DataSet user, string jobId)
        {
            return HasRow(user, "USERJOB", "JOBID", jobId);
        }

        private static bool IsEnabled(DataSet user, string jobId)
        {
            if (user == null || jobId == null)
                return false;
            foreach (DataRow row in user.Tables["USERJOB"].Rows)
            {
                if (row["JOBID"].ToString() == jobId)
                    return row["ENABLEYN"].ToString() == "Y";
            }
            return false;
        }

        private static bool HasTx(string jobId, string txId)
        {
            string path = DataFile("Jobs", jobId, "Job.xml");
            if (path == null || txId == null || !File.Exists(path))
                return false;
            Big2Job job = new Big2Job(jobId);
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                job.Load(fs);
            }
            return job.GetJobTx(txId) != null;
        }

        #endregion

        #region encoding

        private static Aes GetAes(Dictionary<string, object> sessionItems)
        {
            if (!sessionItems.ContainsKey(KeyItem))
                throw new Big2Exception("Sys-NoKeyHandshake", "No key handshake in this session");
            Aes aes = Aes.Create();
            aes.Key = (byte[])sessionItems[KeyItem];
            aes.IV = (byte[])sessionItems[IVItem];
            return aes;
        }

        /// <summary>
        /// gzip, then AES, as the client's Big2WinSecurity.Decode undoes it.
        /// </summary>
        private static void Encode(Stream inStream, Stream outStream, Dictionary<string, object> sessionItems)
        {
            using (CryptoStream crStream = new CryptoStream(outStream, GetAes(sessionItems).CreateEncryptor(), CryptoStreamMode.Write, true))
            {
                using (GZipStream zipStream = new GZipStream(crStream, CompressionMode.Compress))
                {
                    inStream.CopyTo(zipStream);
                }
            }
        }

        private static void Compress(Stream inStream, Stream outStream)
        {
            using (GZipStream zipStream = new GZipStream(outStream, CompressionMode.Compress, true))
            {
                inStream.CopyTo(zipStream);
            }
        }

        #endregion

        /// <summary>
        /// The DataSet in the JSON form the client's Big2Utility.MakeDataSetFromJson reads (all values strings).
        /// </summary>
        private static void WriteJson(Stream output, DataSet ds)
        {
            using (JsonTextWriter writer = new JsonTextWriter(new StreamWriter(output, new UTF8Encoding(false), 1024, true)))
            {
                writer.WriteStartObject();
                writer.WritePropertyName("Tables");
                writer.WriteStartArray();
                foreach (DataTable table in ds.Tables)
                {
                    writer.WriteStartObject();
                    writer.WritePropertyName("Name");
                    writer.WriteValue(table.TableName);
                    writer.WritePropertyName("Columns");
                    writer.WriteStartArray();
                    foreach (DataColumn column in table.Columns)
                    {
                        writer.WriteStartObject();
                        writer.WritePropertyName(column.ColumnName);
                        writer.WriteValue("");
                        writer.WriteEndObject();
                    }
                    writer.WriteEndArray();
                    writer.WritePropertyName("Rows");
                    writer.WriteStartArray();
                    foreach (DataRow row in table.Rows)
                    {
                        writer.WriteStartObject();
                        foreach (DataColumn column in table.Columns)
                        {
                            writer.WritePropertyName(column.ColumnName);
                            writer.WriteValue(row[column].ToString());
                        }
                        writer.WriteEndObject();
                    }
                    writer.WriteEndArray();
                    writer.WriteEndObject();
                }
                writer.WriteEndArray();
                writer.WriteEndObject();
            }
        }

        private static byte[] ReadAll(Stream input)
        {
            using (MemoryStream stm = new MemoryStream())
            {
                input.CopyTo(stm);
                return stm.ToArray();
            }
        }

        private static string Value(Dictionary<string, string> keyValues, string key)
        {
            string value;
            return keyValues != null && keyValues.TryGetValue(key, out value) ? value : null;
        }

        private static string KeyValueText(Dictionary<string, string> keyValues)
        {
            StringBuilder sb = new StringBuilder();
            if (keyValues != null)
            {
                foreach (KeyValuePair<string, string> item in keyValues)
                    sb.Append(item.Key + "=" + item.Value + ";");
            }
            return sb.ToString();
        }

        private static void WriteLog(string message)
        {
            Log.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + message);
        }
    }
}
