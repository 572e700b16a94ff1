using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;
using Newtonsoft.Json;

namespace FenlaVan.Core.Document
{
    /// <summary>
    /// The document that travels between client and server: a Header, a Body and the trace of its trip.
    /// </summary>
    /// <remarks>
    /// &lt;Document xmlns="http://schemas.fenlavan.co.kr/2013/Document"&gt;&lt;Header/&gt;&lt;Body/&gt;&lt;Trace&gt;&lt;Data/&gt;&lt;/Trace&gt;&lt;/Document&gt;
    /// </remarks>
    public class Big2Document : Big2Node
    {
        private DataSet _Trace = null;

        public Big2Document()
            : base(null)
        {
            BodyItems = new Dictionary<string, Big2BodyItem>();
        }

        public override EnumBig2NodeType NodeType
        {
            get { return EnumBig2NodeType.Document; }
        }

        public Big2Header Header { get; set; }

        public Big2Body Body { get; set; }

        public EnumBig2EditableMode EditableMode { get; set; }

        /// <summary>
        /// Every body item of the document, by its ID.
        /// </summary>
        public Dictionary<string, Big2BodyItem> BodyItems { get; private set; }

        public void Load(Stream inStream)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Prohibit;
            using (XmlReader xmlReader = XmlReader.Create(inStream, settings))
            {
                xmlReader.MoveToContent();
                if (xmlReader.LocalName != "Document" || xmlReader.NamespaceURI != Big2NodeReader.DocumentNamespace)
                    throw new Big2Exception("Sys-Document", "Unexpected node " + xmlReader.LocalName + ".");
                Parse(xmlReader);
            }
        }

        public void Save(Stream outStream)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = new UTF8Encoding(false);
            using (XmlWriter w = XmlWriter.Create(outStream, settings))
            {
                WriteContentTo(w);
            }
        }

        public string ToXmlString()
        {
            StringBuilder buf = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.OmitXmlDeclaration = true;
            using (XmlWriter w = XmlWriter.Create(buf, settings))
            {
                WriteContentTo(w);
            }
            return buf.ToString();
        }

        /// <summary>
        /// Paths of the local files named by the "File" columns of the transaction's data; empty when none.
        /// </summary>
        public List<string> CheckFileType()
        {
            List<string> listFilePath = new List<string>();
            if (Body != null && Body.Simple != null && Body.Simple.Tx != null && Body.Simple.Tx.Data != null)
                AddFileTypePath(Body.Simple.Tx.Data, listFilePath);
            return listFilePath;
        }

        /// <summary>
        /// Notes that who starts handling the document at the given time.
        /// </summary>
        /// <returns>the key that TraceEnd takes</returns>
        public string TraceStart(string who, DateTime dateTime)
        {
            string key = Guid.NewGuid().ToString("N");
            TraceTable.Rows.Add(key, who, dateTime.ToString("yyyyMMddHHmmssfff"), null);
            return key;
        }

        public void TraceEnd(string key, DateTime dateTime)
        {
            foreach (DataRow row in TraceTable.Rows)
            {
                if (row["KEY"].ToString() == key)
                {
                    row["END"] = dateTime.ToString("yyyyMMddHHmmssfff");
                    return;
                }
            }
            TraceTable.Rows.Add(key, null, null, dateTime.ToString("yyyyMMddHHmmssfff"));
        }

        private DataTable TraceTable
        {
            get
            {
                if (_Trace == null)
                {
                    _Trace = new DataSet();
                    _Trace.Tables.Add("TRACE").Columns.AddRange(new DataColumn[] { new DataColumn("KEY"), new DataColumn("WHO"), new DataColumn("START"), new DataColumn("END") });
                }
                return _Trace.Tables["TRACE"];
            }
        }

        internal override void Parse(XmlReader xmlReader)
        {
            Big2NodeReader.ParseChildren(xmlReader, Big2NodeReader.DocumentNamespace, name =>
            {
                switch (name)
                {
                    case "Header":
                        Header = new Big2Header(this);
                        Header.Parse(xmlReader);
                        break;
                    case "Body":
                        Body = new Big2Body(this);
                        Body.Parse(xmlReader);
                        break;
                    case "Trace":
                        _Trace = new DataSet();
                        Big2NodeReader.ParseChildren(xmlReader, Big2NodeReader.DocumentNamespace, child => { if (child == "Data") ParseData(xmlReader, _Trace); });
                        break;
                }
            });
        }

        internal override void WriteContentTo(XmlWriter w)
        {
            w.WriteStartElement("", "Document", Big2NodeReader.DocumentNamespace);
            if (Header != null) Header.WriteContentTo(w);
            if (Body != null) Body.WriteContentTo(w);
            if (_Trace != null)
            {
                w.WriteStartElement("", "Trace", Big2NodeReader.DocumentNamespace);
                WriteContentToDataSet(w, _Trace);
                w.WriteEndElement();
            }
            w.WriteEndElement();
        }

        /// <summary>
        /// A document is its own owner, so the document argument is not used.
        /// </summary>
        public override Big2Node Clone(Big2Document document, bool isDeep)
        {
            Big2Document doc = new Big2Document();
            doc.EditableMode = EditableMode;
            if (Header != null) doc.Header = (Big2Header)Header.Clone(doc, isDeep);
            if (Body != null) doc.Body = (Big2Body)Body.Clone(doc, isDeep);
            return doc;
        }

        /// <summary>
        /// Entered just before the document's "{": {"Header":{...},"Body":{...},"Trace":{"Data":{...}}}.
        /// </summary>
        internal override void ParseFromJson(JsonTextReader reader)
        {
            Big2NodeReader.ParseJsonObject(reader, name =>
            {
                switch (name)
                {
                    case "Header":
                        Header = new Big2Header(this);
                        Header.ParseFromJson(reader);
                        break;
                    case "Body":
                        Body = new Big2Body(this);
                        Body.ParseFromJson(reader);
                        break;
                    case "Trace":
                        _Trace = new DataSet();
                        Big2NodeReader.ParseJsonObject(reader, child => { if (child == "Data") ParseFromJsonData(reader, _Trace); else GetJsonStringValue(reader); });
                        break;
                    default:
                        GetJsonStringValue(reader);
                        break;
                }
            });
        }

        /// <summary>
        /// Writes the document as a bare object, the top of a JSON text.
        /// </summary>
        internal override void WriteContentToJson(JsonWriter writer)
        {
            writer.WriteStartObject();
            if (Header != null) Header.WriteContentToJson(writer);
            if (Body != null) Body.WriteContentToJson(writer);
            if (_Trace != null)
            {
                writer.WritePropertyName("Trace");
                writer.WriteStartObject();
                WriteContentToJsonDataSet(writer, _Trace);
                writer.WriteEndObject();
            }
            writer.WriteEndObject();
        }
    }
}
