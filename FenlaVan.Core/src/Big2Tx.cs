using System.Data;
using System.Xml;
using Newtonsoft.Json;

namespace FenlaVan.Core.Document
{
    /// <summary>
    /// A transaction: which one (Control) and its data. &lt;Tx ID=".."&gt;&lt;Control/&gt;&lt;Data/&gt;&lt;/Tx&gt;
    /// </summary>
    public class Big2Tx : Big2BodyItem
    {
        public Big2Tx(Big2Document document, string id)
            : base(document, id)
        {
        }

        public override EnumBig2NodeType NodeType
        {
            get { return EnumBig2NodeType.Tx; }
        }

        public Big2TxControl Control { get; set; }

        public DataSet Data { get; set; }

        internal override void Parse(XmlReader xmlReader)
        {
            string id = XmlAttributeValue(xmlReader, "ID");
            if (id != null) ID = id;
            Big2NodeReader.ParseChildren(xmlReader, Big2NodeReader.DocumentNamespace, name =>
            {
                switch (name)
                {
                    case "Control":
                        Control = new Big2TxControl(Document);
                        Control.Parse(xmlReader);
                        break;
                    case "Data":
                        Data = new DataSet();
                        ParseData(xmlReader, Data);
                        break;
                }
            });
        }

        internal override void WriteContentTo(XmlWriter w)
        {
            w.WriteStartElement("", "Tx", Big2NodeReader.DocumentNamespace);
            if (ID != null) w.WriteAttributeString("ID", ID);
            if (Control != null) Control.WriteContentTo(w);
            WriteContentToDataSet(w, Data);
            w.WriteEndElement();
        }

        public override Big2Node Clone(Big2Document document, bool isDeep)
        {
            Big2Tx tx = new Big2Tx(document, ID);
            if (isDeep && Control != null) tx.Control = (Big2TxControl)Control.Clone(document, isDeep);
            tx.Data = CloneDataSet(this, document, isDeep, Data);
            return tx;
        }

        internal override void ParseFromJson(JsonTextReader reader)
        {
            Big2NodeReader.ParseJsonObject(reader, name =>
            {
                switch (name)
                {
                    case "ID":
                        ID = GetJsonStringValue(reader);
                        break;
                    case "Control":
                        Control = new Big2TxControl(Document);
                        Control.ParseFromJson(reader);
                        break;
                    case "Data":
                        Data = new DataSet();
                        ParseFromJsonData(reader, Data);
                        break;
                    default:
                        GetJsonStringValue(reader);
                        break;
                }
            });
        }

        internal override void WriteContentToJson(JsonWriter writer)
        {
            writer.WritePropertyName("Tx");
            writer.WriteStartObject();
            Big2NodeReader.WriteJsonValue(writer, "ID", ID);
            if (Control != null) Control.WriteContentToJson(writer);
            WriteContentToJsonDataSet(writer, Data);
            writer.WriteEndObject();
        }
    }
}
