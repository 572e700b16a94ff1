/*
 * Updates system component files under the executable's home path to match the rows of a server
 * table. Init reads each row's kind, id, file name, hash and length and passes them to
 * CheckCommonComponent, which can also be called for a single file. That method skips names that
 * resolve outside the home folder. Outside runtime mode it also skips any name that already exists
 * as a file. Otherwise a hash or length mismatch downloads the file through the "CommonComponent"
 * service. A null table does nothing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Resources;

using FenlaVan.Core;

namespace FenlaVan.Windows.Manager
{
    public static class Big2WinSysComponentManager
    {
        public static void Init(DataTable tableSYSENVMEDIACOMPONENT)
        {
            if (tableSYSENVMEDIACOMPONENT != null)
            {
                foreach (DataRow dr in tableSYSENVMEDIACOMPONENT.Rows)
                {
                    string ComponentKindId = dr["COMPONENTKINDID"].ToString();
                    string ComponentId = dr["COMPONENTID"].ToString();
                    string fileName = dr["SYSCOMPONENTFILENAME"].ToString();
                    string ImgHash = dr["IMGHASH"].ToString();
                    string ImgLen = dr["IMGLEN"].ToString();
                    
                    CheckCommonComponent(ComponentKindId, ComponentId, fileName, ImgHash, ImgLen);
                }
            }
        }

        /// <summary>
        /// The hash and length are compared as text with the values from GetFileHashDirect on the
        /// home path.
        /// </summary>
        public static void CheckCommonComponent(string componentKindId, string componentId, string fileName, string hash, string length)
        {
            if (Big2Environment.RunMode != EnumBig2RunMode.Runtime)
            {
                // File.Exists resolves a relative name against the current working directory, not
                // ExecHomePath. In non-runtime modes a file that exists there is kept without any
                // hash check.
                if (File.Exists(fileName)) return;
            }
            // A name that is empty, rooted elsewhere or climbs out with ".." is ignored without a
            // download.
            if (!IsInsideFolder(Big2WinEnvironment.ExecHomePath, fileName)) return;
            string localLength;
            string localHash = Big2WinUtility.GetFileHashDirect(Big2WinEnvironment.ExecHomePath, fileName, out localLength);
            if (localHash != hash || localLength != length)
            {
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("ComponentKindId", componentKindId);
                parameters.Add("ComponentId", componentId);
                parameters.Add("FileName", fileName);

                // The target path joins the home path and the file name with "/", matching the
                // location that was just hashed.
                Big2WinEnvironment.MCI.Download("CommonComponent", false, parameters, Big2WinEnvironment.ExecHomePath + "/" + fileName);
            }
        }

        /// <summary>
        /// Resolves both paths in full and requires the combined path to begin with the base plus a
        /// trailing separator, ignoring case. For example, with a base of "C:\App", "sub\x.dll"
        /// passes, while "..\x.dll" and "C:\Other\x.dll" fail.
        /// </summary>
        private static bool IsInsideFolder(string basePath, string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) return false;
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath);
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseFull += Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(baseFull, fileName));
            return fullPath.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }
    }
}
