/*
 * Loads each job's transaction definitions, holds them in static dictionaries, and answers
 * access-level and naming queries from them. It also builds Avalonia menu trees from the same
 * data. Init refreshes each job's Tx XML in the user repository when the stored bytes don't match
 * IMGHASH and IMGLEN. It parses the XML into a Big2Job kept in _Jobs, and also in _EnableJobs when
 * ENABLEYN is "Y"; optional second rows load a per-job overlay into _CoJobTxes. GetAcl combines
 * the transaction, user info, the enabled set and the overlay into an effective level, which the
 * menu builder uses to choose which entries appear.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

using FenlaVan.Core;
using FenlaVan.Core.Job.Code;
using FenlaVan.Core.Job.Tx;

namespace FenlaVan.Windows.Manager
{
    public static class Big2WinJobTxManager
    {
        /// <summary>
        /// Every job whose Tx image produced bytes, enabled or not; GetJobTx and the name and
        /// language lookups search this one.
        /// </summary>
        private static Dictionary<string, Big2Job> _Jobs = null;
        /// <summary>
        /// Overlay Big2Job per job id, present only for jobs with a row in the second Init
        /// dictionary and non-null overlay bytes; GetAcl reads only the Status of its Txes.
        /// </summary>
        private static Dictionary<string, Big2Job> _CoJobTxes = null;
        /// <summary>
        /// Subset of _Jobs whose ENABLEYN was exactly "Y"; it holds the same Big2Job instances, not
        /// copies made by this code.
        /// </summary>
        private static Dictionary<string, Big2Job> _EnableJobs = null;

        /// <summary>
        /// Assigned to every tree root passed to the menu builder; it stays null unless a caller
        /// sets it.
        /// </summary>
        public static ContextMenu JobTxContextMenu { get; set; }

        /// <summary>
        /// Loads without overlay rows, so _CoJobTxes stays empty and the CoUse, CoTest and licence
        /// checks in GetAcl find no overlay.
        /// </summary>
        public static void Init(Dictionary<string, DataRow> dicJobTxes)
        {
            Init(dicJobTxes, null);
        }

        public static void Init(Dictionary<string, DataRow> dicJobTxes, Dictionary<string, DataRow> dicCoJobTxes)
        {
            // All three dictionaries are replaced, so calling Init again discards every job loaded
            // before.
            _Jobs = new Dictionary<string, Big2Job>();
            _CoJobTxes = new Dictionary<string, Big2Job>();
            _EnableJobs = new Dictionary<string, Big2Job>();
            foreach (KeyValuePair<string, DataRow> p in dicJobTxes)
            {
                string jobId = p.Key;
                DataRow drJobTxes = p.Value;
                string ImgHash = drJobTxes["IMGHASH"].ToString();
                string ImgLen = drJobTxes["IMGLEN"].ToString();
                string EnableYn = drJobTxes["ENABLEYN"].ToString();

                string fileName = "FenlaVan.Job." + jobId.ToString() + ".Tx.xml";
                // The cached bytes are reused only if they exist and both their length text and
                // their Big2Utility.GetHash value equal the row's; otherwise a download follows.
                byte[] buff = Big2WinUserRepositoryManager.Load(fileName);
                if (buff == null || buff.Length.ToString() != ImgLen || Big2Utility.GetHash(buff) != ImgHash)
                {
                    Dictionary<string, string> parameters = new Dictionary<string, string>();
                    parameters.Add("JobId", jobId);
                    parameters.Add("ObjKindCd", "ALL");
                    parameters.Add("ObjId", "JOBTX");
                    parameters.Add("LangKindCd", Big2WinEnvironment.LangKindCd);
                    parameters.Add("EncodeYn", "Y");
                    parameters.Add("AssemblyHash", "-1");
                    parameters.Add("AssemblyLength", "-1");

                    // A null download leaves buff null, so the job is skipped below. An empty
                    // array is not saved to the repository, but it still reaches the parse step.
                    buff = Big2WinEnvironment.MCI.DownloadDirect("JobImageLang", true, parameters);
                    if (buff != null && buff.Length > 0)
                        Big2WinUserRepositoryManager.Save(fileName, buff);
                }

                // A job with no bytes stays out of _Jobs and _EnableJobs, so every lookup treats
                // it as unknown and GetAcl(jobId, txId) returns Admin for it.
                if (buff != null)
                {
                    Big2Job job = new Big2Job(jobId);
                    job.DispLang = Big2WinEnvironment.LangKindCd;
                    using (MemoryStream ms = new MemoryStream(buff))
                    {
                        job.Load(ms);
                    }
                    _Jobs.Add(jobId, job);
                    // Only the exact text "Y" enables the job; "y", "N" or an empty value keeps it
                    // out of the enabled set.
                    if (EnableYn == "Y")
                        _EnableJobs.Add(jobId, job);
                }

                // Overlay rows only matter for job ids that also appear in dicJobTxes. The overlay
                // is fetched even when the main job image produced no bytes.
                if (dicCoJobTxes != null && dicCoJobTxes.ContainsKey(jobId))
                {
                    DataRow drCoJobTxes = dicCoJobTxes[jobId];

                    ImgHash = drCoJobTxes["IMGHASH"].ToString();
                    ImgLen = drCoJobTxes["IMGLEN"].ToString();
                    // The separate ".Tx.CoJobTx.xml" name keeps the overlay from overwriting the
                    // job's own Tx image in the repository.
                    fileName = "FenlaVan.Job." + jobId.ToString() + ".Tx.CoJobTx.xml";
                    buff = Big2WinUserRepositoryManager.Load(fileName);
                    if (buff == null || buff.Length.ToString() != ImgLen || Big2Utility.GetHash(buff) != ImgHash)
                    {
                        Dictionary<string, string> parameters = new Dictionary<string, string>();
                        parameters.Add("CoId", Big2WinEnvironment.CoId);
                        parameters.Add("ObjKindCd", "COJOBTX");
                        parameters.Add("ObjId", jobId);
                        parameters.Add("EncodeYn", "Y");
                        buff = Big2WinEnvironment.MCI.DownloadDirect("CoImage", true, parameters);
                        // As with the job image, an empty or null download is not saved, and a
                        // missing overlay is skipped below.
                        if (buff != null && buff.Length > 0)
                            Big2WinUserRepositoryManager.Save(fileName, buff);
                    }

                    if (buff != null)
                    {
                        // The overlay is parsed as a full Big2Job under the same job id, but only
                        // its per-transaction Status values are used.
                        Big2Job coJob = new Big2Job(jobId);
                        coJob.DispLang = Big2WinEnvironment.LangKindCd;
                        using (MemoryStream ms = new MemoryStream(buff))
                        {
                            coJob.Load(ms);
                        }
                        _CoJobTxes.Add(jobId, coJob);
                    }
                }
            }
        }

        /// <summary>
        /// Unknown or disabled jobs give Admin. Otherwise the result comes from the overload below,
        /// which also returns Admin when GetJobTx finds no such transaction.
        /// </summary>
        public static EnumBig2JobTxAcl GetAcl(string jobId, string txId)
        {
            if (_EnableJobs != null && _EnableJobs.ContainsKey(jobId))
            {
                Big2Job job = _EnableJobs[jobId];
                return GetAcl(job.GetJobTx(txId));
            }
            return EnumBig2JobTxAcl.Admin;
        }
        /// <summary>
        /// Applies the checks in a fixed order and returns Admin at the first one that fails. The
        /// licence branch returns Use on success. CoUse, CoTest and all other passing cases fall
        /// through to the transaction's own Acl. Each check after the viewer test reads _EnableJobs
        /// or _CoJobTxes directly, so Init must have run.
        /// </summary>
        public static EnumBig2JobTxAcl GetAcl(Big2JobTx jobTx)
        {
            if (jobTx == null)
                return EnumBig2JobTxAcl.Admin;

            // A viewer user, where GetUserInfo("IsViewer") equals "true" in any case, gets Admin
            // for every transaction whose proc type is not Approve.
            if (jobTx.TxProcType != EnumBig2TxProcType.Approve)
            {
                string isViewer = Big2WinEnvironment.GetUserInfo("IsViewer");
                if (isViewer != null && isViewer.ToLower() == "true")
                {
                    return EnumBig2JobTxAcl.Admin;
                }
            }

            // A transaction tied to a virtual job gets Admin unless that job id is in the enabled
            // set.
            if (jobTx.VirJobId != null)
            {
                if (!_EnableJobs.ContainsKey(jobTx.VirJobId))
                    return EnumBig2JobTxAcl.Admin;
            }

            // For CoUse the overlay can only restrict access. If it lists the transaction with a
            // status other than Open, the result is Admin; a missing overlay or a missing entry
            // keeps jobTx.Acl.
            if (jobTx.TxStatus == EnumBig2TxStatus.CoUse)
            {
                if (_CoJobTxes.ContainsKey(jobTx.Job.JobId))
                {
                    Big2Job coJob = _CoJobTxes[jobTx.Job.JobId];
                    if (coJob.Txes.ContainsKey(jobTx.TxId))
                    {
                        if (coJob.Txes[jobTx.TxId].Status != EnumBig2TxStatus.Open)
                            return EnumBig2JobTxAcl.Admin;
                    }
                }
            }
            else if (jobTx.TxStatus == EnumBig2TxStatus.CoTest)
            {
                // CoTest is stricter than CoUse: the overlay must exist and must list the
                // transaction with status Open, otherwise the result is Admin.
                if (_CoJobTxes.ContainsKey(jobTx.Job.JobId))
                {
                    Big2Job coJob = _CoJobTxes[jobTx.Job.JobId];
                    if (coJob.Txes.ContainsKey(jobTx.TxId))
                    {
                        if (coJob.Txes[jobTx.TxId].Status != EnumBig2TxStatus.Open)
                            return EnumBig2JobTxAcl.Admin;
                    }
                    else
                        return EnumBig2JobTxAcl.Admin;
                }
                else
                    return EnumBig2JobTxAcl.Admin;
            }
            else
            {
                // Other statuses are judged by their enum name against the user's
                // LICENSETYPECD_NO. A name that doesn't start with "L", or a user with no licence
                // value, gives Admin.
                string txStatus = jobTx.TxStatus.ToString();
                string licenCd = Big2WinEnvironment.GetUserInfo("LICENSETYPECD_NO");
                if (txStatus.StartsWith("L") && licenCd != null)
                {
                    // With an "EQ" suffix the licence must match exactly once the suffix is
                    // removed; for example, a status named "L3EQ" passes only for the licence
                    // "L3".
                    if (txStatus.EndsWith("EQ"))
                    {
                        if (txStatus.Substring(0, txStatus.Length - 2) == licenCd)
                        {
                            // A passing licence can still be blocked by the overlay when it lists
                            // this transaction with a non-Open status.
                            if (_CoJobTxes.ContainsKey(jobTx.Job.JobId))
                            {
                                Big2Job coJob = _CoJobTxes[jobTx.Job.JobId];
                                if (coJob.Txes.ContainsKey(jobTx.TxId))
                                {
                                    if (coJob.Txes[jobTx.TxId].Status != EnumBig2TxStatus.Open)
                                        return EnumBig2JobTxAcl.Admin;
                                }
                            }
                            // This branch returns Use instead of the transaction's own Acl.
                            return EnumBig2JobTxAcl.Use;
                        }
                        else
                            return EnumBig2JobTxAcl.Admin;
                    }
                    else if (string.Compare(txStatus, licenCd) <= 0)
                    {
                        // Without the suffix, a status that sorts at or before the licence passes;
                        // for example, "L2" passes for licence "L3", while "L4" does not.
                        // string.Compare here uses the current culture's ordering.
                        if (_CoJobTxes.ContainsKey(jobTx.Job.JobId))
                        {
                            Big2Job coJob = _CoJobTxes[jobTx.Job.JobId];
                            if (coJob.Txes.ContainsKey(jobTx.TxId))
                            {
                                if (coJob.Txes[jobTx.TxId].Status != EnumBig2TxStatus.Open)
                                    return EnumBig2JobTxAcl.Admin;
                            }
                        }
                        // As in the "EQ" branch, a passing licence gives Use and never reaches the
                        // final return.
                        return EnumBig2JobTxAcl.Use;
                    }
                    else
                        return EnumBig2JobTxAcl.Admin;
                }
                else
                    return EnumBig2JobTxAcl.Admin;
            }
            // Reached only when a CoUse or CoTest transaction passes every check.
            return jobTx.Acl;
        }

        /// <summary>
        /// Searches all loaded jobs, enabled or not, and returns null for an unknown job or
        /// transaction.
        /// </summary>
        public static Big2JobTx GetJobTx(string jobId, string txId)
        {
            if (_Jobs != null && _Jobs.ContainsKey(jobId))
            {
                Big2Job job = _Jobs[jobId];
                return job.GetJobTx(txId);
            }
            return null;
        }


        /// <summary>
        /// Builds a new id-to-DispName map on each call, so callers can change it freely; it is
        /// empty before Init.
        /// </summary>
        public static Dictionary<string, string> GetEnableJobs()
        {
            Dictionary<string, string> enableJobs = new Dictionary<string, string>();

            if (_EnableJobs != null)
            {
                foreach (Big2Job job in _EnableJobs.Values)
                {
                    enableJobs.Add(job.JobId, job.DispName);
                }
            }
            return enableJobs;
        }

        /// <summary>
        /// Same as GetEnableJobs, but it covers every loaded job.
        /// </summary>
        public static Dictionary<string, string> GetJobs()
        {
            Dictionary<string, string> jobs = new Dictionary<string, string>();

            if (_Jobs != null)
            {
                foreach (Big2Job job in _Jobs.Values)
                {
                    jobs.Add(job.JobId, job.DispName);
                }
            }
            return jobs;
        }

        /// <summary>
        /// Picks the enabled job's Select transactions in the given management group whose own Acl
        /// is at or above Approve in enum order. It uses the raw Acl, not GetAcl, so the viewer,
        /// virtual-job and licence rules are not applied. The order follows Txes.Values.
        /// </summary>
        public static List<Big2JobTx> GetEnableSubTxes(string jobId, string txMngGroupId)
        {
            List<Big2JobTx> subTxes = new List<Big2JobTx>();

            if (_EnableJobs != null && _EnableJobs.ContainsKey(jobId))
            {
                Big2Job job = _EnableJobs[jobId];

                foreach (Big2JobTx subTx in job.Txes.Values)
                {
                    if (subTx.TxMngGroupId == txMngGroupId
                        && subTx.TxProcType == EnumBig2TxProcType.Select
                        && subTx.Acl >= EnumBig2JobTxAcl.Approve)
                    {
                        subTxes.Add(subTx);
                    }
                }
            }
            return subTxes;
        }

        /// <summary>
        /// Unknown jobs give an empty string rather than null.
        /// </summary>
        public static string GetJobLang(string jobId)
        {
            if (_Jobs != null && _Jobs.ContainsKey(jobId))
                return _Jobs[jobId].Lang;
            return "";
        }

        public static string GetJobName(string jobId)
        {
            if (_Jobs != null && _Jobs.ContainsKey(jobId))
            {
                return _Jobs[jobId].DispName;
            }
            return "";
        }


        /// <summary>
        /// Returns an empty string when either the job or the transaction is unknown.
        /// </summary>
        public static string GetJobTxName(string jobId, string txId)
        {
            if (_Jobs != null && _Jobs.ContainsKey(jobId))
            {
                Big2JobTx jobTx = _Jobs[jobId].GetJobTx(txId);
                if (jobTx != null)
                    return jobTx.DispName;
                else
                    return "";
            }
            return "";
        }

        /// <summary>
        /// Unlike the name lookups, this returns null, not an empty string, for an unknown job or
        /// transaction.
        /// </summary>
        public static string GetMasterTxId(string jobId, string txId)
        {
            if (_Jobs != null && _Jobs.ContainsKey(jobId))
            {
                Big2JobTx jobTx = _Jobs[jobId].GetJobTx(txId);
                if (jobTx != null)
                {
                    return jobTx.MasterTxId;
                }
                else
                    return null;
            }
            else
                return null;
        }

        /// <summary>
        /// True only for an enabled job whose transaction has a raw Acl equal to Approve; higher
        /// levels and unknown ids give false.
        /// </summary>
        public static bool IsApproveJobTx(string jobId, string txId)
        {
            if (_EnableJobs != null && _EnableJobs.ContainsKey(jobId))
            {
                Big2JobTx jobTx = _EnableJobs[jobId].GetJobTx(txId);
                if (jobTx != null)
                    return jobTx.Acl == EnumBig2JobTxAcl.Approve;
                else
                    return false;
            }
            else
                return false;
        }

        public static Big2Job GetBig2Job(string jobId)
        {
            if (_Jobs != null && _Jobs.ContainsKey(jobId))
                return _Jobs[jobId];
            else
                return null;
        }

        /// <summary>
        /// Builds the tree with empty folders pruned.
        /// </summary>
        public static void RecursiveMakeMenuTree(ItemsControl treeViewRoot, string jobId)
        {
            RecursiveMakeMenuTree(treeViewRoot, jobId, true);
        }

        public static void RecursiveMakeMenuTree(ItemsControl treeViewRoot, string jobId, bool isRemoveChildEmpty)
        {
            // An unknown job id, or a call before Init, leaves the tree unchanged.
            if (_Jobs == null || !_Jobs.ContainsKey(jobId)) return;

            Big2Job big2Job = _Jobs[jobId];

            // Uses the folder, transaction and approve icons embedded as avares resources in the
            // FenlaVan.Windows assembly.
            RecursiveMakeMenuTree(treeViewRoot
                , big2Job
                , new System.Uri("avares://FenlaVan.Windows/Resources/Images/Folder16.png", System.UriKind.Absolute )
                , new System.Uri("avares://FenlaVan.Windows/Resources/Images/JobTx16.png", System.UriKind.Absolute)
                , new System.Uri("avares://FenlaVan.Windows/Resources/Images/Approve16.png", System.UriKind.Absolute)
                , isRemoveChildEmpty);
        }

        public static void RecursiveMakeMenuTree(ItemsControl treeViewRoot, Big2Job big2Job, System.Uri folderUri, System.Uri serviceUri, System.Uri approveUri)
        {
            RecursiveMakeMenuTree(treeViewRoot, big2Job, folderUri, serviceUri, approveUri, true);
        }

        /// <summary>
        /// Works in three passes. It filters the job's transactions and groups them by menu folder,
        /// then walks the folder hierarchy to add the folder and transaction items, and finally
        /// prunes empty folders if asked. Items are appended, so existing children of the root are
        /// kept.
        /// </summary>
        public static void RecursiveMakeMenuTree(ItemsControl treeViewRoot, Big2Job big2Job, System.Uri folderUri, System.Uri serviceUri, System.Uri approveUri, bool isRemoveChildEmpty)
        {
            treeViewRoot.ContextMenu = JobTxContextMenu;
            Dictionary<string, List<Big2JobTx>> childJobtxes = new Dictionary<string, List<Big2JobTx>>();

            foreach (Big2JobTx jobTx in big2Job.Txes.Values)
            {
                if (!jobTx.IsMenuTx)
                    continue;

                // The effective GetAcl level is used here, so viewer and licence rules hide
                // entries from the menu.
                if (GetAcl(jobTx) < EnumBig2JobTxAcl.Approve)
                    continue;

                // Transactions with no folder id go directly under the root, in Txes order, and so
                // come before any folder items added later.
                if (jobTx.MenuFolder == null || jobTx.MenuFolder.MenuFolderId == null || jobTx.MenuFolder.MenuFolderId.Length < 1)
                {
                    RecursiveMakeMenuTreeItem(treeViewRoot, jobTx, serviceUri, approveUri);
                }
                else
                {
                    // A transaction whose folder id doesn't appear in the folder hierarchy is
                    // grouped here but never placed in the tree.
                    if (childJobtxes.ContainsKey(jobTx.MenuFolder.MenuFolderId))
                    {
                        childJobtxes[jobTx.MenuFolder.MenuFolderId].Add(jobTx);
                    }
                    else
                    {
                        List<Big2JobTx> list = new List<Big2JobTx>();
                        list.Add(jobTx);
                        childJobtxes.Add(jobTx.MenuFolder.MenuFolderId, list);
                    }
                }
            }

            // Without a root folder, every transaction that has a folder is dropped and only the
            // root-level entries remain.
            if (big2Job.RootMenuFolder != null)
                RecursiveMakeMenuTree(treeViewRoot, childJobtxes, big2Job.RootMenuFolder, folderUri, serviceUri, approveUri);

            if (isRemoveChildEmpty)
            {
                RecursiveRemoveFolderItemEmptyChild(treeViewRoot);
            }
        }

        /// <summary>
        /// Works bottom-up: child folders are pruned first, so a folder holding only empty folders
        /// ends up empty and is removed as well. Removals are collected and applied after the loop,
        /// because changing Items during the foreach would break the enumeration. Only items whose
        /// Tag is a menu folder are removed, never transaction items.
        /// </summary>
        private static void RecursiveRemoveFolderItemEmptyChild(ItemsControl treeViewParent)
        {
            List<ItemsControl> removeItems = new List<ItemsControl>();
            foreach (ItemsControl item in treeViewParent.Items)
            {
                if (item.Tag is Big2JobMenuFolder)
                {
                    RecursiveRemoveFolderItemEmptyChild(item);
                    if (item.Items.Count < 1)
                        removeItems.Add(item);
                }
            }

            foreach (ItemsControl item in removeItems)
                treeViewParent.Items.Remove(item);
        }

        /// <summary>
        /// Adds each child folder of the given folder as a tree item, places that folder's grouped
        /// transactions under it, and then recurses, so within a folder the transactions come
        /// before the subfolders.
        /// </summary>
        private static void RecursiveMakeMenuTree(ItemsControl treeViewParent
                                                , Dictionary<string, List<Big2JobTx>> childJobtxs
                                                , Big2JobMenuFolder big2JobMenuFolder
                                                , System.Uri folderUri, System.Uri serviceUri, System.Uri approveUri)
        {
            foreach (Big2JobMenuFolder childJobMenuFolder in big2JobMenuFolder.MenuFolders.Values)
            {
                TreeViewItem folderItem = new TreeViewItem();
                treeViewParent.Items.Add(folderItem);

                StackPanel stkFolder = new StackPanel();
                stkFolder.Orientation = Orientation.Horizontal;

                Image folderImg = new Image();
                folderImg.Width = 12;
                folderImg.Height = 12;
                // A new bitmap is decoded from the asset for each folder item.
                Bitmap folderIco = new Bitmap(AssetLoader.Open(folderUri));

                folderImg.Source = folderIco;
                folderImg.Stretch = Stretch.Uniform;
                stkFolder.Children.Add(folderImg);

                TextBlock folderTxt = new TextBlock();
                folderTxt.Text = " " + childJobMenuFolder.DispName + " ";
                stkFolder.Children.Add(folderTxt);

                folderItem.Header = stkFolder;

                // The Tag holds the folder object, which lets the pruning pass tell folder items
                // from transaction items.
                folderItem.Tag = childJobMenuFolder;
                // Any value other than "N", including null or empty, leaves the folder expanded.
                if (childJobMenuFolder.OpenYn != "N")
                    folderItem.IsExpanded = true;

                if (childJobMenuFolder.MenuFolderId != null && childJobtxs.ContainsKey(childJobMenuFolder.MenuFolderId))
                {
                    foreach (Big2JobTx jobTx in childJobtxs[childJobMenuFolder.MenuFolderId])
                    {
                        RecursiveMakeMenuTreeItem(folderItem, jobTx, serviceUri, approveUri);
                    }
                }
                RecursiveMakeMenuTree(folderItem, childJobtxs, childJobMenuFolder, folderUri, serviceUri, approveUri);
            }
        }

        /// <summary>
        /// Builds one transaction item whose header is the icon, the short name and, for
        /// approve-level entries, an approve icon. The Tag holds the Big2JobTx itself.
        /// </summary>
        private static void RecursiveMakeMenuTreeItem(ItemsControl treeViewParent, Big2JobTx big2JobTx, System.Uri serviceUri, System.Uri approveUri)
        {
            TreeViewItem jobTxItem = new TreeViewItem();
            jobTxItem.Tag = big2JobTx;

 
            StackPanel stkService = new StackPanel();
            stkService.Orientation = Orientation.Horizontal;

            Image serviceImg = new Image();
            serviceImg.Width = 12;
            serviceImg.Height = 12;
            Bitmap serviceIco = new Bitmap(AssetLoader.Open(serviceUri));

            serviceImg.Source = serviceIco;
            serviceImg.Stretch = Stretch.Uniform;
            stkService.Children.Add(serviceImg);
            
            
            TextBlock txbService = new TextBlock();
            txbService.Text = " " + big2JobTx.DispShortName + " ";
            stkService.Children.Add(txbService);

            // The approve icon follows the transaction's raw Acl, not the GetAcl result used to
            // filter the menu.
            if (big2JobTx.Acl == EnumBig2JobTxAcl.Approve)
            {
                Image approveImg = new Image();
                approveImg.Stretch = Stretch.UniformToFill;
                approveImg.Height = 12;
                approveImg.Width = 12;
                Bitmap approveIco = new Bitmap(AssetLoader.Open(approveUri));
                approveImg.Source = approveIco;
                stkService.Children.Add(approveImg);
            }
            jobTxItem.Header = stkService;

            treeViewParent.Items.Add(jobTxItem);
        }
    }
}
