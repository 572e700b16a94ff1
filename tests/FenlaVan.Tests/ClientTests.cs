using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Media.Imaging;
using FenlaVan.Core.Document;
using FenlaVan.Core.Job.Tx;
using FenlaVan.Windows;
using FenlaVan.Windows.Manager;
using Xunit;

namespace FenlaVan.Tests
{
    public class ClientTests
    {
        [Fact]
        public void ConfigFileIsSavedAndRead()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Big2WinEnvironment.ConfFilePath));
            File.Delete(Big2WinEnvironment.ConfFilePath);
            Assert.False(Big2WinConfigManager.Exists);
            Assert.Empty(Big2WinConfigManager.Load());

            Big2WinConfigManager.Save(new Dictionary<string, string> { { "UrlString", "http://127.0.0.1:8085/agent" }, { "Empty", "" } });

            Assert.True(Big2WinConfigManager.Exists);
            Assert.Equal("http://127.0.0.1:8085/agent", Big2WinConfigManager.Load()["UrlString"]);
            File.Delete(Big2WinEnvironment.ConfFilePath);
        }

        [Fact]
        public void DocumentsTravelEncryptedWithTheKeyTheServerReceives()
        {
            using RSA rsa = RSA.Create(2048);
            Big2WinSecurity.SetBig2KeyExchangeAlgorithm(Encoding.UTF8.GetBytes(rsa.ToXmlString(false)));
            string[] keyIv = Encoding.UTF8.GetString(rsa.Decrypt(Big2WinSecurity.GetEncryptedSymmetricAlgorithm(), RSAEncryptionPadding.Pkcs1)).Split("^|^");
            using Aes aes = Aes.Create();
            aes.Key = Convert.FromBase64String(keyIv[0]);
            byte[] iv = Convert.FromBase64String(keyIv[1]);

            Big2Document doc = new Big2Document();
            doc.Header = new Big2Header(doc);
            doc.Header.DocTitle = "Touch";
            MemoryStream request = new MemoryStream();
            Big2WinSecurity.SetRequestDocument(request, doc);
            // The server side: AES-CBC with the received key, then gunzip, gives the document's XML.
            MemoryStream plain = new MemoryStream();
            new GZipStream(new MemoryStream(aes.DecryptCbc(request.ToArray(), iv)), CompressionMode.Decompress).CopyTo(plain);
            byte[] xml = plain.ToArray();
            Assert.Contains("<DocTitle>Touch</DocTitle>", Encoding.UTF8.GetString(xml));

            Big2Document reply = Big2WinSecurity.GetResponseDocument(new MemoryStream(request.ToArray()));
            Assert.Equal("Touch", reply.Header.DocTitle);

            MemoryStream encoded = new MemoryStream();
            Big2WinSecurity.Encode(new MemoryStream(xml), encoded);
            MemoryStream decoded = new MemoryStream();
            Big2WinSecurity.Decode(new MemoryStream(encoded.ToArray()), decoded);
            Assert.Equal(xml, decoded.ToArray());
        }

        [Fact]
        public void AclFollowsLicenseOverlayVirtualJobRoleAndViewer()
        {
            TestSetup.LogIn();
            string[] txIds = { "T1", "T2", "T3", "T4", "T5", "T6", "T7", "T9" };
            EnumBig2JobTxAcl[] acls = Array.ConvertAll(txIds, txId => Big2WinJobTxManager.GetAcl("J1", txId));
            Assert.Equal(new[] { EnumBig2JobTxAcl.Use, EnumBig2JobTxAcl.Admin, EnumBig2JobTxAcl.Use, EnumBig2JobTxAcl.Approve,
                EnumBig2JobTxAcl.Admin, EnumBig2JobTxAcl.Admin, EnumBig2JobTxAcl.Admin, EnumBig2JobTxAcl.Admin }, acls);
            Assert.Equal(EnumBig2JobTxAcl.Admin, Big2WinJobTxManager.GetAcl("J2", "T1"));
            Assert.True(Big2WinJobTxManager.IsApproveJobTx("J1", "T4"));

            Big2WinEnvironment.SetUserInfo("IsViewer", "true");
            Assert.Equal(EnumBig2JobTxAcl.Admin, Big2WinJobTxManager.GetAcl("J1", "T1"));
            Assert.Equal(EnumBig2JobTxAcl.Approve, Big2WinJobTxManager.GetAcl("J1", "T4"));
            Big2WinEnvironment.SetUserInfo("IsViewer", "false");
        }

        [Fact]
        public void TransactionHistoryCountsLoadsAndSaves()
        {
            TestSetup.LogIn();
            string today = Big2WinEnvironment.ClientTime.ToString("yyyyMMdd");
            Big2WinJobTxHistoryManager.LoadXml("<JobTxHistory BaseDate='" + today + "'>" +
                "<JobTx JobId='J1' TxId='T3' Cnt='3;0;0;0;0;0;1;'/><JobTx JobId='J1' TxId='T2' Cnt='5;'/></JobTxHistory>");
            Big2WinJobTxHistoryManager.AddJobTxHistory("J1", "T1");
            Big2WinJobTxHistoryManager.AddJobTxHistory("J1", "T1");

            List<Big2WinJobTxHistory> todays = Big2WinJobTxHistoryManager.GetHistorys(EnumBig2WinJobTxHistoryStyle.Today);
            Assert.Equal(new[] { "J1.T3", "J1.T1" }, todays.ConvertAll(h => h.Key));
            Assert.Equal(2, todays[1].GetCount(Big2WinEnvironment.ClientTime.DayOfWeek));
            Assert.Equal("Price", todays[0].TxName);
            Assert.Equal(new[] { "J1.T3" }, Big2WinJobTxHistoryManager.GetHistorys(EnumBig2WinJobTxHistoryStyle.Yesterday).ConvertAll(h => h.Key));

            StringWriter saved = new StringWriter();
            Big2WinJobTxHistoryManager.Save(saved);
            XElement history = XDocument.Parse(saved.ToString()).Root;
            Assert.Equal(today, (string)history.Attribute("BaseDate"));
            Assert.Equal(new[] { "3;0;0;0;0;0;1;", "2;0;0;0;0;0;0;" }, history.Elements("JobTx").Select(e => (string)e.Attribute("Cnt")));
        }

        [AvaloniaFact]
        public void MenuTreeShowsAllowedTransactionsInTheirFolders()
        {
            TestSetup.LogIn();
            TreeView tree = new TreeView();
            Big2WinJobTxManager.RecursiveMakeMenuTree(tree, "J1");

            TreeViewItem[] items = tree.Items.Cast<TreeViewItem>().ToArray();
            Assert.Equal(new object[] { "T3", "T4", "Orders" }, items.Select(i => i.Tag is Big2JobTx tx ? tx.TxId : (object)((Big2JobMenuFolder)i.Tag).DispName));
            Assert.False(items[2].IsExpanded);
            Assert.Equal("T1", ((Big2JobTx)((TreeViewItem)Assert.Single(items[2].Items)).Tag).TxId);
            Panel approveHeader = (Panel)items[1].Header;
            Assert.Equal(" Approval ", ((TextBlock)approveHeader.Children[1]).Text);
            Assert.IsType<Bitmap>(((Image)approveHeader.Children[2]).Source);
        }
    }
}
