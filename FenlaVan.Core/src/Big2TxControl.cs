using System.Xml;
using Newtonsoft.Json;

namespace FenlaVan.Core.Document
{
    /// <summary>
    /// Names the transaction a document asks for: its job, its id and its display name.
    /// </summary>
    public class Big2TxControl : Big2Node
    {
        public Big2TxControl(Big2Document document)
            : base(document)
        {
        }

        public override EnumBig2NodeType NodeType
        {
            get { return EnumBig2NodeType.TxControl; }
        }

        public string JobId { get; set; }
        public string TxId { get; set; }
        public string TxName { get; set; }

        private void SetValue(string name, string value)
        {
            switch (name)
            {
                case "JobId": JobId = value; break;
                case "TxId": TxId = value; break;
                case "TxName": TxName = value; break;
                default: break;
            }
        }

        internal override void Parse(XmlReader xmlReader)
        {
            Big2NodeReader.ParseChildren(xmlReader, Big2NodeReader.DocumentNamespace, name => SetValue(name, GetElementValue(xmlReader)));
        }

        internal override void WriteContentTo(XmlWriter w)
        {
            w.WriteStartElement("", "Control", Big2NodeReader.DocumentNamespace);
            if (JobId != null) w.WriteElementString("", "JobId", Big2NodeReader.DocumentNamespace, JobId);
            if (TxId != null) w.WriteElementString("", "TxId", Big2NodeReader.DocumentNamespace, TxId);
            if (TxName != null) w.WriteElementString("", "TxName", Big2NodeReader.DocumentNamespace, TxName);
            w.WriteEndElement();
        }

        public override Big2Node Clone(Big2Document document, bool isDeep)
        {
            Big2TxControl control = new Big2TxControl(document);
            control.JobId = JobId;
            control.TxId = TxId;
            control.TxName = TxName;
            return control;
        }

        internal override void ParseFromJson(JsonTextReader reader)
        {
            Big2NodeReader.ParseJsonObject(reader, name => SetValue(name, GetJsonStringValue(reader)));
        }

        internal override void WriteContentToJson(JsonWriter writer)
        {
            writer.WritePropertyName("Control");
            writer.WriteStartObject();
            Big2NodeReader.WriteJsonValue(writer, "JobId", JobId);
            Big2NodeReader.WriteJsonValue(writer, "TxId", TxId);
            Big2NodeReader.WriteJsonValue(writer, "TxName", TxName);
            writer.WriteEndObject();
        }
    }
}
