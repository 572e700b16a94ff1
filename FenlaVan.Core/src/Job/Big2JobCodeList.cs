using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using FenlaVan.Core.Job.Tx;

namespace FenlaVan.Core.Job.Code
{
    /// <summary>
    /// The code lists of a job: for each code id, the names of its values.
    /// &lt;CodeList JobId="SALES"&gt;&lt;Code CodeId="ORDSTAT"&gt;&lt;Item Value="N" Name="New"/&gt;&lt;/Code&gt;&lt;/CodeList&gt;
    /// </summary>
    public class Big2JobCodeList
    {
        public Big2JobCodeList(string jobId)
        {
            JobId = jobId;
            Codes = new Dictionary<string, Dictionary<string, string>>();
        }

        public string JobId { get; private set; }

        /// <summary>
        /// Code id to (value to name).
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> Codes { get; private set; }

        public void Load(Stream inStream)
        {
            foreach (XElement code in XDocument.Load(inStream).Root.Elements("Code"))
            {
                Dictionary<string, string> items = new Dictionary<string, string>();
                foreach (XElement item in code.Elements("Item"))
                    items[(string)item.Attribute("Value")] = (string)item.Attribute("Name");
                Codes[Big2Job.Attribute(code, "CodeId")] = items;
            }
        }
    }
}
