using System;
using System.Xml;
using System.Linq;
using System.Text;
using FenlaVan.Core.Job.Tx;
using FenlaVan.Core;
using FenlaVan.Windows.Manager;

namespace FenlaVan.Windows
{
    /// <summary>
    /// Big2Win에서 각 개별 거래의 인기도 수집을 위한 class
    /// 
    /// 거래의 인기도로 MainMenu - Favorite Job Tx항목에 사용자의 설정 횟수에 따라 표시된다
    /// </summary>
    public class Big2WinJobTxHistory
    {
        /// <summary>
        /// Big2Win에서 각 개별 거래의 인기도 수집을 위한 class 초기 생성자
        /// </summary>
        /// <param name="jobTx">Big2 거래 생성정보</param>
        public Big2WinJobTxHistory(Big2JobTx jobTx)
        {
            JobId = jobTx.Job.JobId;
            JobName = jobTx.Job.DispName;
            TxId = jobTx.TxId;
            TxName = jobTx.DispName;
            Key = JobId + "." + TxId;
            // One slot per DayOfWeek, so index 0 is Sunday and 6 is Saturday.
            Counts = new int[7];
            for (int n = 0; n < Counts.Length; n++ )
               Counts[n] = 0;  
        }
         /// <summary>
        /// Big2Win에서 각 개별 거래의 인기도 수집을 위한 class 초기 생성자
        /// </summary>
        /// <param name="xmlReader">인기거래 xml파일 출력기</param>
        /// <param name="baseDateTime">출력하려는 거래의 baseDateTime</param>
        public Big2WinJobTxHistory(XmlReader xmlReader, DateTime baseDateTime)
        {
            string jobId = Big2WinJobTxHistoryManager.XmlAttributeValue(xmlReader, "JobId");
            if (!string.IsNullOrEmpty(jobId)) JobId = jobId;
            string txId = Big2WinJobTxHistoryManager.XmlAttributeValue(xmlReader, "TxId");
            if (!string.IsNullOrEmpty(txId)) TxId = txId;
            // When an attribute is missing or empty, its id stays null and the key becomes, for
            // example, ".I201" for a missing JobId.
            Key = JobId + "." + TxId;
            Counts = new int[7];
            for (int n = 0; n < Counts.Length; n++)
                Counts[n] = 0;
            // 인기거래 목록화면 출력 시 접근허용되지 않은 JobTx 리스트인 경우
            if (Big2WinJobTxManager.GetAcl(jobId, txId) < EnumBig2JobTxAcl.Approve) {
                return;
            }
            JobName = Big2WinJobTxManager.GetJobName(jobId);
            TxName = Big2WinJobTxManager.GetJobTxName(jobId, txId);
            string cnts = Big2WinJobTxHistoryManager.XmlAttributeValue(xmlReader, "Cnt");
            if (!string.IsNullOrEmpty(cnts))
            {
                string[] cntArrays = cnts.Split(new string[] { ";" }, StringSplitOptions.None);
                // The stored list is read in order starting at baseDateTime's weekday. With base
                // Wednesday(3), item 0 goes to Counts[3], item 4 to Counts[0], and so on. Items
                // that are missing or fail to parse leave their day at zero.
                int dow = (int)baseDateTime.DayOfWeek;
                for (int n = 0; n < 7; n++)
                {
                    int val;
                    if ((cntArrays.Length > n) && (int.TryParse(cntArrays[n], out val)))
                        Counts[dow] = val;

                    dow++;//시간순으로 저장
                    if (dow >= 7) dow = 0;
                }
            }
        }
        #region 대상 Job 및 Tx 정보
        /// <summary>
        /// 고유 Key
        /// 
        /// Key = _JobId + "." + _TxId ; eg. 050100200.I201300200
        /// </summary>
        public string Key { get; private set; }

        /// <summary>
        /// Job Id 속성
        /// </summary>
        public string JobId { get; private set; }
        /// <summary>
        /// Tx Id 속성
        /// </summary>
        public string TxId { get; private set; }
        /// <summary>
        /// Job Display Name 속성
        /// </summary>
        public string JobName { get; private set; }
        /// <summary>
        /// Tx Control Display Name 속성
        /// </summary>
        public string TxName { get; private set; }

        /// <summary>
        /// Big2Win에서 각 개별 거래의 인기도 수집 횟수 멤버변수
        /// </summary>
        private int[] Counts { get; set; }
        #endregion
        /// <summary>
        /// 당일 수행 건수를 1 증가시킨다
        /// </summary>
         public void AddCount()
        {
            // Uses server-adjusted ClientTime, so the day matches the server time zone and not the
            // local one.
            int pos = (int)Big2WinEnvironment.ClientTime.DayOfWeek;
            Counts[pos]++;
        }
        /// <summary>
        /// 당일 수행 건수를 구한다
        /// </summary>
        /// <param name="dayOfWeek">요일의 오름차순을 따른다</param>
        /// <returns>수행   건수</returns>
        public int GetCount(DayOfWeek dayOfWeek)
        {
            return Counts[(int)dayOfWeek];
        }
        /// <summary>
        /// 수행 총 건수를 구한다
        /// </summary>
        /// <returns>수행 총 건수</returns>
        public int GetCountSum()
        {
            int sumCnt = 0;
            for (int n = 0; n < Counts.Length; n++) sumCnt += Counts[n];
            return sumCnt;
        }
        /// <summary>
        /// 각 개별 거래의 실행 통계 정보를 파일에 출력한다
        /// </summary>
        /// <param name="w">XMLWriter 객체</param>
        internal void WriteContentTo(XmlWriter w)
        {
            w.WriteStartElement("JobTx");

            if (JobId != null)
                w.WriteAttributeString("JobId", JobId);
            if (TxId != null)
                w.WriteAttributeString("TxId", TxId);
            StringBuilder buf = new StringBuilder();
            // Written from the weekday of the BaseDate the manager writes (today) onward with a
            // trailing ";", the order the reading constructor takes them back in.
            int dow = (int)Big2WinEnvironment.ClientTime.DayOfWeek;
            for (int n = 0; n < Counts.Length; n++)
            {
                buf.Append(Counts[(dow + n) % 7].ToString() + ";");
            }
            w.WriteAttributeString("Cnt", buf.ToString());

            w.WriteEndElement();
        }
    }
}
