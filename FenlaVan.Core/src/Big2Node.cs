/*
 * Forms the shared base of the document tree. Each node holds its owner document, a parent link
 * and an ID that can be set only once. Derived nodes get helpers that read and write a DataSet as
 * XML or JSON. Derived classes implement Parse/WriteContentTo and
 * ParseFromJson/WriteContentToJson; from there they call ParseData or ParseFromJsonData to load
 * tables, columns, rows and relations, and WriteContentToDataSet or WriteContentToJsonDataSet to
 * write the same layout back. Every reader consumes exactly one element, object or array, so it
 * must be entered on the token it expects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Data;
using Newtonsoft.Json;

namespace FenlaVan.Core.Document
{
    /// <summary>
    /// BIG 2 Document Object Model Node class.
    /// </summary>
    /// <remarks>
    /// All of the DOM nodes derive from this class.
    /// </remarks>
    public abstract class Big2Node
    {
        internal const string JSON_DOUBLE_QUOTE = "\"";

        #region fields

        /// <summary>
        /// Set only through the internal Parent setter; AddBodyItem points it at the node that adds
        /// the item.
        /// </summary>
        private Big2Node _Parent;
        /// <summary>
        /// Can be set by the constructor, or once later through the protected ID setter while it is
        /// still null.
        /// </summary>
        private string _ID;

        #endregion

        #region abstract methods

        /// <summary>
        /// DOM node type
        /// </summary>
        /// <remarks>
        /// This property must be overrided in a derived class.
        /// </remarks>
        public abstract EnumBig2NodeType NodeType{ get;}

        /// <summary>
        /// DOM node xml file to Object parsing method.
        /// </summary>
        /// <remarks>
        /// This method must be overrided in a derived class.
        /// </remarks>
        /// <param name="xmlReader"> parsing XmlReader</param>
        internal abstract void Parse(XmlReader xmlReader);

        /// <summary>
        /// DOM node Object to xml file writing method.
        /// </summary>
        /// <remarks>
        /// This method must be overrided in a derived class.
        /// </remarks>
        /// <param name="w"> writing XmlWriter</param>
        internal abstract void WriteContentTo(XmlWriter w);

        /// <summary>
        /// get cloned object in given document
        /// </summary>
        /// <remarks>
        /// This method must be overrided in a derived class.
        /// </remarks>
        /// <param name="document"> owner Document</param>
        /// <param name="isDeep"> deep clone or not</param>
        /// <returns></returns>
        public abstract Big2Node Clone(Big2Document document, bool isDeep);

        /// <summary>
        /// DOM node json to Object parsing method.
        /// </summary>
        /// <remarks>
        /// This method must be overrided in a derived class.
        /// </remarks>
        /// <param name="reader"> parsing JsonTextReader</param>
        internal abstract void ParseFromJson(JsonTextReader reader);

        /// <summary>
        /// DOM node Object to json writing method.
        /// </summary>
        /// <remarks>
        /// This method must be overrided in a derived class.
        /// </remarks>
        /// <param name="writer"> writing JsonWriter</param>
        internal abstract void WriteContentToJson(JsonWriter writer);

        #endregion

        #region dom node methods

        /// <summary>
        /// client will use this for method to create new BIG 2 Node
        /// </summary>
        /// <param name="document"> owner Document</param>
        protected Big2Node(Big2Document document)
            : this(document, null)
        { }

        /// <summary>
        /// Owner document stored at construction. The Document property does not read it when this
        /// node is itself a Big2Document.
        /// </summary>
        Big2Document _Document = null;

        /// <summary>
        /// client will use this for method to create new BIG 2 Node
        /// </summary>
        /// <param name="document"> owner Document</param>
        /// <param name="id"> Unique Id in owner document</param>
        protected Big2Node(Big2Document document, string id)
        {
            // Neither argument is checked here. A null id leaves the node open for one later
            // assignment through the ID setter.
            _Document = document;
            _ID = id;
        }

        /// <summary>
        /// Owner Document class
        /// </summary>
        public Big2Document Document
        {
            // A Big2Document is its own owner, so a document node returns itself rather than
            // whatever its constructor stored. Every other node returns the stored owner.
            get
            {
                if(this is Big2Document)
                    return this as Big2Document;
                else
                    return _Document;
            }
        }

        /// <summary>
        /// Parent Node
        /// </summary>
        public Big2Node Parent
        {
            get
            {
                return _Parent;
            }
            // Internal, so only code in this assembly can re-parent a node; AddBodyItem is one
            // such caller.
            internal set
            {
                _Parent = value;
            }
        }

        /// <summary>
        /// ID of Node
        /// </summary>
        public string ID
        {
            get
            {
                return _ID;
            }
            // Allows exactly one non-null assignment. Once the ID holds a value, any further set
            // throws, even with the same value. Setting null while the ID is still null leaves it
            // open.
            protected set
            {
                if (_ID != null)
                    throw new Exception("Document Node Id Is Not NUll In Property Set");

                _ID = value;
            }
        }

        /// <summary>
        /// child node add method.
        /// </summary>
        /// <remarks>
        /// when client try to add child node, this method will internally called.
        /// </remarks>
        /// <param name="item"> child node </param>
        protected void AddBodyItem(Big2BodyItem item)
        {
            // All checks run before anything changes, so a rejected add leaves both the item and
            // the document untouched. Items can only be added while the owner document is in Edit
            // mode.
            if (this.Document.EditableMode != EnumBig2EditableMode.Edit)
            {
                throw new Big2Exception("Sys-Document", "Document is not Not Editable");
            }

            // Only Complex and Workflow documents accept body item changes; any other DocType
            // throws.
            if (this.Document.Header.DocType != EnumBig2DocType.Complex && this.Document.Header.DocType != EnumBig2DocType.Workflow)
            {
                throw new Big2Exception("Sys-Document", "Document is not Not Complex Type");
            }

            // Uniqueness holds across the whole document, not only under this parent, because
            // every body item is stored in the single document-level BodyItems collection keyed by
            // ID.
            if (this.Document.BodyItems.ContainsKey(item.ID))
            {
                throw new Big2Exception("Sys-Document", "Body Child Item Id is Duplicate");
            }

            // The items are stored flat by ID, so the tree shape exists only in Parent links. The
            // parent is assigned before the item is registered.
            item.Parent = this;
            this.Document.BodyItems.Add(item.ID, item);
        }

        /// <summary>
        /// child node remove method.
        /// </summary>
        /// <remarks>
        /// when client try to remove child node, this method will internally called.
        /// </remarks>
        /// <param name="item"> child node </param>
        protected void RemoveBodyItem(Big2BodyItem item)
        {
            // Removal uses the same Edit-mode and DocType guards as AddBodyItem.
            if (this.Document.EditableMode != EnumBig2EditableMode.Edit)
            {
                throw new Big2Exception("Sys-Document", "Document is not Not Editable");
            }

            if (this.Document.Header.DocType != EnumBig2DocType.Complex && this.Document.Header.DocType != EnumBig2DocType.Workflow)
            {
                throw new Big2Exception("Sys-Document", "Document is not Not Complex Type");
            }

            // Removing an ID that is not present does nothing. The removed item's Parent link is
            // left as it was.
            if (this.Document.BodyItems.ContainsKey(item.ID))
            {
                this.Document.BodyItems.Remove(item.ID);
            }
        }

        #endregion

        #region xml parsing functions

        /// <summary>
        /// Looks up an attribute with an empty namespace on the current element. It returns null
        /// when the attribute is absent, so callers can tell a missing attribute from an empty one.
        /// </summary>
        internal string XmlAttributeValue(XmlReader xmlReader, string localName)
        {
            return XmlAttributeValue(xmlReader, localName, "");
        }

        /// <summary>
        /// Scans the current element's attributes and stops at the first one whose local name and
        /// namespace both match. If no attribute matches, it returns null.
        /// </summary>
        internal string XmlAttributeValue(XmlReader xmlReader, string localName, string namespaceURI)
        {
            string ret = null;

            // With no attributes the reader never leaves the element, so no MoveToElement is
            // needed on that path.
            if (xmlReader.MoveToFirstAttribute())
            {
                do
                {
                    if (xmlReader.LocalName == localName && xmlReader.NamespaceURI == namespaceURI)
                    {
                        ret = xmlReader.Value;
                        break;
                    }
                }
                while (xmlReader.MoveToNextAttribute());

                // Moving back to the element keeps the caller's next Read continuing after this
                // element rather than from inside its attribute list.
                xmlReader.MoveToElement();
            }

            return ret;
        }

        /// <summary>
        /// Concatenates the text inside the current element and stops once the reader climbs back
        /// to the element's depth, which is its end tag. For example,
        /// &lt;a&gt;x&lt;!--c--&gt;y&lt;/a&gt; returns "xy", while a child element inside throws.
        /// </summary>
        internal string GetElementValue(XmlReader xmlReader)
        {
            // A self-closing element has no content or end tag, so it returns an empty string
            // without moving the reader.
            if ( xmlReader.IsEmptyElement )
                return "";

            StringBuilder output = new StringBuilder();

            // Children sit deeper than this depth and the element's own end tag returns to it,
            // which is what ends the loop.
            int depth = xmlReader.Depth;
            // Steps off the start tag onto the first child node before the depth test.
            xmlReader.Read();

            // This loop will read to the end of the element.
            while (xmlReader.Depth > depth)
            {
                switch (xmlReader.NodeType)
                {
                    case XmlNodeType.Text:
                        output.Append(xmlReader.Value);
                        break;
                    case XmlNodeType.ProcessingInstruction:
                    case XmlNodeType.Comment:
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.SignificantWhitespace:
                        break;
                    default:
                        throw new Exception("Text: Unexpected node type " + xmlReader.NodeType + ".");
                }
             
                // If input ends before the end tag, the loop stops and the text gathered so far is
                // returned.
                if (!xmlReader.Read()) break;
            }

            return output.ToString();
        }      

        /// <summary>
        /// Reads the children of a Data element into ds. Tables are handled by ParseTables and
        /// relations by ParseTableRelations. Other names in the document namespace are passed over.
        /// </summary>
        protected void ParseData(XmlReader xmlReader, DataSet ds)
        {
            // A self-closing element has no end tag, so reading on would consume the parent's
            // following content.
            if ( xmlReader.IsEmptyElement )
                return;

            // Each child parser consumes through its own end tag. The first EndElement this loop
            // sees is therefore the end of the element it was entered on.
            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Any element outside the document's namespace stops parsing with an
                        // exception.
                        switch (xmlReader.NamespaceURI)
                        {
                            case "http://schemas.fenlavan.co.kr/2013/Document":
                                switch (xmlReader.LocalName)
                                {
                                    case "Tables":
                                        ParseTables(xmlReader, ds);
                                        break;
                                    case "TableRelations":
                                        ParseTableRelations(xmlReader, ds);
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            default:
                                throw new Big2Exception("Sys-Document", "Unexpected node type " + xmlReader.NodeType + ".");
                        }
                        break;
                    // Comments are not in this list, so a comment here reaches the default case
                    // and throws, unlike in GetElementValue.
                    case XmlNodeType.ProcessingInstruction:
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.SignificantWhitespace:
                        break;
                    case XmlNodeType.EndElement:
                        {
                            return;
                        }
                    default:
                        throw new Big2Exception("Sys-Document", "Unexpected node type " + xmlReader.NodeType + ".");
                }
            }
        }

        /// <summary>
        /// Creates one DataTable per Table element and adds it to ds before its columns and rows
        /// are read. A table is therefore already in ds even if parsing its contents later throws.
        /// </summary>
        protected void ParseTables(XmlReader xmlReader, DataSet ds)
        {
            if (xmlReader.IsEmptyElement)
                return;

            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (xmlReader.NamespaceURI)
                        {
                            case "http://schemas.fenlavan.co.kr/2013/Document":
                                switch (xmlReader.LocalName)
                                {
                                    case "Table":
                                        {
                                            string tableName = XmlAttributeValue(xmlReader, "Name");
                                            DataTable dataTable = new DataTable(tableName);
                                            // DataTableCollection.Add throws when ds already holds
                                            // a table with the same name.
                                            ds.Tables.Add(dataTable);
                                            ParseTable(xmlReader, dataTable);
                                        }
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
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.SignificantWhitespace:
                        break;
                    case XmlNodeType.EndElement:
                        {
                            return;
                        }
                    default:
                        throw new Big2Exception("Sys-Document", "Unexpected node type " + xmlReader.NodeType + ".");
                }
            }
        }

        /// <summary>
        /// Dispatches Columns and Rows. Columns must come first, because the row reader fills only
        /// attributes that match existing columns; rows read before their columns keep no values.
        /// </summary>
        protected void ParseTable(XmlReader xmlReader, DataTable table)
        {
            if (xmlReader.IsEmptyElement)
                return;

            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (xmlReader.NamespaceURI)
                        {
                            case "http://schemas.fenlavan.co.kr/2013/Document":
                                switch (xmlReader.LocalName)
                                {
                                    case "Columns":
                                        ParseColumns(xmlReader, table);
                                        break;
                                    case "Rows":
                                        ParseRows(xmlReader, table);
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
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.SignificantWhitespace:
                        break;
                    case XmlNodeType.EndElement:
                        {
                            return;
                        }
                    default:
                        throw new Big2Exception("Sys-Document", "Unexpected node type " + xmlReader.NodeType + ".");
                }
            }
        }

        /// <summary>
        /// Adds one DataColumn per Column element, in document order.
        /// </summary>
        protected void ParseColumns(XmlReader xmlReader, DataTable table)
        {
            if (xmlReader.IsEmptyElement)
                return;

            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (xmlReader.NamespaceURI)
                        {
                            case "http://schemas.fenlavan.co.kr/2013/Document":
                                switch (xmlReader.LocalName)
                                {
                                    case "Column":
                                        {
                                            string colName = XmlAttributeValue(xmlReader, "Name");
                                            DataColumn col = null;

                                            string colType = XmlAttributeValue(xmlReader, "Type");
                                            // The Type attribute picks the column's CLR type.
                                            // DateTime maps to DateTime, Number to decimal and
                                            // ByteArray to byte[]. Any other text, or none, gives
                                            // the DataColumn default of string; for example,
                                            // Type="File" yields a string column.
                                            if (colType == "DateTime")
                                                col = new DataColumn(colName, typeof(DateTime));
                                            else if (colType == "Number")
                                                col = new DataColumn(colName, typeof(decimal));
                                            else if (colType == "ByteArray")
                                                col = new DataColumn(colName, typeof(byte[]));
                                            else
                                                col = new DataColumn(colName);

                                            // The raw Type text is kept so the writers can emit it
                                            // unchanged and AddFileTypePath can find File columns.
                                            // When the attribute is missing, nothing is stored.
                                            if (colType != null)
                                            {
                                                col.ExtendedProperties.Add("Type", colType);
                                            }

                                            table.Columns.Add(col);
                                        }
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
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.SignificantWhitespace:
                        break;
                    case XmlNodeType.EndElement:
                        {
                            return;
                        }
                    default:
                        throw new Big2Exception("Sys-Document", "Unexpected node type " + xmlReader.NodeType + ".");
                }
            }
        }

        /// <summary>
        /// Turns every Row element into one DataRow built from that element's attributes.
        /// </summary>
        protected void ParseRows(XmlReader xmlReader, DataTable table)
        {
            if (xmlReader.IsEmptyElement)
                return;

            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (xmlReader.NamespaceURI)
                        {
                            case "http://schemas.fenlavan.co.kr/2013/Document":
                                switch (xmlReader.LocalName)
                                {
                                    case "Row":
                                        // NewRow gives a row with the table's schema but no
                                        // values. It joins the table only after all its attributes
                                        // are set.
                                        DataRow row = table.NewRow();
                                        XmlAttributeValueToRow(xmlReader, row);
                                        table.Rows.Add(row);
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
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.SignificantWhitespace:
                        break;
                    case XmlNodeType.EndElement:
                        {
                            return;
                        }
                    default:
                        throw new Big2Exception("Sys-Document", "Unexpected node type " + xmlReader.NodeType + ".");
                }
            }
        }

        /// <summary>
        /// Sets each column whose name matches an attribute's local name; other attributes are
        /// ignored. Columns with no matching attribute keep the table's default value, which is
        /// DBNull unless a default is set.
        /// </summary>
        protected void XmlAttributeValueToRow(XmlReader xmlReader, DataRow row)
        {
            DataTable table = row.Table;

            if (xmlReader.MoveToFirstAttribute())
            {
                do
                {
                    if (table.Columns.Contains(xmlReader.LocalName))
                    {
                        // A DateTime value is parsed only when it has exactly 14 characters in
                        // yyyyMMddHHmmss form, the format the writers produce. A value of any
                        // other length falls to the last branch and is assigned as a string.
                        if (table.Columns[xmlReader.LocalName].DataType == typeof(DateTime) && xmlReader.Value.Length == 14)
                            row[xmlReader.LocalName] = DateTime.ParseExact(xmlReader.Value, "yyyyMMddHHmmss", null);
                        else if (table.Columns[xmlReader.LocalName].DataType == typeof(byte[]))
                            row[xmlReader.LocalName] = Convert.FromBase64String(xmlReader.Value); 
                        else
                            row[xmlReader.LocalName] = xmlReader.Value;
                    }
                }
                while (xmlReader.MoveToNextAttribute());

                // Returns the reader to the element so the enclosing loop's next Read moves past
                // the Row, not from an attribute.
                xmlReader.MoveToElement();
            }
        }

        /// <summary>
        /// Builds DataRelations from TableRelation elements. Each relation looks up both tables by
        /// name in ds, so the Tables element must already have been read.
        /// </summary>
        protected void ParseTableRelations(XmlReader xmlReader, DataSet ds)
        {
            if (xmlReader.IsEmptyElement)
                return;

            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (xmlReader.NamespaceURI)
                        {
                            case "http://schemas.fenlavan.co.kr/2013/Document":
                                switch (xmlReader.LocalName)
                                {
                                    case "TableRelation":
                                        {
                                            // This check sits inside the loop, so an empty
                                            // TableRelations element passes even when ds is null.
                                            if( ds == null ) throw new Big2Exception("Sys-Document", "Data Set is Empty");

                                            string relName = XmlAttributeValue(xmlReader, "Name");
                                            string tableName = XmlAttributeValue(xmlReader, "TableName");
                                            string parentTableName = XmlAttributeValue(xmlReader, "ParentTableName");
                                            // A missing Name attribute leaves relName null; only
                                            // the two table names are required.
                                            if (tableName == null || tableName.Length < 1)
                                                throw new Big2Exception("Sys-Document", "Table Relation Table Name is Empty");

                                            if (!ds.Tables.Contains(tableName))
                                                throw new Big2Exception("Sys-Document", "Table Relation Table Name is not Exist");

                                            if (parentTableName == null || parentTableName.Length < 1)
                                                throw new Big2Exception("Sys-Document", "Table Relation Parent Table Name is Empty");

                                            if (!ds.Tables.Contains(parentTableName))
                                                throw new Big2Exception("Sys-Document", "Table Relation Parent Table Name is not Exist");

                                            // Every relation links the parent table's ID column to
                                            // the child table's PARENTID column; the attributes
                                            // only choose the tables. The column indexer returns
                                            // null when a table lacks either column.
                                            DataColumn parentCol =ds.Tables[parentTableName].Columns["ID"];
                                            DataColumn foreignCol = ds.Tables[tableName].Columns["PARENTID"];

                                            DataRelation rel = new DataRelation(relName,parentCol,foreignCol);
                                            // By default this relation also creates a unique
                                            // constraint on the parent ID column and a foreign key
                                            // on PARENTID. Every child PARENTID already loaded
                                            // must therefore match a parent ID.
                                            ds.Relations.Add(rel);
                                        }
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
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.SignificantWhitespace:
                        break;
                    case XmlNodeType.EndElement:
                        {
                            return;
                        }
                    default:
                        throw new Big2Exception("Sys-Document", "Unexpected node type " + xmlReader.NodeType + ".");
                }
            }
        }      

        /// <summary>
        /// Writes ds as a Data element in the layout ParseData reads: Tables holding Table elements
        /// with Columns and Rows, then an optional TableRelations. A null ds writes nothing, not
        /// even an empty Data element.
        /// </summary>
        protected void WriteContentToDataSet(XmlWriter w, DataSet ds)
        {
            if (ds != null)
            {
                w.WriteStartElement("", "Data", "http://schemas.fenlavan.co.kr/2013/Document");
                w.WriteStartElement("", "Tables", "http://schemas.fenlavan.co.kr/2013/Document");
                foreach (DataTable table in ds.Tables)
                {
                    w.WriteStartElement("", "Table", "http://schemas.fenlavan.co.kr/2013/Document");
                    // A table with an empty name gets no Name attribute, so ParseTables reads it
                    // back with a null name.
                    if (table.TableName != null && table.TableName.Length > 0)
                        w.WriteAttributeString("Name", table.TableName);

                    w.WriteStartElement("", "Columns", "http://schemas.fenlavan.co.kr/2013/Document");
                    foreach (DataColumn col in table.Columns)
                    {
                        // Each column becomes an empty Column element that carries only Name and,
                        // when needed, Type.
                        w.WriteStartElement("", "Column", "http://schemas.fenlavan.co.kr/2013/Document");

                        if (col.ColumnName != null && col.ColumnName.Length > 0)
                            w.WriteAttributeString("Name", col.ColumnName);

                        // Stored Type text takes priority over the CLR type, so a type read from a
                        // file is written back as it was read. "Str" is dropped because a column
                        // with no Type reads back as a string anyway.
                        if (col.ExtendedProperties.ContainsKey("Type"))
                        {
                            string colType = col.ExtendedProperties["Type"].ToString();
                            if (colType != "Str")
                            {
                                w.WriteAttributeString("Type", colType);
                            }
                        }
                        else if (col.DataType == typeof(DateTime))
                        {
                            w.WriteAttributeString("Type", "DateTime");
                        }
                        else if (col.DataType == typeof(byte[]))
                        {
                            w.WriteAttributeString("Type", "ByteArray");
                        }
                        else if (col.DataType == typeof(short) || col.DataType == typeof(int) || col.DataType == typeof(long) || col.DataType == typeof(ushort) || col.DataType == typeof(uint) || col.DataType == typeof(ulong) || col.DataType == typeof(decimal) || col.DataType == typeof(double) || col.DataType == typeof(float))
                        {
                            // Every integer or floating CLR type is tagged Number, and Number
                            // reads back as decimal. For example, an int column becomes a decimal
                            // column after a round trip.
                            w.WriteAttributeString("Type", "Number");
                        }

                        w.WriteEndElement();
                    }
                    w.WriteEndElement();

                    // Every row becomes one Row element with one attribute per written column, in
                    // column order.
                    w.WriteStartElement("", "Rows", "http://schemas.fenlavan.co.kr/2013/Document");
                    foreach (DataRow row in table.Rows)
                    {
                        w.WriteStartElement("", "Row", "http://schemas.fenlavan.co.kr/2013/Document");
                        foreach (DataColumn col in table.Columns)
                        {
                            // Null cells and cells whose text is empty write no attribute, so on
                            // reading they stay unset. An empty string therefore reads back as
                            // DBNull rather than "".
                            if (col.ColumnName != null && col.ColumnName.Length > 0 && row.IsNull(col.ColumnName) == false && row[col.ColumnName].ToString().Length > 0)
                            {
                                // DateTime is written as yyyyMMddHHmmss, 14 digits with no
                                // fraction or offset, so milliseconds do not survive a round trip.
                                if (table.Columns[col.ColumnName].DataType == typeof(DateTime))
                                    w.WriteAttributeString(col.ColumnName, ((DateTime)row[col.ColumnName]).ToString("yyyyMMddHHmmss"));
                                else if (table.Columns[col.ColumnName].DataType == typeof(byte[]))
                                    w.WriteAttributeString(col.ColumnName, Convert.ToBase64String((byte[])(row[col.ColumnName])));
                                else
                                    w.WriteAttributeString(col.ColumnName, row[col.ColumnName].ToString());
                            }
                        }
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();

                    w.WriteEndElement();
                }
                w.WriteEndElement();

                // TableRelations is written only when at least one relation exists; the reader
                // accepts its absence.
                if (ds.Relations.Count > 0)
                {
                    w.WriteStartElement("", "TableRelations", "http://schemas.fenlavan.co.kr/2013/Document");
                    foreach (DataRelation rel in ds.Relations)
                    {
                        string relName = rel.RelationName;
                        string tableName = rel.ChildTable.TableName;
                        string parentTableName = rel.ParentTable.TableName;

                        w.WriteStartElement("", "TableRelation", "http://schemas.fenlavan.co.kr/2013/Document");

                        // Only the relation and table names are written. The reader rebuilds every
                        // relation on ID and PARENTID, so a relation on other columns comes back
                        // on those two.
                        w.WriteAttributeString("Name", relName);
                        w.WriteAttributeString("TableName", tableName);
                        w.WriteAttributeString("ParentTableName", parentTableName);
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                }
                // Closes the Data element opened at the start of this method.
                w.WriteEndElement();
            }
        }

        #endregion
        
        #region clone functions

        /// <summary>
        /// get shalow clone
        /// </summary>
        /// <returns></returns>
        public virtual Big2Node Clone()
        {
            // Shallow clone into this node's own owner document; for a Big2Document, that owner is
            // the document itself.
            return Clone(this.Document, false);
        }

        /// <summary>
        /// get shalow cloned object in given document
        /// </summary>
        /// <returns></returns>
        public virtual Big2Node Clone(Big2Document document)
        {
            // Shallow clone placed in the given document rather than this node's own.
            return Clone(document, false);
        }

        /// <summary>
        /// get clone
        /// </summary>
        /// <returns></returns>
        public virtual Big2Node Clone(bool isDeep)
        {
            // Clone in this node's own owner document, with the depth chosen by isDeep.
            return Clone(this.Document, isDeep);
        }

        /// <summary>
        /// get clone
        /// </summary>
        /// <param name="big2Node"></param>
        /// <param name="document"></param>
        public virtual void Clone(Big2Node big2Node, Big2Document document, bool isDeep)
        {
        }

        /// <summary>
        /// Builds an independent copy of ds. Returns null when ds is null.
        /// </summary>
        protected DataSet CloneDataSet(Big2Node big2Node, Big2Document document, bool isDeep, DataSet ds)
        {
            DataSet cloned = null;

            if (ds != null)
            {
                // The copy keeps the DataSet name.
                cloned = new DataSet(ds.DataSetName);
                foreach (DataTable table in ds.Tables)
                {
                    // DataTable.Clone copies the table's structure without its rows.
                    DataTable newTable = table.Clone();
                    cloned.Tables.Add(newTable);

                    foreach (DataRow row in table.Rows)
                    {
                        // Adding ItemArray copies the values by column position. All rows go in
                        // before the relations, so the constraints those relations create are
                        // checked against the complete data.
                        newTable.Rows.Add(row.ItemArray);
                    }
                }
                // Relations are rebuilt on ID and PARENTID by table name, as in the parsers,
                // rather than copied from the source relation's own columns.
                foreach (DataRelation rel in ds.Relations)
                {
                    DataColumn parentCol = cloned.Tables[rel.ParentTable.TableName].Columns["ID"];
                    DataColumn foreignCol = cloned.Tables[rel.ChildTable.TableName].Columns["PARENTID"];

                    DataRelation newRel = new DataRelation(rel.RelationName, parentCol, foreignCol);
                    cloned.Relations.Add(newRel);
                }
            }

            return cloned;
        }


        /// <summary>
        /// Appends, as text, every row value from every column whose stored Type is File. A DBNull
        /// cell adds an empty string. The list is not cleared first, so repeated calls accumulate
        /// paths.
        /// </summary>
        public virtual void AddFileTypePath(DataSet dsData, List<string> listFilePath)
        {
            foreach (DataTable table in dsData.Tables)
            {
                foreach (DataColumn col in table.Columns)
                {
                    if (col.ExtendedProperties.ContainsKey("Type"))
                    {
                        string colType = col.ExtendedProperties["Type"].ToString();
                        if (colType == "File")
                        {
                            foreach (DataRow row in table.Rows)
                            {
                                listFilePath.Add(row[col.ColumnName].ToString());
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region json parsing functions

        #region ASP Client Json Parsing

        /// <summary>
        /// Advances one token and returns it as a string; a JSON null returns null. Callers also
        /// use it to step over the value of an unknown property, and there any value other than a
        /// string or null throws.
        /// </summary>
        internal string GetJsonStringValue(JsonTextReader reader)
        {
            if (reader.Read())
            {
                if (reader.TokenType == JsonToken.String)
                {
                    return reader.Value as string;
                }
                else if (reader.TokenType == JsonToken.Null)
                {
                    return null;
                }
                else
                {
                    throw new Big2Exception("Sys-Document", "Json Read Is Not String");
                }
            }
            else
            {
                // Read returning false means the input ended where a value was expected.
                throw new Big2Exception("Sys-Document", "Json Read Error");
            }
        }

        /// <summary>
        /// Advances one token, which must be a JSON true or false; any other token throws.
        /// </summary>
        internal bool GetJsonBoolValue(JsonTextReader reader)
        {
            if (reader.Read())
            {
                if (reader.TokenType == JsonToken.Boolean)
                {
                    return (bool)reader.Value;
                }
                else
                {
                    throw new Big2Exception("Sys-Document", "Json Read Is Not Boolean");
                }
            }
            else
            {
                throw new Big2Exception("Sys-Document", "Json Read Error");
            }
        }

        /// <summary>
        /// Accepts integer or float tokens and converts either to decimal; for example, 3 gives 3m
        /// and 2.5 gives 2.5m. Strings, booleans and null throw.
        /// </summary>
        internal decimal GetJsonNumberValue(JsonTextReader reader)
        {
            if (reader.Read())
            {
                if (reader.TokenType == JsonToken.Integer)
                {
                    return Convert.ToDecimal(reader.Value);
                }
                else if (reader.TokenType == JsonToken.Float)
                {
                    return Convert.ToDecimal(reader.Value);
                }
                else
                {
                    throw new Big2Exception("Sys-Document", "Json Read Is Not Number");
                }
            }
            else
            {
                throw new Big2Exception("Sys-Document", "Json Read Error");
            }
        }

        #endregion

        /// <summary>
        /// Entered with the reader on the Data property name, so the first Read must land on the
        /// opening brace. It returns at the matching closing brace.
        /// </summary>
        protected void ParseFromJsonData(JsonTextReader reader, DataSet ds)
        {
            if (reader.Read())
            {
                JsonToken nodeType = reader.TokenType;        // {
                if (nodeType != JsonToken.StartObject)
                {
                    throw new Big2Exception("Sys-Document", "Unexpected node type " + reader.TokenType + ".");
                }

                // The Tables property must come before TableRelations, because relations look up
                // their tables in ds as soon as each relation object closes.
                while (reader.Read())
                {
                    switch (reader.TokenType)
                    {
                        case JsonToken.PropertyName:
                            switch (reader.Value as string)
                            {
                                case "Tables":
                                    ParseFromJsonTables(reader,ds);         // [
                                    break;
                                case "TableRelations":
                                    ParseFromJsonTableRelations(reader,ds); // [
                                    break;
                                default:
                                    // Any other property's value is read as a string and dropped.
                                    GetJsonStringValue(reader);
                                    break;
                            }
                            break;
                        case JsonToken.EndObject:
                            return ;          // }
                        default:
                            throw new Big2Exception("Sys-Document", "Unexpected node type " + reader.TokenType + ".");
                    }
                }
            }
        }

        /// <summary>
        /// Reads the Tables array; each object in it becomes a new DataTable.
        /// </summary>
        protected void ParseFromJsonTables(JsonTextReader reader, DataSet ds)
        {
            if (reader.Read())
            {
                JsonToken nodeType = reader.TokenType;              // [
                if (nodeType != JsonToken.StartArray)
                {
                    throw new Big2Exception("Sys-Document", "Unexpected node type " + reader.TokenType + ".");
                }

                // An empty array returns at once and leaves ds unchanged.
                while (reader.Read())
                {
                    if (reader.TokenType == JsonToken.EndArray)  // ]
                    {
                        break;
                    }

                    nodeType = reader.TokenType;                // {
                    if (nodeType != JsonToken.StartObject)
                    {
                        throw new Big2Exception("Sys-Document", "Unexpected node type " + reader.TokenType + ".");
                    }

                    // The table joins ds before its properties are read, while still unnamed. It
                    // takes its Name only once that property is reached, and renaming to a name
                    // already in ds throws.
                    DataTable table = new DataTable();
                    ds.Tables.Add(table);
                    ParseFromJsonTable(reader, table);
                }
            }
        }


        /// <summary>
        /// Entered just after the table's opening brace. Properties may come in any order, but
        /// Columns must come before Rows, because ParseFromJsonRowValue skips names that match no
        /// column.
        /// </summary>
        protected void ParseFromJsonTable(JsonTextReader reader, DataTable table)
        {
            while (reader.Read())
            {
                switch (reader.TokenType)
                {
                    case JsonToken.PropertyName:
                        switch (reader.Value as string)
                        {
                            case "Name":
                                table.TableName = GetJsonStringValue(reader);
                                break;
                            case "Columns":
                                ParseFromJsonColumns(reader, table);        // [
                                break;
                            case "Rows":
                                ParseFromJsonRows(reader, table);           // [
                                break;
                            default:
                                GetJsonStringValue(reader);
                                break;
                        }
                        break;
                    case JsonToken.EndObject:
                        return ;                                  // }
                    default:
                        throw new Big2Exception("Sys-Document", "Unexpected node type " + reader.TokenType + ".");
                }
            }
        }

        /// <summary>
        /// Reads the Columns array, passing each object to ParseFromJsonColumn with the reader on
        /// its opening brace.
        /// </summary>
        protected void ParseFromJsonColumns(JsonTextReader reader, DataTable table)
        {
            if (reader.Read())
            {
                JsonToken nodeType = reader.TokenType;      // [
                if (nodeType != JsonToken.StartArray)
                {
                    throw new Big2Exception("Sys-Document", "Unexpected node type " + reader.TokenType + ".");
                }

                while (reader.Read())
                {
                    if (reader.TokenType == JsonToken.EndArray)   // ]
                    {
                        break;
                    }

                    nodeType = reader.TokenType;                // {
                    if (nodeType != JsonToken.StartObject)
                    {
                        throw new Big2Exception("Sys-Document", "Unexpected node type " + reader.TokenType + ".");
                    }

                    ParseFromJsonColumn(reader, table);                 // }
                }
            }
        }

        /// <summary>
        /// Each property in a column object makes one column, named by the property and typed by
        /// its string value; for example, {"Amount":"Number"} adds a decimal column Amount. The
        /// writer puts one pair in each object, but several pairs are accepted.
        /// </summary>
        protected void ParseFromJsonColumn(JsonTextReader reader, DataTable table)
        {
            while (reader.Read())
            {
                switch (reader.TokenType)
                {
                    case JsonToken.PropertyName:
                        {
                            string colName = reader.Value as string;
                            DataColumn col = null;
                            // The writer emits an empty string for Str and untyped columns. That
                            // gives a string column and stores "" as its Type, which is written
                            // back as "" on the next save.
                            string colType = GetJsonStringValue(reader);
                            if (colType == "DateTime")
                                col = new DataColumn(colName, typeof(DateTime));
                            else if (colType == "Number")
                                col = new DataColumn(colName, typeof(decimal));
                            else if (colType == "ByteArray")
                                col = new DataColumn(colName, typeof(byte[]));
                            else
                                col = new DataColumn(colName);

                            if (colType != null)
                            {
                                col.ExtendedProperties.Add("Type", colType);
                            }

                            table.Columns.Add(col);
                        }
                        break;
                    case JsonToken.EndObject:
                        return ;                                  // }
                    default:
                        throw new Big2Exception("Sys-Document", "Unexpected node type " + reader.TokenType + ".");
                }
            }
        }

        /// <summary>
        /// Reads the Rows array, filling one DataRow per object and adding it after all its values
        /// are set.
        /// </summary>
        protected void ParseFromJsonRows(JsonTextReader reader, DataTable table)
        {
            if (reader.Read())
            {
                JsonToken nodeType = reader.TokenType;          // [
                if (nodeType != JsonToken.StartArray)
                {
                    throw new Big2Exception("Sys-Document", "Unexpected node type " + reader.TokenType + ".");
                }

                while (reader.Read())
                {
                    if (reader.TokenType == JsonToken.EndArray)   // ]
                    {
                        break;
                    }

                    nodeType = reader.TokenType;                // {
                    if (nodeType != JsonToken.StartObject)
                    {
                        throw new Big2Exception("Sys-Document", "Unexpected node type " + reader.TokenType + ".");
                    }

                    DataRow row = table.NewRow();
                    ParseFromJsonRowValue(reader, row);
                    table.Rows.Add(row);
                }
            }
        }

        /// <summary>
        /// Every value is read with GetJsonStringValue, matching the writer, which emits each cell
        /// as a JSON string. A number or boolean value therefore throws.
        /// </summary>
        protected void ParseFromJsonRowValue(JsonTextReader reader, DataRow row)
        {
            DataTable table = row.Table;

            while (reader.Read())
            {
                switch (reader.TokenType)
                {
                    case JsonToken.PropertyName:
                        {
                            string colName = reader.Value as string;
                            if (table.Columns.Contains(colName))
                            {
                                if (table.Columns[colName].DataType == typeof(DateTime))
                                {
                                    string value = GetJsonStringValue(reader);
                                    // A DateTime value is parsed only at exactly 14 characters in
                                    // yyyyMMddHHmmss form. Any other length leaves the cell unset,
                                    // whereas the XML reader assigns such text as a string.
                                    if (value.Length == 14)
                                        row[colName] = DateTime.ParseExact(value, "yyyyMMddHHmmss", null);
                                }
                                else if (table.Columns[colName].DataType == typeof(byte[]))
                                    row[colName] = Convert.FromBase64String(GetJsonStringValue(reader));
                                else
                                    row[colName] = GetJsonStringValue(reader);
                            }
                            else
                            {
                                // As in the XML reader, a value whose name matches no column is
                                // read past and ignored.
                                GetJsonStringValue(reader);
                            }
                        }
                        break;
                    case JsonToken.EndObject:
                        return ;                          // }
                    default:
                        throw new Big2Exception("Sys-Document", "Unexpected node type " + reader.TokenType + ".");
                }
            }
        }

        /// <summary>
        /// Reads the TableRelations array and adds one relation to ds per object.
        /// </summary>
        protected void ParseFromJsonTableRelations(JsonTextReader reader, DataSet ds)
        {
            if (reader.Read())
            {
                JsonToken nodeType = reader.TokenType;      // [
                if (nodeType != JsonToken.StartArray)
                {
                    throw new Big2Exception("Sys-Document", "Unexpected node type " + reader.TokenType + ".");
                }

                while (reader.Read())
                {
                    if (reader.TokenType == JsonToken.EndArray)   // ]
                    {
                        break;
                    }

                    nodeType = reader.TokenType;                // {
                    if (nodeType != JsonToken.StartObject)
                    {
                        throw new Big2Exception("Sys-Document", "Unexpected node type " + reader.TokenType + ".");
                    }

                    ParseFromJsonTableRelation(reader, ds);      // }
                }
            }
        }

        /// <summary>
        /// Collects Name, TableName and ParentTableName in any order and builds the relation only
        /// when the object closes. All three properties have had their chance to appear before any
        /// check runs.
        /// </summary>
        protected void ParseFromJsonTableRelation(JsonTextReader reader, DataSet ds)
        {
            string relName = null, tableName = null, parentTableName = null;

            while (reader.Read())
            {
                switch (reader.TokenType)
                {
                    case JsonToken.PropertyName:
                        switch (reader.Value as string)
                        {
                            case "Name":
                                relName = GetJsonStringValue(reader);
                                break;
                            case "TableName":
                                tableName = GetJsonStringValue(reader);
                                break;
                            case "ParentTableName":
                                parentTableName = GetJsonStringValue(reader);
                                break;
                            default:
                                GetJsonStringValue(reader);
                                break;
                        }
                        break;
                    case JsonToken.EndObject:          // }
                        {
                            // Both tables must already be in ds, which holds when Tables came
                            // before TableRelations in the Data object.
                            if (tableName == null || tableName.Length < 1)
                                throw new Big2Exception("Sys-Document", "Table Relation Table Name is Empty");

                            if (!ds.Tables.Contains(tableName))
                                throw new Big2Exception("Sys-Document", "Table Relation Table Name is not Exist");

                            if (parentTableName == null || parentTableName.Length < 1)
                                throw new Big2Exception("Sys-Document", "Table Relation Parent Table Name is Empty");

                            if (!ds.Tables.Contains(parentTableName))
                                throw new Big2Exception("Sys-Document", "Table Relation Parent Table Name is not Exist");

                            // As in the XML reader, every relation joins parent ID to child
                            // PARENTID whatever the source relation used. Adding it creates the
                            // matching unique and foreign key constraints.
                            DataColumn parentCol = ds.Tables[parentTableName].Columns["ID"];
                            DataColumn foreignCol = ds.Tables[tableName].Columns["PARENTID"];

                            DataRelation rel = new DataRelation(relName, parentCol, foreignCol);
                            ds.Relations.Add(rel);
                        }
                        return;
                    default:
                        throw new Big2Exception("Sys-Document", "Unexpected node type " + reader.TokenType + ".");
                }
            }
        }

        /// <summary>
        /// Writes a Data property whose object mirrors the XML layout and is what ParseFromJsonData
        /// reads. Because it begins with a property name, the writer must already be inside an
        /// object. A null ds writes nothing.
        /// </summary>
        protected void WriteContentToJsonDataSet(JsonWriter writer, DataSet ds)
        {
            if (ds != null)
            {                
                writer.WritePropertyName("Data");
                writer.WriteStartObject();          // {
                writer.WritePropertyName("Tables");
                writer.WriteStartArray();           // [
                foreach (DataTable table in ds.Tables)
                {
                    writer.WriteStartObject();      // {
                    if (table.TableName != null && table.TableName.Length > 0)
                    {
                        writer.WritePropertyName("Name");
                        writer.WriteValue(table.TableName);
                    }                

                    writer.WritePropertyName("Columns");
                    writer.WriteStartArray();       // [
                    // Formatting is set to None around each Columns list and each row so they
                    // print on one line, then back to Indented. The writer is therefore left
                    // Indented afterwards, whatever it was on entry.
                    writer.Formatting = Newtonsoft.Json.Formatting.None;
                    foreach (DataColumn col in table.Columns)
                    {
                        writer.WriteStartObject();  // {
                        // Each column is written as its own one-pair object mapping name to type
                        // text, such as {"Amount":"Number"}. Str and untyped columns get an empty
                        // string.
                        writer.WritePropertyName(col.ColumnName);
                        if (col.ExtendedProperties.ContainsKey("Type"))
                        {
                            string colType = col.ExtendedProperties["Type"].ToString();
                            if (colType != "Str")
                            {
                                writer.WriteValue(colType);
                            }
                            else
                                writer.WriteValue("");
                        }
                        else if (col.DataType == typeof(DateTime))
                        {
                            writer.WriteValue("DateTime");
                        }
                        else if (col.DataType == typeof(byte[]))
                        {
                            writer.WriteValue("ByteArray");
                        }
                        else if (col.DataType == typeof(short) || col.DataType == typeof(int) || col.DataType == typeof(long) || col.DataType == typeof(ushort) || col.DataType == typeof(uint) || col.DataType == typeof(ulong) || col.DataType == typeof(decimal) || col.DataType == typeof(double) || col.DataType == typeof(float))
                        {
                            writer.WriteValue("Number");
                        }
                        else
                            writer.WriteValue("");

                        writer.WriteEndObject();   // }
                    }

                    writer.WriteEndArray();         // ]
                    writer.Formatting = Newtonsoft.Json.Formatting.Indented;

                    writer.WritePropertyName("Rows");
                    writer.WriteStartArray();       // [
                    foreach (DataRow row in table.Rows)
                    {
                        writer.WriteStartObject();     // {
                        writer.Formatting = Newtonsoft.Json.Formatting.None;

                        foreach (DataColumn col in table.Columns)
                        {
                            // As in the XML writer, null cells and cells with empty text are left
                            // out, so they read back unset.
                            if (col.ColumnName != null && col.ColumnName.Length > 0 && row.IsNull(col.ColumnName) == false && row[col.ColumnName].ToString().Length > 0)
                            {
                                if (table.Columns[col.ColumnName].DataType == typeof(DateTime))
                                {
                                    writer.WritePropertyName(col.ColumnName);
                                    // DateTime is written as 14-digit yyyyMMddHHmmss text, which
                                    // the reader parses only at exactly that length.
                                    writer.WriteValue((((DateTime)row[col.ColumnName]).ToString("yyyyMMddHHmmss")));
                                }
                                else if (table.Columns[col.ColumnName].DataType == typeof(byte[]))
                                {
                                    writer.WritePropertyName(col.ColumnName);
                                    writer.WriteValue(Convert.ToBase64String((byte[])(row[col.ColumnName])));
                                }
                                else
                                {
                                    writer.WritePropertyName(col.ColumnName);
                                    // Every other value, numbers included, is written through
                                    // ToString as a JSON string, so the reader receives strings
                                    // only. ToString on a decimal depends on the current culture.
                                    writer.WriteValue(row[col.ColumnName].ToString());
                                }
                            }
                        }
                        writer.WriteEndObject();   // }
                        writer.Formatting = Newtonsoft.Json.Formatting.Indented;
                    }                    
                    writer.WriteEndArray();         // ]

                    writer.WriteEndObject();   // }
                }
                writer.WriteEndArray();         // ]


                // TableRelations is written only when at least one relation exists; the reader
                // does not require it.
                if (ds.Relations.Count > 0)
                {
                    writer.WritePropertyName("TableRelations");
                    writer.WriteStartArray();       // [
                    foreach (DataRelation rel in ds.Relations)
                    {
                        string relName = rel.RelationName;
                        string tableName = rel.ChildTable.TableName;
                        string parentTableName = rel.ParentTable.TableName;

                        writer.WriteStartObject();     // {
                        writer.WritePropertyName("Name");
                        writer.WriteValue(relName);
                        writer.WritePropertyName("TableName");
                        writer.WriteValue(tableName);
                        writer.WritePropertyName("ParentTableName");
                        writer.WriteValue(parentTableName);
                        writer.WriteEndObject();   // }
                    }
                    writer.WriteEndArray();         // ]
                }
                // Closes the Data object opened at the start of this method.
                writer.WriteEndObject();   // }
            }
        }

        #endregion
    }
}
