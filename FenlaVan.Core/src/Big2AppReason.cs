using System.Xml;
using Newtonsoft.Json;

namespace FenlaVan.Core.Document
{
    /// <summary>
    /// One reason of an approval, known by its ReasonId: &lt;AppReason&gt;&lt;ReasonId&gt;..&lt;/ReasonId&gt;&lt;/AppReason&gt;.
    /// </summary>
    public class Big2AppReason : Big2Node
    {
        public Big2AppReason(Big2Document document)
            : base(document)
        {
        }

        public override EnumBig2NodeType NodeType
        {
            get { return EnumBig2NodeType.AppReason; }
        }

        public string ReasonId { get; set; }

        internal override void Parse(XmlReader xmlReader)
        {
            Big2NodeReader.ParseChildren(xmlReader, Big2NodeReader.WorkflowNamespace, name =>
            {
                if (name == "ReasonId") ReasonId = GetElementValue(xmlReader);
            });
        }

        internal override void WriteContentTo(XmlWriter w)
        {
            w.WriteStartElement("", "AppReason", Big2NodeReader.WorkflowNamespace);
            if (ReasonId != null) w.WriteElementString("", "ReasonId", Big2NodeReader.WorkflowNamespace, ReasonId);
            w.WriteEndElement();
        }

        public override Big2Node Clone(Big2Document document, bool isDeep)
        {
            Big2AppReason appReason = new Big2AppReason(document);
            appReason.ReasonId = ReasonId;
            return appReason;
        }

        /// <summary>
        /// Entered on the reason's "{" (Big2Approve has read it), unlike the other nodes.
        /// </summary>
        internal override void ParseFromJson(JsonTextReader reader)
        {
            Big2NodeReader.ParseJsonProperties(reader, name =>
            {
                if (name == "ReasonId") ReasonId = GetJsonStringValue(reader);
                else GetJsonStringValue(reader);
            });
        }

        /// <summary>
        /// Writes a bare object, an item of the "AppReasons" array.
        /// </summary>
        internal override void WriteContentToJson(JsonWriter writer)
        {
            writer.WriteStartObject();
            Big2NodeReader.WriteJsonValue(writer, "ReasonId", ReasonId);
            writer.WriteEndObject();
        }
    }
}
