using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using LANNEVEL.Common;
using LANNEVEL.Common.IO;
using LANNEVEL.Common.Net;

namespace LANNEVEL.BrariZo.Common
{
	/// <summary>
	/// Wraps up an article
	/// </summary>
	public class NewsArticle: MarshalByRefObject
	{
		/// <summary>
		/// A static list that matches header names with their constants
		/// </summary>
		private static IDictionary<Headers,string> _oHeaderDescriptions;
		/// <summary>
		/// The ID generator
		/// </summary>
		private static Random _oIDGenerator;
		/// <summary>
		/// An id generator for message ids
		/// </summary>
		private static int _iUid;
		/// <summary>
		/// A performance counter reporting on each article being read
		/// </summary>
		private static PerformanceCounter _oArticlesReadCounter;
		/// <summary>
		/// A performance counter reporting on each article being posted
		/// </summary>
		private static PerformanceCounter _oArticlesPostedCounter;
		/// <summary>
		/// A static constructor used to build the header description list
		/// </summary>
		static NewsArticle()
		{
			_oHeaderDescriptions= new Dictionary<Headers,string>();
			foreach (FieldInfo oField in typeof(Headers).GetFields())
			{
				// Enum GetFields also returns the instance field holding the underlying value. It
				// has no Description, so requiring exactly one attribute skips it; calling
				// GetValue(null) on it would throw. Fields without a Description get no entry, and
				// GetHeaderName throws KeyNotFoundException for them.
				object[] oAttributes=oField.GetCustomAttributes(typeof(DescriptionAttribute),false);
				if (oAttributes.Length==1)
				{
					_oHeaderDescriptions.Add((Headers)oField.GetValue(null),((DescriptionAttribute)oAttributes[0]).Description);
				}
			}
			_oIDGenerator=new Random();
			_iUid=1;
			// If the counter category is missing, both counters stay null, and every use checks
			// for null first.
			try
			{
				_oArticlesReadCounter=new PerformanceCounter("BrariZo Clients","Articles read/sec",false);
				_oArticlesPostedCounter=new PerformanceCounter("BrariZo Clients","Articles posted/sec",false);
			}
			catch (InvalidOperationException)
			{
			}
		}

		/// <summary>
		/// Gets the name of a specifiec header
		/// </summary>
		/// <param name="header">The header</param>
		/// <returns>The header name</returns>
		public static string GetHeaderName(Headers header)
		{
			return _oHeaderDescriptions[header];
		}

		/// <summary>
		/// Initialize the news article
		/// </summary>
		public NewsArticle(): this(CoreService.Current.VirtualServerCache.MainServer)
		{  
		}
		
		/// <summary>
		/// Initialize the news article
		/// </summary>
		/// <param name="server">The virtual server this article is for</param>
		public NewsArticle(VirtualServer server)
		{
			Initialize(server);

			// Generate a message ID (which will be discarded if one is manually set)
			GenerateMessageID();
		}		

		/// <summary>
		/// Initialize the news article
		/// </summary>
		/// <param name="header">The headers</param>
		/// <param name="body">The body</param>
		public NewsArticle(string header,byte[] body): this(CoreService.Current.VirtualServerCache.MainServer,header,body)
		{  
		}

		/// <summary>
		/// Initialize the news article
		/// </summary>
		/// <param name="server">The virtual server this article is for</param>
		/// <param name="header">The headers</param>
		/// <param name="body">The body</param>
		public NewsArticle(VirtualServer server,string header,byte[] body)
		{
			Initialize(server);
			
			// Check parameters
			if (header==null)
			{
				throw new ArgumentNullException("header");
			}
			if (body==null)
			{
				throw new ArgumentNullException("body");
			}

			// Add header data
			ParseHeaders(header,false);

			// Set body
			BodyData=body;
			UpdateBodySizeInformation();
		}
		
		/// <summary>
		/// Initialize the news article
		/// </summary>
		/// <param name="article">The article</param>
		public NewsArticle(string article): this(CoreService.Current.VirtualServerCache.MainServer,article)
		{  
		}

		/// <summary>
		/// Initialize the news article
		/// </summary>
		/// <param name="server">The virtual server this article is for</param>
		/// <param name="article">The article</param>
		public NewsArticle(VirtualServer server,string article): this(server,article,false)
		{  
		}

		/// <summary>
		/// Initialize the new article
		/// </summary>
		/// <param name="server">The virtual server this article is for</param>
		/// <param name="article">The article</param>
		/// <param name="skipHeaderCheck">Whether to skip the header check or not</param>
		public NewsArticle(VirtualServer server,string article,bool skipHeaderCheck)
		{
			Initialize(server);

			// Check parameteres
			if (article==null)
			{
				throw new ArgumentNullException("article");
			}

			// Split body from header
			string headers;
			// The body is set before any header is parsed, so its bytes are always encoded as
			// UTF-8. Later reads of Body decode them with whatever charset the parsed headers
			// name. Only the first blank line separates head from body.
			int bodyStart=article.IndexOf("\r\n\r\n");
			if (bodyStart==-1)
			{
				headers=article.Trim();
				Body=string.Empty;
			}
			else
			{
				headers=article.Substring(0,bodyStart);
				Body=article.Substring(bodyStart+4);
			}

			// Add header data
			ParseHeaders(headers,skipHeaderCheck);
		}
		
		/// <summary>
		/// Initialize the new article
		/// </summary>
		/// <param name="reader">The source</param>
		public NewsArticle(BinaryLineReader reader): this(CoreService.Current.VirtualServerCache.MainServer,reader)
		{  
		}

		/// <summary>
		/// Initialize the new article
		/// </summary>
		/// <param name="server">The virtual server this article is for</param>
		/// <param name="reader">The source</param>
		public NewsArticle(VirtualServer server,BinaryLineReader reader): this(server,reader,false)
		{  
		}

		/// <summary>
		/// Initialize the new article
		/// </summary>
		/// <param name="server">The virtual server this article is for</param>
		/// <param name="reader">The source</param>
		/// <param name="skipHeaderCheck">Whether to skip the header check or not</param>
		public NewsArticle(VirtualServer server,BinaryLineReader reader,bool skipHeaderCheck)
		{
			Initialize(server);
			ReadArticle(reader,skipHeaderCheck);
		}

		/// <summary>
		/// Initialize the new article
		/// </summary>
		/// <param name="data">The source</param>
		public NewsArticle(byte[] data): this(CoreService.Current.VirtualServerCache.MainServer,data)
		{  
		}

		/// <summary>
		/// Initialize the new article
		/// </summary>
		/// <param name="server">The virtual server this article is for</param>
		/// <param name="data">The source</param>
		public NewsArticle(VirtualServer server,byte[] data): this(server,data,false)
		{  
		}

		/// <summary>
		/// Initialize the new article
		/// </summary>
		/// <param name="server">The virtual server this article is for</param>
		/// <param name="data">The source</param>
		/// <param name="skipHeaderCheck">Whether to skip the header check or not</param>
		public NewsArticle(VirtualServer server,byte[] data,bool skipHeaderCheck)
		{
			Initialize(server);

			// Parameter checks
			if (data==null)
			{
				throw new ArgumentNullException("data");
			}

			// Set up data source
			using (MemoryStream stream=new MemoryStream(data.Length+5))
            {
				// Append an article terminator so the reader stops at the end of the data
                stream.Write(data,0,data.Length);
                // The five bytes are CR LF "." CR LF, so the reader always meets a line holding
                // only "." after the data. A line that is exactly "." inside the data ends the
                // article there instead, and the rest is ignored.
                stream.Write(new byte[]{0x0d,0x0a,0x2e,0x0d,0x0a},0,5);
                stream.Seek(0,SeekOrigin.Begin);

				using (LANNEVEL.Common.IO.BinaryLineReader reader=new LANNEVEL.Common.IO.BinaryLineReader(stream))
				{
					ReadArticle(reader,skipHeaderCheck);
				}
            }
		}
		
		/// <summary>
		/// Initialize the new article
		/// </summary>
		/// <param name="clone">The article to clone</param>
		public NewsArticle(NewsArticle clone): this(clone.VirtualServer,clone.ToString(true,true))
		{
		}

		/// <summary>
		/// Common initialization for all constructors
		/// </summary>
		/// <param name="server">The virtual news server</param>
		private void Initialize(VirtualServer server)
		{
			_oSyncRoot=new object();
			// Header names are matched case-insensitively, so "subject" and "Subject" share one
			// value list.
			_oHeaders=new Dictionary<string,IList<byte[]>>(StringComparer.InvariantCultureIgnoreCase);
			_oVirtualServer=server;
		}

		/// <summary>
		/// Reads an article from the specificed reader
		/// </summary>
		/// <param name="reader">The reader</param>
		/// <param name="skipHeaderCheck">Whether to skip the header check or not</param>
		private void ReadArticle(BinaryLineReader reader,bool skipHeaderCheck)
		{
			// Check paremeters
			if (reader==null)
			{
				throw new ArgumentNullException("reader");
			}

			// Set maximum buffer value
			reader.MaxBuffer=Math.Max(reader.MaxBuffer,CommonSettings.Current.MaxArticleSize);

			// Variables
			List<byte> headers=new List<byte>();
			List<byte> body=null;
			bool hadLine=false;

			// Lines are joined with CRLF but no CRLF follows the last one. The first empty line
			// switches to the body and resets hadLine, so the body gets no leading CRLF. Example:
			// lines "A: 1", "B: 2", "", "x", "y", "." give headers "A: 1\r\nB: 2" and body
			// "x\r\ny". With no blank line the body stays null and BodyData turns it into an empty
			// array.
			do
			{
				// Read next line
				byte[] line=reader.ReadLine();

				// Check for EOF
				if (line.Length==1 && line[0]=='.')
				{
					break;
				}

				// Check for body and add
				if (line.Length==0 && body==null)
				{
					body=new List<byte>();
					hadLine=false;
				}
				else if (body==null)
				{
					if (hadLine)
					{
						headers.AddRange(new byte [] {0x0d,0x0a});
					}
					else
					{
						hadLine=true;
					}
					headers.AddRange(line);
				}
				else
				{
					if (hadLine)
					{
						body.AddRange(new byte [] {0x0d,0x0a});
					}
					else
					{
						hadLine=true;
					}
					body.AddRange(line);
				}

				// Check length
			} while (headers.Count + (body==null?0:body.Count)<=CommonSettings.Current.MaxArticleSize);

			// Check size
			if (headers.Count + (body==null?0:body.Count)>CommonSettings.Current.MaxArticleSize)
			{
				throw new ArgumentException("Article exceeds maximum length");
			}

			// Set header and body data
			byte[] headerData=headers.ToArray();
			byte[] bodyData=null;
			if (body!=null)
			{
				bodyData=body.ToArray();
			}

			// Parse headers
			ParseHeaders(headerData,skipHeaderCheck);

			// Set body data
			BodyData=bodyData;
			UpdateBodySizeInformation();
		}

		/// <summary>
		/// Parses headers from an existing article
		/// </summary>
		/// <param name="headers">The header data</param>
		/// <param name="skipHeaderCheck">Whether to skip the header check or not</param>
		private void ParseHeaders(byte[] headers,bool skipHeaderCheck)
		{
			// Add header data
			int size=headers!=null?headers.Length:0;

			// Parse header name & value - header lines may be multiline so need to check for continuation lines
			for (int index=0;index<size;index++)
			{
				// Build header + value from headers array
				int start=index;
				int valueSeparator=-1;
				int valueStart=-1;
				// A header ends at a '\n' that is the last byte or is not followed by whitespace.
				// A '\n' followed by a space or tab is a continuation, and the CRLF and leading
				// whitespace stay inside the value bytes.
				for (;index<size;index++)
				{
					byte charByte=headers[index];

					// Only the first qualifying colon splits name from value. In strict mode a
					// colon without a following space is skipped and scanning goes on. With
					// skipHeaderCheck the first colon splits and one following space is dropped,
					// so "X:1" and "X: 1" both give "1".
					if (charByte==':' && valueSeparator==-1)
					{
						if (skipHeaderCheck)
						{
							valueSeparator=index;
							valueStart=index+1;
							if (index<(size-1) && headers[index+1]==' ')
							{
								index++;
								valueStart=index+1;
							}
						}
						else
						{
							if (index<(size-1) && headers[index+1]==' ')
							{
								valueSeparator=index;
								valueStart=index+2;
								index++;
							}
						}
					}
					else if (charByte=='\n' && (index==size-1 || !Char.IsWhiteSpace((char)headers[index+1])))
					{
						break;
					}
				}

				// Check value separator
				if (valueSeparator==-1)
				{
					throw new FormatException("Header lines must be in format \"name: value\"");
				}

				// Remove trailing \r
				if (index>0 && headers[index-1]=='\r')
				{
					index--;
				}

				// Create name & value
				string name=HeaderEncoding.GetString(headers,start,valueSeparator-start);
				// index now points at the '\r' or '\n' ending the header, or at the end of the
				// data. Example: "Subject: Hi\r\nFrom: a" gives "Subject" with value "Hi", then
				// "From" with value "a". Math.Max keeps an empty value at length 0.
				int valueLength=Math.Max(0,index-valueStart);
				byte[] value=new byte[valueLength];
				Array.Copy(headers,valueStart,value,0,valueLength);

				// Add to header list
				AddHeaderValue(name,value);

				// Check for trailing \r - will be skipped by for loop index incrementor
				if (index<headers.Length && headers[index]=='\r')
				{
					index++;
				}
			}

			// Check headers
			if (!skipHeaderCheck)
			{
				CheckRequiredHeaders();
			}
		}

		/// <summary>
		/// Parses headers from an existing article
		/// </summary>
		/// <param name="headers">The header data</param>
		/// <param name="skipHeaderCheck">Whether to skip the header check or not</param>
		private void ParseHeaders(string headers,bool skipHeaderCheck)
		{
			// Get the array of headers
			string[] header=headers.Split('\n');

			// Get the name and value of each header
			for (int index=0;index<header.Length;index++)
			{
				string s=header[index];

				string delimiter=": ";
				// Strict mode needs ": " on every line. With skipHeaderCheck a bare ":" is
				// accepted and only a line with no colon at all throws. An empty header string
				// yields one empty line and so always throws.
				if (s.IndexOf(delimiter)==-1)
				{
					bool fail=false;
					if (skipHeaderCheck)
					{
						delimiter=":";
						fail=true;
					}

					if (!fail || s.IndexOf(delimiter)==-1)
					{
						throw new FormatException("Header lines must be in format \"name: value\"");
					}
				}
				string name=s.Substring(0,s.IndexOf(delimiter));
				string value=s.Substring(s.IndexOf(delimiter)+delimiter.Length);
				// Get rid of '\r' occurances in the value (where not part of '\r\n' multiline header markers)
				if (value.EndsWith("\r"))
				{
					value=value.Substring(0,value.Length-1);
				}

				// Following lines that start with whitespace are joined to this value with CRLF.
				// MakeSafeHeaderValue then trims them and re-indents them with a tab.
				while (index+1 < header.Length && Char.IsWhiteSpace(header[index+1],0))
				{
					value=value + '\r' + '\n' +
								header[index+1];

					// Get rid of '\r' occurances in the value (where not part of '\r\n' multiline header markers)
					if (value.EndsWith("\r"))
					{
						value=value.Substring(0,value.Length-1);
					}

					index++;
				}

				// Add value to the relevant array of headers
				AddHeaderValue(name,value);
			}

			// Perform header check
			if (!skipHeaderCheck)
			{
				CheckRequiredHeaders();
			}
		}

		/// <summary>
		/// Updates the body size information for the article
		/// </summary>
		private void UpdateBodySizeInformation()
		{
			// The count is the number of '\n' plus one, so an empty body counts 1 line and a body
			// ending in CRLF counts an extra line. Example: "a\r\nb" gives 2.
			_iBodyLines=Body.Split('\n').Length;
			_iBodyBytes=BodyData.Length;
		}

		/// <summary>
		/// Returns a single header value
		/// </summary>
		/// <param name="header">The header to return</param>
		/// <returns>The header's value</returns>
		public byte[] GetSingleHeader(Headers header)
		{
			return GetSingleHeader(GetHeaderName(header));
		}

		/// <summary>
		/// Returns a single header value
		/// </summary>
		/// <param name="name">The name of the header to return</param>
		/// <returns>The header's value</returns>
		public byte[] GetSingleHeader(string name)
		{
			IList<byte[]> header;
			if (!_oHeaders.TryGetValue(name,out header))
			{
				return null;
			}

			// A header present more than once counts as absent here. So duplicate From, Newsgroups
			// or Subject headers fail CheckRequiredHeaders, and a duplicated Message-ID is
			// replaced by GenerateMessageID.
			if (header.Count==1)
			{
				return header[0];
			}

			return null;
		}

		/// <summary>
		/// Returns a single header value
		/// </summary>
		/// <param name="header">The header to return</param>
		/// <returns>The header's value</returns>
		public string GetSingleHeaderString(Headers header)
		{
			return GetSingleHeaderString(GetHeaderName(header));
		}

		/// <summary>
		/// Returns a single header value
		/// </summary>
		/// <param name="header">The name of the header to return</param>
		/// <returns>The header's value</returns>
		public string GetSingleHeaderString(string header)
		{
			byte[] value=GetSingleHeader(header);
			if (value==null)
			{
				return null;
			}

			// HeaderEncoding works out its default through the Newsgroups property, which comes
			// back here. Decoding Newsgroups as UTF-8 while no encoding is cached keeps that
			// lookup from recursing. The test is an ordinal, case-sensitive comparison with
			// "Newsgroups".
			if (header=="Newsgroups" && _oHeaderEncoding==null)
			{
				return Encoding.UTF8.GetString(value);
			}
			return HeaderToString(value);
		}

		/// <summary>
		/// Converts header data to a string
		/// </summary>
		/// <param name="value">The value to convert</param>
		/// <returns>The string</returns>
		private string HeaderToString(byte[] value)
		{
			return HeaderEncoding.GetString(value);
		}

		/// <summary>
		/// Returns a multline header value
		/// </summary>
		/// <param name="header">The header to return</param>
		/// <returns>The collection of header values</returns>
		public IEnumerable<byte[]> GetMultilineHeader(Headers header)
		{
			return GetMultilineHeader(GetHeaderName(header));
		}

		/// <summary>
		/// Returns a multline header value
		/// </summary>
		/// <param name="name">The name of the header to return</param>
		/// <returns>The collection of header values</returns>
		public IEnumerable<byte[]> GetMultilineHeader(string name)
		{
			IList<byte[]> header;
			if (_oHeaders.TryGetValue(name,out header))
			{
				return header;
			}

			return null;
		}

		/// <summary>
		/// Returns a multline header value
		/// </summary>
		/// <param name="header">The header to return</param>
		/// <returns>The collection of header values</returns>
		public IEnumerable<string> GetMultilineHeaderString(Headers header)
		{
			return GetMultilineHeaderString(GetHeaderName(header));
		}

		/// <summary>
		/// Returns a multline header value
		/// </summary>
		/// <param name="name">The name of the header to return</param>
		/// <returns>The collection of header values</returns>
		public IEnumerable<string> GetMultilineHeaderString(string name)
		{
			IEnumerable<byte[]> data=GetMultilineHeader(name);
			if (data==null)
			{
				return null;
			}

			IList<string> values=new List<string>();
			foreach (byte[] datum in data)
			{
				values.Add(HeaderToString(datum));
			}
			return values;
		}

		/// <summary>
		/// Returns a more header safe value by breaking lines and preceding 
		/// subsequent lines with a tab
		/// </summary>
		/// <param name="value">The value to sanitize</param>
		/// <returns>The sanitized version</returns>
		private string MakeSafeHeaderValue(string value)
		{
			// An empty string is returned at once. Otherwise each line is trimmed, blank lines are
			// dropped, and the rest are joined with CRLF plus tab. Example: " a \n\n b" becomes
			// "a\r\n\tb". An all-whitespace value becomes empty.
			if (value==string.Empty)
			{
				return value;
			}

			StringBuilder builder=new StringBuilder();
			bool firstLine=false;
			foreach (string line in value.Split('\n'))
			{
				string trimLine=line.Trim();
				if (trimLine!=string.Empty)
				{
					if (firstLine)
					{
						builder.Append("\r\n\t");
					}
					else
					{
						firstLine=true;
					}
					builder.Append(trimLine);
				}
			}
			return builder.ToString();
		}

		/// <summary>
		/// Sets a header value (eg when storing in the database)
		/// </summary>
		/// <param name="header">The header to set</param>
		/// <param name="value">The value of the header</param>
		public void SetHeaderValue(Headers header,string value)
		{
			SetHeaderValue(GetHeaderName(header),value);
		}

		/// <summary>
		/// Sets a header value (eg when storing in the database)
		/// </summary>
		/// <param name="header">The header to set</param>
		/// <param name="value">The value of the header</param>
		public void SetHeaderValue(Headers header,byte[] value)
		{
			SetHeaderValue(GetHeaderName(header),value);
		}
		
		/// <summary>
		/// Sets a header value (eg when storing in the database)
		/// </summary>
		/// <param name="name">The name of the header to set</param>
		/// <param name="value">The value of the header</param>
		public void SetHeaderValue(string name,string value)
		{
			value=MakeSafeHeaderValue(value);
			SetHeaderValue(name,HeaderEncoding.GetBytes(value));
		}

		/// <summary>
		/// Sets a header value (eg when storing in the database)
		/// </summary>
		/// <param name="name">The name of the header to set</param>
		/// <param name="value">The value of the header</param>
		public void SetHeaderValue(string name,byte[] value)
		{
			// Replaces every existing value of this header with the single given value.
			IList<byte[]> header=new List<byte[]>();
			header.Add(value);

			_oHeaders[name]=header;

			_oClientArticle=null;
			_oBodyEncoding=null;
			_oHeaderEncoding=null;
		}

		/// <summary>
		/// Adds a header value to any previously specified headers (eg when posting)
		/// </summary>
		/// <param name="header">The header to set</param>
		/// <param name="value">The value of the header</param>
		public void AddHeaderValue(Headers header,string value)
		{
			AddHeaderValue(GetHeaderName(header),value);
		}

		/// <summary>
		/// Adds a header value to any previously specified headers (eg when posting)
		/// </summary>
		/// <param name="header">The header to set</param>
		/// <param name="value">The value of the header</param>
		public void AddHeaderValue(Headers header,byte[] value)
		{
			AddHeaderValue(GetHeaderName(header),value);
		}

		/// <summary>
		/// Adds a header value to any previously specified headers (eg when posting)
		/// </summary>
		/// <param name="name">The name of the header to set</param>
		/// <param name="value">The value of the header</param>
		public void AddHeaderValue(string name,string value)
		{
			value=MakeSafeHeaderValue(value);
			AddHeaderValue(name,HeaderEncoding.GetBytes(value));
		}

		/// <summary>
		/// Adds a header value to any previously specified headers (eg when posting)
		/// </summary>
		/// <param name="name">The name of the header to set</param>
		/// <param name="value">The value of the header</param>
		public void AddHeaderValue(string name,byte[] value)
		{
			IList<byte[]> header;
			if (!_oHeaders.TryGetValue(name,out header))
			{
				header=new List<byte[]>();
				_oHeaders[name]=header;
			}

			header.Add(value);

			_oClientArticle=null;
			_oBodyEncoding=null;
			_oHeaderEncoding=null;
		}

		/// <summary>
		/// Deletes a header value
		/// </summary>
		/// <param name="header">The header to delete</param>
		public void DeleteHeaderValue(Headers header)
		{
			DeleteHeaderValue(GetHeaderName(header));
		}

		/// <summary>
		/// Deletes a header value
		/// </summary>
		/// <param name="name">The name of the header to delete</param>
		public void DeleteHeaderValue(string name)
		{
			_oHeaders.Remove(name);

			_oClientArticle=null;
		}

		/// <summary>
		/// Checks that required headers are available after parsing an article
		/// </summary>
		/// <exception cref="FormatException">Thrown if no header exists</exception>
		public void CheckRequiredHeaders()
		{
			// Besides checking, this fills in a Message-ID and a Date when they are missing. The
			// Date uses the virtual server's time zone when there is a server.
			if (GetSingleHeader(LANNEVEL.BrariZo.Common.Headers.From)==null)
			{
				throw new FormatException("No From header specified");
			}
			if (GetSingleHeader(LANNEVEL.BrariZo.Common.Headers.Newsgroups)==null)
			{
				throw new FormatException("No Newsgroups header specified");
			}
			if (GetSingleHeader(LANNEVEL.BrariZo.Common.Headers.Subject)==null)
			{
				throw new FormatException("No Subject header specified");
			}

			// Generate message ID if one doesn't already exist
			GenerateMessageID();

			// Insert date if one doesn't already exist
			if (Date==null)
			{
				if (_oVirtualServer==null)
				{
					Date=DateTimeTZ.Now.ToString();
				}
				else
				{
					Date=DateTimeTZ.GetCurrentTime(_oVirtualServer.TimeZone).ToString();
				}
			}
		}

		/// <summary>
		/// Generates a message id for the article
		/// </summary>
		private void GenerateMessageID()
		{
			// Runs only when there is no single Message-ID. A value set earlier, or parsed, is
			// kept.
			if (GetSingleHeader(LANNEVEL.BrariZo.Common.Headers.MessageID)==null)
			{
				int a,b;
				int pid;
				int uid;
			
				// The lock serialises the Random calls, which are not thread-safe, and the
				// increment of the shared counter. The id is "<a$b$c@Path>" in lower-case hex with
				// c = pid XOR uid. Example: a=255, b=16, pid=100, uid=2 gives "<ff$10$66@Path>".
				// The counter starts at 1, so the first id uses 2.
				lock(_oIDGenerator)
				{
					a=_oIDGenerator.Next();
					b=_oIDGenerator.Next();
					pid=Process.GetCurrentProcess().Id;
					uid=++_iUid;

					MessageID=string.Format("<{0}${1}${2}@{3}>",a.ToString("x"),b.ToString("x"),
											(pid^uid).ToString("x"),CommonSettings.Current.Path);
				}
			}
		}

		/// <summary>
		/// Gets the names of all headers defined for this article
		/// </summary>
		/// <returns>The header names</returns>
		public string[] HeaderNames
		{
			get
			{
				// Returns a copy, so changing the array does not touch the headers.
				string[] names=new string[_oHeaders.Count];
				_oHeaders.Keys.CopyTo(names,0);
				return names;
			}
		}

		/// <summary>
		/// Gets the virtual server this article belongs to
		/// </summary>
		/// <returns>The virutal server</returns>
		public VirtualServer VirtualServer
		{
			get
			{
				return _oVirtualServer;
			}
		}

		/// <summary>
		/// Gets or sets the message ID of the article
		/// </summary>
		public string MessageID
		{
			get
			{
				return GetSingleHeaderString(LANNEVEL.BrariZo.Common.Headers.MessageID);
			}
			set
			{
				SetHeaderValue(LANNEVEL.BrariZo.Common.Headers.MessageID,value);
			}
		}

		/// <summary>
		/// Gets or sets the newsgroups the article is posted to
		/// </summary>
		public string Newsgroups
		{
			get
			{
				return GetSingleHeaderString(LANNEVEL.BrariZo.Common.Headers.Newsgroups);
			}
			set
			{
				SetHeaderValue(LANNEVEL.BrariZo.Common.Headers.Newsgroups,value);
			}
		}
		
		/// <summary>
		/// Gets or sets who posted the article
		/// </summary>
		public string From
		{
			get
			{
				return GetSingleHeaderString(LANNEVEL.BrariZo.Common.Headers.From);
			}
			set
			{
				SetHeaderValue(LANNEVEL.BrariZo.Common.Headers.From,value);
			}
		}
		
		/// <summary>
		/// Gets or sets the subject of the article
		/// </summary>
		public string Subject
		{
			get
			{
				return GetSingleHeaderString(LANNEVEL.BrariZo.Common.Headers.Subject);
			}
			set
			{
				SetHeaderValue(LANNEVEL.BrariZo.Common.Headers.Subject,value);
			}
		}
        
		/// <summary>
		/// Gets or sets the date header of the article
		/// </summary>
		public string Date
		{
			get
			{
				return GetSingleHeaderString(LANNEVEL.BrariZo.Common.Headers.Date);
			}
			set
			{
				SetHeaderValue(LANNEVEL.BrariZo.Common.Headers.Date,value);
			}
		}

		/// <summary>
		/// Gets or sets the body of the article
		/// </summary>
		public string Body
		{
			get
			{	
				return BodyEncoding.GetString(BodyData);
			}
			set
			{
				BodyData=BodyEncoding.GetBytes(value);
			}
		}
		
		/// <summary>
		/// Gets or sets the body of the article
		/// </summary>
		public byte[] BodyData
		{
			get
			{
				return _oBody;
			}
			set
			{
				// A null body is stored as an empty array. The caches are cleared, and the line
				// and byte counts are recomputed, replacing any values set through BodyLines or
				// BodyBytes.
				if (value==null)
				{
					value=new byte [0];
				}
				_oBody=value;
				_oHeaderEncoding=null;
				_oBodyEncoding=null;
				_oClientArticle=null;
				UpdateBodySizeInformation();
			}
		}

		/// <summary>
		/// Gets or sets the number of lines in the body
		/// </summary>
		public int BodyLines
		{
			get
			{
				return _iBodyLines;
			}
			set
			{
				_iBodyLines=value;
			}
		}
		
		/// <summary>
		/// Gets or sets the number of bytes in the body
		/// </summary>
		public int BodyBytes
		{
			get
			{
				return _iBodyBytes;
			}
			set
			{
				_iBodyBytes=value;
			}
		}

		/// <summary>
		/// Gets the character encoding to use to serialize article headers
		/// </summary>
		public Encoding HeaderEncoding
		{
			get
			{
				if (_oHeaderEncoding==null)
				{
					// The default depends on the Newsgroups header. Every header set or add and
					// every body change clears this cache, so the encoding is worked out again on
					// next use. An article with no single Newsgroups value uses UTF-8.
					_oHeaderEncoding=GetDefaultEncoding();
				}
				return _oHeaderEncoding;
			}
        }

		/// <summary>
		/// Gets the current Unicode character encoding to use to serialize article bodies
		/// </summary>
		public Encoding BodyEncoding
		{
			get
			{
				lock (_oSyncRoot)
				{
					if (_oBodyEncoding==null)
					{
						byte[] contentType=null;
						IEnumerable<byte[]> data=GetMultilineHeader("Content-Type");
						if (data!=null)
						{
							foreach (byte[] value in data)
							{
								contentType=value;
								break;
							}
						}

						string contentTypeString=null;
						if (contentType!=null)
						{
							contentTypeString=Encoding.UTF8.GetString(contentType);
						}

						if (contentTypeString!=null && contentTypeString.IndexOf("charset=")>-1)
						{
							// Takes the text after the first case-sensitive "charset=", up to the
							// next ";", and strips one quote from each end. Example: text/plain;
							// charset="iso-8859-1"; format=flowed gives iso-8859-1. Only the first
							// Content-Type value is read.
							string charset=contentTypeString.Substring(contentTypeString.IndexOf("charset=")+8);
							if (charset.IndexOf(";")>-1)
							{
								charset=charset.Substring(0,charset.IndexOf(";"));
							}

							if (charset.StartsWith("\""))
							{
								charset=charset.Substring(1);
							}
							if (charset.EndsWith("\""))
							{
								charset=charset.Substring(0,charset.Length-1);
							}

							// Encoding.GetEncoding throws ArgumentException for an unknown name.
							// Either failure falls back to the header encoding instead of failing
							// the read.
							try
							{
								_oBodyEncoding=Encoding.GetEncoding(charset); // Eg utf-8, iso-8859-1
							}
							catch (NotSupportedException)
							{
								// Unknown charset - fall back to the header encoding
								_oBodyEncoding=HeaderEncoding;
							}
							catch (ArgumentException)
							{
								// Unknown charset - fall back to the header encoding
								_oBodyEncoding=HeaderEncoding;
							}
						}
						else
						{
							// No charset specified - use the header encoding
							_oBodyEncoding=HeaderEncoding;
						}
					}

					return _oBodyEncoding;
				}
			}
		}

		/// <summary>
		/// Gets the default character encoding to use to receive this article in
		/// </summary>
		/// <returns>The character encoding</returns>
		private Encoding GetDefaultEncoding()
		{
			// Use the configured default encoding for the newsgroups, or UTF-8 if none are set
			if (this.Newsgroups!=null)
			{
				return CommonSettings.Current.GetDefaultEncoding(this.Newsgroups);
			}
			return Encoding.UTF8;
		}

		/// <summary>
		/// Saves the article
		/// </summary>
		/// <param name="connection">The connection saving this article</param>
		/// <exception cref="ArgumentException">The article has errors and cannot be saved</exception>
		public void Save(ConnectionData connection)
		{
			Save(connection,NewsArticleSaveOptions.None);
		}

		/// <summary>
		/// Saves the article
		/// </summary>
		/// <param name="connection">The connection saving this article</param>
		/// <param name="options">The save options to use</param>
		/// <exception cref="ArgumentException">The article has errors and cannot be saved</exception>
		public void Save(ConnectionData connection,NewsArticleSaveOptions options)
		{
			// Check required headers
			try
			{
				CheckRequiredHeaders();
			}
			catch (FormatException exception)
			{
				// Header problems are rethrown as ArgumentException, the only exception Save
				// documents for a bad article.
				throw new ArgumentException(exception.Message);
			}
			
			// Patch Path header
			string path=GetSingleHeaderString(LANNEVEL.BrariZo.Common.Headers.Path);
			if (path==null)
			{
				// Save puts this server's Path in front every time it runs. Example: an existing
				// "x!y" becomes "<Path>!x!y", and a missing Path becomes "<Path>!not-for-mail".
				path=string.Format("{0}!not-for-mail",CommonSettings.Current.Path);
			}
			else
			{
				path=string.Format("{0}!{1}",CommonSettings.Current.Path,path);
			}
			SetHeaderValue(LANNEVEL.BrariZo.Common.Headers.Path,path);
			
			// Build list of newsgroups
			Newsgroups newsgroups=connection.VirtualServer.Newsgroups;
			IDictionary<Newsgroup,int> dictNewsgroups=new Dictionary<Newsgroup,int>();
			IList<Newsgroup> oldArticles=new List<Newsgroup>();
			// An article from the Xref master (ChangeXref, from the news feeds) keeps the master's
			// article numbers, as an imported one keeps its own.
			if ((options & (NewsArticleSaveOptions.Import | NewsArticleSaveOptions.ChangeXref))!=0)
			{
				string xref=GetSingleHeaderString(LANNEVEL.BrariZo.Common.Headers.Xref);
				if (xref==null)
				{
					throw new ArgumentException("No Xref header defined for imported article");
				}

				// Entry 0 is the host and is skipped. Each later entry must be "group:number" with
				// the colon past position 0. Unknown groups are skipped silently, and for a
				// repeated group the first index wins. An index of 0 is reserved fresh later on.
				string[] groups=xref.Split(' ');
				for (int i=1;i<groups.Length;i++)
				{
					int colon=groups[i].IndexOf(":");
					int index;
					if (colon<=0 || !int.TryParse(groups[i].Substring(colon+1),out index))
					{
						throw new ArgumentException("Invalid Xref header defined for imported article");
					}
					string groupName=groups[i].Substring(0,colon);
					Newsgroup group=newsgroups[groupName];
					if (group!=null && !dictNewsgroups.ContainsKey(group))
					{
						if (group.Status==GroupStatus.Archived && !connection.IsInternal)
						{
							throw new ArgumentException(string.Format("The newsgroup {0} is archived - no new posts are allowed",groupName));
						}
						dictNewsgroups.Add(group,index);
					}
				}
				if (dictNewsgroups.Count==0)
				{
					throw new ArgumentException(string.Format("None of the newsgroups {0} exist",Newsgroups));
				}
			}
			else
			{
				bool generic=false;

				// Control messages are stored in the matching control group if one exists
				string control=GetSingleHeaderString(LANNEVEL.BrariZo.Common.Headers.Control);
				if (control!=null)
				{
					// Only the first word of Control picks the group. Example: "cancel <id>" tries
					// "control.cancel", then "control". These groups come from the global
					// newsgroup cache, not the virtual server. When one exists, Newsgroups is not
					// used for placement.
					string[] controlArgs=control.Split(' ');
					string controlType=controlArgs[0];
					string intermediateControlGroup="control." + controlType;
					Newsgroup controlGroup=CoreService.Current.NewsgroupCache[intermediateControlGroup];
					if (controlGroup!=null)
					{
						dictNewsgroups.Add(controlGroup,0);
						generic=true;
					}

					if (!generic)
					{
						Newsgroup finalGroup=CoreService.Current.NewsgroupCache["control"];
						if (finalGroup!=null)
						{
							dictNewsgroups.Add(finalGroup,0);
							generic=true;
						}
					}
				}

				if (!generic)
				{
					// Get newsgroups
					string[] groups=Newsgroups.Split(',');
					foreach (string groupName in groups)
					{
						Newsgroup group=newsgroups[groupName];
						if (group!=null && !dictNewsgroups.ContainsKey(group))
						{
							if (group.Status==GroupStatus.Archived && !connection.IsInternal)
							{
								throw new ArgumentException(string.Format("The newsgroup {0} is archived - no new posts are allowed",groupName));
							}
							dictNewsgroups.Add(group,0);
						}
					}
					if (dictNewsgroups.Count==0)
					{
						throw new ArgumentException(string.Format("None of the newsgroups {0} exist",Newsgroups));
					}
					if (dictNewsgroups.Count!=groups.Length && (options & NewsArticleSaveOptions.AllowMissingNewsgroups)==0)
					{
						throw new ArgumentException(string.Format("Not all of the newsgroups {0} exist",Newsgroups));
					}
				}
			}
			
			// Check date
			try
			{
				// An unparseable Date is rejected unless the Newsgroups value matches the weak
				// header wildmat.
				new DateTimeTZ(Date);
			}
			catch (FormatException exception)
			{
				// Invalid dates are tolerated in newsgroups matching the weak header wildmat
				if (!CommonSettings.Current.WeakHeaderWildmat.Match(Newsgroups))
				{
					throw new ArgumentException(exception.Message);
				}
			}

			// Get a storage token
			IStorageToken token=CoreService.Current.Storage.Save(this,(options & NewsArticleSaveOptions.Overwrite)==0);
			try
			{
				StringBuilder xref=new StringBuilder();

				// Add server hostname
				xref.Append(CommonSettings.Current.Path);

				// Remove all newsgroups previously in xref list but no longer applicable
				foreach (ArticleIndex index in new List<ArticleIndex>(token.Indexes))
				{
					// Check if still applicable
					bool found=false;
					foreach (Newsgroup group in dictNewsgroups.Keys)
					{
						if (group.Name==index.Newsgroup)
						{
							found=true;
							break;
						}
					}

					// Remove if not available
					if (!found)
					{
						token.Indexes.Remove(index);
					}
				}

				// Save or update the article in each newsgroup
				foreach (Newsgroup group in new List<Newsgroup>(dictNewsgroups.Keys))
				{
					// Assign index
					bool preassigned=true;
					// With Overwrite, a group the token already indexes keeps that index and takes
					// the update path below. preassigned is false in that case.
					if ((options & NewsArticleSaveOptions.Overwrite)!=0)
					{
						foreach (ArticleIndex index in token.Indexes)
						{
							if (index.Newsgroup==group.Name)
							{
								dictNewsgroups[group]=index.Index;
								preassigned=false;
								break;
							}
						}
					}

					if (preassigned)
					{
						int index=dictNewsgroups[group];
						// 0 means no index from Xref or the token, so a new one is reserved from
						// the group.
						if (index==0)
						{
							index=group.ReserveArticleIndex();
							dictNewsgroups[group]=index;
						}

						// Try and save the article
						using (INewsgroupStorage storage=CoreService.Current.Storage.Open(group))
						{
							try
							{
								storage.Save(this,index,token);
								oldArticles.Add(group);
								token.Indexes.Add(new ArticleIndex(group.Name,index));
							}
							catch (Exception exception)
							{
								// If another article is already using this index, report it and bail
								using (IOverviewStorage overview=storage.OpenOverview())
								{
									bool found=false;
									// An overview entry at the same index means another article
									// holds it. Import reports that entry's id; otherwise a
									// warning is logged. With no entry the original error is
									// logged. Every path throws, so Storage.Saved is never reached
									// and the token is only disposed.
									foreach (Overview entry in overview.GetOverview(index,index))
									{
										found=true;
										string existingArticle=Encoding.UTF8.GetString(entry.MessageID);

										if ((options & NewsArticleSaveOptions.Import)!=0)
										{
											throw new ArgumentException(string.Format("Unable to import article {0} - another article ({1}) is already using the same indexes",MessageID,existingArticle));
										}

										CoreService.Current.LogError(string.Format("Article {0} could not be saved in {1} - message index is already in use by {2}",MessageID,group.Name,existingArticle),EventLogEntryType.Warning,FailureTypes.DuplicateIndex,FailureCategories.SystemError);
										throw new ArgumentException(string.Format("Error indexing message in {0} - please try again",group.Name));
									}

									if (!found)
									{
										// Unexpected error - log it and fail
										CoreService.Current.LogError(string.Format("Article {0} could not be saved in {1} with index {2} - {3}",MessageID,group.Name,index,exception.Message),EventLogEntryType.Error,FailureTypes.DatabaseError,FailureCategories.SystemError);
										throw new ArgumentException(string.Format("Error indexing message in {0} - please try again",group.Name));
									}
								}
							}
						}
					}
					else
					{
						// Try and update the article
						using (INewsgroupStorage storage=CoreService.Current.Storage.Open(group))
						{
							storage.Update(this,dictNewsgroups[group],token);
						}
					}

					// Add xref
					xref.AppendFormat(" {0}:{1}",group.Name,dictNewsgroups[group]);
				}

				// Set the updated xref
				SetHeaderValue(LANNEVEL.BrariZo.Common.Headers.Xref,xref.ToString());

				// Now the article is in the index, save it
				CoreService.Current.Storage.Saved(token);
			}
			finally
			{
				// The token is disposed whether or not saving succeeded. All notifications below
				// run only after success.
				if (token!=null)
				{
					token.Dispose();
				}
			}
			
			// Call article cache
			CoreService.Current.VirtualServerCache.MainServer.Articles.ArticleSaved(this);

			// Call virtual server caches
			foreach (VirtualServer server in CoreService.Current.VirtualServerCache)
			{
				foreach (Newsgroup group in dictNewsgroups.Keys)
				{
					// Each virtual server that carries at least one of the groups is notified
					// once.
					if (server.Newsgroups[group.Name]!=null)
					{
						server.Articles.ArticleSaved(this);
						break;
					}
				}
			}
			
			// Call newsgroup notified
			foreach (Newsgroup group in dictNewsgroups.Keys)
			{
				int index=dictNewsgroups[group];
				// oldArticles holds the groups saved new in this call; the others were updated.
				if (oldArticles.Contains(group))
				{
					group.ArticleSaved(this,index);
				}
				else
				{
					group.ArticleUpdated(this,index);
				}
			}

			// Update performance counter if present
			if (_oArticlesPostedCounter!=null)
			{
				_oArticlesPostedCounter.Increment();
			}
		}

		/// <summary>
		/// Deletes an article
		/// </summary>
		public void Delete()
		{
			// Find all instances of the article in each newsgroup
			foreach (ArticleIndex index in CoreService.Current.Storage.ArticleLookup.FindArticle(MessageID))
			{
				// Try and get the newsgroup
				Newsgroup group=CoreService.Current.NewsgroupCache[index.Newsgroup];
				if (group!=null)
				{
					// Open storage	
					using (INewsgroupStorage storage=CoreService.Current.Storage.Open(group))
					{
						// Delete the article
						storage.Remove(index.Index);
					}

					// Call delete notification
					group.ArticleDeleted(this,index.Index);
				}
			}

			// Free the article in the master storage table
			CoreService.Current.Storage.Delete(MessageID);

			// Call articles deleted
			foreach (VirtualServer server in CoreService.Current.VirtualServerCache)
			{
				server.Articles.ArticleDeleted(MessageID);
			}

			// Call articles deleted on the main server
			CoreService.Current.VirtualServerCache.MainServer.Articles.ArticleDeleted(MessageID);
		}

		/// <summary>
		/// Populates the NewsArticle class from the specified newsgroup and index
		/// </summary>
		/// <param name="newsgroup">The newsgroud</param>
		/// <param name="index">The index of the article</param>
		/// <returns>The article, or null if it doesn't exist</returns>
		internal static NewsArticle Load(Newsgroup newsgroup,int index)
		{
			try
			{
				NewsArticle article;
				using (INewsgroupStorage storage=newsgroup.Storage.Open(newsgroup))
				{
					// An ArgumentException from storage becomes a null result. The read counter
					// counts each load that does not throw.
					article=storage.Load(index);
				}

				// Update performance counter if present
				if (_oArticlesReadCounter!=null)
				{
					_oArticlesReadCounter.Increment();
				}

				return article;
			}
			catch (ArgumentException)
			{
				return null;
			}
		}

		/// <summary>
		/// Populates the NewsArticle class from the specified message ID
		/// </summary>
		/// <param name="server">The virtual news server</param>
		/// <param name="id">The message ID</param>
		/// <returns>The article, or null if it doesn't exist</returns>
		internal static NewsArticle Load(VirtualServer server,string id)
		{
			// The first group visible on this server that loads the article wins. The article is
			// then tied to that server.
			foreach (ArticleIndex index in CoreService.Current.Storage.ArticleLookup.FindArticle(id))
			{
				Newsgroup group=server.Newsgroups[index.Newsgroup];

				if (group!=null)
				{
					NewsArticle article=Load(group,index.Index);
					if (article!=null)
					{
						article._oVirtualServer=server;
						return article;
					}
				}
			}

			// Not loaded, return null
			return null;
		}

		/// <summary>
		/// Gets a client representation of the news article
		/// </summary>
		public ClientNewsArticle ClientArticle
		{
			get
			{
				// The cached client view is cleared by every header or body change and rebuilt on
				// next use.
				if (_oClientArticle==null)
				{
					_oClientArticle=new ClientNewsArticle(this);
				}
				return _oClientArticle;
			}
		}
		
		/// <summary>
		/// Gets a the human-readible version of this article
		/// </summary>
		/// <returns>The human-readible version of this article</returns>
		public override string ToString()
		{
			string headers=HeaderEncoding.GetString(ToString(true,false));
			string body=BodyEncoding.GetString(ToString(false,true));

			// Unfortunately this might break binary articles - but at least 
			// ToString is supposed to be human-readible
			return headers + "\r\n\r\n" + body;
		}

		/// <summary>
		/// Converts the article to a number of bytes, optionally including the head and body
		/// </summary>
		/// <param name="head">Whether to include the header or not</param>
		/// <param name="body">Whether to include the body or not</param>
		/// <returns>An article string</returns>
		public byte[] ToString(bool head,bool body)
		{
			List<byte> output=new List<byte>();

			// Add headers if required
			if (head)
			{
				foreach (string key in new List<string>(_oHeaders.Keys))
				{
					foreach (byte[] value in GetMultilineHeader(key))
					{
						output.AddRange(HeaderEncoding.GetBytes(key));
						output.AddRange(new byte [] {(byte)':',(byte)' '});
						output.AddRange(value);
						output.AddRange(new byte [] {(byte)'\r',(byte)'\n'});
					}
				}

				// Cut off last \r\n
				if (!body && output.Count>0)
				{
					// With only the head requested, the final CRLF is removed. ToString() then
					// joins head and body with a full blank line, and the guard avoids RemoveRange
					// on an empty header set.
					output.RemoveRange(output.Count-2,2);
				}
			}

			// Add space separator if we have both
			if (head)
			{
				if (body)
				{
					// With both parts, every header line already ends in CRLF, so one more CRLF
					// gives the blank separator line that ReadArticle looks for. A header with
					// several values is written as several "name: value" lines.
					output.AddRange(new byte [] {(byte)'\r',(byte)'\n'});
				}
			}

			// Add body if required
			if (body)
			{
				output.AddRange(BodyData);
			}

			// Done
			return output.ToArray();
		}

		/// <summary>
		/// Gets the newsgroups the article is linked to
		/// </summary>
		public NewsArticleNewsgroups LinkedNewsgroups
		{
			get
			{
				lock (_oSyncRoot)
				{
					if (_oNewsgroups==null)
					{
						_oNewsgroups=new NewsArticleNewsgroups(this);
					}
					return _oNewsgroups;
				}
			}
		}

		/// <summary>
		/// A locking object
		/// </summary>
		private object _oSyncRoot;

		/// <summary>
		/// The virtual server
		/// </summary>
		private VirtualServer _oVirtualServer;

		/// <summary>
		/// The headers
		/// </summary>
		private IDictionary<string,IList<byte[]>> _oHeaders;

		/// <summary>
		/// The body 
		/// </summary>
		private byte[] _oBody;

		/// <summary>
		/// The number of body lines
		/// </summary>
		private int _iBodyLines;

		/// <summary>
		/// The number of body bytes
		/// </summary>
		private int _iBodyBytes;

		/// <summary>
		/// The encoding to use for the body
		/// </summary>
		private Encoding _oBodyEncoding;

		/// <summary>
		/// The encoding to use for the header
		/// </summary>
		private Encoding _oHeaderEncoding;

		/// <summary>
		/// A client representation of the article
		/// </summary>
		private ClientNewsArticle _oClientArticle;
		
		/// <summary>
		/// The newsgroups the article contains
		/// </summary>
		private NewsArticleNewsgroups _oNewsgroups;
	}
}
