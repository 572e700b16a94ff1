/*
 * Holds the settings of a Reserve node and moves them to and from XML and JSON. Every field is
 * nullable, and null means unset: the writers skip null values and the parsers set only what is
 * present. Each setter checks the owning document's EditableMode and throws Big2Exception unless
 * the mode is NotEditable. Parse, ParseFromJson and Clone all assign through these setters, so
 * they are subject to the same check. Dates are kept as whole days and the time as hours and
 * minutes, using yyyyMMdd and HHmm text in both formats.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using Newtonsoft.Json;
using FenlaVan.Core;
using FenlaVan.Core.Document;

namespace FenlaVan.Core.Document
{
    public class Big2Reserve : Big2Node
    {
        /// <summary>
        /// A null in any of these fields means the value was never set, and the writers omit it.
        /// </summary>
        private EnumBig2Cycle? _Cycle;
        private String _Content;
        private EnumBig2HolidayProcess? _HolidayProcess;
        private DateTime? _StartDate;
        private DateTime? _EndDate;
        /// <summary>
        /// Only the hour and minute of this value are written; its date part is not kept.
        /// </summary>
        private DateTime? _Time;
        private String _Comment;

        public Big2Reserve(Big2Document document)
            : base(document) 
        { 
         }

        public override EnumBig2NodeType NodeType 
        { 
            get { return EnumBig2NodeType.Reserve; }
        }

        public EnumBig2Cycle? Cycle
        {
            get { return _Cycle; }
            set
            {
                // This guard is shared by every setter in this class: an assignment is accepted
                // only when EditableMode is exactly NotEditable, and any other mode throws before
                // the field changes.
                if (this.Document.EditableMode != EnumBig2EditableMode.NotEditable) throw (new Big2Exception("Sys-Document", "Document is not Not Editable"));
                _Cycle = value;
            }
        }
        

        public String Content
        {
            get { return _Content; }
            set
            {
                if (this.Document.EditableMode != EnumBig2EditableMode.NotEditable) throw (new Big2Exception("Sys-Document", "Document is not Not Editable"));
                _Content = value;
            }
        }

        public EnumBig2HolidayProcess? HolidayProcess
        {
            get { return _HolidayProcess; }
            set
            {
                if (this.Document.EditableMode != EnumBig2EditableMode.NotEditable) throw (new Big2Exception("Sys-Document", "Document is not Not Editable"));
                _HolidayProcess = value;
            }
        }

        public DateTime? StartDate
        {
            get { return _StartDate; }
            set
            {
                if (this.Document.EditableMode != EnumBig2EditableMode.NotEditable) throw (new Big2Exception("Sys-Document", "Document is not Not Editable"));
                // A non-null value is cut down to midnight by formatting it as yyyyMMdd and
                // parsing it back, so a value at 17:45 is stored as 00:00 on the same day.
                _StartDate = (value == null) ? value : DateTime.ParseExact(((DateTime)value).ToString("yyyyMMdd"), "yyyyMMdd", null);
            }
        }

        public DateTime? EndDate
        {
            get { return _EndDate; }
            set
            {
                if (this.Document.EditableMode != EnumBig2EditableMode.NotEditable) throw (new Big2Exception("Sys-Document", "Document is not Not Editable"));
                // This applies the same day-only truncation as StartDate.
                _EndDate = (value == null) ? value : DateTime.ParseExact(((DateTime)value).ToString("yyyyMMdd"), "yyyyMMdd", null);
            }
        }

        public DateTime? Time
        {
            get { return _Time; }
            set
            {
                if (this.Document.EditableMode != EnumBig2EditableMode.NotEditable) throw (new Big2Exception("Sys-Document", "Document is not Not Editable"));
                // The value is stored with its full date and seconds, but the writers keep only
                // HHmm, so the date and the seconds are lost in a round trip.
                _Time = value;
            }
        }

        public String Comment
        {
            get { return _Comment; }
            set
            {
                if (this.Document.EditableMode != EnumBig2EditableMode.NotEditable) throw (new Big2Exception("Sys-Document", "Document is not Not Editable"));
                _Comment = value;
            }
        }

        /// <summary>
        /// This follows the same reading pattern as the Approve parser: children are read until the
        /// first end tag at this level, and elements outside the document namespace or unexpected
        /// node types throw.
        /// </summary>
        internal override void Parse(XmlReader xmlReader)
        {
            if (xmlReader.IsEmptyElement) return;
            while (xmlReader.Read()) switch (xmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (xmlReader.NamespaceURI)
                        {
                            case "http://schemas.workflow.example/2013/Document":
                                switch (xmlReader.LocalName)
                                {
                                    // Enum.Parse returns an object, which is cast to the enum and
                                    // then widened to the nullable property. A name that is not a
                                    // member throws ArgumentException.
                                    case "Cycle": this.Cycle = (EnumBig2Cycle)Enum.Parse(typeof(EnumBig2Cycle), base.GetElementValue(xmlReader)); break;
                                    case "Content": this.Content = base.GetElementValue(xmlReader); break;
                                    // The element and the JSON key are spelled HolydayProcess in
                                    // both readers and both writers, unlike the property name;
                                    // changing only one side breaks round trips.
                                    case "HolydayProcess": this.HolidayProcess = (EnumBig2HolidayProcess)Enum.Parse(typeof(EnumBig2HolidayProcess), base.GetElementValue(xmlReader)); break;
                                    // The text must be exactly in yyyyMMdd form or ParseExact
                                    // throws FormatException. The parsed value is already
                                    // midnight, so the setter's truncation changes nothing.
                                    case "StartDate": this.StartDate = DateTime.ParseExact(base.GetElementValue(xmlReader), "yyyyMMdd", null); break;
                                    case "EndDate": this.EndDate = DateTime.ParseExact(base.GetElementValue(xmlReader), "yyyyMMdd", null);; break;
                                    // HHmm text such as 0930 parses to 09:30 on the current date,
                                    // because the format carries no date.
                                    case "Time": this.Time = DateTime.ParseExact(base.GetElementValue(xmlReader), "HHmm", null); break;
                                    case "Comment": this.Comment = base.GetElementValue(xmlReader); break;
                                    default:
                                        break;
                                }
                                break;
                            default:
                                throw new Big2Exception("Sys-Document", "Unexpected node type " + xmlReader.NodeType + ".");
                        }
                        break;
                    case XmlNodeType.ProcessingInstruction:
                    case XmlNodeType.SignificantWhitespace:
                    case XmlNodeType.Whitespace:
                        break;
                    case XmlNodeType.EndElement:
                        return;
                    default:
                        throw new Big2Exception("Sys-Document", "Unexpected node type " + xmlReader.NodeType + ".");
                }
        }

        internal override void WriteContentTo(XmlWriter w)
        {
            w.WriteStartElement("", "Reserve", "http://schemas.workflow.example/2013/Document");
            
            // ToString on the nullable enum yields the member name, which is the same text
            // Enum.Parse expects on reading.
            if (this.Cycle != null) w.WriteElementString("", "Cycle", "http://schemas.workflow.example/2013/Document", this.Cycle.ToString());
            if (this.Content != null) w.WriteElementString("", "Content", "http://schemas.workflow.example/2013/Document", this.Content);
            if (this.HolidayProcess != null) w.WriteElementString("", "HolydayProcess", "http://schemas.workflow.example/2013/Document", this.HolidayProcess.ToString());
            if (this.StartDate != null) w.WriteElementString("", "StartDate", "http://schemas.workflow.example/2013/Document", ((DateTime)this.StartDate).ToString("yyyyMMdd"));
            if (this.EndDate != null) w.WriteElementString("", "EndDate", "http://schemas.workflow.example/2013/Document", ((DateTime)this.EndDate).ToString("yyyyMMdd"));
            // Only the hours and minutes are written, in 24-hour form, so 14:05:30 becomes 1405.
            if (this.Time != null) w.WriteElementString("", "Time", "http://schemas.workflow.example/2013/Document", ((DateTime)this.Time).ToString("HHmm"));
            if (this.Comment != null) w.WriteElementString("", "Comment", "http://schemas.workflow.example/2013/Document", this.Comment);
            
            w.WriteEndElement();
        }
        
        /// <summary>
        /// Builds a new node bound to the target document and fills it through the overload below.
        /// </summary>
        public override Big2Node Clone(Big2Document document, Boolean isDeep)
        {
            Big2Reserve reserve = new Big2Reserve(document);
            this.Clone(reserve, document, isDeep);
            return reserve;
        }

        /// <summary>
        /// Copies every field through the target's setters, so the target document must be in
        /// NotEditable mode. The dates pass through truncation again, which changes nothing, and a
        /// target that is not a Big2Reserve fails the cast.
        /// </summary>
        public override void Clone(Big2Node big2Node, Big2Document document, Boolean isDeep)
        {
            base.Clone(big2Node, document, isDeep);
            Big2Reserve reserve = (Big2Reserve)big2Node;

            reserve.Cycle = this.Cycle;
            reserve.Content = this.Content;
            reserve.HolidayProcess = this.HolidayProcess;
            reserve.StartDate = this.StartDate;
            reserve.EndDate = this.EndDate;
            reserve.Time = this.Time;
            reserve.Comment = this.Comment;
        }

        /// <summary>
        /// JSON-LoadStream 
        /// </summary>
        internal override void ParseFromJson(JsonTextReader reader)
        {
            // The first Read must land on StartObject. If the stream has already ended, the method
            // returns with the node unchanged.
            if (!reader.Read()) return;
            if (reader.TokenType != JsonToken.StartObject)
                throw new Big2Exception("Sys-Document", "Unexpected node type " + reader.TokenType + ".");

            while (reader.Read())
            {
                switch (reader.TokenType)
                {
                    case JsonToken.PropertyName:
                        switch (reader.Value as string)
                        {
                            // JSON values follow the XML rules: enum names, yyyyMMdd dates and
                            // HHmm time, each read as a string.
                            case "Cycle": this.Cycle = (EnumBig2Cycle)Enum.Parse(typeof(EnumBig2Cycle), base.GetJsonStringValue(reader)); break;
                            case "Content": this.Content = base.GetJsonStringValue(reader); break;
                            case "HolydayProcess": this.HolidayProcess = (EnumBig2HolidayProcess)Enum.Parse(typeof(EnumBig2HolidayProcess), base.GetJsonStringValue(reader)); break;
                            case "StartDate": this.StartDate = DateTime.ParseExact(base.GetJsonStringValue(reader), "yyyyMMdd", null); break;
                            case "EndDate": this.EndDate = DateTime.ParseExact(base.GetJsonStringValue(reader), "yyyyMMdd", null);; break;
                            case "Time": this.Time = DateTime.ParseExact(base.GetJsonStringValue(reader), "HHmm", null); break;
                            case "Comment": this.Comment = base.GetJsonStringValue(reader); break;
                            default:
                                this.GetJsonStringValue(reader); // drop value
                                break;
                        }
                        break;
                    case JsonToken.EndObject:
                        return;
                    default:
                        throw new Big2Exception("Sys-Document", "Unexpected node type " + reader.TokenType + ".");
                }
            }
        }

        /// <summary>
        /// JSON-WriteStream 
        /// </summary>
        internal override void WriteContentToJson(JsonWriter writer)
        {
            // Writes a property named Reserve followed by its object, so the caller must already
            // have an object open.
            writer.WritePropertyName("Reserve");
            writer.WriteStartObject();

            // A null field produces no property, and a set field is written as a string, never as
            // a JSON date or number.
            if (this.Cycle != null)
            {
                writer.WritePropertyName("Cycle");
                writer.WriteValue(this.Cycle.ToString());
            }
            if (this.Content != null)
            {
                writer.WritePropertyName("Content");
                writer.WriteValue(this.Content);
            }
            if (this.HolidayProcess != null)
            {
                writer.WritePropertyName("HolydayProcess");
                writer.WriteValue(this.HolidayProcess.ToString());
            }
            if (this.StartDate != null)
            {
                writer.WritePropertyName("StartDate");
                writer.WriteValue(((DateTime)this.StartDate).ToString("yyyyMMdd"));
            }
            if (this.EndDate != null)
            {
                writer.WritePropertyName("EndDate");
                writer.WriteValue(((DateTime)this.EndDate).ToString("yyyyMMdd"));
            }
            if (this.Time != null)
            {
                writer.WritePropertyName("Time");
                writer.WriteValue(((DateTime)this.Time).ToString("HHmm"));
            }
            if (this.Comment != null)
            {
                writer.WritePropertyName("Comment");
                writer.WriteValue(this.Comment);
            }
            
            writer.WriteEndObject();
        }
     }
}
