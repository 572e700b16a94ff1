using System;
using System.Data;
using System.IO;
using System.Xml;
using FenlaVan.Core;
using FenlaVan.Core.Document;
using FenlaVan.Windows;
using Newtonsoft.Json;
using Xunit;

namespace FenlaVan.Tests
{
    public class DocumentTests
    {
        private static Big2Document MakeTxDocument()
        {
            Big2Document doc = new Big2Document();
            Big2Tx tx = new Big2Tx(doc, "0");
            tx.Control = new Big2TxControl(doc);
            tx.Control.JobId = "J1";
            tx.Control.TxId = "T1";
            tx.Control.TxName = "Order entry";
            tx.Data = new DataSet();
            DataTable order = tx.Data.Tables.Add("ORDER");
            order.Columns.Add("ID");
            order.Columns.Add("AMT", typeof(int));
            order.Columns.Add("DT", typeof(DateTime));
            order.Columns.Add("BIN", typeof(byte[]));
            order.Columns.Add("ATTACH").ExtendedProperties.Add("Type", "File");
            order.Rows.Add("A1", 12, new DateTime(2024, 5, 6, 7, 8, 9), new byte[] { 1, 2, 3 }, "/tmp/a.txt");
            order.Rows.Add("A2", null, null, null, null);
            DataTable line = tx.Data.Tables.Add("LINE");
            line.Columns.Add("ID");
            line.Columns.Add("PARENTID");
            line.Rows.Add("L1", "A1");
            tx.Data.Relations.Add("R1", order.Columns["ID"], line.Columns["PARENTID"]);
            doc = Big2WinUtility.MakeSimpleDocument(tx, EnumBig2ProcType.Source);
            doc.Header.Seqno = 7;
            doc.Header.TxDateTime = new DateTime(2024, 5, 6, 10, 0, 0);
            doc.Header.UploadGuid = "G1";
            return doc;
        }

        private static void AssertTxDocument(Big2Document doc)
        {
            Assert.Equal(EnumBig2ReqType.Request, doc.Header.ReqType);
            Assert.Equal(EnumBig2ProcType.Source, doc.Header.ProcType);
            Assert.Equal(EnumBig2DocType.Simple, doc.Header.DocType);
            Assert.Equal("Channel", doc.Header.MediaType);
            Assert.Equal("Order entry", doc.Header.DocTitle);
            Assert.Equal(7, doc.Header.Seqno);
            Assert.Equal(new DateTime(2024, 5, 6, 10, 0, 0), doc.Header.TxDateTime);
            Assert.Equal("G1", doc.Header.UploadGuid);
            Big2Tx tx = doc.Body.Simple.Tx;
            Assert.Equal("0", tx.ID);
            Assert.Equal("T1", tx.Control.TxId);
            DataRow row = tx.Data.Tables["ORDER"].Rows[0];
            Assert.Equal(12m, row["AMT"]);
            Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), row["DT"]);
            Assert.Equal(new byte[] { 1, 2, 3 }, row["BIN"]);
            Assert.True(tx.Data.Tables["ORDER"].Rows[1].IsNull("AMT"));
            Assert.Equal("R1", tx.Data.Relations[0].RelationName);
            Assert.Equal(new[] { "/tmp/a.txt", "" }, doc.CheckFileType());
        }

        [Fact]
        public void TransactionDocumentRoundTripsThroughXmlAndJson()
        {
            Big2Document doc = MakeTxDocument();
            string key = doc.TraceStart("Client", DateTime.Now);

            MemoryStream xml = new MemoryStream();
            doc.Save(xml);
            Big2Document fromXml = new Big2Document();
            fromXml.Load(new MemoryStream(xml.ToArray()));
            AssertTxDocument(fromXml);
            fromXml.TraceEnd(key, new DateTime(2024, 1, 2, 3, 4, 5, 678));
            string[] trace = fromXml.ToXmlString().Split(key);
            Assert.Equal(2, trace.Length);
            Assert.Contains("20240102030405678", trace[1]);

            StringWriter json = new StringWriter();
            doc.WriteContentToJson(new JsonTextWriter(json));
            Big2Document fromJson = new Big2Document();
            fromJson.ParseFromJson(new JsonTextReader(new StringReader(json.ToString())));
            AssertTxDocument(fromJson);

            // A row value whose name matches no column is passed over, as in XML
            string withNote = json.ToString().Replace("\"ID\":\"A1\"", "\"NOTE\":\"x\",\"ID\":\"A1\"");
            Assert.NotEqual(json.ToString(), withNote);
            Big2Document fromNoted = new Big2Document();
            fromNoted.ParseFromJson(new JsonTextReader(new StringReader(withNote)));
            AssertTxDocument(fromNoted);
        }

        [Fact]
        public void DeepCloneKeepsTheTableRelation()
        {
            Big2Document clone = (Big2Document)MakeTxDocument().Clone(null, true);
            DataSet data = clone.Body.Simple.Tx.Data;
            Assert.Equal("T1", clone.Body.Simple.Tx.Control.TxId);
            Assert.Equal(2, data.Tables["ORDER"].Rows.Count);
            DataRelation rel = data.Relations["R1"];
            Assert.Equal("PARENTID", rel.ChildColumns[0].ColumnName);
            Assert.Equal("L1", data.Tables["ORDER"].Rows[0].GetChildRows(rel)[0]["ID"]);
        }

        [Fact]
        public void ApproveAndReserveSettingsRoundTrip()
        {
            Big2Document doc = new Big2Document();
            Big2Approve approve = new Big2Approve(doc);
            approve.AppId = " AP1 ";
            approve.OpinionUseType = EnumBig2UseType.Use;
            approve.IsRelTaskDirectEditAble = true;
            approve.AppDetail = new Big2AppDetail(doc);
            foreach (string id in new[] { "R1", "R2", "R1" })
            {
                Big2AppReason reason = new Big2AppReason(doc);
                reason.ReasonId = id;
                approve.AddAppReason(reason);
            }
            Big2Reserve reserve = new Big2Reserve(doc);
            reserve.Cycle = EnumBig2Cycle.Weekly;
            reserve.HolidayProcess = EnumBig2HolidayProcess.Skip;
            reserve.StartDate = new DateTime(2024, 5, 6, 14, 30, 0);
            reserve.Time = new DateTime(2024, 5, 6, 9, 5, 30);

            foreach (bool isJson in new[] { false, true })
            {
                Big2Approve approve2 = new Big2Approve(doc);
                Big2Reserve reserve2 = new Big2Reserve(doc);
                if (isJson)
                {
                    StringWriter text = new StringWriter();
                    JsonTextWriter w = new JsonTextWriter(text);
                    w.WriteStartObject();
                    approve.WriteContentToJson(w);
                    reserve.WriteContentToJson(w);
                    w.WriteEndObject();
                    JsonTextReader r = new JsonTextReader(new StringReader(text.ToString()));
                    r.Read();
                    r.Read();
                    approve2.ParseFromJson(r);
                    r.Read();
                    reserve2.ParseFromJson(r);
                }
                else
                {
                    StringWriter text = new StringWriter();
                    using (XmlWriter w = XmlWriter.Create(text))
                    {
                        w.WriteStartElement("Settings");
                        approve.WriteContentTo(w);
                        reserve.WriteContentTo(w);
                        w.WriteEndElement();
                    }
                    XmlReader r = XmlReader.Create(new StringReader(text.ToString()));
                    r.ReadToFollowing("Approve", "http://schemas.workflow.example/2013/Document");
                    approve2.Parse(r);
                    r.ReadToFollowing("Reserve", "http://schemas.workflow.example/2013/Document");
                    reserve2.Parse(r);
                }
                Assert.Equal("AP1", approve2.AppId);
                Assert.Equal(EnumBig2UseType.Use, approve2.OpinionUseType);
                Assert.Equal(EnumBig2UseType.Non, approve2.AppLineUseType);
                Assert.True(approve2.IsRelTaskDirectEditAble);
                Assert.Equal(new[] { "R1", "R2" }, approve2.AppReasons.ConvertAll(reason => reason.ReasonId));
                Assert.NotNull(approve2.AppDetail);
                Assert.Equal(EnumBig2Cycle.Weekly, reserve2.Cycle);
                Assert.Equal(EnumBig2HolidayProcess.Skip, reserve2.HolidayProcess);
                Assert.Equal(new DateTime(2024, 5, 6), reserve2.StartDate);
                Assert.Equal("0905", reserve2.Time.Value.ToString("HHmm"));
                Assert.Null(reserve2.EndDate);
            }

            doc.EditableMode = EnumBig2EditableMode.Exec;
            Assert.Equal("Sys-Document", Assert.Throws<Big2Exception>(() => approve.AppId = "AP2").Code);
        }
    }
}
