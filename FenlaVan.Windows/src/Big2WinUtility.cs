using System.Linq;
using System.Security.Cryptography;
using System.IO;
using FenlaVan.Core;
using FenlaVan.Windows.Manager;
using FenlaVan.Core.Job.Tx;
using FenlaVan.Core.Document;


namespace FenlaVan.Windows
{
    /// <summary>
    /// Big2 클라이언트 컨테이너 유틸리티
    /// </summary>
    public class Big2WinUtility
    {
        #region 파일 해쉬 구하기
        /// <summary>
        /// 파일의 해쉬를 구하여 리턴한다
        /// 
        /// 1] Big2Win에 개발 진행 중 Server의 FenlaVan.js 파일을 로딩하여 덮어쓰기 시전 Client의 캐쉬된 파일로 인해 갱신 혼선 발생 방지
        /// 2] 현재는 사용안하고 있으며, HTMLEditor에서 Server의 Language Common 파일을 수정하여 적용하는 기능이 있다할때 캐쉬된 파일에 한해 Copy Command 수행 시 파일을 갱신한다
        /// </summary>
        /// <param name="fileName">해쉬를 구할 파일명</param>
        /// <param name="length">해당 파일의 크기를 리턴하여준다</param>
        /// <returns>파일의 해쉬</returns>
        public static string GetFileHash(string fileName, out string length)
        {
            // AppHomePath is relative to the working directory, for example "./AppName".
            return GetFileHashDirect(Big2WinEnvironment.AppHomePath, fileName, out length);
        }
        /// <summary>
        /// 파일의 해쉬를 구하여 리턴한다
        /// 
        /// 1] Big2Win에 개발 진행 중 Server의 FenlaVan.js 파일을 로딩하여 덮어쓰기 시전 Client의 캐쉬된 파일로 인해 갱신 혼선 발생 방지
        /// 2] 현재는 사용안하고 있으며, HTMLEditor에서 Server의 Language Common 파일을 수정하여 적용하는 기능이 있다할때 캐쉬된 파일에 한해 Copy Command 수행 시 파일을 갱신한다
        /// </summary>
        /// <param name="dir">Big2Win 경로명</param>
        /// <param name="fileName">해쉬를 구할 파일명</param>
        /// <param name="length">해당 파일의 크기를 리턴하여준다</param>
        /// <returns>파일의 해쉬</returns>
        public static string GetFileHash(string dir, string fileName, out string length)
        {
            string path = Big2WinEnvironment.HomePath + "/" + dir;
            return GetFileHashDirect(path, fileName, out length);
        }

        /// <summary>
        /// 파일의 해쉬를 구하여 리턴한다
        /// 
        /// 1] Big2Win에 개발 진행 중 Server의 FenlaVan.js 파일을 로딩하여 덮어쓰기 시전 Client의 캐쉬된 파일로 인해 갱신 혼선 발생 방지
        /// 2] 현재는 사용안하고 있으며, HTMLEditor에서 Server의 Language Common 파일을 수정하여 적용하는 기능이 있다할때 캐쉬된 파일에 한해 Copy Command 수행 시 파일을 갱신한다
        /// </summary>
        /// <param name="dirPath">Big2Win 경로명</param>
        /// <param name="fileName">해쉬를 구할 파일명</param>
        /// <param name="length">해당 파일의 크기를 리턴하여준다</param>
        /// <returns>파일의 해쉬</returns>
        public static string GetFileHashDirect(string dirPath, string fileName, out string length)
        {
            string path = dirPath + "/" + fileName;
            // A missing directory is created as a side effect. The caller still gets the not-found
            // result.
            if (Directory.Exists(dirPath))
            {
                if (File.Exists(path))
                {
                    using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            byte[] buffer = new byte[1000];
                            while (true)
                            {
                                int bytesRead = fs.Read(buffer, 0, buffer.Length);
                                if (bytesRead > 0)
                                    ms.Write(buffer, 0, bytesRead);
                                else
                                    break;
                            }
                            // The length is the number of bytes read, as text. Not found gives
                            // "-1" and an empty hash.
                            length = ms.ToArray().Length.ToString();
                            return FenlaVan.Core.Big2Utility.GetHash(ms.ToArray());
                        }

                    }
                }
            }
            else
            {
                Directory.CreateDirectory(dirPath);
            }
            length = "-1";
            return "";
        }
        #endregion

        /// <summary>
        /// EnumBig2ProcType 별 Document 정보 설정
        /// 
        /// 간단한 의뢰서 만들기
        /// </summary>
        /// <param name="tx">Big2 거래 Instance</param>
        /// <param name="procType">처리 구분</param>
        /// <returns>생성된 Document</returns>
        public static Big2Document MakeSimpleDocument(Big2Tx tx, EnumBig2ProcType procType)
        {
            // The tx's own document is reused, and its header and body are replaced.
            Big2Document doc = tx.Document;
            doc.Header = new Big2Header(doc);
            doc.Header.CoId = Big2WinEnvironment.CoId;
            doc.Header.UserId = Big2WinEnvironment.UserId;
            if (Big2WinEnvironment.OriginUserId != null) doc.Header.OriginUserId = Big2WinEnvironment.OriginUserId;


            doc.Header.ReqType = EnumBig2ReqType.Request;
            doc.Header.ProcType = procType;
            doc.Header.MediaType = "Channel";
            doc.Header.LangKindCd = Big2WinEnvironment.LangKindCd;
            doc.Header.DocType = EnumBig2DocType.Simple;
            doc.Header.DocTitle = tx.Control.TxName;
            doc.Body = new Big2Body(doc);
            doc.Body.DocTypeNode = new Big2Simple(doc);
            doc.Body.Simple.Tx = tx;
            return doc;
        }
        /// <summary>
        /// 로그아웃하는 과정
        /// 
        /// MainWindow가 Closing시 호출
        /// </summary>
        public static void Logoff()
        {
            Big2Document doc = new Big2Document();
            doc.Header = new Big2Header(doc);
            doc.Header.CoId = Big2WinEnvironment.CoId;
            doc.Header.UserId = Big2WinEnvironment.UserId;
            if (Big2WinEnvironment.OriginUserId != null) doc.Header.OriginUserId = Big2WinEnvironment.OriginUserId;
            

            doc.Header.ReqType = EnumBig2ReqType.Request;
            // Logoff travels as a Login proc type; only DocType Logoff sets it apart from a login.
            doc.Header.ProcType = EnumBig2ProcType.Login;
            doc.Header.MediaType = "Channel";
            doc.Header.LangKindCd = Big2WinEnvironment.LangKindCd;
            doc.Header.DocType = EnumBig2DocType.Logoff;
            Big2WinEnvironment.MCI.RequestDocument(doc);
        }
    }
}
