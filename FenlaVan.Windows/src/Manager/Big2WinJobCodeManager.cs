/*
 * Keeps one parsed code list per job, after making sure the job's code-list XML file on disk
 * matches the hash and length in its server row. Init compares the local file with IMGHASH and
 * IMGLEN and downloads a new copy when either differs. It then parses the file from disk into a
 * Big2JobCodeList and stores it in a static dictionary by job id. GetJobCodeList reads only that
 * dictionary, so Init must run first.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;

using FenlaVan.Core.Job.Code;
using FenlaVan.Core;

namespace FenlaVan.Windows.Manager
{
    public static class Big2WinJobCodeManager
    {
        /// <summary>
        /// Null until Init runs, and replaced by a new dictionary on each Init call, so earlier
        /// lists are dropped.
        /// </summary>
        private static Dictionary<string, Big2JobCodeList> _JobCodeLists = null;
        public static void Init(Dictionary<string, DataRow> dicJobCodes)
        {
            _JobCodeLists = new Dictionary<string, Big2JobCodeList>();
            foreach (KeyValuePair<string, DataRow> p in dicJobCodes)
            {
                string jobId = p.Key;
                DataRow dr = p.Value;
                string ImgHash = dr["IMGHASH"].ToString();
                string ImgLen = dr["IMGLEN"].ToString();

                string fileName = "FenlaVan.Job." + jobId.ToString() + ".CodeList.xml";
                string filePath = Big2WinEnvironment.HomePath + "/Job/" + jobId.ToString() + "/Code/";
                string localLen;
                string localHash = Big2WinUtility.GetFileHashDirect(filePath, fileName, out localLen);

                // The values are compared as strings, so a download happens unless both the length
                // text and the hash text match the row exactly.
                if (localLen != ImgLen || localHash != ImgHash)
                {
                    Dictionary<string, string> parameters = new Dictionary<string, string>();
                    parameters.Add("JobId", jobId);
                    parameters.Add("LangKindCd", Big2WinEnvironment.LangKindCd);
                    Big2WinEnvironment.MCI.Download("JobCodeList", true, parameters, filePath + fileName);
                }

                Big2JobCodeList jobCodeList = new Big2JobCodeList(jobId);
                // The file is opened whether or not a download ran, so if the file is missing
                // here, FileStream throws and Init stops before the remaining jobs.
                using (FileStream fs = new FileStream(filePath + fileName, FileMode.Open, FileAccess.Read)) 
                {
                    jobCodeList.Load(fs);
                }
                _JobCodeLists.Add(jobId, jobCodeList);
            }
        }

        /// <summary>
        /// Returns null for an unknown job id, and throws if Init has not yet created the
        /// dictionary.
        /// </summary>
        public static Big2JobCodeList GetJobCodeList(string jobId)
        {
            if (_JobCodeLists.ContainsKey(jobId))
                return _JobCodeLists[jobId];
            return null;
        }
    }
}
