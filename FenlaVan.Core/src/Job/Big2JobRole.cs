using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using FenlaVan.Core.Job.Tx;

namespace FenlaVan.Core.Job.Role
{
    /// <summary>
    /// A role (permission group) on one job: the Acl it grants each transaction.
    /// &lt;Role JobId="SALES"&gt;&lt;Tx TxId="S100" Acl="Approve"/&gt;&lt;/Role&gt;
    /// </summary>
    public class Big2JobRole
    {
        private readonly Dictionary<string, EnumBig2JobTxAcl> _TxAcls = new Dictionary<string, EnumBig2JobTxAcl>();

        public Big2JobRole(string roleId)
        {
            RoleId = roleId;
        }

        public string RoleId { get; private set; }

        public string JobId { get; private set; }

        public void Load(Stream inStream)
        {
            XElement role = XDocument.Load(inStream).Root;
            JobId = Big2Job.Attribute(role, "JobId");
            foreach (XElement e in role.Elements("Tx"))
                _TxAcls[Big2Job.Attribute(e, "TxId")] = Big2Job.ParseEnum(Big2Job.Attribute(e, "Acl"), EnumBig2JobTxAcl.Admin);
        }

        /// <summary>
        /// Raises each of the job's transactions that the role names to the role's Acl; a higher Acl that
        /// another role gave stays.
        /// </summary>
        public void CheckAcl(Big2Job job)
        {
            foreach (KeyValuePair<string, EnumBig2JobTxAcl> txAcl in _TxAcls)
            {
                Big2JobTx jobTx = job.GetJobTx(txAcl.Key);
                if (jobTx != null && jobTx.Acl < txAcl.Value)
                    jobTx.Acl = txAcl.Value;
            }
        }
    }
}
