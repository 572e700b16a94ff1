/*
 * Holds the settings of an Approve node in a Big2Document and moves them to and from XML and JSON.
 * The scalar settings and AppDetail sit behind setters that refuse changes while the owning
 * document is in Exec mode. The parsers fill the node through those same setters, so loading into
 * an Exec-mode document throws. Approval reasons live in a list that is created on first use, and
 * AddAppReason keeps that list free of repeated ReasonId values. The writers omit settings left at
 * their defaults, so an absent element reads back as the default. Clone copies the settings and
 * the reasons, and copies AppDetail only on a deep clone.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Collections.Generic;
using Newtonsoft.Json;
using FenlaVan.Core;
using FenlaVan.Core.Document;

namespace FenlaVan.Core.Document
{
    public class Big2Approve : Big2Node
    {
        private string _AppId;
        /// <summary>
        /// Stays null until the AppReasons getter first runs, which is why code in this class reads
        /// the property rather than the field.
        /// </summary>
        private List<Big2AppReason> _AppReasons;
        /// <summary>
        /// Non is the unset value for each use-type field: the writers skip it, and the parsers
        /// leave it in place when the element or property is absent.
        /// </summary>
        private EnumBig2UseType _RelTaskUseType = EnumBig2UseType.Non;
        private Boolean _IsRelTaskDirectEditAble = false;
        private EnumBig2UseType _OpinionUseType = EnumBig2UseType.Non;
        private EnumBig2UseType _AppLineUseType = EnumBig2UseType.Non;
        private EnumBig2UseType _AttachFileUseType = EnumBig2UseType.Non;
        /// <summary>
        /// Null means no detail. Only a deep Clone copies it, and the writers emit it only when it
        /// is set.
        /// </summary>
        private Big2AppDetail _AppDetail = null;

        /// <summary>
        /// The document passed here is the one whose EditableMode every guarded setter below reads
        /// through this.Document.
        /// </summary>
        public Big2Approve(Big2Document document)
            : base(document) 
        {
        }

        public override EnumBig2NodeType NodeType 
        { 
            get { return EnumBig2NodeType.Approve; }
        }

        public String AppId
        {
            get { return _AppId; }
            set
            {
                // This guard is shared by every setter in this class: an Exec-mode document
                // rejects the change with Big2Exception before the field is touched.
                if (this.Document.EditableMode == EnumBig2EditableMode.Exec) throw (new Big2Exception("Sys-Document", "Document is not Not Editable"));
                // Null is stored as is and any other value is trimmed, so "  A1 " becomes "A1",
                // and the writers emit the trimmed text.
                _AppId = ((value == null) ? value : value.Trim());
            }
        }
        
        public EnumBig2UseType RelTaskUseType
        {
            get { return _RelTaskUseType; }
            set
            {
                if (this.Document.EditableMode == EnumBig2EditableMode.Exec) throw (new Big2Exception("Sys-Document", "Document is not Not Editable"));
                _RelTaskUseType = value;
            }
        }

        public Boolean IsRelTaskDirectEditAble
        {
            get { return _IsRelTaskDirectEditAble; }
            set
            {
                if (this.Document.EditableMode == EnumBig2EditableMode.Exec) throw (new Big2Exception("Sys-Document", "Document is not Not Editable"));
                _IsRelTaskDirectEditAble = value;
            }
        }

        public EnumBig2UseType OpinionUseType
        {
            get { return _OpinionUseType; }
            set
            {
                if (this.Document.EditableMode == EnumBig2EditableMode.Exec) throw (new Big2Exception("Sys-Document", "Document is not Not Editable"));
                _OpinionUseType = value;
            }
        }

        public EnumBig2UseType AppLineUseType
        {
            get { return _AppLineUseType; }
            set
            {
                if (this.Document.EditableMode == EnumBig2EditableMode.Exec) throw (new Big2Exception("Sys-Document", "Document is not Not Editable"));
                _AppLineUseType = value;
            }
        }

        public EnumBig2UseType AttachFileUseType
        {
            get { return _AttachFileUseType; }
            set
            {
                if (this.Document.EditableMode == EnumBig2EditableMode.Exec) throw (new Big2Exception("Sys-Document", "Document is not Not Editable"));
                _AttachFileUseType = value;
            }
        }

        /// <summary>
        /// Neither this property nor the add and remove methods check the editable mode, so the
        /// list can change even when the setters would throw.
        /// </summary>
        public List<Big2AppReason> AppReasons
        {
            get
            {
                if (_AppReasons == null) _AppReasons = new List<Big2AppReason>();
                return _AppReasons;
            }
        }

        public Big2AppDetail AppDetail
        {
            get { return _AppDetail; }
            set
            {
                if (this.Document.EditableMode == EnumBig2EditableMode.Exec) throw (new Big2Exception("Sys-Document", "Document is not Not Editable"));
                _AppDetail = value;
            }
        }

        /// <summary>
        /// A reason whose ReasonId equals one already in the list is skipped silently, so repeated
        /// adds of the same id keep one entry. With an empty list nothing is compared and the
        /// reason is added directly. Each add scans the whole list once.
        /// </summary>
        public void AddAppReason(Big2AppReason appReason)
        {
            foreach (Big2AppReason temp in this.AppReasons) if (temp.ReasonId == appReason.ReasonId) return;
            this.AppReasons.Add(appReason);
        }

        public void RemoveAppReason(Big2AppReason appReason)
        {
            // Removal uses the list's default equality test (reference equality unless
            // Big2AppReason overrides Equals), not a ReasonId match.
            this.AppReasons.Remove(appReason);
        }


        /// <summary>
        /// Called with the reader on this node's start element. It reads children until the first
        /// end tag at this level, which is this node's own, so each child read must consume its
        /// element fully. A self-closing element has no children and returns at once.
        /// </summary>
        internal override void Parse(XmlReader xmlReader)
        {
            if (xmlReader.IsEmptyElement) return;
            while (xmlReader.Read()) switch (xmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Children must be in the document namespace; an element from any other
                        // namespace aborts the load.
                        switch (xmlReader.NamespaceURI)
                        {
                            case "http://schemas.workflow.example/2013/Document":
                                switch (xmlReader.LocalName)
                                {
                                    case "AppId": this.AppId = base.GetElementValue(xmlReader); break;
                                    // Enum.Parse is case-sensitive here and throws on a name that
                                    // is not an EnumBig2UseType member. The writers produce member
                                    // names through ToString, so text written by this class reads
                                    // back unchanged.
                                    case "RelTaskUseType": this.RelTaskUseType = (EnumBig2UseType)Enum.Parse(typeof(EnumBig2UseType), base.GetElementValue(xmlReader)); break;
                                    // Only text equal to TRUE ignoring case gives true, so "1",
                                    // "yes" or empty text give false. The writer's bool text
                                    // "True" uppercases to TRUE.
                                    case "IsRelTaskDirectEditAble": this.IsRelTaskDirectEditAble = (base.GetElementValue(xmlReader).ToUpper() == "TRUE") ? true : false; break;
                                    case "OpinionUseType": this.OpinionUseType = (EnumBig2UseType)Enum.Parse(typeof(EnumBig2UseType), base.GetElementValue(xmlReader)); break;
                                    case "AppLineUseType": this.AppLineUseType = (EnumBig2UseType)Enum.Parse(typeof(EnumBig2UseType), base.GetElementValue(xmlReader)); break;
                                    case "AttachFileUseType": this.AttachFileUseType = (EnumBig2UseType)Enum.Parse(typeof(EnumBig2UseType), base.GetElementValue(xmlReader)); break;
                                    // ParseAppReasons returns on the wrapper's own end tag, so
                                    // this loop carries on with the next sibling element.
                                    case "AppReasons": this.ParseAppReasons(xmlReader); break;
                                    case "AppDetail":
                                        // The detail is attached before it is parsed, so the
                                        // setter's Exec check fires before any of the detail's
                                        // content is read.
                                        Big2AppDetail v = new Big2AppDetail(this.Document);
                                        this.AppDetail = v;
                                        v.Parse(xmlReader);
                                        break;
                                    // Other local names in the document namespace match no case
                                    // and set nothing.
                                    default:
                                        break;
                                }
                                break;
                            default:
                                throw new Big2Exception("Sys-Document", "Unexpected node type " + xmlReader.NodeType + ".");
                        }
                        break;
                    // Processing instructions and whitespace between children carry no data; any
                    // other node type the reader reports falls to the default branch and throws.
                    case XmlNodeType.ProcessingInstruction:
                    case XmlNodeType.SignificantWhitespace:
                    case XmlNodeType.Whitespace:
                        break;
                    // This is this node's own end tag, and returning leaves the reader on it for
                    // the caller.
                    case XmlNodeType.EndElement:
                        return;
                    default:
                        throw new Big2Exception("Sys-Document", "Unexpected node type " + xmlReader.NodeType + ".");
                }
        }

        /// <summary>
        /// Reads the AppReasons wrapper. Each AppReason child becomes a new Big2AppReason that is
        /// added through AddAppReason and then parsed, and the wrapper's end tag ends the loop. An
        /// empty &lt;AppReasons/&gt; adds nothing.
        /// </summary>
        private void ParseAppReasons(XmlReader xmlReader)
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
                                    case "AppReason":
                                        Big2AppReason v = new Big2AppReason(this.Document);
                                        this.AddAppReason(v);
                                        v.Parse(xmlReader);
                                        break;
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
            // Everything below is nested in one Approve element in the document namespace; the
            // empty prefix lets the writer choose the prefix.
            w.WriteStartElement("", "Approve", "http://schemas.workflow.example/2013/Document");

            // A null AppId writes no element, and a later Parse then leaves AppId null.
            if (this.AppId != null) w.WriteElementString("", "AppId", "http://schemas.workflow.example/2013/Document", this.AppId);
            
            // Default values produce no element: a use type of Non and a false flag are skipped.
            // Parse reads them back as the same defaults because the fields start at those values.
            if (this.RelTaskUseType != EnumBig2UseType.Non) w.WriteElementString("", "RelTaskUseType", "http://schemas.workflow.example/2013/Document", this.RelTaskUseType.ToString());
            // bool.ToString gives "True", which Parse accepts through its uppercase comparison.
            if (this.IsRelTaskDirectEditAble) w.WriteElementString("", "IsRelTaskDirectEditAble", "http://schemas.workflow.example/2013/Document", this.IsRelTaskDirectEditAble.ToString());
            if (this.OpinionUseType != EnumBig2UseType.Non) w.WriteElementString("", "OpinionUseType", "http://schemas.workflow.example/2013/Document", this.OpinionUseType.ToString());
            if (this.AppLineUseType != EnumBig2UseType.Non) w.WriteElementString("", "AppLineUseType", "http://schemas.workflow.example/2013/Document", this.AppLineUseType.ToString());
            if (this.AttachFileUseType != EnumBig2UseType.Non) w.WriteElementString("", "AttachFileUseType", "http://schemas.workflow.example/2013/Document", this.AttachFileUseType.ToString());
            // The wrapper is written even when the list is empty, whereas the JSON writer omits an
            // empty list. Reading the property here also creates the list if it does not exist
            // yet.
            w.WriteStartElement("", "AppReasons", "http://schemas.workflow.example/2013/Document");
            foreach (Big2AppReason appReason in this.AppReasons) appReason.WriteContentTo(w);
            w.WriteEndElement();

            // The detail is written after the reasons and before Approve closes.
            if (this.AppDetail != null) this.AppDetail.WriteContentTo(w);
            
            w.WriteEndElement();
        }

        /// <summary>
        /// Builds a new node bound to the target document and fills it through the overload below.
        /// </summary>
        public override Big2Node Clone(Big2Document document, Boolean isDeep)
        {
            Big2Approve approve = new Big2Approve(document);
            this.Clone(approve, document, isDeep);
            return approve;
        }

        /// <summary>
        /// The target must be a Big2Approve; any other node type makes the cast throw after the
        /// base copy has already run.
        /// </summary>
        public override void Clone(Big2Node big2Node, Big2Document document, Boolean isDeep)
        {
            base.Clone(big2Node, document, isDeep);
            Big2Approve approve = (Big2Approve)big2Node;

            // Values go through the target's setters, so cloning into an Exec-mode document throws
            // on the first assignment.
            approve.AppId = this.AppId;
            approve.RelTaskUseType = this.RelTaskUseType;
            approve.IsRelTaskDirectEditAble = this.IsRelTaskDirectEditAble;
            approve.OpinionUseType = this.OpinionUseType;
            approve.AppLineUseType = this.AppLineUseType;
            approve.AttachFileUseType = this.AttachFileUseType;

            // Reasons are cloned on both shallow and deep clones, with isDeep passed down.
            // AddAppReason skips any clone whose ReasonId repeats one already added.
            foreach (Big2AppReason appreason in this.AppReasons)
            {
                approve.AddAppReason((Big2AppReason)appreason.Clone(document, isDeep));
            }
            // A shallow clone leaves AppDetail null on the copy; it does not share the source's
            // detail object.
            if (isDeep && this.AppDetail != null)
            {
                approve.AppDetail = (Big2AppDetail)this.AppDetail.Clone(document, isDeep);
            }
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
                            // Each known property feeds its value through the same setters and
                            // parsing rules as the XML path, so the enum names and the TRUE test
                            // behave identically.
                            case "AppId": this.AppId = base.GetJsonStringValue(reader); break;
                            case "RelTaskUseType": this.RelTaskUseType = (EnumBig2UseType)Enum.Parse(typeof(EnumBig2UseType), base.GetJsonStringValue(reader)); break;
                            case "IsRelTaskDirectEditAble": this.IsRelTaskDirectEditAble = (base.GetJsonStringValue(reader).ToUpper() == "TRUE") ? true : false; break;
                            case "OpinionUseType": this.OpinionUseType = (EnumBig2UseType)Enum.Parse(typeof(EnumBig2UseType), base.GetJsonStringValue(reader)); break;
                            case "AppLineUseType": this.AppLineUseType = (EnumBig2UseType)Enum.Parse(typeof(EnumBig2UseType), base.GetJsonStringValue(reader)); break;
                            case "AttachFileUseType": this.AttachFileUseType = (EnumBig2UseType)Enum.Parse(typeof(EnumBig2UseType), base.GetJsonStringValue(reader)); break;
                            // ParseFromJsonAppReasons returns after its EndArray, so this loop
                            // resumes at the next property.
                            case "AppReasons": this.ParseFromJsonAppReasons(reader); break;
                            case "AppDetail":
                                // The detail is attached before it is parsed, as in the XML path,
                                // so the Exec check runs first.
                                Big2AppDetail AppDetail = new Big2AppDetail(this.Document);
                                this.AppDetail = AppDetail;
                                AppDetail.ParseFromJson(reader);
                                break;
                            default:
                                this.GetJsonStringValue(reader); // drop value
                                break;
                        }
                        break;
                    // EndObject closes this node. Any token other than a property name or
                    // EndObject at this level throws, so the readers called above must consume
                    // nested values fully.
                    case JsonToken.EndObject:
                        return;
                    default:
                        throw new Big2Exception("Sys-Document", "Unexpected node type " + reader.TokenType + ".");
                }
            }
        }

        /// <summary>
        /// The next token must be StartArray. Each StartObject item becomes a new Big2AppReason
        /// that is added and then parsed, and EndArray ends the loop. An empty array adds nothing,
        /// and items that are not objects throw.
        /// </summary>
        private void ParseFromJsonAppReasons(JsonTextReader reader)
        {
            if (!reader.Read()) return;
            if (reader.TokenType != JsonToken.StartArray)
                throw new Big2Exception("Sys-Document", "Unexpected node type " + reader.TokenType + ".");
            while (reader.Read())
            {
                if (reader.TokenType == JsonToken.EndArray)  break;
                switch (reader.TokenType)
                {
                    case JsonToken.StartObject:
                        Big2AppReason v = new Big2AppReason(this.Document);
                        this.AddAppReason(v);
                        v.ParseFromJson(reader);
                        break;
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
            // Writes a property named Approve followed by its object, so the caller must already
            // have an object open.
            writer.WritePropertyName("Approve");
            writer.WriteStartObject();

            if (this.AppId != null)
            {
                writer.WritePropertyName("AppId");
                writer.WriteValue(this.AppId);
            }
            
            if (this.RelTaskUseType != EnumBig2UseType.Non)
            {
                writer.WritePropertyName("RelTaskUseType");
                writer.WriteValue(this.RelTaskUseType.ToString());
            }
            if (this.IsRelTaskDirectEditAble)
            {
                writer.WritePropertyName("IsRelTaskDirectEditAble");
                writer.WriteValue(this.IsRelTaskDirectEditAble.ToString());
            }
            if (this.OpinionUseType != EnumBig2UseType.Non)
            {
                writer.WritePropertyName("OpinionUseType");
                writer.WriteValue(this.OpinionUseType.ToString());
            }
            if (this.AppLineUseType != EnumBig2UseType.Non)
            {
                writer.WritePropertyName("AppLineUseType");
                writer.WriteValue(this.AppLineUseType.ToString());
            }
            if (this.AttachFileUseType != EnumBig2UseType.Non)
            {
                writer.WritePropertyName("AttachFileUseType");
                writer.WriteValue(this.AttachFileUseType.ToString());
            }
            // An empty list writes no AppReasons property, and Parse then leaves the list empty,
            // so both forms read back the same.
            if (this.AppReasons.Count > 0)
            {
                writer.WritePropertyName("AppReasons");
                writer.WriteStartArray();
                foreach (Big2AppReason appReason in this.AppReasons) appReason.WriteContentToJson(writer);
                writer.WriteEndArray();
            }
            // The detail writes into this object before it closes.
            if (this.AppDetail != null) this.AppDetail.WriteContentToJson(writer);

            writer.WriteEndObject();
        }
    }
}
