using System;
using System.Xml;
using Newtonsoft.Json;

namespace FenlaVan.Core.Document
{
    /// <summary>
    /// The reading loops that the nodes of this namespace share, with the rules of Big2Node.ParseData.
    /// </summary>
    internal static class Big2NodeReader
    {
        internal const string DocumentNamespace = "http://schemas.fenlavan.co.kr/2013/Document";
        internal const string WorkflowNamespace = "http://schemas.workflow.example/2013/Document";

        /// <summary>
        /// Entered on the node's start element; hands each child element's local name to onChild and
        /// returns at the node's end tag. Elements of another namespace, text and comments throw.
        /// </summary>
        internal static void ParseChildren(XmlReader xmlReader, string namespaceURI, Action<string> onChild)
        {
            if (xmlReader.IsEmptyElement)
                return;

            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (xmlReader.NamespaceURI != namespaceURI)
                            throw new Big2Exception("Sys-Document", "Unexpected node type " + xmlReader.NodeType + ".");
                        onChild(xmlReader.LocalName);
                        break;
                    case XmlNodeType.ProcessingInstruction:
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.SignificantWhitespace:
                        break;
                    case XmlNodeType.EndElement:
                        return;
                    default:
                        throw new Big2Exception("Sys-Document", "Unexpected node type " + xmlReader.NodeType + ".");
                }
            }
        }

        /// <summary>
        /// Entered just before the node's "{"; hands each property name to onProperty, which must read
        /// its value, and returns at the matching "}".
        /// </summary>
        internal static void ParseJsonObject(JsonTextReader reader, Action<string> onProperty)
        {
            if (!reader.Read())
                return;
            if (reader.TokenType != JsonToken.StartObject)
                throw new Big2Exception("Sys-Document", "Unexpected node type " + reader.TokenType + ".");

            ParseJsonProperties(reader, onProperty);
        }

        /// <summary>
        /// Same as ParseJsonObject, entered after the "{".
        /// </summary>
        internal static void ParseJsonProperties(JsonTextReader reader, Action<string> onProperty)
        {
            while (reader.Read())
            {
                switch (reader.TokenType)
                {
                    case JsonToken.PropertyName:
                        onProperty(reader.Value as string);
                        break;
                    case JsonToken.EndObject:
                        return;
                    default:
                        throw new Big2Exception("Sys-Document", "Unexpected node type " + reader.TokenType + ".");
                }
            }
        }

        internal static void WriteJsonValue(JsonWriter writer, string name, string value)
        {
            if (value == null)
                return;
            writer.WritePropertyName(name);
            writer.WriteValue(value);
        }
    }
}
