using System.Data;
using System.Xml;
using Newtonsoft.Json;

namespace FenlaVan.Core.Document
{
    /// <summary>
    /// Body of a login: the request's "Default" table (LOGINID, PASSWD), or the reply's session tables.
    /// </summary>
    public class Big2Login : Big2Node
    {
        public Big2Login(Big2Document document)
            : base(document)
        {
        }

        public override EnumBig2NodeType NodeType
        {
            get { return EnumBig2NodeType.Login; }
        }

        public DataSet Data { get; set; }

        internal override void Parse(XmlReader xmlReader)
        {
            Big2NodeReader.ParseChildren(xmlReader, Big2NodeReader.DocumentNamespace, name =>
            {
                if (name != "Data") return;
                Data = new DataSet();
                ParseData(xmlReader, Data);
            });
        }

        internal override void WriteContentTo(XmlWriter w)
        {
            w.WriteStartElement("", "Login", Big2NodeReader.DocumentNamespace);
            WriteContentToDataSet(w, Data);
            w.WriteEndElement();
        }

        public override Big2Node Clone(Big2Document document, bool isDeep)
        {
            Big2Login login = new Big2Login(document);
            login.Data = CloneDataSet(this, document, isDeep, Data);
            return login;
        }

        internal override void ParseFromJson(JsonTextReader reader)
        {
            Big2NodeReader.ParseJsonObject(reader, name =>
            {
                if (name == "Data") ParseFromJsonData(reader);
                else GetJsonStringValue(reader);
            });
        }

        /// <summary>
        /// Reads the JSON DataSet that starts after the reader into a new Data.
        /// </summary>
        internal void ParseFromJsonData(JsonTextReader reader)
        {
            Data = new DataSet();
            ParseFromJsonData(reader, Data);
        }

        internal override void WriteContentToJson(JsonWriter writer)
        {
            writer.WritePropertyName("Login");
            writer.WriteStartObject();
            WriteContentToJsonDataSet(writer, Data);
            writer.WriteEndObject();
        }
    }
}
