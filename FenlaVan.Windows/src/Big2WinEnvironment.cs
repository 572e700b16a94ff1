using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Avalonia.Threading;
using System.IO;
using System.Reflection;
using FenlaVan.Core;
using FenlaVan.Core.Job.Tx;
using FenlaVan.Core.Document;
using FenlaVan.Windows.Manager;

namespace FenlaVan.Windows
{
    /// <summary>
    /// Big2 Win 전역 환경
    /// </summary>
    public static class Big2WinEnvironment
    {
        /// <summary>
        /// 정적 생성자
        /// 
        /// 실행 경로, Big2Win 경로 및 환경 설정 파일 경로를 구한다
        /// </summary>
        static Big2WinEnvironment()
        {
            _ExecHomePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string entryName = Assembly.GetEntryAssembly().GetName().Name;
            // Relative to the current working directory, not to the executable, so the app and
            // config paths move if the process starts from another folder.
            _AppHomePath = "./" + entryName;
            // The config path is built from AppHomePath, so AppHomePath must be set before this
            // line.
            _ConfFilePath = _AppHomePath + "/FenlaVan.Conf";
        }

        /// <summary>
        /// Main window인 MainWindow object
        /// </summary>
        private static IBig2WinMain _WinMain = null;
        /// <summary>
        /// Main window인 MainWindow object
        /// </summary>
        public static IBig2WinMain WinMain
        {
            get { return _WinMain; }
            set { _WinMain = value; }
        }
        /// <summary>
        /// Wpf에서 Main의 Method 호출이 필요한 경우 사용한다
        /// 
        /// 사용 예제 : Big2WinEnvironment.MainCommand("SetInit", null);
        /// </summary>
        /// <param name="command">중앙처리부에서 호출할 명령 구분가능 텍스트</param>
        /// <param name="objs">파라메터에 필요한 객체</param>
        /// <returns>결과값에 필요한 객체</returns>
        public static object MainCommand(string command, object[] objs)
        {
            // Runs on the UI thread and waits for the result.
            if (WinMain != null)
                return Dispatcher.UIThread.Invoke(() => WinMain.MainCommand(command, objs));
            else
                return null;
        }
        /// <summary>
        /// Main의 상태를 처리중으로 표시한다
        /// </summary>
        /// <param name="message">표시할 message</param>
        public static void Processing(string message)
        {
            if (WinMain != null)
            {
                // Status updates are best effort, and any failure while marshalling to the UI
                // thread is swallowed so it never stops the caller.
                try
                {
                    Dispatcher.UIThread.Invoke(() => WinMain.Processing(message));
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Main의 상태를 처리완료로 표시한다
        /// </summary>
        public static void Processed()
        {
            if (WinMain != null)
            {
                try
                {
                    Dispatcher.UIThread.Invoke(() => WinMain.Processed());
                }
                catch
                {
                }
            }
        }

        #region Trace 및 Debug 관련
        /// <summary>
        /// Trace 여부 멤버변수
        /// </summary>
        private static bool _IsTrace = false;
        /// <summary>
        /// Debug 처리를 위한 instance
        /// </summary>
        private static IBig2WinDebug _Big2WinDebug = null;
        /// <summary>
        /// Trace 모드 여부
        /// 
        /// 사용자의 Debug WIndow 열은 경우 변경 당시의 상태에 따라 활성화
        /// </summary>
        public static bool IsTrace
        {
            // Trace is only reported as on while a debug window is attached, even if it was
            // switched on earlier.
            get { return _IsTrace && _Big2WinDebug != null; }
            set { _IsTrace = value; }
        }
        /// <summary>
        /// Debug 모드 여부 속성
        /// 
        /// 사용자의 Debug WIndow 열은 경우 활성화
        /// </summary>
        public static bool IsDebug
        {
            get { return _Big2WinDebug != null; }
        }
        /// <summary>
        /// Debug 시작
        /// 
        /// 상단 Menu의 디버그 Window를 Show 할때 설정
        /// </summary>
        /// <param name="big2WinDebug">Big2Win Debug 객체</param>
        public static void DebugStart(IBig2WinDebug big2WinDebug)
        {
            // Trace is reset on every attach, so a new debug window always starts with tracing
            // off.
            IsTrace = false;
            _Big2WinDebug = big2WinDebug;
        }
        /// <summary>
        /// Debug 종료
        /// 
        /// Debug 윈도우의 Close시 호출
        /// </summary>
        public static void DebugEnd()
        {
            _Big2WinDebug = null;
        }
        /// <summary>
        /// Trace message 출력
        /// 
        /// </summary>
        /// <param name="msg">화면에 출력할 message</param>
        public static void DebugDetailPrint(string msg)
        {
            if (IsDebug)
            {
                try
                {
                    _Big2WinDebug.Print(true, msg);
                }
                catch
                {
                    // The first failing Print detaches the debug window, and IsDebug and IsTrace
                    // are false from then on.
                    _Big2WinDebug = null;
                }
            }
        }
        /// <summary>
        /// Time를 추가하여 출력
        /// 
        /// ClientTime으로 출력 중이므로 주석으로 TimeZone의 문제임을 알려준다
        /// </summary>
        /// <param name="msg">출력할 message</param>
        public static void DebugPrintWithTime(string msg)
        {
            if (IsDebug)
            {
                try
                {
                    // The time shown is ClientTime, which is local time shifted by the server
                    // offset taken at login.
                    _Big2WinDebug.Print(false, ("Time : " + ClientTime.ToString("HH:mm:ss.fff") + Environment.NewLine + "    " + msg));
                }
                catch
                {
                    _Big2WinDebug = null;
                }
            }
        }
        /// <summary>
        /// Trace 정보를 출력한다
        /// </summary>
        /// <param name="big2Doc">Trace 출력하려는 문서</param>
        public static void DebugTrace(FenlaVan.Core.Document.Big2Document big2Doc)
        {
            // Needs both an attached debug window and trace switched on.
            if (IsDebug && IsTrace) {
                try
                {
                    _Big2WinDebug.PrintTrace(big2Doc);
                }
                catch
                {
                    _Big2WinDebug = null;
                }
            }
        }
        #endregion

        #region 1) 서버 정보
        /// <summary>
        /// 서버 정보 - HostID
        /// </summary>
        private static string _ServeHostID;
        /// <summary>
        /// 서버 정보 - HostID
        /// </summary>
        public static string ServerHostID { get { return _ServeHostID; } }
        /// <summary>
        /// 서버 정보 - PortNo
        /// </summary>
        private static string _ServerPortNo;
        /// <summary>
        /// 서버 정보 - PortNo
        /// </summary>
        public static string ServerPortNo { get { return _ServerPortNo; } }
        /// <summary>
        /// 서버 정보 - Site
        /// </summary>
        private static string _ServerSite;
        /// <summary>
        /// 서버 정보 - Site
        /// </summary>
        public static string ServerSite { get { return _ServerSite; } }
        #endregion

        #region 2) 클라이언트 경로 정보
        /// <summary>
        /// 클라이언트 경로 정보 - Client가 설치된 위치 경로 초기화
        /// </summary>
        private static string _ExecHomePath = null;
        /// <summary>
        /// 클라이언트 경로 정보 - Client가 설치된 위치 경로
        /// </summary>
        public static string ExecHomePath { get { return _ExecHomePath; } }
        /// <summary>
        /// Big2Win 경로 정보
        /// </summary>
        private static string _AppHomePath = null;
        /// <summary>
        /// Big2Win 경로 정보
        /// </summary>
        internal static string AppHomePath { get { return _AppHomePath; } }
        /// <summary>
        /// 환경 설정 물리적 경로
        /// </summary>
        private static string _ConfFilePath = null;
        /// <summary>
        /// 환경 설정 물리적 경로
        /// </summary>
        public static string ConfFilePath { get { return _ConfFilePath; } }
        /// <summary>
        /// 클라이언트 경로 정보 - 가상경로
        /// 
        /// Big2Win의 가상의 경로
        /// </summary>
        private static string _HomePath = null;
        /// <summary>
        /// 클라이언트 경로 정보 - 가상경로
        /// 
        /// Big2Win의 가상의 경로
        /// </summary>
        public static string HomePath { get { return _HomePath; } }
        /// <summary>
        /// 서버 정보 URL
        /// </summary>
        private static string _SiteUrl = null;
        /// <summary>
        /// 서버 정보 URL
        /// 
        /// Big2Win 통신 찾는 절대 경로
        /// </summary>
        public static string SiteUrl { get { return _SiteUrl; } }
        /// <summary>
        /// Display 용 ServerUrl
        /// 
        /// SiteURL에서 맨 끝 "/"를 제거
        /// </summary>
        public static string DispSiteUrl
        {
            get
            {
                // Trims only one trailing slash. This throws if Init has not run yet, because
                // _SiteUrl is still null.
                return _SiteUrl.EndsWith("/") ? _SiteUrl.Substring(0, _SiteUrl.Length-1) : _SiteUrl;
            }
        }
        #endregion

        /// <summary>
        /// 로그인시 돌려받는 DataSet
        /// </summary>
        private static DataSet _LoginDataSet = null;
        /// <summary>
        /// 로그인시 돌려받는 DataSet
        /// </summary>
        public static DataSet LoginDataSet
        {
            get { return _LoginDataSet; }
            internal set { _LoginDataSet = value; }
        }

        /// <summary>
        /// Login Client가 갖고 있어야 하는 단말 및 Client 구동 정보 멤버변수
        /// </summary>
        private static Dictionary<string, string> _LoginClientInfos = null;
        /// <summary>
        /// Login Client가 갖고 있어야 하는 단말 및 Client 구동 정보
        /// </summary>
        internal static Dictionary<string, string> LoginClientInfos {
            get
            {
                if (_LoginClientInfos == null) _LoginClientInfos = new Dictionary<string, string>();
                return _LoginClientInfos;
            }
            set { _LoginClientInfos = value; }
        }

        #region 3) 사용자정보 해쉬
        /// <summary>
        /// 사용자정보 해쉬 멤버변수
        /// </summary>
        private static Dictionary<string, string> _UserInfos = null;
        /// <summary>
        /// 사용자정보 해쉬
        /// </summary>
        internal static Dictionary<string, string> UserInfos
        {
            get { return _UserInfos; }
            set { _UserInfos = value; }
        }

        /// <summary>
        /// 회사ID 멤버변수
        /// </summary>
        private static string _CoId = null;
        /// <summary>
        /// 회사ID
        /// </summary>
        public static string CoId
        {
            get { return _CoId; }
            internal set { _CoId = value; }
        }

        /// <summary>
        /// UserID 멤버변수
        /// </summary>
        private static string _UserId = null;
        /// <summary>
        /// UserID
        /// </summary>
        public static string UserId
        {
            get { return _UserId; }
            internal set { _UserId = value; }
        }
        /// <summary>
        /// 원본 UserID 속성
        /// 
        /// 임시 UserId를 사용할 경우 원본 UserID를 보관 하기 위한 method
        /// </summary>
        public static string OriginUserId { get; private set; }

        /// <summary>
        /// SysLangKindCd 멤버변수 초기화
        /// </summary>
        private static string _SysLangKindCd = "KO_KR";
        /// <summary>
        /// 시스템기본 언어종류 코드
        /// </summary>
        public static string SysLangKindCd
        {
            get { return _SysLangKindCd; }
            internal set { _SysLangKindCd = value; }
        }

        /// <summary>
        /// 사용자 언어 종류 코드
        /// </summary>
        private static string _LangKindCd = null;
        /// <summary>
        /// 사용자 언어 종류 코드
        /// </summary>
        public static string LangKindCd
        {
            get { return _LangKindCd; }
            internal set { _LangKindCd = value; }
        }

        /// <summary>
        /// 엑셀저장 사용 여부 변수
        /// </summary>
        private static string _IsUseExcelSave = "false";
        /// <summary>
        /// 엑셀저장 기능 사용 여부 속성
        /// </summary>
        public static bool IsUseExcelSave
        {
            get { return _IsUseExcelSave == "true"; }
        }
        #endregion

        #region 4) 컨포넌트 정보
        /// <summary>
        /// 조회된 전체컴포넌트 멤버변수
        /// </summary>
        private static Dictionary<string, DataRow> _Components = null;
        /// <summary>
        /// 조회된 전체컴포넌트
        /// </summary>
        internal static Dictionary<string, DataRow> Components  {
            get { return _Components;}
            private set { _Components = value; }
        }
        #endregion

        /// <summary>
        /// MCI 통신처리 멤버변수
        /// </summary>
        private static Big2MCI _MCI = null;
        /// <summary>
        /// MCI 통신처리
        /// </summary>
        public static Big2MCI MCI {
            get { return _MCI; }
            set { _MCI = value; }
        }

        /// <summary>
        /// Big2 Server의 TimeZone에 맞춘 로컬 시간
        /// 
        /// UTC를 사용하던 DTTM 형태에서 TimeZone 오차를 맞추기 위해 Login 당시 Server와 Client간의 Time 오차를 구한다
        /// 이를 표시하는 DateTime 관련 시간에는 이를 적용한다
        /// </summary>
        public static DateTime ClientTime {
            get { return DateTime.Now + ClientTimeOffset;}
        }
        /// <summary>
        /// Client에서 Big2 Server Time Zone에 맞추기 위한 시간 차이 만큼을 Offset
        /// 더해서 ClientTime이 구해진다
        /// </summary>
        public static TimeSpan ClientTimeOffset { get; internal set; }
        /// <summary>
        /// 잡의 기타 속성
        /// </summary>
        private static List<DataRow> _JobEtcs = null;
        /// <summary>
        /// 잡의 기타 속성
        /// </summary>
        public static List<DataRow> JobEtcs { get { return _JobEtcs; } }


        /// <summary>
        /// 세션시간 만료지연 체크박스 흐른 시간 계산 진입 차단에 사용
        /// </summary>
        private static bool _IsSessionAutoDelay = true;
        /// <summary>
        /// 세션시간 만료지연 체크박스 흐른 시간 계산 진입 차단
        /// </summary>
        public static bool IsSessionAutoDelay { get { return _IsSessionAutoDelay; } set { _IsSessionAutoDelay = value; } }
        /// <summary>
        /// 로그인 혹은 SWMonitor 송수신 송신시 최근 통신 시각 기록 멤버변수
        /// </summary>
        private static DateTime _LastRequestDateTime;
        /// <summary>
        /// 로그인 혹은 SWMonitor 송수신 송신시 최근 통신 시각 기록
        /// </summary>
        public static DateTime LastRequestDateTime { get { return _LastRequestDateTime; } internal set { _LastRequestDateTime = value; } }

        /// <summary>
        /// 재로그인시 사용하는 로그인 ID
        /// </summary>
        private static string _USERID = null;
        /// <summary>
        /// 재로그인시 사용하는 비밀번호
        /// </summary>
        private static string _PASSWD = null;

        #region 초기화 및 로그인
        /// <summary>
        /// 환경 및 로그인 초기화
        /// 
        /// App.xaml.cs에서 한번 초기화
        /// 이후 사용자가 원하는 서버로 선택하여 재 초기화 가능
        /// </summary>
        public static void Init(string hostId, string portNo, string site)
        {
            _ServeHostID = hostId;
            _ServerPortNo = portNo;
            _ServerSite = site;

            // On port 80 the port is left out of the URL, for example "host" + "/site". Any other
            // port gives "host:8080/site".
            if (_ServerPortNo == "80")
            {
                _HomePath = AppHomePath;
                _SiteUrl = _ServeHostID + _ServerSite;
            }
            else
            {
                _SiteUrl = _ServeHostID + ":" + _ServerPortNo + _ServerSite;
                _HomePath = AppHomePath;
            }
            // A trailing slash is always added, so callers can add relative paths directly.
            if (!_SiteUrl.EndsWith("/")) _SiteUrl += "/";

            // Init only sets the server fields and then rebuilds the MCI, so it can be called
            // again to switch servers.
            ReInit();
        }
        /// <summary>
        /// Big2Win 재초기화 / Login 제외
        /// </summary>
        public static void ReInit()
        {
            // Clears the previous login result. User, component and permission data stay until the
            // next LoginProc.
            _LoginDataSet = null;

            // The transport is picked from the core run mode. CheckComponent below runs on the new
            // instance.
            if (FenlaVan.Core.Big2Environment.RunMode == EnumBig2RunMode.Direct)
                _MCI = new Big2MCIDirect();
            else
                _MCI = new Big2MCIHttp();

            // Component 정보를 확인
            MCI.CheckComponent();
        }
        /// <summary>
        /// Big2Win 재초기화 및 Login
        /// </summary>
        public static void ReInitAndLogin()
        {
            ReInit();
            // Login을 시도
            FenlaVan.Core.Document.Big2Document loginDoc = new FenlaVan.Core.Document.Big2Document();

            loginDoc.Header = new FenlaVan.Core.Document.Big2Header(loginDoc);
            loginDoc.Header.ProcType = FenlaVan.Core.Document.EnumBig2ProcType.Login;
            loginDoc.Header.ReqType = FenlaVan.Core.Document.EnumBig2ReqType.Request;
            loginDoc.Header.DocType = FenlaVan.Core.Document.EnumBig2DocType.None;

            loginDoc.Body = new FenlaVan.Core.Document.Big2Body(loginDoc);
            FenlaVan.Core.Document.Big2Login login = new FenlaVan.Core.Document.Big2Login(loginDoc);

            DataSet ds = new DataSet();
            DataTable dt = new DataTable("Default");
            ds.Tables.Add(dt);
            dt.Columns.Add(new DataColumn("LOGINID"));
            dt.Columns.Add(new DataColumn("PASSWD"));
            // Uses the credentials kept by the last Login call; before any Login both values are
            // null.
            dt.Rows.Add(new object[]{_USERID, _PASSWD});
            login.Data = ds;

            loginDoc.Body.DocTypeNode = login;

            FenlaVan.Core.Document.Big2Document rDoc = MCI.Login(loginDoc);
            if (FenlaVan.Core.Big2Utility.IsOK(rDoc))
            {
                LoginProc(rDoc);
            }
            else
            {
                // Login 실패, App 사용 불가
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// 로그인
        /// </summary>
        /// <param name="big2Doc">Login Request에 대한 Response Document</param>
        public static void Login(FenlaVan.Core.Document.Big2Document big2Doc)
        {
            DataSet ds = big2Doc.Body.Login.Data;
            DataTable dt = ds.Tables["Default"];
            DataRow dr = dt.Rows[0];
            // The login id and password are kept in memory so ReInitAndLogin can log in again
            // without asking.
            _USERID = dr["LOGINID"].ToString();
            _PASSWD = dr["PASSWD"].ToString();
            LoginProc(big2Doc);
        }
        /// <summary>
        /// 로그인 처리
        /// </summary>
        public static void LoginProc(FenlaVan.Core.Document.Big2Document big2Doc)
        {
            // The offset is server time minus local time at the moment the response is handled.
            // For example, server 10:05:00 and local 10:00:00 gives +5 minutes, and ClientTime
            // adds this to DateTime.Now.
            ClientTimeOffset = big2Doc.Header.TxDateTime.Subtract(DateTime.Now);

            DataTable dt, loginTable;
            LoginDataSet = big2Doc.Body.Login.Data;

            // 사용자 정보 설정
            loginTable = LoginDataSet.Tables["USERINFO"];
            if (loginTable != null)
            {
                Dictionary<string, string> baseUserInfos = new Dictionary<string, string>();
                // For a duplicate KEY, baseUserInfos keeps the first value, but the fields in the
                // switch take the last one.
                foreach (DataRow row in loginTable.Rows)
                {
                    string key = row["KEY"].ToString();
                    string val = row["VALUE"].ToString();

                    // UserInfo 이관
                    if (!baseUserInfos.ContainsKey(key))
                    {
                        baseUserInfos.Add(key, val);
                    }

                    switch (key)
                    {
                        case "CoId":
                            CoId = val;
                            break;
                        case "UserId":
                            UserId = val;
                            break;
                        case "LangKindCd":
                            LangKindCd = val;
                            break;
                        case "IsUseExcelSave":
                            // Lower-cased so IsUseExcelSave matches "True" or "TRUE" as well as
                            // "true".
                            _IsUseExcelSave = val.ToLower();
                            break;

                        default:
                            break;

                    }
                }
                // When the USERINFO table is missing, UserInfos keeps its earlier value, which is
                // null on first login, so GetUserInfo and SetUserInfo would then throw.
                UserInfos = baseUserInfos;
            }
            // Runs after UserInfos is set, so the user repository is set up from this login's user
            // fields.
            Big2WinUserRepositoryManager.Init();

            // 조회된 컴포넌트별 정보를 설정
            loginTable = LoginDataSet.Tables["COMPONENT"];
            if (loginTable != null)
            {
                Dictionary<string, DataRow> comDics = new Dictionary<string, DataRow>();
                foreach (DataRow row in loginTable.Rows)
                {
                    // Only the first row for each COMPONENTKINDID is kept.
                    if (!comDics.ContainsKey(row["COMPONENTKINDID"].ToString()))
                    {
                        comDics.Add(row["COMPONENTKINDID"].ToString(), row);
                    }
                }
                Components = comDics;
            }


            #region 사용자 롤, 잡 접근 권한 정보 설정
            // 조회된 Role 정보 설정
            loginTable = LoginDataSet.Tables["USERROLE"];
            if (loginTable != null){
                Dictionary<string, DataRow> roleDics = new Dictionary<string, DataRow>();
                foreach (DataRow row in loginTable.Rows)
                {
                    // Only the first row for each ROLEID is kept.
                    if (!roleDics.ContainsKey(row["ROLEID"].ToString()))
                    {
                        roleDics.Add(row["ROLEID"].ToString(), row);
                    }
                }
                Big2WinRoleManager.Init(roleDics);
            }

            // 사용자 권한 가능 잡 일괄 설정
            loginTable = LoginDataSet.Tables["VERCTL"];
            if (loginTable != null) {
                Dictionary<string, DataRow> jobTxDics = new Dictionary<string, DataRow>();
                Dictionary<string, DataRow> cojobTxDics = new Dictionary<string, DataRow>();
                Dictionary<string, DataRow> jobCodeDics = new Dictionary<string, DataRow>();
                foreach (DataRow row in loginTable.Rows)
                {
                    string jobId = row["JOBID"].ToString();
                    string objId = row["OBJID"].ToString();
                
                    // Unlike the other tables, a duplicate JOBID within one OBJID makes Add throw
                    // and stops the login. Rows with any other OBJID are ignored.
                    if(objId == "JOBTX")jobTxDics.Add(jobId, row);
                    else if(objId == "COJOBTX")cojobTxDics.Add(jobId, row);
                    else if (objId == "JOBCODE") jobCodeDics.Add(jobId, row);

                }
                Big2WinJobTxManager.Init(jobTxDics, cojobTxDics);
                Big2WinJobCodeManager.Init(jobCodeDics);
            }
            #endregion

            #region 사용자별 잡/거래별 컨트롤 정보 설정
            // 사용자 권한 가능 잡 일괄 설정
            loginTable = LoginDataSet.Tables["JOBCOMMON"];
            if (loginTable != null)
            {
                List<DataRow> comImgs = new List<DataRow>();
                List<DataRow> jobCtls = new List<DataRow>();
                List<DataRow> jobEtcs = new List<DataRow>();
                foreach (DataRow row in loginTable.Rows)
                {
                    string jobId = row["JOBID"].ToString();
                    string objKindCd = row["OBJKINDCD"].ToString();
                    string objId = row["OBJID"].ToString();

                    switch(objKindCd)
                    {
                        case "CTL":
                            jobCtls.Add(row);
                            break;

                        case "COMIMG":
                            comImgs.Add(row);
                            break;

                        default:
                            jobEtcs.Add(row);
                            break;
                    }
                }
                Big2WinJobCtlManager.Init(jobCtls);
                Big2WinJobComImgManager.Init(comImgs);
                // _JobEtcs is replaced only when there are rows, so with none it keeps the earlier
                // login's list, or null.
                if (jobEtcs.Count > 0) _JobEtcs = jobEtcs;
            }
            #endregion

            #region 사용자 권한 Role(권한그룹)에 따른 잡(거래) 책임 적용 처리
            // Runs last, after the role and job tables above have been loaded, so access is worked
            // out from this login's data.
            Big2WinRoleManager.CheckJobAcl();
            #endregion

            // Marks the login as the latest exchange with the server.
            LastRequestDateTime = ClientTime;
        }
        #endregion

        #region 사용자 정보 관리 메서드
        /// <summary>
        /// 사용자 정보 얻기
        /// 
        /// 사용자 정보 Dictionary에서 가져온다
        /// </summary>
        /// <param name="keyName">사용자정보 항목명</param>
        /// <returns>해당 항목의 값</returns>
        public static string GetUserInfo(string keyName)
        {
            // Throws if no USERINFO table has been loaded yet, because UserInfos is null.
            if (UserInfos.ContainsKey(keyName))
                return UserInfos[keyName];
            else
                return null;
        }
        /// <summary>
        /// 사용자 정보 설정
        /// 
        /// 사용자 정보 Dictionary에 설정한다
        /// </summary>
        /// <param name="keyName">사용자정보 항목명</param>
        /// <param name="value">해당 항목의 새로운 값</param>
        public static void SetUserInfo(string keyName, string value)
        {
            if (UserInfos.ContainsKey(keyName))
                UserInfos[keyName] = value;
            else
                UserInfos.Add(keyName, value);
        }
        #endregion

        #region 컨포넌트 정보 관리 메서드
        /// <summary>
        /// 조회된 컴포넌트KIND ID 목록을 구한다
        /// </summary>
        /// <returns>컴포넌트KIND ID 목록</returns>
        public static List<string> GetComponentIds()
        {
            // Components stays null until a COMPONENT table has been loaded, and then this throws.
            return Components.Keys.ToList<string>();
        }

        /// <summary>
        /// 조회된 컴포넌트 정보를 구한다
        /// </summary>
        /// <param name="componentKindId">조회하려는 컴포넌트종류ID</param>
        /// <returns>조회된 컴포넌트 정보</returns>
        public static DataRow GetComponentInfo(string componentKindId)
        {
            if (Components.ContainsKey(componentKindId))
                return Components[componentKindId];
            else
                return null;
        }
        #endregion

        #region 로그인사용자ID 관리 메서드
        /// <summary>
        /// 유효한 권한이관된 UserId 설정
        /// 
        /// 임시 UserId를 사용할 경우 원본 UserID를 OriginUserId에 보관하고 UserId에는 임시유저 ID를 설정 한다
        /// </summary>
        /// <param name="effectiveUserId">유효한 권한이관된 UserId</param>
        public static void SetEffectiveUserId(string effectiveUserId)
        {
            // Null and empty ids are both rejected.
            if (effectiveUserId == null || effectiveUserId.Length < 1) throw (new FenlaVan.Core.Big2Exception("Sys-EmptyEffectiveUserId"));
            // Only the first call keeps the real id in OriginUserId, so a later reset restores
            // it.
            if (OriginUserId == null) OriginUserId = UserId;
            UserId = effectiveUserId;
        }
        /// <summary>
        /// White list된 UserId로 reset
        /// 
        /// 임시 UserId를 reset시 이관 전의 원본 UserID를 UserId에 재설정 한다
        /// </summary>
        public static void ResetEffectiveUserId()
        {
            if (OriginUserId == null) throw (new FenlaVan.Core.Big2Exception("Sys-NoExistOriginUserId"));
            UserId = OriginUserId;
            // Clearing it makes a second reset throw, and requests stop sending OriginUserId.
            OriginUserId = null;
        }
        #endregion

        #region LoginClientInfo 관리 메서드
        /// <summary>
        /// 로그인 Client 정보 얻기
        /// 
        /// 로그인 Client가 갖고 있어야 하는 단말 및 Client 구동 정보 Dictionary에서 가져온다
        /// </summary>
        /// <param name="keyName">단말 및 Client 구동 정보 항목명</param>
        /// <returns>해당 항목의 값</returns>
        public static string GetLoginClientInfo(string keyName)
        {
            if (LoginClientInfos.ContainsKey(keyName))
                return LoginClientInfos[keyName];
            else
                return null;
        }
        /// <summary>
        /// 로그인 Client 정보 값 설정
        /// 
        /// 로그인 Client가 갖고 있어야 하는 단말 및 Client 구동 정보 Dictionary에 설정한다
        /// </summary>
        /// <param name="keyName">단말 및 Client 구동 정보 항목명</param>
        /// <param name="value">해당 항목의 새로운 값</param>
        public static void SetLoginClientInfo(string keyName, string value)
        {
            if (LoginClientInfos.ContainsKey(keyName))
                LoginClientInfos[keyName] = value;
            else
                LoginClientInfos.Add(keyName, value);
        }
        /// <summary>
        /// 로그인 Client 정보 변경
        /// 
        /// 로그인 Client 정보를 변경
        /// 기존의 정보는 유지 되며,
        /// 새로 추가되거나 변경된 값이 해당 값을 반영시킨다
        /// 
        /// </summary>
        /// <param name="table"></param>
        /// <param name="keyColName"></param>
        /// <param name="valueColName"></param>
        public static void SetLoginClientInfoByTable(DataTable table, string keyColName, string valueColName)
        {
            // The call does nothing when either column is missing. Rows are merged in, so existing
            // keys not in the table are kept.
            if (!table.Columns.Contains(keyColName) || !table.Columns.Contains(valueColName)) return;
            foreach (DataRow row in table.Rows)
            {
                string keyName = row[keyColName].ToString();
                string value = row[valueColName].ToString();

                if (LoginClientInfos.ContainsKey(keyName))
                    LoginClientInfos[keyName] = value;
                else
                    LoginClientInfos.Add(keyName, value);
            }
        }
        #endregion
    }
}
