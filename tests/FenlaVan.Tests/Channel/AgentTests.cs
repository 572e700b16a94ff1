using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using FenlaVan.Agent;
using FenlaVan.Core;
using FenlaVan.Core.Document;
using FenlaVan.Core.Job.Tx;
using FenlaVan.Windows;
using FenlaVan.Windows.Manager;
using Xunit;

namespace FenlaVan.Tests.Channel
{
    /// <summary>
    /// The stand-in agent on a free loopback port, serving the data folder copied beside the tests.
    /// </summary>
    public sealed class AgentFixture : IDisposable
    {
        public AgentFixture()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Listener = Big2Agent.Start(Port, "/agent", null);
        }

        public int Port { get; }

        public HttpListener Listener { get; }

        public void Dispose()
        {
            Listener.Stop();
        }
    }

    public class AgentTests : IClassFixture<AgentFixture>
    {
        private readonly AgentFixture _Agent;

        public AgentTests(AgentFixture agent)
        {
            _Agent = agent;
        }

        [Fact]
        public void InitExchangesKeysAndFetchesTheCommonComponent()
        {
            string component = Path.Combine(Big2WinEnvironment.ExecHomePath, "FenlaVan.Layout.xml");
            File.Delete(component);

            Init("Runtime");

            Assert.IsType<Big2MCIHttp>(Big2WinEnvironment.MCI);
            Assert.Equal("Default", Big2WinEnvironment.MCI.LoginStyleName);
            Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Data", "Components", "FenlaVan.Layout.xml")), File.ReadAllBytes(component));
        }

        [AvaloniaFact]
        public void GoodLoginFillsTheManagers()
        {
            string[] files = { Path.Combine(Big2WinEnvironment.ExecHomePath, "FenlaVan.Job.SALES.OrderForm.xml"), Path.Combine(Big2WinEnvironment.ExecHomePath, "Image", "FenlaVan.Job.SALES.Logo.png") };
            foreach (string file in files)
                File.Delete(file);
            Init("Runtime");

            Assert.True(Big2Utility.IsOK(Login("kim", "kim-pass")));

            Assert.Equal("kim", Big2WinEnvironment.UserId);
            Assert.Equal("C001", Big2WinEnvironment.CoId);
            Assert.Equal(new[] { "SALES", "STOCK" }, Big2WinJobTxManager.GetEnableJobs().Keys.OrderBy(k => k));
            Assert.Equal("Approved", Big2WinJobCodeManager.GetJobCodeList("SALES").Codes["ORDSTAT"]["A"]);
            Assert.All(files, file => Assert.True(File.Exists(file)));

            TreeView tree = new TreeView();
            Big2WinJobTxManager.RecursiveMakeMenuTree(tree, "SALES");
            // S120 (L3) is above kim's licence, so its folder Archive goes; S200 and S310 are the role's.
            Assert.Equal("Orders[S100 S110 S200] Reports[S300 S310]", Describe(tree));
        }

        [Fact]
        public void DownloadsMatchTheLoginTables()
        {
            Init("Runtime");
            Login("kim", "kim-pass");
            DataSet login = Big2WinEnvironment.LoginDataSet;

            byte[] job = Big2WinEnvironment.MCI.DownloadDirect("JobImageLang", true, new Dictionary<string, string> { { "JobId", "SALES" }, { "ObjKindCd", "ALL" }, { "ObjId", "JOBTX" } });
            DataRow jobRow = login.Tables["VERCTL"].Select("JOBID = 'SALES' AND OBJID = 'JOBTX'")[0];
            Assert.Equal(jobRow["IMGLEN"].ToString(), job.Length.ToString());
            Assert.Equal(jobRow["IMGHASH"].ToString(), Big2Utility.GetHash(job));

            // The images travel gzipped only.
            byte[] image = Big2WinEnvironment.MCI.DownloadFile("JobImage", false, new Dictionary<string, string> { { "JobId", "SALES" }, { "ObjKindCd", "JOBFILE" }, { "ObjId", "FenlaVan.Job.SALES.Logo.png" }, { "EncodeYn", "N" } });
            DataRow imageRow = login.Tables["JOBCOMMON"].Select("OBJKINDCD = 'COMIMG'")[0];
            Assert.Equal(imageRow["IMGHASH"].ToString(), Big2Utility.GetHash(image));
        }

        [Fact]
        public void TransactionsAreAnsweredUntilLogoff()
        {
            Init("Runtime");
            Login("kim", "kim-pass");

            Big2Document reply = Big2WinEnvironment.MCI.RequestDocument(TxDocument("SALES", "S100"));
            Assert.Equal("OK", reply.Header.ResultCd);
            Assert.Equal(EnumBig2ReqType.Response, reply.Header.ReqType);
            Assert.InRange(reply.Header.TxDateTime, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            Assert.Equal("Sys-UnknownTx", Big2WinEnvironment.MCI.RequestDocument(TxDocument("SALES", "S999")).Header.ResultCd);

            Big2WinUtility.Logoff();

            Assert.Equal("Sys-NotLogin", Big2WinEnvironment.MCI.RequestDocument(TxDocument("SALES", "S100")).Header.ResultCd);
            Assert.Equal("OK", Big2WinEnvironment.MCI.RequestDocument(TxDocument("Sys", "System.Touch")).Header.ResultCd);
        }

        [Fact]
        public void DirectModeLogsInThroughTheChannel()
        {
            Init("Direct");

            Assert.IsType<Big2MCIDirect>(Big2WinEnvironment.MCI);
            Assert.True(Big2Utility.IsOK(Login("park", "park-pass")));
            Assert.Equal("C002", Big2WinEnvironment.CoId);
            // Company C002 keeps K200 in test, and K110 needs the sales job park lacks.
            Assert.Equal(new[] { "K100", "K210" }, Big2WinJobTxManager.GetBig2Job("STOCK").Txes.Values
                .Where(tx => Big2WinJobTxManager.GetAcl(tx) >= EnumBig2JobTxAcl.Approve).Select(tx => tx.TxId));
        }

        [Fact]
        public void ConfigWithUrlSavesTheAddressAndExits()
        {
            string url = "http://127.0.0.1:" + _Agent.Port + "/agent";
            string workDir = Directory.CreateTempSubdirectory("fenlavan-main").FullName;
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { WorkingDirectory = workDir };
            foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "FenlaVan.Main.dll"), "--config", "--url", url })
                start.ArgumentList.Add(arg);

            using (Process main = Process.Start(start))
            {
                Assert.True(main.WaitForExit(60000));
                Assert.Equal(0, main.ExitCode);
            }

            // The file is written encrypted with the key weight of the program's start.
            string confPath = Path.Combine(workDir, "FenlaVan.Main", "FenlaVan.Conf");
            Assert.DoesNotContain(Convert.ToBase64String(Encoding.Unicode.GetBytes(url)), File.ReadAllText(confPath, Encoding.Unicode));
            Directory.CreateDirectory(Path.GetDirectoryName(Big2WinEnvironment.ConfFilePath));
            File.Copy(confPath, Big2WinEnvironment.ConfFilePath, true);
            Big2WinConfigManager.Init("FenlaVan");
            Assert.Equal(url, Big2WinConfigManager.Load()["UrlString"]);
            File.Delete(Big2WinEnvironment.ConfFilePath);
            Directory.Delete(workDir, true);
        }

        private void Init(string runMode)
        {
            AppContext.SetData("FenlaVan.Core.RunMode", runMode);
            Big2WinEnvironment.Init("127.0.0.1", _Agent.Port.ToString(), "/agent");
        }

        /// <summary>
        /// The login document as Big2WinEnvironment.ReInitAndLogin builds it.
        /// </summary>
        private static Big2Document Login(string loginId, string passwd)
        {
            Big2Document doc = new Big2Document();
            doc.Header = new Big2Header(doc);
            doc.Header.ProcType = EnumBig2ProcType.Login;
            doc.Header.ReqType = EnumBig2ReqType.Request;
            doc.Header.DocType = EnumBig2DocType.None;
            doc.Body = new Big2Body(doc);
            Big2Login login = new Big2Login(doc);
            DataSet ds = new DataSet();
            DataTable table = ds.Tables.Add("Default");
            table.Columns.Add("LOGINID");
            table.Columns.Add("PASSWD");
            table.Rows.Add(loginId, passwd);
            login.Data = ds;
            doc.Body.DocTypeNode = login;
            return Big2WinEnvironment.MCI.Login(doc);
        }

        private static Big2Document TxDocument(string jobId, string txId)
        {
            Big2Document doc = new Big2Document();
            Big2Tx tx = new Big2Tx(doc, "0");
            tx.Control = new Big2TxControl(doc);
            tx.Control.JobId = jobId;
            tx.Control.TxId = txId;
            tx.Control.TxName = txId;
            return Big2WinUtility.MakeSimpleDocument(tx, EnumBig2ProcType.None);
        }

        private static string Describe(ItemsControl parent)
        {
            return string.Join(" ", parent.Items.Cast<TreeViewItem>().Select(item =>
                item.Tag is Big2JobTx tx ? tx.TxId : ((Big2JobMenuFolder)item.Tag).DispName + "[" + Describe(item) + "]"));
        }
    }
}
