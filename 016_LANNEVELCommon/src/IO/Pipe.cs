/*
 * Two Pipe objects form one in-memory duplex channel: Connect creates the second end and links
 * both. Each end's Write enqueues bytes into the other end's inbound queue, and that end's Read
 * drains them. Each queue is also the lock and monitor for its end, so a blocked Read sleeps in
 * Monitor.Wait until a Write or a Dispose on either end pulses it. Connect must run before Write,
 * because Write goes straight to the other end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace LANNEVEL.Common.IO
{
    /// <summary>
    /// One end of an in-process duplex pipe. What one end writes, the other end reads; a read
    /// waits for data and returns 0 once the other end is closed.
    /// </summary>
    public class Pipe : Stream
    {
        private string _strName;
        private Queue<byte> _oInbound = new Queue<byte>();
        private Pipe _oOther;
        private bool _bClosed;

        public Pipe(string name)
        {
            _strName = name;
        }

        /// <summary>
        /// Creates and returns the other end of this pipe
        /// </summary>
        public Pipe Connect()
        {
            Pipe oOther = new Pipe(_strName);
            oOther._oOther = this;
            _oOther = oOther;
            return oOther;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            lock (_oInbound)
            {
                // Waits only while the queue is empty and both ends are open; an unconnected pipe
                // returns 0 at once. The condition is checked again after each wake-up.
                while (_oInbound.Count == 0 && !_bClosed && _oOther != null && !_oOther._bClosed)
                {
                    Monitor.Wait(_oInbound);
                }

                int iRead = 0;

                while (iRead < count && _oInbound.Count > 0)
                {
                    // Returns whatever is queued, up to count, so a read can return fewer bytes
                    // than asked.
                    buffer[offset + iRead++] = _oInbound.Dequeue();
                }

                return iRead;
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            lock (_oOther._oInbound)
            {
                for (int i = 0; i < count; i++)
                {
                    _oOther._oInbound.Enqueue(buffer[offset + i]);
                }

                Monitor.PulseAll(_oOther._oInbound);
            }
        }

        protected override void Dispose(bool disposing)
        {
            _bClosed = true;

            // Marks only this end closed, then wakes the readers of both ends. A blocked Read then
            // returns the bytes still queued, or 0 once its queue is empty.
            foreach (Pipe oPipe in new Pipe[] { this, _oOther })
            {
                if (oPipe != null)
                {
                    lock (oPipe._oInbound)
                    {
                        Monitor.PulseAll(oPipe._oInbound);
                    }
                }
            }

            base.Dispose(disposing);
        }

        public override bool CanRead { get { return true; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }
        public override void Flush() { }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
    }
}
