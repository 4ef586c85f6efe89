/*
 * Wraps a stream so that each Read and Write passes through unchanged and the number of bytes
 * moved is added to a PerformanceCounter. Seek, Position, Length, SetLength and Flush only
 * delegate to the wrapped stream.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace LANNEVEL.Common.IO
{
    /// <summary>
    /// Passes everything through to another stream and adds the bytes read and written to a
    /// performance counter.
    /// </summary>
    public class InstrumentedStream : Stream
    {
        private PerformanceCounter _oCounter;
        private Stream _oStream;

        public InstrumentedStream(PerformanceCounter counter, Stream stream)
        {
            _oCounter = counter;
            _oStream = stream;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int iRead = _oStream.Read(buffer, offset, count);
            // Counts the bytes actually returned, not the count asked for, so a short read adds
            // only what arrived and end of stream (0) adds nothing.
            _oCounter.IncrementBy(iRead);
            return iRead;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _oStream.Write(buffer, offset, count);
            // Runs only after the inner Write returns, so a Write that throws is not counted.
            _oCounter.IncrementBy(count);
        }

        public override bool CanRead { get { return _oStream.CanRead; } }
        public override bool CanSeek { get { return _oStream.CanSeek; } }
        public override bool CanWrite { get { return _oStream.CanWrite; } }
        public override long Length { get { return _oStream.Length; } }
        public override long Position { get { return _oStream.Position; } set { _oStream.Position = value; } }
        public override void Flush() { _oStream.Flush(); }
        public override long Seek(long offset, SeekOrigin origin) { return _oStream.Seek(offset, origin); }
        public override void SetLength(long value) { _oStream.SetLength(value); }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing the wrapper also disposes the wrapped stream. The counter is left
                // untouched.
                _oStream.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
