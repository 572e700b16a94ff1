using System.Xml;
using Newtonsoft.Json;

namespace FenlaVan.Core.Document
{
    /// <summary>
    /// Holds the one node that the document type calls for: a Login or a Simple transaction.
    /// </summary>
    public class Big2Body : Big2Node
    {
        public Big2Body(Big2Document document)
            : base(document)
        {
        }

        public override EnumBig2NodeType NodeType
        {
            get { return EnumBig2NodeType.Body; }
        }

        public Big2Node DocTypeNode { get; set; }

        public Big2Login Login
        {
            get { return DocTypeNode as Big2Login; }
        }

        public Big2Simple Simple
        {
            get { return DocTypeNode as Big2Simple; }
        }

        private Big2Node NewDocTypeNode(string name)
        {
            switch (name)
            {
                case "Login": return new Big2Login(Document);
                case "Simple": return new Big2Simple(Document);
                default: return null;
            }
        }

        internal override void Parse(XmlReader xmlReader)
        {
            Big2NodeReader.ParseChildren(xmlReader, Big2NodeReader.DocumentNamespace, name =>
            {
                Big2Node node = NewDocTypeNode(name);
                if (node == null) return;
                DocTypeNode = node;
                node.Parse(xmlReader);
            });
        }

        internal override void WriteContentTo(XmlWriter w)
        {
            w.WriteStartElement("", "Body", Big2NodeReader.DocumentNamespace);
            if (DocTypeNode != null) DocTypeNode.WriteContentTo(w);
            w.WriteEndElement();
        }

        public override Big2Node Clone(Big2Document document, bool isDeep)
        {
            Big2Body body = new Big2Body(document);
            if (isDeep && DocTypeNode != null) body.DocTypeNode = DocTypeNode.Clone(document, isDeep);
            return body;
        }

        internal override void ParseFromJson(JsonTextReader reader)
        {
            Big2NodeReader.ParseJsonObject(reader, name =>
            {
                Big2Node node = NewDocTypeNode(name);
                if (node == null)
                {
                    GetJsonStringValue(reader);
                    return;
                }
                DocTypeNode = node;
                node.ParseFromJson(reader);
            });
        }

        internal override void WriteContentToJson(JsonWriter writer)
        {
            writer.WritePropertyName("Body");
            writer.WriteStartObject();
            if (DocTypeNode != null) DocTypeNode.WriteContentToJson(writer);
            writer.WriteEndObject();
        }
    }
}
