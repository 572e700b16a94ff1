/*
 * Builds a static role table from the user's role rows. A cached XML role image is reused when its
 * length and hash match the row; otherwise it is downloaded again through the MCI. Each role can
 * then check the ACL of its job. CheckJobAcl does nothing until Init has run.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;

using FenlaVan.Core;
using FenlaVan.Core.Job.Role;
using FenlaVan.Core.Job.Tx;

namespace FenlaVan.Windows.Manager
{
    public static class Big2WinRoleManager
    {
        private static Dictionary<string, Big2JobRole> _JobRoles = null;

        public static void Init(Dictionary<string, DataRow> dicUserRoles)
        {
            _JobRoles = new Dictionary<string, Big2JobRole>();
            foreach (KeyValuePair<string, DataRow> pair in dicUserRoles)
            {
                string roleId = pair.Key;
                DataRow row = pair.Value;

                // IMGLEN is compared as text against the cached byte count, so a 512-byte image
                // matches only the string "512".
                string imgHash = row["IMGHASH"].ToString();
                string imgLen = row["IMGLEN"].ToString();

                string fileName = "FenlaVan.Co.Role." + roleId + ".xml";
                byte[] content = Big2WinUserRepositoryManager.Load(fileName);

                // The checks run in order (null, then length, then hash), so GetHash is never
                // called on null content.
                if (content == null || content.Length.ToString() != imgLen || Big2Utility.GetHash(content) != imgHash)
                {
                    Dictionary<string, string> keyValues = new Dictionary<string, string>();
                    keyValues.Add("RoleId", roleId);
                    content = Big2WinEnvironment.MCI.DownloadDirect("Role", true, keyValues);
                    // As with the job image, an empty or null download is not saved, and the role
                    // is skipped below.
                    if (content != null && content.Length > 0)
                        Big2WinUserRepositoryManager.Save(fileName, content);
                }
                // Only a null result skips the role; an empty array still reaches jobRole.Load.
                if (content == null) continue;

                Big2JobRole jobRole = new Big2JobRole(roleId);
                using (MemoryStream stm = new MemoryStream(content))
                {
                    jobRole.Load(stm);
                }

                _JobRoles.Add(roleId, jobRole);
            }
        }

        public static void CheckJobAcl()
        {
            if (_JobRoles != null)
            {
                foreach (Big2JobRole jobRole in _JobRoles.Values)
                {
                    // Roles whose job cannot be found are left unchecked.
                    Big2Job job = Big2WinJobTxManager.GetBig2Job(jobRole.JobId);
                    if (job != null)
                    {
                        jobRole.CheckAcl(job);
                    }
                }
            }
        }
    }
}
