/*
 * Declares the contracts the Windows front end implements: a login view that receives a URL,
 * credentials and save flags; a main view for status text, result states, a processing indicator
 * and named command dispatch; and a debug sink for messages and Big2Document traces.
 */
#region Using
using FenlaVan.Core.Document;
#endregion

namespace FenlaVan.Windows
{
public interface IBig2WinLogin {
    void SetUserInfo(string urlString, string userId, string passwd, bool isSaveId, bool isSavePasswd);
}

public interface IBig2WinMain {
    void SetStatusMessage(string message);
    void SetOK();
    void SetNotOK();
    void SetCancel();

    void Processing(string message);
    void Processing();
    void Processed();
    object MainCommand(string cmd, object[] objs);
    // cmd: 명령
    // objs: 입력값
    // return: 출력값
}


public interface IBig2WinDebug {
    void Print(bool isDetail, string msg);
    void PrintTrace(Big2Document big2Doc);
}
}
