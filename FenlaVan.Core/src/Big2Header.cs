using System;
using System.Globalization;
using System.Xml;
using Newtonsoft.Json;

namespace FenlaVan.Core.Document
{
    /// <summary>
    /// Who sends the document, what it asks for, and (on a reply) the server's time and result.
    /// Each value is a child element, written only when set.
    /// </summary>
    public class Big2Header : Big2Node
    {
        public Big2Header(Big2Document document)
            : base(document)
        {
        }

        public override EnumBig2NodeType NodeType
        {
            get { return EnumBig2NodeType.Header; }
        }

        public EnumBig2ReqType ReqType { get; set; }
        public EnumBig2ProcType ProcType { get; set; }
        public EnumBig2DocType DocType { get; set; }
        public int Seqno { get; set; }
        /// <summary>
        /// Time of the request, or the server's time on a reply; whole seconds travel.
        /// </summary>
        public DateTime TxDateTime { get; set; }
        public string UploadGuid { get; set; }
        public bool IsTrace { get; set; }
        public string CoId { get; set; }
        public string UserId { get; set; }
        public string OriginUserId { get; set; }
        public string MediaType { get; set; }
        public string LangKindCd { get; set; }
        public string DocTitle { get; set; }
        /// <summary>
        /// "OK" when the server did what was asked (see Big2Utility.IsOK), else the server's error code.
        /// </summary>
        public string ResultCd { get; set; }

        private string[][] Values
        {
            get
            {
                return new string[][]
                {
                    new string[] { "ReqType", ReqType.ToString() },
                    new string[] { "ProcType", ProcType.ToString() },
                    new string[] { "DocType", DocType.ToString() },
                    new string[] { "Seqno", Seqno == 0 ? null : Seqno.ToString(CultureInfo.InvariantCulture) },
                    new string[] { "TxDateTime", TxDateTime == default(DateTime) ? null : TxDateTime.ToString("yyyyMMddHHmmss") },
                    new string[] { "UploadGuid", UploadGuid },
                    new string[] { "IsTrace", IsTrace ? "True" : null },
                    new string[] { "CoId", CoId },
                    new string[] { "UserId", UserId },
                    new string[] { "OriginUserId", OriginUserId },
                    new string[] { "MediaType", MediaType },
                    new string[] { "LangKindCd", LangKindCd },
                    new string[] { "DocTitle", DocTitle },
                    new string[] { "ResultCd", ResultCd },
                };
            }
        }

        private void SetValue(string name, string value)
        {
            switch (name)
            {
                case "ReqType": ReqType = (EnumBig2ReqType)Enum.Parse(typeof(EnumBig2ReqType), value); break;
                case "ProcType": ProcType = (EnumBig2ProcType)Enum.Parse(typeof(EnumBig2ProcType), value); break;
                case "DocType": DocType = (EnumBig2DocType)Enum.Parse(typeof(EnumBig2DocType), value); break;
                case "Seqno": Seqno = int.Parse(value, CultureInfo.InvariantCulture); break;
                case "TxDateTime": TxDateTime = DateTime.ParseExact(value, "yyyyMMddHHmmss", null); break;
                case "UploadGuid": UploadGuid = value; break;
                case "IsTrace": IsTrace = value.ToUpper() == "TRUE"; break;
                case "CoId": CoId = value; break;
                case "UserId": UserId = value; break;
                case "OriginUserId": OriginUserId = value; break;
                case "MediaType": MediaType = value; break;
                case "LangKindCd": LangKindCd = value; break;
                case "DocTitle": DocTitle = value; break;
                case "ResultCd": ResultCd = value; break;
                default: break;
            }
        }

        internal override void Parse(XmlReader xmlReader)
        {
            Big2NodeReader.ParseChildren(xmlReader, Big2NodeReader.DocumentNamespace, name => SetValue(name, GetElementValue(xmlReader)));
        }

        internal override void WriteContentTo(XmlWriter w)
        {
            w.WriteStartElement("", "Header", Big2NodeReader.DocumentNamespace);
            foreach (string[] nameValue in Values)
            {
                if (nameValue[1] != null) w.WriteElementString("", nameValue[0], Big2NodeReader.DocumentNamespace, nameValue[1]);
            }
            w.WriteEndElement();
        }

        public override Big2Node Clone(Big2Document document, bool isDeep)
        {
            Big2Header header = new Big2Header(document);
            foreach (string[] nameValue in Values)
            {
                if (nameValue[1] != null) header.SetValue(nameValue[0], nameValue[1]);
            }
            return header;
        }

        internal override void ParseFromJson(JsonTextReader reader)
        {
            Big2NodeReader.ParseJsonObject(reader, name => SetValue(name, GetJsonStringValue(reader)));
        }

        internal override void WriteContentToJson(JsonWriter writer)
        {
            writer.WritePropertyName("Header");
            writer.WriteStartObject();
            foreach (string[] nameValue in Values)
                Big2NodeReader.WriteJsonValue(writer, nameValue[0], nameValue[1]);
            writer.WriteEndObject();
        }
    }
}
