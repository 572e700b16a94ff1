using System.Xml;
using Newtonsoft.Json;

namespace FenlaVan.Core.Document
{
    /// <summary>
    /// The detail part of an approval. It carries no values of its own: its presence is what is kept.
    /// </summary>
    public class Big2AppDetail : Big2Node
    {
        public Big2AppDetail(Big2Document document)
            : base(document)
        {
        }

        public override EnumBig2NodeType NodeType
        {
            get { return EnumBig2NodeType.AppDetail; }
        }

        internal override void Parse(XmlReader xmlReader)
        {
            Big2NodeReader.ParseChildren(xmlReader, Big2NodeReader.WorkflowNamespace, name => { });
        }

        internal override void WriteContentTo(XmlWriter w)
        {
            w.WriteStartElement("", "AppDetail", Big2NodeReader.WorkflowNamespace);
            w.WriteEndElement();
        }

        public override Big2Node Clone(Big2Document document, bool isDeep)
        {
            return new Big2AppDetail(document);
        }

        internal override void ParseFromJson(JsonTextReader reader)
        {
            Big2NodeReader.ParseJsonObject(reader, name => GetJsonStringValue(reader));
        }

        internal override void WriteContentToJson(JsonWriter writer)
        {
            writer.WritePropertyName("AppDetail");
            writer.WriteStartObject();
            writer.WriteEndObject();
        }
    }
}
