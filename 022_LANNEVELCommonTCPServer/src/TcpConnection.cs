/*
 * Wraps one accepted stream and drives a chain of asynchronous reads whose framing the application
 * chooses. Each ReadData request names either a byte count to wait for or a byte sequence that
 * ends a message. ReadFromBuffer cuts each completed message out of a growing buffer and passes it
 * to the server's DataAvailable callback. It then feeds the returned request back into
 * ProcessRead, so the callbacks steer the connection until one of them returns Disconnect. A timer
 * closes the connection when a pending read outlasts ReceiveTimeout, and Close acts only once,
 * notifying ConnectionClosed.
 */
using System;
using System.Net.Sockets;
using System.Net.Security;
using System.Net;
using System.IO;
using System.Threading;
using System.Runtime.Remoting;

namespace LANNEVEL.Common.TcpServer
{
    public class TcpConnection
    {
        private TcpServer    _oServer;
        private Socket       _oSocket;
        private Stream       _oStream;
        private ReadData     _oActiveRead;
        /// <summary>
        /// The receive buffer. Bytes from _lReadStart up to _lReadOffset have arrived but are not
        /// yet handed out, and BeginRead fills from _lReadOffset to the end.
        /// </summary>
        private byte[]       _oReadData;
        private long         _lReadOffset;
        private long         _lReadStart;
        private object       _oState;
        private long         _lBytesSent;
        private long         _lBytesReceived;
        /// <summary>
        /// A one-shot timer that is armed before each read and disarmed when data arrives; when it
        /// fires, it closes the connection.
        /// </summary>
        private Timer        _oTimeout;
        /// <summary>
        /// Checked and set under lock(this), so shutdown and the ConnectionClosed notification
        /// happen once even when a timeout and a read failure race.
        /// </summary>
        private bool         _bClosed;
        private static object _oClosing;
        private static DateTime _dtLastClose;

        static TcpConnection()
        {
            _oClosing = new object();
            _dtLastClose = DateTime.MinValue;
        }

        internal TcpConnection(TcpServer server, Socket socket, Stream stream)
        {
            _oServer    = server;
            _oSocket    = socket;
            _oStream    = stream;
            _oTimeout   = new Timer(new TimerCallback(PerformTimeout),
                null, Timeout.Infinite, Timeout.Infinite);
            // Starts at 1024 bytes; ReadData and ReceivedData grow it as requests need.
            _oReadData  = new byte[1024];
        }

        public TcpServer Server
        {
            get { return this._oServer; }
        }

        public void Close()
        {
            lock(this)
            {
                if(_bClosed)
                {
                    return;
                }
                _bClosed = true;

                try
                {
                    if(_oSocket != null && _oSocket.Connected)
                    {
                        // Shuts down both directions before closing. ObjectDisposedException means
                        // the socket is already gone, so it is ignored.
                        _oSocket.Shutdown(SocketShutdown.Both);
                    }
                } catch(ObjectDisposedException)
                {
                }

                if(_oTimeout != null)
                {
                    _oTimeout.Dispose();
                    _oTimeout = null;
                }

                try
                {
                    // The ConnectionClosed callback runs inside the lock, before the stream
                    // closes. If it throws, finally still closes the stream and socket, and the
                    // exception then reaches the caller.
                    this.Server.ConnectionClosed.Invoke(this);
                } finally
                {
                    if(_oStream != null)
                    {
                        _oStream.Close();
                    }
                    if(_oSocket != null)
                    {
                        _oSocket.Close();
                    }
                }
            }
        }

        public System.Net.EndPoint LocalEndPoint
        {
            get
            { 
                if(_oSocket != null)
                {
                    return _oSocket.LocalEndPoint;
                }
                return null;
            }
        }

        public System.Net.EndPoint RemoteEndPoint
        {
            get
            {
                if(_oSocket != null)
                {
                    return _oSocket.RemoteEndPoint;
                }
                return null;
            }
        }

        public bool Connected
        {
            get { return _oSocket != null && _oSocket.Connected; }
        }

        public bool Secure
        {
            get { return _oStream is SslStream; }
        }

        internal void ProcessRead(ReadData data)
        {
            // Disconnect closes the connection, and the other two types start a read. An
            // IOException, for example from exceeding MaxBuffer, also closes it.
            switch(data.Type)
            {
                case(ReadType.Disconnect):
                    Close();
                    break;
                case(ReadType.ByteCount):
                case(ReadType.Terminator):
                    try
                    {
                        this.ReadData(data);
                    } catch(IOException)
                    {
                        Close();
                    }
                    break;
            }
        }

        private void ReadData(ReadData data)
        {
            // The request is stored first because ReadFromBuffer and ReceivedData both consult
            // _oActiveRead.
            _oActiveRead      = data;

            // Bytes already in the buffer may satisfy the request. The chain then continues on
            // this thread and no socket read is issued.
            if(ReadFromBuffer())
            {
                return;
            }

            long   space      = _oReadData.LongLength - _lReadOffset;
            // +WhiteSpace required for terminator type read, to not block
            // indefinitely
            long needed = 1024;

            if(data.Type == ReadType.ByteCount)
            {
                needed = data.ByteCount;
            }

            // This checks the request size itself, not the buffer size, and terminator reads
            // always ask for 1024 here.
            if(needed > _oServer.MaxBuffer)
            {
                throw new IOException(
                    "Maximum buffer size exceeded");
            }

            if(space < needed)
            {
                // Grows the buffer so the free space equals needed, dropping consumed bytes.
                // Example: with a 1024-byte buffer, start 200, offset 1000 and a 500-byte request,
                // space is 24. The new array is 1024+500-24-200 = 1300 bytes, the 800 pending
                // bytes move to the front, and 500 bytes stay free.
                byte[] newData = new byte[
                    _oReadData.LongLength + needed - space - _lReadStart];
                Array.Copy(_oReadData, _lReadStart, newData, 0,
                    _lReadOffset - _lReadStart);

                _oReadData  = newData;
                _lReadOffset -= _lReadStart;
                _lReadStart  = 0;
            }

            if(_oTimeout != null)
            {
                // Arms the one-shot timeout with no repeat period.
                _oTimeout.Change(_oServer.ReceiveTimeout,
                    TimeSpan.FromMilliseconds(-1));
            }

            try {
            _oStream.BeginRead(_oReadData, (int) _lReadOffset,
                _oReadData.Length - (int) _lReadOffset,
                new AsyncCallback(ReceivedData), this);
            } catch(SocketException e)
            {
                // A socket error at the start of the read is rethrown as IOException, so
                // ProcessRead closes the connection.
                throw new IOException(e.Message, e);
            }
        }

        private void ReceivedData(IAsyncResult result)
        {
            try
            {
                int bytesRead;

                try
                {
                    // Any EndRead failure, or a zero-byte read meaning the peer closed, ends the
                    // connection.
                    bytesRead = _oStream.EndRead(result);
                } catch
                {
                    Close();
                    return;
                }

                if(bytesRead == 0)
                {
                    Close();
                    return;
                }

                if(_oTimeout != null)
                {
                    _oTimeout.Change(Timeout.Infinite, Timeout.Infinite);
                }

                lock(this)
                {
                    _lBytesReceived += bytesRead;
                }

                _lReadOffset += bytesRead;

                // When the new bytes complete the request, ReadFromBuffer has already sent the
                // next request through ProcessRead, which issued its own read. The loop must stop
                // here so that two reads are never outstanding at once.
                if(ReadFromBuffer())
                {
                    return;
                }

                // A terminator read with no match yet doubles the buffer once more than half is
                // filled, for example from 1024 to 2048 bytes after 600 have arrived. Byte-count
                // reads need no growth here because ReadData already sized the buffer.
                if(
                    _oActiveRead.Type == ReadType.Terminator &&
                    _lReadOffset > _oReadData.LongLength / 2)
                {
                    // Double the buffer size to make room for more data.
                    if(_lReadOffset - _lReadStart >= _oServer.MaxBuffer)
                    {
                        Close();
                        return;
                    }

                    byte[] temp = new byte[_oReadData.LongLength * 2];
                    Array.Copy(_oReadData, 0, temp, 0, _oReadData.LongLength);
                    _oReadData = temp;
                }

                if(_oTimeout != null)
                {
                    _oTimeout.Change(_oServer.ReceiveTimeout,
                        TimeSpan.FromMilliseconds(-1));
                }

                _oStream.BeginRead(_oReadData, (int) _lReadOffset,
                    _oReadData.Length - (int) _lReadOffset,
                    new AsyncCallback(ReceivedData), this);
            } catch(SocketException)
            {
                Close();
            } catch(IOException)
            {
                Close();
            } catch(Exception socketException)
            {
                // Other exceptions, including ones thrown by DataAvailable, go to
                // UnhandledException if it is set, and then the connection closes.
                if(_oServer.UnhandledException != null)
                {
                    _oServer.UnhandledException.Invoke(this,
                        new UnhandledExceptionEventArgs(
                        socketException, false));
                }
                Close();
            }
        }

        private void PerformTimeout(object state)
        {
            // Runs on a timer thread when a read outlasts ReceiveTimeout.
            this.Close();
        }

        private bool ReadFromBuffer()
        {
            // Stays -1 until the active request can be met from buffered bytes.
            long   byteCount = -1;

            if(
                _oActiveRead.Type == ReadType.ByteCount &&
                _lReadOffset - _lReadStart >= _oActiveRead.ByteCount)
            {
                byteCount = _oActiveRead.ByteCount;
            } else if(_oActiveRead.Type == ReadType.Terminator)
            {
                // Tries every start position in the pending region where the whole terminator
                // still fits. The result includes the terminator: with CR LF found at _lReadStart
                // + 5, byteCount is 5 + 2 = 7. Each call rescans from _lReadStart.
                for(long i = _lReadStart;
                    i <= _lReadOffset - _oActiveRead.Terminator.LongLength;
                    i++)
                {
                    bool match = true;

                    for(long j = 0; j < _oActiveRead.Terminator.LongLength; j++)
                    { 
                        if(_oReadData[i + j] != _oActiveRead.Terminator[j])
                        {
                            match = false;
                            break;
                        }
                    }

                    if(match)
                    {
                        byteCount =
                            (i - _lReadStart +
                            _oActiveRead.Terminator.LongLength);
                        break;
                    }
                }
            }

            if(byteCount > -1)
            {
                byte[] data = new byte[byteCount];
                Array.Copy(_oReadData, _lReadStart, data, 0, byteCount);
                _lReadStart += byteCount;

                // Only dispose memory if more than half the buffer is
                // not in use anymore.
                if(_lReadStart > _oReadData.LongLength / 2)
                {
                    // Copies the tail, free space included, into a smaller array. For example,
                    // 2048 bytes with start 1200 become 848 bytes, and _lReadOffset drops by 1200.
                    byte[] dispose = new byte[
                        _oReadData.LongLength - _lReadStart];
                    Array.Copy(_oReadData, _lReadStart, dispose, 0,
                        _oReadData.LongLength - _lReadStart);

                    _oReadData   = dispose;
                    _lReadOffset -= _lReadStart;
                    _lReadStart  = 0;
                }

                try
                {
                // The callback's answer is handled recursively before true is returned, so several
                // messages already in the buffer are handled in nested calls on this thread.
                this.ProcessRead(
                    this.Server.DataAvailable.Invoke(
                        this, data, this._oActiveRead.State));
                } catch(IOException)
                {
                    Close();
                }

                return true;
            }

            return false;
        }

        public void Write(byte[] data)
        {  
            // Writes synchronously on the caller's thread, and only the counter update is locked.
            // A SocketException closes the connection and comes back as IOException.
            try
            {
                _oStream.Write(data, 0, data.Length);
                lock(this)
                {
                    _lBytesSent += data.LongLength;
                }
            } catch(SocketException e)
            {
                this.Close();
                throw new IOException(e.Message, e);
            }
        }

        public object State
        {
            // A free slot for the application; the connection itself never reads it.
            get { return _oState; }
            set { _oState = value; }
        }

        public long BytesSent
        {
            // Counts bytes passed to Write; BytesReceived counts every byte returned by EndRead.
            get { return _lBytesSent; }
        }

        public long BytesReceived
        {
            get { return _lBytesReceived; }
        }
    }
}
