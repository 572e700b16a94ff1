/*
 * Updates the shared job image files in the executable's Image folder to match the server rows,
 * without loading or caching them. Each row's FILENAME is first checked to resolve inside that
 * folder. Rows whose name is empty or would resolve elsewhere are skipped. For the rest, the local
 * file's hash and length are compared with IMGHASH and IMGLEN, and any mismatch downloads the file
 * from the "JobImage" service over the local copy.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

using FenlaVan.Core.Job.Code;
using FenlaVan.Core;

namespace FenlaVan.Windows.Manager
{
    public static class Big2WinJobComImgManager
    {
        public static void Init(List<DataRow> listJobCommonImgs)
        {
            foreach (DataRow dr in listJobCommonImgs)
            {
                string jobId = dr["JOBID"].ToString();
                string objId = dr["OBJID"].ToString();
                string jobFileId = dr["JOBFILEID"].ToString();
                string ImgHash = dr["IMGHASH"].ToString();
                string ImgLen = dr["IMGLEN"].ToString();
                string fileName = dr["FILENAME"].ToString();
                string filePath = Big2WinEnvironment.ExecHomePath + "/Image/";
                // A name such as "..\other.png" resolves above the Image folder and is skipped
                // without any download.
                if (!IsInsideFolder(filePath, fileName))
                    continue;
                string localLen;
                string localHash = Big2WinUtility.GetFileHashDirect(filePath, fileName, out localLen);

                // A mismatch in either the length text or the hash text triggers a fresh download
                // to the same path.
                if (localLen != ImgLen || localHash != ImgHash)
                {
                    Dictionary<string, string> parameters = new Dictionary<string, string>();
                    parameters.Add("JobId", jobId);
                    parameters.Add("ObjKindCd", "JOBFILE");
                    parameters.Add("ObjId", objId);
                    parameters.Add("EncodeYn", "N");
                    Big2WinEnvironment.MCI.Download("JobImage", false, parameters, filePath + fileName);
                }
            }
        }

        /// <summary>
        /// Resolves both paths to absolute form and checks that the combined path still begins with
        /// the base folder. If fileName is rooted, Path.Combine returns it unchanged, so for
        /// example "C:\Other\a.png" fails the prefix test.
        /// </summary>
        private static bool IsInsideFolder(string basePath, string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) return false;
            // An empty or null base falls back to the current directory.
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath);
            // The trailing separator stops a sibling folder that shares the prefix from passing;
            // for example, "C:\App\Images\a.png" does not start with "C:\App\Image\".
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseFull += Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(baseFull, fileName));
            // The comparison ignores case, so a path that differs from the base only in letter
            // case still counts as inside.
            return fullPath.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }
    }
}
