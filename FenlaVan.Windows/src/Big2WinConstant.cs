using System.Net.Cache;
using System.Security.Cryptography;
using FenlaVan.Core;
using FenlaVan.Core.Job.Tx;
using FenlaVan.Core.Document;

namespace FenlaVan.Windows
{
    /// <summary>
    /// Win 환경에서의 상수 정의
    /// 
    /// Big2Win에 대한 상수 정의
    /// </summary>
    public class Big2WinConstant
    {
        /// <summary>
        /// Style key of LoginProxy
        /// </summary>
        public const string LoginStyleClient = "LoginStyleClient";

    }
}
