using System;
using System.Threading;

namespace LANNEVEL.Common.Threading
{
    /// <summary>
    /// Holds the writer lock of a ReaderWriterLock from construction until Dispose, for use in a
    /// using block.
    /// </summary>
    public class WriterLock : IDisposable
    {
        private ReaderWriterLock _oLock;

        public WriterLock(ReaderWriterLock readerWriterLock)
        {
            _oLock = readerWriterLock;
            _oLock.AcquireWriterLock(Timeout.Infinite);
        }

        public void Dispose()
        {
            _oLock.ReleaseWriterLock();
        }
    }
}
