namespace FenlaVan.Core.Document
{
    public enum EnumBig2NodeType
    {
        Document,
        Header,
        Body,
        Login,
        Simple,
        Tx,
        TxControl,
        Approve,
        AppReason,
        AppDetail,
        Reserve,
    }

    /// <summary>
    /// NotEditable is a loaded or new document; Edit lets body items be added; Exec freezes the approval settings.
    /// </summary>
    public enum EnumBig2EditableMode
    {
        NotEditable,
        Edit,
        Exec,
    }

    public enum EnumBig2DocType
    {
        None,
        Simple,
        Complex,
        Workflow,
        Logoff,
    }

    public enum EnumBig2ProcType
    {
        None,
        Login,
        Source,
        All,
        UploadFile,
        UploadFilePrimary,
    }

    public enum EnumBig2ReqType
    {
        Request,
        Response,
    }

    public enum EnumBig2UseType
    {
        Non,
        Use,
    }

    public enum EnumBig2Cycle
    {
        Once,
        Daily,
        Weekly,
        Monthly,
    }

    public enum EnumBig2HolidayProcess
    {
        Run,
        Skip,
    }
}
