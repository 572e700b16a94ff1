using System;

namespace FenlaVan.Core
{
    /// <summary>
    /// Error of the Big2 runtime, named by a code such as "Sys-Document" or "Sys-ReLogin".
    /// </summary>
    public class Big2Exception : Exception
    {
        public Big2Exception(string code)
            : this(code, null, code)
        {
        }

        public Big2Exception(string code, string message)
            : this(code, null, message)
        {
        }

        /// <param name="detail">what the error is about, for example the path of a missing file</param>
        public Big2Exception(string code, string detail, string message)
            : base(message)
        {
            Code = code;
            Detail = detail;
        }

        public string Code { get; private set; }

        public string Detail { get; private set; }
    }
}
