using System.Xml;
using Newtonsoft.Json;

namespace FenlaVan.Core.Document
{
    /// <summary>
    /// Body of a simple document: one transaction.
    /// </summary>
    public class Big2Simple : Big2Node
    {
        public Big2Simple(Big2Document document)
            : base(document)
        {
        }

        public override EnumBig2NodeType NodeType
        {
            get { return EnumBig2NodeType.Simple; }
        }

        public Big2Tx Tx { get; set; }

        internal override void Parse(XmlReader xmlReader)
        {
            Big2NodeReader.ParseChildren(xmlReader, Big2NodeReader.DocumentNamespace, name =>
            {
                if (name != "Tx") return;
                Tx = new Big2Tx(Document, null);
                Tx.Parse(xmlReader);
            });
        }

        internal override void WriteContentTo(XmlWriter w)
        {
            w.WriteStartElement("", "Simple", Big2NodeReader.DocumentNamespace);
            if (Tx != null) Tx.WriteContentTo(w);
            w.WriteEndElement();
        }

        public override Big2Node Clone(Big2Document document, bool isDeep)
        {
            Big2Simple simple = new Big2Simple(document);
            if (isDeep && Tx != null) simple.Tx = (Big2Tx)Tx.Clone(document, isDeep);
            return simple;
        }

        internal override void ParseFromJson(JsonTextReader reader)
        {
            Big2NodeReader.ParseJsonObject(reader, name =>
            {
                if (name != "Tx")
                {
                    GetJsonStringValue(reader);
                    return;
                }
                Tx = new Big2Tx(Document, null);
                Tx.ParseFromJson(reader);
            });
        }

        internal override void WriteContentToJson(JsonWriter writer)
        {
            writer.WritePropertyName("Simple");
            writer.WriteStartObject();
            if (Tx != null) Tx.WriteContentToJson(writer);
            writer.WriteEndObject();
        }
    }
}
