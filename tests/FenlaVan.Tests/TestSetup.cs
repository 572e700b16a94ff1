using System;
using System.Data;
using System.Text;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Themes.Fluent;
using FenlaVan.Core;
using FenlaVan.Core.Document;
using FenlaVan.Windows;
using FenlaVan.Windows.Manager;
using QuaneniaSoftware.UI.Avalonia.Themes;
using Xunit;

// The client keeps its session in statics, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: AvaloniaTestApplication(typeof(FenlaVan.Tests.TestSetup))]

namespace FenlaVan.Tests
{
    /// <summary>
    /// The application of the tests: a desktop lifetime and the themes App.axaml adds, rendered by Skia.
    /// </summary>
    public class TestSetup : Application
    {
        public static AppBuilder BuildAvaloniaApp()
        {
            return AppBuilder.Configure<TestSetup>().UseSkia().UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });
        }

        public override void RegisterServices()
        {
            ApplicationLifetime = new ClassicDesktopStyleApplicationLifetime();
            base.RegisterServices();
        }

        public override void Initialize()
        {
            Styles.Add(new FluentTheme());
            Styles.Add(new ModernTheme());
            foreach (string library in new[] { "Fundamentals", "Bars", "Docking" })
            {
                Styles.Add(new StyleInclude(new Uri("avares://FenlaVan.Tests/")) { Source = new Uri("avares://QuaneniaSoftware.UI.Avalonia.Controls." + library + "/src/Themes/Generic.axaml") });
            }
        }

        private const string JobXml =
            "<Job JobId='J1' DispName='Sales'>" +
            "<MenuFolder MenuFolderId='F1' DispName='Orders' OpenYn='N'><MenuFolder MenuFolderId='F2' DispName='Empty'/></MenuFolder>" +
            "<Tx TxId='T1' DispName='Order entry' DispShortName='Order' TxStatus='L1' MenuFolderId='F1'/>" +
            "<Tx TxId='T2' DispName='Audit' TxStatus='L3'/>" +
            "<Tx TxId='T3' DispName='Price' TxStatus='L2EQ'/>" +
            "<Tx TxId='T4' DispName='Approval' TxStatus='CoUse' TxProcType='Approve'/>" +
            "<Tx TxId='T5' DispName='Trial' TxStatus='CoTest'/>" +
            "<Tx TxId='T6' DispName='Stock view' TxStatus='L1' VirJobId='J2'/>" +
            "<Tx TxId='T7' DispName='Closed' TxStatus='CoUse'/>" +
            "</Job>";
        private const string CoJobXml = "<Job JobId='J1'><Tx TxId='T4' TxStatus='Open'/><Tx TxId='T7' TxStatus='CoTest'/></Job>";
        private const string StockJobXml = "<Job JobId='J2' DispName='Stock'/>";
        private const string RoleXml = "<Role JobId='J1'><Tx TxId='T4' Acl='Approve'/><Tx TxId='T5' Acl='Use'/><Tx TxId='T7' Acl='Use'/></Role>";

        /// <summary>
        /// Logs user U1 of company C1 (license L2) in as a server's login reply would, with the job and
        /// role files already in the user's cache, so nothing is downloaded.
        /// </summary>
        public static void LogIn()
        {
            AppContext.SetData("FenlaVan.Core.RunMode", "Developer");
            DataSet ds = new DataSet();
            AddTable(ds, "Default", "LOGINID", "PASSWD").Rows.Add("U1", "pw");
            DataTable userInfo = AddTable(ds, "USERINFO", "KEY", "VALUE");
            userInfo.Rows.Add("CoId", "C1");
            userInfo.Rows.Add("UserId", "U1");
            userInfo.Rows.Add("LangKindCd", "EN_US");
            userInfo.Rows.Add("LICENSETYPECD_NO", "L2");
            // The first login sets up the user's cache, which then gets the files the second one uses.
            Login(ds);
            DataTable verCtl = AddTable(ds, "VERCTL", "JOBID", "OBJID", "IMGHASH", "IMGLEN", "ENABLEYN");
            AddCached(verCtl, "FenlaVan.Job.J1.Tx.xml", JobXml, "J1", "JOBTX", "Y");
            AddCached(verCtl, "FenlaVan.Job.J2.Tx.xml", StockJobXml, "J2", "JOBTX", "N");
            AddCached(verCtl, "FenlaVan.Job.J1.Tx.CoJobTx.xml", CoJobXml, "J1", "COJOBTX", null);
            AddCached(AddTable(ds, "USERROLE", "ROLEID", "IMGHASH", "IMGLEN"), "FenlaVan.Co.Role.R1.xml", RoleXml, "R1");
            Login(ds);
        }

        private static void Login(DataSet ds)
        {
            Big2Document reply = new Big2Document();
            reply.Header = new Big2Header(reply);
            reply.Header.ReqType = EnumBig2ReqType.Response;
            // The server's clock, from which the client takes its own: a Wednesday noon.
            reply.Header.TxDateTime = new DateTime(2024, 5, 8, 12, 0, 0);
            reply.Header.ResultCd = "OK";
            reply.Body = new Big2Body(reply);
            Big2Login login = new Big2Login(reply);
            login.Data = ds;
            reply.Body.DocTypeNode = login;
            Big2WinEnvironment.Login(reply);
        }

        private static DataTable AddTable(DataSet ds, string name, params string[] columns)
        {
            DataTable table = ds.Tables.Add(name);
            foreach (string column in columns)
                table.Columns.Add(column);
            return table;
        }

        private static void AddCached(DataTable table, string fileName, string xml, params string[] values)
        {
            byte[] content = Encoding.UTF8.GetBytes(xml);
            Big2WinUserRepositoryManager.Save(fileName, content);
            DataRow row = table.NewRow();
            row[0] = values[0];
            if (values.Length > 1) row["OBJID"] = values[1];
            if (values.Length > 2) row["ENABLEYN"] = values[2];
            row["IMGHASH"] = Big2Utility.GetHash(content);
            row["IMGLEN"] = content.Length.ToString();
            table.Rows.Add(row);
        }
    }
}
