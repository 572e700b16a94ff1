/*
 * Init walks job control rows, records each FILENAME in a static map, and downloads a file into
 * the executable home folder when its local length or hash differs from the row's values.
 * IsExistJobControl then answers name lookups against that map, so Init must run first.
 * IsInsideFolder stops names that resolve outside the home folder from being checked or
 * downloaded.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

using FenlaVan.Core.Job.Code;
using FenlaVan.Core;

namespace FenlaVan.Windows.Manager
{
    public static class Big2WinJobCtlManager
    {
        private static Dictionary<string, bool> dicJobControl = null;

        /// <summary>
        /// Records every control name, even ones skipped below. A duplicate FILENAME throws on Add.
        /// </summary>
        public static void Init(List<DataRow> listJobControls)
        {
            // Each call replaces the map, so names from an earlier Init are dropped.
            dicJobControl = new Dictionary<string, bool>();
            foreach (DataRow dr in listJobControls)
            {
                string jobId = dr["JOBID"].ToString();
                string objId = dr["OBJID"].ToString();
                string jobFileId = dr["JOBFILEID"].ToString();
                string ImgHash = dr["IMGHASH"].ToString();
                string ImgLen = dr["IMGLEN"].ToString();
                string fileName = dr["FILENAME"].ToString();
                // Every row shares this one folder; FILENAME may still carry subfolder parts,
                // which IsInsideFolder resolves.
                string filePath = Big2WinEnvironment.ExecHomePath + "/";

                // Registered before the path check, so IsExistJobControl reports true even for
                // files that were never downloaded.
                dicJobControl.Add(fileName, true);

                if (!IsInsideFolder(filePath, fileName))
                    continue;
                
                if (Big2Environment.RunMode != EnumBig2RunMode.Runtime)
                {
                    // Existing files are kept unchanged only in non-Runtime mode at the Java
                    // level.
                    if (Big2Environment.DevLevel == EnumBig2DevLevel.Java)
                    {
                        if (File.Exists(filePath + fileName))
                        {
                            continue;
                        }
                    }
                }
                string localLen;
                // The length comes back as a string, so it can be compared directly with the row's
                // IMGLEN text.
                string localHash = Big2WinUtility.GetFileHashDirect(filePath, fileName, out localLen);

                // Either mismatch forces a fresh download that overwrites the local file.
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
        /// Throws when Init has not run. The match is exact and case-sensitive.
        /// </summary>
        public static bool IsExistJobControl(string jobControlName)
        {
            // A null name also throws here, since Dictionary keys cannot be null.
            if (dicJobControl.ContainsKey(jobControlName))
                return true;
            else
                return false;
        }

        private static bool IsInsideFolder(string basePath, string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) return false;
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath);
            // The trailing separator keeps a sibling folder from matching: with base "C:\App",
            // "C:\AppData\x" would pass a plain prefix test, but not against "C:\App\".
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseFull += Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(baseFull, fileName));
            // The comparison ignores case, so a path that differs from the base only in letter
            // case still counts as inside.
            return fullPath.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

    }
}
