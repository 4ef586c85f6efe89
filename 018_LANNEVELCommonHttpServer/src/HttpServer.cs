/*
 * Runs an HTTP/1.x server on top of a TcpServer by answering its three callbacks: a new connection
 * first reads up to the blank line, the header block becomes a Request, and any body is then read
 * as a fixed byte count or as chunks, with the Request carried as read state between callbacks.
 * When RequireWindowsAuth is on, each connection keeps an NTLM handshake object in a locked map
 * until it yields an identity. Only after that is the ProcessRequest delegate called; the handler
 * buffers output in the Request and sends it with FlushResponse. Keep-alive decides whether the
 * connection waits for another header block or is dropped.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LANNEVEL.Common.TcpServer;

namespace LANNEVEL.Common.HttpServer
{
	public class HttpServer
	{
		private TcpServer.TcpServer _oServer = new TcpServer.TcpServer();
		private RequestProcessor _oProcess = null;
		private bool _bRequireWindowsAuth = false;
		/// <summary>
		/// One NTLM handshake per open connection; null whenever RequireWindowsAuth is off, so
		/// readers must copy the field before use.
		/// </summary>
		private IDictionary<TcpConnection,LANNEVEL.Common.Net.UserValidation> _oNtlmProcessors = null;

		public HttpServer()
		{
			_oServer.NewConnection=new NewConnection(NewConnection);
			_oServer.DataAvailable=new DataAvailable(DataAvailable);
			_oServer.ConnectionClosed=new ConnectionClosed(ConnectionClosed);
			_oServer.ReceiveTimeout=TimeSpan.FromSeconds(30);
			_oServer.SendTimeout=TimeSpan.FromSeconds(30);
		}

		public string Certificate
		{
			get
			{
				return _oServer.Certificate;
			}
			set
			{
				_oServer.Certificate=value;
			}
		}

		public bool RequireWindowsAuth
		{
			get
			{
				return _bRequireWindowsAuth;
			}
			set
			{
				if (_bRequireWindowsAuth!=value)
				{
					_bRequireWindowsAuth=value;
					// Toggling the flag replaces the whole map, so handshakes in progress are not
					// carried over.
					if (value)
						_oNtlmProcessors=new Dictionary<TcpConnection,LANNEVEL.Common.Net.UserValidation>();
					else
						_oNtlmProcessors=null;
				}
			}
		}

		public int MaxBuffer
		{
			get
			{
				return _oServer.MaxBuffer;
			}
			set
			{
				_oServer.MaxBuffer=value;
			}
		}

		public UnhandledExceptionEventHandler UnhandledException
		{
			get
			{
				return _oServer.UnhandledException;
			}
			set
			{
				_oServer.UnhandledException=value;
			}
		}

		public void BindTo(LANNEVEL.Common.TcpServer.EndPoint endPoint)
		{
			_oServer.BindTo(endPoint);
		}

		public void Start()
		{
			_oServer.Start();
		}

		public void Stop()
		{
			_oServer.Stop();
		}

		public RequestProcessor ProcessRequest
		{
			get
			{
				return _oProcess;
			}
			set
			{
				_oProcess=value;
			}
		}

		/// <summary>
		/// Every connection starts by reading up to CRLF CRLF, the end of the request headers.
		/// </summary>
		private ReadData NewConnection(TcpConnection connection)
		{
			ReadData d=new ReadData();
			d.Type=ReadType.Terminator;
			d.Terminator=new byte[]{13,10,13,10};
			return d;
		}

		private void ConnectionClosed(TcpConnection connection)
		{
			// Copied into a local so a concurrent switch of RequireWindowsAuth to false cannot
			// null the map between the check and the lock.
			IDictionary<TcpConnection,LANNEVEL.Common.Net.UserValidation> oProcessors=_oNtlmProcessors;
			if (oProcessors==null)
				return;
			LANNEVEL.Common.Net.UserValidation oUserValidation;
			lock(oProcessors)
			{
				if (!oProcessors.TryGetValue(connection,out oUserValidation))
					return;
				oProcessors.Remove(connection);
			}
			// Disposed outside the lock, once the entry is already gone, so no other thread can
			// fetch it.
			oUserValidation.Dispose();
		}


		/// <summary>
		/// A null state means data holds a header block; otherwise state is the Request whose body
		/// is being read. A request with neither Content-Length nor chunked encoding falls straight
		/// through to authentication and processing with no body.
		/// </summary>
		private ReadData DataAvailable(TcpConnection connection, byte[] data, object state)
		{
			Request request=null;
			if (state==null)
			{
				request=new Request(connection,data);
				string sLength=request.GetRequestHeader("Content-Length");

				if (!string.IsNullOrEmpty(sLength))
				{
					int iLength;
					// A bad or oversized length drops the connection rather than reading an
					// unbounded body.
					if (!TryParseLength(sLength,out iLength))
						return new ReadData()
							{
								Type=ReadType.Disconnect,
							};
					return new ReadData()
						{
							Type=ReadType.ByteCount,
							ByteCount=iLength,
							State=request
						};
				}
				else if (request.Chunked)
				{
					ReadData d=new ReadData();
					d.Type=ReadType.Terminator;
					d.Terminator=new byte[]{13,10};
					d.State=request;
					return d;
				}
			}
			else
			{
				request=(Request)state;
				if (request.Chunked)
				{
					// A zero NextChunkSize means data is a chunk-size line; a non-zero value means
					// data is that chunk's bytes.
					if (request.NextChunkSize==0)
					{
						string sChunkSize=System.Text.Encoding.UTF8.GetString(data);
						if (sChunkSize.EndsWith("\r\n"))
							sChunkSize=sChunkSize.Substring(0,sChunkSize.Length-2);

						int iSize;
						if (!TryParseChunkSize(sChunkSize,out iSize))
							return new ReadData()
								{
									Type=ReadType.Disconnect,
								};
						// Setting zero here, for the last chunk, makes Request join all chunks
						// into RawData before the request is processed.
						request.NextChunkSize=iSize;

						// The read asks for two extra bytes to take the CRLF that ends each chunk;
						// AddChunk strips them.
						if (iSize>0)
							return new ReadData()
							                           	{
							                           		Type=ReadType.ByteCount,
															ByteCount=iSize+2,
							                           		State=request
							                           	};
					}
					else
					{
						// After a chunk the next read is again a CRLF-ended size line.
						request.AddChunk(data);
						ReadData d=new ReadData();
						d.Type=ReadType.Terminator;
						d.Terminator=new byte[]{13,10};
						d.State=request;
						return d;
					}
				}
				else
				{
					request.RawData=data;
				}
			}

			if (RequireWindowsAuth)
			{
				LANNEVEL.Common.Net.UserValidation oUserValidation;
				lock(_oNtlmProcessors)
				{
					if (!_oNtlmProcessors.TryGetValue(connection,out oUserValidation))
					{
						oUserValidation=new LANNEVEL.Common.Net.UserValidation();
						_oNtlmProcessors.Add(connection,oUserValidation);
					}
				}

				if (!oUserValidation.IsComplete)
				{
					string sHeader=request.GetRequestHeader("Authorization");
					if (sHeader!=null)
					{
						string[] oTokens=sHeader.Split(new char[]{' '},StringSplitOptions.RemoveEmptyEntries);
						// Only an Authorization header of exactly two tokens, the scheme "NTLM"
						// and its data, feeds the handshake; others are ignored and the client is
						// prompted again.
						if (oTokens.Length==2 && oTokens[0]=="NTLM")
							oUserValidation.Accept(oTokens[1]);
					}
				}

				if (!oUserValidation.IsComplete)
					return PromptNTLMAuth(oUserValidation,connection);

				// A handshake that finishes without an identity is thrown away and a fresh one
				// started, so the client can retry on the same connection.
				if (oUserValidation.Identity==null)
				{
					lock(_oNtlmProcessors)
					{
						_oNtlmProcessors.Remove(connection);
						oUserValidation.Dispose();
						oUserValidation=new LANNEVEL.Common.Net.UserValidation();
						_oNtlmProcessors.Add(connection,oUserValidation);
						return PromptNTLMAuth(oUserValidation,connection);
					}
				}

				request.UserToken=oUserValidation.Identity.Token;
			}

			// Called with no null check, so ProcessRequest must be assigned before any request
			// arrives.
			_oProcess(request);

			if (request.KeepAlive)
				return new ReadData()
				                       	{
				                       		Type=ReadType.Terminator,
				                       		Terminator=new byte[]{13,10,13,10}
				                       	};
			else
				return new ReadData()
				                       	{
				                       		Type=ReadType.Disconnect,
				                       	};
		}

		/// <summary>
		/// The upper bound int.MaxValue-2 keeps the chunk read size iSize+2 from overflowing. A
		/// MaxBuffer of zero or less means no limit; with MaxBuffer 1024, "2048" returns false and
		/// the caller disconnects.
		/// </summary>
		private bool TryParseLength(string text, out int length)
		{
			if (!int.TryParse(text,out length))
				return false;
			if (length<0 || length>int.MaxValue-2)
				return false;
			int iMax=MaxBuffer;
			return iMax<=0 || length<=iMax;
		}

		/// <summary>
		/// Chunk extensions after ';' are dropped and the size is read as hex, e.g. "1A;x=y" gives
		/// 26. The value then goes through TryParseLength for the same limits: "FFFFFFFF" parses to
		/// -1 and is rejected.
		/// </summary>
		private bool TryParseChunkSize(string text, out int length)
		{
			int iExt=text.IndexOf(';');
			if (iExt>=0)
				text=text.Substring(0,iExt);
			if (!int.TryParse(text.Trim(),System.Globalization.NumberStyles.HexNumber,System.Globalization.CultureInfo.InvariantCulture,out length))
				return false;
			return TryParseLength(length.ToString(System.Globalization.CultureInfo.InvariantCulture),out length);
		}

		/// <summary>
		/// Sends a 401 with an empty body so the connection can stay open, adding the handshake's
		/// current token to WWW-Authenticate when there is one, and then waits for the client's
		/// next header block.
		/// </summary>
		private ReadData PromptNTLMAuth(LANNEVEL.Common.Net.UserValidation processor, TcpConnection connection)
		{
			string sServerChallenge="HTTP/1.0 401 Authentication Required\r\n";
			sServerChallenge+="Content-Length: 0\r\n";
			sServerChallenge+="WWW-Authenticate: NTLM";

			if (!string.IsNullOrEmpty(processor.CurrentResponse))
				sServerChallenge+=" "+processor.CurrentResponse;

			sServerChallenge+="\r\n\r\n";

			connection.Write(System.Text.Encoding.ASCII.GetBytes(sServerChallenge));

			ReadData oRead=new ReadData();
			oRead.Type=ReadType.Terminator;
			oRead.Terminator=new byte[]{13,10,13,10};
			return oRead;
		}
	}
	/// <summary>
	/// One parsed HTTP request: request line, headers and cookies from the header block, a body set
	/// later as RawData, and a response buffer written back over the same connection.
	/// </summary>
	public class Request : LANNEVEL.Common.Reflection.SerializableObject
	{
		private TcpConnection _oConnection;
		private string _strUrl;
		private string _strVerb;
		private string _strVersion;
		private IDictionary<string,IList<string>> _oQueryParams;
		private IDictionary<string,IList<string>> _oHeaders;
		private IDictionary<string,IList<string>> _oCookies;
		private bool _bKeepAlive=false;
		private Uri _oUri;
		private System.IO.Stream  _oChunkStream;
		private int _iNextChunkSize;
		private byte[] _oRawData;
		private System.IO.Stream _oResponse;
		private int _iResponseWrittenOffset=0;
		private IntPtr _pUserToken;

		public Request(TcpConnection connection, byte[] headers)
		{
			_oConnection=connection;
			_oQueryParams=new Dictionary<string,IList<string>>();
			// Header lookups ignore case; cookie names are matched exactly.
			_oHeaders=new Dictionary<string,IList<string>>(StringComparer.OrdinalIgnoreCase);
			_oCookies=new Dictionary<string,IList<string>>();
			ParseHeaders(headers);
			CheckForKeepAlive();
			// The raw URL is relative, so a fixed host is prepended only to let Uri split path and
			// query.
			_oUri=new Uri("http://www.example.com"+_strUrl);
		}

		private void ParseHeaders(byte[] headers)
		{
			string sHeaders=System.Text.Encoding.UTF8.GetString(headers);
			if (sHeaders.EndsWith("\r\n\r\n"))
				sHeaders=sHeaders.Substring(0,sHeaders.Length-4);

			System.IO.StringReader oReader=new System.IO.StringReader(sHeaders);
			while (true)
			{
				string sLine=oReader.ReadLine();
				if (sLine==null)
					return;
				if (sLine==string.Empty)
					continue;

				// The first non-empty line is the request line; all later lines are headers.
				if (_strUrl==null)
				{
					sLine=sLine.Trim();
					string[] astrings=sLine.Split(new char[]{' '});
					if (astrings.Length==2 || astrings.Length==3)
					{
						_strVerb=astrings[0];
						_strUrl=astrings[1];
						_strVersion=astrings.Length==2?null:astrings[2];
					}
					else if (astrings.Length==1)
					{
						// A lone token is taken as the path of a GET with no version.
						_strVerb="GET";
						_strUrl=sLine;
					}
					else
					{
						// With more than three parts the URL holds spaces: "GET /a b HTTP/1.1"
						// gives verb GET, version HTTP/1.1 and, after trimming, URL "/a b".
						_strVerb=astrings[0];
						_strVersion=astrings[astrings.Length-1];
						_strUrl=sLine.Substring(_strVerb.Length,sLine.Length-_strVerb.Length-_strVersion.Length).Trim();
					}
				}
				else
				{
					// Header lines need the ": " separator; any other line is skipped.
					if (sLine.IndexOf(": ")==-1)
						continue;

					string sName=sLine.Substring(0,sLine.IndexOf(": "));
					string sValue=sLine.Substring(sLine.IndexOf(": ")+2);
					sValue=sValue.TrimStart();

					if (string.Compare(sName,"Cookie",StringComparison.InvariantCultureIgnoreCase)==0)
					{
						string[] parts=sValue.Split(new char[]{';'});
						foreach (string part in parts)
						{
							if (part.IndexOf("=")==-1)
								continue;

							string name=part.Substring(0,part.IndexOf("=")).TrimStart();
							string value=part.Substring(part.IndexOf("=")+1).Trim();
							AddMultiKeyedValue(_oCookies,name,value);
						}
					}

					// The Cookie header is kept as a header too, besides its split name=value
					// pairs.
					AddMultiKeyedValue(_oHeaders,sName,sValue);
				}
			}
		}

		private void CheckForKeepAlive()
		{
			// An HTTP/1.1 connection stays open unless the client asks to close it; clients reuse it
			// without saying so again.
			_bKeepAlive=_strVersion=="HTTP/1.1";
			string sKeepAlive=GetRequestHeader("Connection");
			if (sKeepAlive==null)
				return;

			string[] parts=sKeepAlive.Split(new char[]{' ',','},StringSplitOptions.RemoveEmptyEntries);
			foreach (string part in parts)
			{
				// Keep-Alive ends the scan at once, while close only clears the flag, so "close,
				// keep-alive" yields true.
				if (string.Compare(part,"Keep-Alive",StringComparison.InvariantCultureIgnoreCase)==0)
				{
					_bKeepAlive=true;
					return;
				}
				if (string.Compare(part,"close",StringComparison.InvariantCultureIgnoreCase)==0)
					_bKeepAlive=false;
			}
		}

		private void AddMultiKeyedValue(IDictionary<string,IList<string>> values, string name, string value)
		{
			IList<string> oList;
			if (!values.TryGetValue(name,out oList))
			{
				oList=new List<string>();
				values.Add(name,oList);
			}
			oList.Add(value);
		}

		public IDictionary<string,IList<string>> Headers
		{
			get
			{
				return _oHeaders;
			}
		}

		/// <summary>
		/// A repeated header returns its first value; all values are in Headers.
		/// </summary>
		public string GetRequestHeader(string name)
		{
			IList<string> oValues;
			if (_oHeaders.TryGetValue(name,out oValues))
				return oValues[0];
			return null;
		}

		public void SendData(string data)
		{
			SendData(System.Text.Encoding.UTF8.GetBytes(data));
		}

		/// <summary>
		/// Output is only buffered here; nothing reaches the client until FlushResponse.
		/// </summary>
		public void SendData(byte[] data)
		{
			if (_oResponse==null)
				_oResponse=new System.IO.MemoryStream();
			_oResponse.Write(data,0,data.Length);
		}

		internal bool KeepAlive
		{
			get
			{
				return _bKeepAlive;
			}
		}

		internal bool Chunked
		{
			get
			{
				string sVal=GetRequestHeader("Transfer-Encoding");
				return string.Equals(sVal,"chunked",StringComparison.OrdinalIgnoreCase);
			}
		}

		internal void AddChunk(byte[] data)
		{
			if (_oChunkStream==null)
				_oChunkStream=new System.IO.MemoryStream();

			// The last two bytes are the CRLF after the chunk data.
			_oChunkStream.Write(data,0,data.Length-2);

			// The field is set directly so the setter does not end the body early.
			_iNextChunkSize=0;
		}

		internal int NextChunkSize
		{
			get
			{
				return _iNextChunkSize;
			}
			set
			{
				_iNextChunkSize=value;
				if (value==0)
				{
					// An empty stream is made when no chunk came, so RawData becomes an empty
					// array rather than staying null.
					if (_oChunkStream==null)
						_oChunkStream=new System.IO.MemoryStream();
					_oChunkStream.Seek(0,System.IO.SeekOrigin.Begin);
					byte[] data=new byte[_oChunkStream.Length];
					_oChunkStream.Read(data,0,data.Length);
					_oChunkStream.Close();
					_oChunkStream=null;
					RawData=data;
				}
			}
		}

		public byte[] RawData
		{
			get
			{
				return _oRawData;
			}
			set
			{
				_oRawData=value;
			}
		}

		public IntPtr UserToken
		{
			get
			{
				return _pUserToken;
			}
			set
			{
				_pUserToken=value;
			}
		}

		public void CloseConnection()
		{
			_oConnection.Close();
		}

		public void FlushResponse(bool finalFlush)
		{
			if (_oResponse==null)
				return;

			// Only bytes added since the last flush are sent: after writing 100 bytes and
			// flushing, the offset is 100; 50 more bytes and a second flush send just those 50.
			_oResponse.Seek(_iResponseWrittenOffset,System.IO.SeekOrigin.Begin);
			byte[] buffer=new byte[_oResponse.Length-_iResponseWrittenOffset];

			int iRead=0;
			while (iRead<buffer.Length)
			{
				iRead+=_oResponse.Read(buffer,iRead,buffer.Length-iRead);
			}

			_oConnection.Write(buffer);
			_iResponseWrittenOffset+=buffer.Length;

			// A final flush frees the buffer and resets the offset, so a later SendData starts a
			// new response.
			if (finalFlush)
			{
				_oResponse.Dispose();
				_oResponse=null;
				_iResponseWrittenOffset=0;
			}
		}

		public string HttpVerb
		{
			get
			{
				return _strVerb;
			}
		}

		public string HttpVersion
		{
			get
			{
				return _strVersion;
			}
		}

		public string LocalAddress
		{
			get
			{
				// The endpoint properties cast to IPEndPoint, so they assume an IP connection.
				return ((System.Net.IPEndPoint)_oConnection.LocalEndPoint).Address.ToString();
			}
		}

		public int LocalPort
		{
			get
			{
				return ((System.Net.IPEndPoint)_oConnection.LocalEndPoint).Port;
			}
		}

		public string RemoteAddress
		{
			get
			{
				return ((System.Net.IPEndPoint)_oConnection.RemoteEndPoint).Address.ToString();
			}
		}

		public int RemotePort
		{
			get
			{
				return ((System.Net.IPEndPoint)_oConnection.RemoteEndPoint).Port;
			}
		}

		public string QueryString
		{
			get
			{
				return _oUri.Query;
			}
		}

		public string RawUrl
		{
			get
			{
				return _strUrl;
			}
		}

		public string UriPath
		{
			get
			{
				return _oUri.AbsolutePath;
			}
		}

		public bool IsSecure
		{
			get
			{
				return _oConnection.Secure;
			}
		}
	}
	/// <summary>
	/// Called on the data callback once for each complete, authenticated request.
	/// </summary>
	public delegate void RequestProcessor(Request request);
}
