/*
 * Speaks the POP3 line protocol over TCP. The constructor connects, reads the greeting and logs in
 * with USER and PASS, and only then creates Messages; Dispose sends QUIT and closes the reader,
 * the writer and the socket. Every reply goes through ReadResponseLine, which turns an -ERR or
 * unrecognised reply into a Pop3Exception, so a refused login throws from the constructor.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

using LANNEVEL.Common.IO;

namespace LANNEVEL.BrariZo.MailGateway
{
	public class Pop3Exception : Exception
	{
		internal Pop3Exception(string description) : base(description) {}
	}

	public class Pop3Client : IDisposable
	{
		private TcpClient    _oClient;
		private BinaryLineReader _oReader;
		private StreamWriter _oWriter;
		private Pop3MessageCollection _oMessages;

		public Pop3Client(string server, string username, string password) : this(server, 110, username, password)
		{
		}

		public Pop3Client(string server, int port, string username, string password)
		{
			_oClient = new TcpClient(server, port);
			Stream stream = _oClient.GetStream();

			_oReader = new BinaryLineReader(stream);
			_oWriter = new StreamWriter(stream);
			// POP3 lines end in CRLF, and AutoFlush sends each command at once, before its reply
			// is awaited.
			_oWriter.NewLine = "\r\n";
			_oWriter.AutoFlush = true;

			ReadResponseLine();

			WriteLine("USER {0}", username);
			ReadResponseLine();

			WriteLine("PASS {0}", password);
			ReadResponseLine();

			_oMessages = new Pop3MessageCollection(this);
		}

		public void Dispose()
		{
			WriteLine("QUIT");
			ReadResponseLine();

			_oReader.Close();
			_oWriter.Close();
			_oClient.Close();

			_oClient = null;
		}

		public Pop3MessageCollection Messages
		{
			get {return _oMessages;}
		}

		internal string ReadResponseLine()
		{
			string response = ReadLine();

			// Strips the status and one separator: "+OK 3 messages" returns "3 messages", and a
			// bare "+OK" returns an empty string.
			if (response.StartsWith("+OK"))
			{
				if (response.Length == 3)
					return string.Empty;
				else
					return response.Substring(4);
			}
			else if (response.StartsWith("-ERR"))
			{
				if (response.Length == 4)
					throw new Pop3Exception(string.Empty);
				else
					throw new Pop3Exception(response.Substring(5));
			}
			else
				throw new Pop3Exception("Unknown response line \"" + response + "\"");
		}

		internal BinaryLineReader Reader
		{
			get {return _oReader;}
		}

		internal string ReadLine()
		{
			// Lines arrive as raw bytes and are decoded as UTF-8.
			return Encoding.UTF8.GetString(_oReader.ReadLine());
		}

		internal void WriteLine(string line)
		{
			_oWriter.WriteLine(line);
		}

		internal void WriteLine(string line, params object[] arg)
		{
			_oWriter.WriteLine(line, arg);
		}
	}
}
