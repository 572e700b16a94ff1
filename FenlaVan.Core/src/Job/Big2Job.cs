using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace FenlaVan.Core.Job.Tx
{
    /// <summary>
    /// A job: its menu folders and its transactions, loaded from the job file the server sends.
    /// </summary>
    /// <remarks>
    /// &lt;Job JobId="SALES" DispName="Sales"&gt;
    ///   &lt;MenuFolder MenuFolderId="ORD" DispName="Orders" OpenYn="Y"&gt;&lt;MenuFolder .../&gt;&lt;/MenuFolder&gt;
    ///   &lt;Tx TxId="S100" DispName="Order entry" DispShortName="Order" TxProcType="Select" TxStatus="L1"
    ///       MenuFolderId="ORD" IsMenuTx="Y" TxMngGroupId="ORDER" MasterTxId="" VirJobId=""/&gt;
    /// &lt;/Job&gt;
    /// An empty attribute counts as absent.
    /// </remarks>
    public class Big2Job
    {
        public Big2Job(string jobId)
        {
            JobId = jobId;
            Txes = new Dictionary<string, Big2JobTx>();
            RootMenuFolder = new Big2JobMenuFolder(null, null, null);
        }

        public string JobId { get; private set; }

        public string DispName { get; private set; }

        /// <summary>
        /// The language the job's names are shown in, set before Load.
        /// </summary>
        public string DispLang { get; set; }

        /// <summary>
        /// The job's language: the one it was loaded for.
        /// </summary>
        public string Lang
        {
            get { return DispLang; }
        }

        public Dictionary<string, Big2JobTx> Txes { get; private set; }

        /// <summary>
        /// The folder without name that holds the top menu folders.
        /// </summary>
        public Big2JobMenuFolder RootMenuFolder { get; private set; }

        public Big2JobTx GetJobTx(string txId)
        {
            if (txId != null && Txes.ContainsKey(txId))
                return Txes[txId];
            return null;
        }

        public void Load(Stream inStream)
        {
            XElement job = XDocument.Load(inStream).Root;
            DispName = Attribute(job, "DispName");

            Dictionary<string, Big2JobMenuFolder> folders = new Dictionary<string, Big2JobMenuFolder>();
            LoadMenuFolders(job, RootMenuFolder, folders);

            foreach (XElement e in job.Elements("Tx"))
            {
                Big2JobTx tx = new Big2JobTx(this, Attribute(e, "TxId"));
                tx.DispName = Attribute(e, "DispName");
                tx.DispShortName = Attribute(e, "DispShortName") ?? tx.DispName;
                tx.TxProcType = ParseEnum(Attribute(e, "TxProcType"), EnumBig2TxProcType.Select);
                tx.TxStatus = ParseEnum(Attribute(e, "TxStatus"), EnumBig2TxStatus.Open);
                tx.VirJobId = Attribute(e, "VirJobId");
                tx.TxMngGroupId = Attribute(e, "TxMngGroupId");
                tx.IsMenuTx = Attribute(e, "IsMenuTx") != "N";
                tx.MasterTxId = Attribute(e, "MasterTxId");
                // A folder id that is not in the tree still names a folder, whose transactions the menu leaves out.
                string folderId = Attribute(e, "MenuFolderId");
                if (folderId != null)
                    tx.MenuFolder = folders.ContainsKey(folderId) ? folders[folderId] : new Big2JobMenuFolder(folderId, null, null);
                Txes.Add(tx.TxId, tx);
            }
        }

        private static void LoadMenuFolders(XElement parent, Big2JobMenuFolder parentFolder, Dictionary<string, Big2JobMenuFolder> folders)
        {
            foreach (XElement e in parent.Elements("MenuFolder"))
            {
                Big2JobMenuFolder folder = new Big2JobMenuFolder(Attribute(e, "MenuFolderId"), Attribute(e, "DispName"), Attribute(e, "OpenYn"));
                parentFolder.MenuFolders.Add(folder.MenuFolderId, folder);
                folders[folder.MenuFolderId] = folder;
                LoadMenuFolders(e, folder, folders);
            }
        }

        internal static string Attribute(XElement e, string name)
        {
            string value = (string)e.Attribute(name);
            return string.IsNullOrEmpty(value) ? null : value;
        }

        internal static T ParseEnum<T>(string value, T defaultValue) where T : struct
        {
            return value == null ? defaultValue : (T)Enum.Parse(typeof(T), value);
        }
    }

    /// <summary>
    /// A menu folder of a job; its sub-folders keep the order of the job file.
    /// </summary>
    public class Big2JobMenuFolder
    {
        public Big2JobMenuFolder(string menuFolderId, string dispName, string openYn)
        {
            MenuFolderId = menuFolderId;
            DispName = dispName;
            OpenYn = openYn;
            MenuFolders = new Dictionary<string, Big2JobMenuFolder>();
        }

        public string MenuFolderId { get; private set; }

        public string DispName { get; private set; }

        /// <summary>
        /// "N" shows the folder closed; anything else open.
        /// </summary>
        public string OpenYn { get; private set; }

        public Dictionary<string, Big2JobMenuFolder> MenuFolders { get; private set; }
    }

    /// <summary>
    /// A transaction of a job. Its Acl starts at Admin and the user's roles raise it (Big2JobRole.CheckAcl).
    /// </summary>
    public class Big2JobTx
    {
        public Big2JobTx(Big2Job job, string txId)
        {
            Job = job;
            TxId = txId;
        }

        public Big2Job Job { get; private set; }
        public string TxId { get; private set; }
        public string DispName { get; internal set; }
        public string DispShortName { get; internal set; }
        public EnumBig2TxProcType TxProcType { get; internal set; }
        public EnumBig2TxStatus TxStatus { get; internal set; }

        /// <summary>
        /// The status as a company's overlay job gives it; the same value as TxStatus.
        /// </summary>
        public EnumBig2TxStatus Status
        {
            get { return TxStatus; }
        }

        public string VirJobId { get; internal set; }
        public string TxMngGroupId { get; internal set; }
        public bool IsMenuTx { get; internal set; }
        public Big2JobMenuFolder MenuFolder { get; internal set; }
        public string MasterTxId { get; internal set; }
        public EnumBig2JobTxAcl Acl { get; internal set; }
    }

    /// <summary>
    /// What the user may do with a transaction, lowest first: Admin hides it, Approve and Use show it.
    /// </summary>
    public enum EnumBig2JobTxAcl
    {
        Admin,
        Approve,
        Use,
    }

    public enum EnumBig2TxProcType
    {
        Select,
        Approve,
    }

    /// <summary>
    /// Open, CoUse and CoTest go by the company's overlay job; the names starting with "L" are license
    /// levels compared with the user's LICENSETYPECD_NO ("EQ": that level only).
    /// </summary>
    public enum EnumBig2TxStatus
    {
        Open,
        CoUse,
        CoTest,
        L1,
        L1EQ,
        L2,
        L2EQ,
        L3,
        L3EQ,
    }
}
