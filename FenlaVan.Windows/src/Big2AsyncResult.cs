/*
 * Implements IAsyncResult as a plain holder: the four interface properties have public getters and
 * setters that are private to this class.
 */
using System;
using System.Threading;

namespace FenlaVan.Windows
{
    public class Big2AsyncResult : IAsyncResult
    {
        #region IAsyncResult 멤버

        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle { get; private set; }
        public bool CompletedSynchronously { get; private set; }
        public bool IsCompleted { get; private set; }

        #endregion 
    }
}
