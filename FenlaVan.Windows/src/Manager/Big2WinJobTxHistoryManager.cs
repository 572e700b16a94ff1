/*
 * Keeps a static dictionary of per-job-transaction usage histories, counts each use, filters the
 * entries by day, and persists them as XML. AddJobTxHistory either adds a count to an existing
 * entry or builds a new entry from the job-transaction definition. GetHistorys selects entries by
 * their count for today, for yesterday, or by their total. The Load methods parse a JobTxHistory
 * root and add its JobTx children to the same dictionary. The Save methods write the dictionary
 * back, stamped with the current client date as BaseDate. Nothing in this class clears the
 * dictionary, so loading a key that is already present makes Dictionary.Add throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using FenlaVan.Core;
using FenlaVan.Core.Job.Tx;

namespace FenlaVan.Windows.Manager
{
    public static class Big2WinJobTxHistoryManager
    {
        /// <summary>
        /// Entries are stored under the history's Key, while AddJobTxHistory looks them up with
        /// jobId + "." + txId. The two must agree for counts to accumulate on one entry.
        /// </summary>
        static Dictionary<string, Big2WinJobTxHistory> dicJobTxHistory = new Dictionary<string, Big2WinJobTxHistory>();


        public static void AddJobTxHistory(string jobId, string txId)
        {
            // Example: jobId "J1" and txId "T2" give the lookup key "J1.T2".
            string key = jobId + "." + txId;
            if (dicJobTxHistory.ContainsKey(key))
            {
                dicJobTxHistory[key].AddCount();
            }
            else
            {
                // The definition is fetched only on first use. A new entry gets one AddCount right
                // after construction, the same as an existing entry gets on each later use.
                Big2JobTx jobTx = Big2WinJobTxManager.GetJobTx(jobId, txId);

                Big2WinJobTxHistory hs = new Big2WinJobTxHistory(jobTx);
                hs.AddCount();
                dicJobTxHistory.Add(hs.Key, hs);
            }
        }

        /// <summary>
        /// Big2WinJobTxHistoryStyle 기준으로 List를 추출한다 ...
        /// </summary>
        public static List<Big2WinJobTxHistory> GetHistorys(EnumBig2WinJobTxHistoryStyle historyStyle)
        {
            List<Big2WinJobTxHistory> lstObj = new List<Big2WinJobTxHistory>();

            // Counts are read per weekday. If ClientTime falls on a Monday, Today checks the
            // Monday count and Yesterday checks the Sunday count.
            DayOfWeek dwToday = Big2WinEnvironment.ClientTime.DayOfWeek;
            DayOfWeek dwYesterday = Big2WinEnvironment.ClientTime.AddDays(-1).DayOfWeek;

            foreach (KeyValuePair<string, Big2WinJobTxHistory> pair in dicJobTxHistory)
            {
                // A style value outside these three matches no case and adds nothing.
                switch (historyStyle)
                {
                    case EnumBig2WinJobTxHistoryStyle.Today:
                        if (pair.Value.GetCount(dwToday) > 0)
                            lstObj.Add(pair.Value);
                        break;

                    case EnumBig2WinJobTxHistoryStyle.Yesterday:
                        if (pair.Value.GetCount(dwYesterday) > 0)
                            lstObj.Add(pair.Value);
                        break;

                    case EnumBig2WinJobTxHistoryStyle.Week:
                        // Week includes any entry whose GetCountSum is above zero.
                        if (pair.Value.GetCountSum() > 0)
                            lstObj.Add(pair.Value);
                        break;
                }
            }

            return lstObj;
        }

        #region [ XML - Load ... ]

        public static void Load(Stream inStream)
        {
            XmlTextReader reader = new XmlTextReader(inStream, new NameTable());
            // Prohibit makes a document that contains a DTD fail with an exception instead of
            // being processed.
            reader.DtdProcessing = DtdProcessing.Prohibit;
            Parse(reader);
        }

        public static void Load(TextReader txtReader)
        {
            XmlTextReader reader = new XmlTextReader(txtReader, new NameTable());
            reader.DtdProcessing = DtdProcessing.Prohibit;
            Parse(reader);
        }

        public static void Load(XmlReader xmlReader)
        {
            Parse(xmlReader);
        }

        public static void LoadXml(string xml)
        {
            // With XmlNodeType.Document, the string is read as XML content rather than as a file
            // name.
            XmlTextReader reader = new XmlTextReader(xml, XmlNodeType.Document, new XmlParserContext(null, null, null, XmlSpace.None));
            reader.DtdProcessing = DtdProcessing.Prohibit;
            Parse(reader);
        }

        /// <summary>
        /// Top-level loop. Only JobTxHistory elements are accepted; declarations, processing
        /// instructions and whitespace are skipped, and the first end element stops parsing. Any
        /// other node, XML comments included, throws Sys-MyMenu.
        /// </summary>
        private static void Parse(XmlReader xmlReader)
        {
            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (xmlReader.LocalName == "JobTxHistory")
                        {
                            ParseJobTxHistory(xmlReader);
                        }
                        else
                        {
                            throw new Big2Exception("Sys-MyMenu", "Unexpected node type " + xmlReader.NodeType + ".");
                        }
                        break;
                    case XmlNodeType.ProcessingInstruction:
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.SignificantWhitespace:
                    case XmlNodeType.XmlDeclaration:
                        break;
                    case XmlNodeType.EndElement:
                        return;
                    default:
                        throw new Big2Exception("Sys-MyMenu", "Unexpected node type " + xmlReader.NodeType + ".");
                }
            }
        }

        /// <summary>
        /// Scans the attributes and returns the value of the first one whose local name matches, or
        /// null. MoveToElement puts the reader back on the element whether or not a match was
        /// found, so following Read calls continue from it.
        /// </summary>
        static internal string XmlAttributeValue(XmlReader xmlReader, string localName)
        {
            string valueFound = null;
            if (xmlReader.MoveToFirstAttribute())
            {
                do
                {
                    if (xmlReader.LocalName == localName)
                    {
                        valueFound = xmlReader.Value;
                        break;
                    }
                }
                while (xmlReader.MoveToNextAttribute());
                xmlReader.MoveToElement();
            }
            return valueFound;
        }

        // Private method which Parses JobTxHistory element
        static private void ParseJobTxHistory(XmlReader xmlReader)
        {
            // 기본값은 현재일로 설정 ...
            DateTime BaseDate = Big2WinEnvironment.ClientTime;
            // BaseDate is used only when it is exactly eight characters in yyyyMMdd. Any parse
            // failure is swallowed, and ClientTime stays as the base.
            try
            {
                string strBaseDate = XmlAttributeValue(xmlReader, "BaseDate");
                if (!String.IsNullOrEmpty(strBaseDate) && strBaseDate.Length == 8)
                    BaseDate = DateTime.ParseExact(strBaseDate, "yyyyMMdd", null);
            }
            catch
            {
            }

            // A self-closing JobTxHistory has no children and no end element, so reading on would
            // consume nodes that belong after it.
            if (xmlReader.IsEmptyElement) return;
            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (xmlReader.LocalName)
                        {
                            case "JobTx":
                                // The JobTx constructor reads its entry from the reader and
                                // receives BaseDate. Entries whose sum is zero are dropped and
                                // never enter the dictionary.
                                Big2WinJobTxHistory hs = new Big2WinJobTxHistory(xmlReader, BaseDate);
                                // 유효한 정보만 Load
                                if (hs.GetCountSum() > 0)
                                    dicJobTxHistory.Add(hs.Key, hs);
                                break;

                        }
                        break;
                    case XmlNodeType.ProcessingInstruction:
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.SignificantWhitespace:
                        break;
                    case XmlNodeType.EndElement:
                        return;
                    default:
                        throw new Big2Exception("Sys-MyMenu", "Unexpected node type " + xmlReader.NodeType + ".");
                }
            }
        }
        #endregion

        public static void Save(Stream outStream)
        {
            // Writes UTF-16 without an XML declaration and flushes, but does not close the
            // caller's stream. Save(string) closes its own writer, and the TextWriter and
            // XmlWriter overloads also write the start and end of the document.
            XmlTextWriter w = new XmlTextWriter(outStream, Encoding.Unicode);
            w.Formatting = Formatting.Indented;
            WriteContentTo(w);
            w.Flush();
        }

        public static void Save(string filename)
        {
            XmlTextWriter w = new XmlTextWriter(filename, Encoding.Unicode);
            try
            {
                w.Formatting = Formatting.Indented;
                WriteContentTo(w);
            }
            finally
            {
                w.Close();
            }
        }

        public static void Save(TextWriter writer)
        {
            XmlTextWriter w = new XmlTextWriter(writer);
            w.Formatting = Formatting.Indented;
            w.WriteStartDocument();
            WriteContentTo(w);
            w.WriteEndDocument();
            w.Flush();
        }

        public static void Save(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartDocument();
            WriteContentTo(xmlWriter);
            xmlWriter.WriteEndDocument();
            xmlWriter.Flush();
        }

        // XmlWriter WriteContentTo equivalent
        static internal void WriteContentTo(XmlWriter w)
        {
            w.WriteStartElement("JobTxHistory");

            // BaseDate is always the client date at save time, whatever BaseDate was loaded.
            w.WriteAttributeString("BaseDate", Big2WinEnvironment.ClientTime.ToString("yyyyMMdd"));
            foreach (KeyValuePair<string, Big2WinJobTxHistory> pair in dicJobTxHistory)
            {
                pair.Value.WriteContentTo(w);
            }

            w.WriteEndElement();
        }
    }
}
