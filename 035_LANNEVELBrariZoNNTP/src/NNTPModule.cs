/*
 * Runs one NNTP listener for each virtual server and drives every client connection as a loop of
 * reads. ServerStarted builds a TcpServer on the endpoints from NNTPSettings and records it in two
 * tables: one maps the virtual server to its listener and the other maps the listener back, so
 * NewConnection can find the virtual server for an incoming client. Each TCP callback returns a
 * ReadData that tells the TCP layer whether to read up to CRLF, read up to the CRLF.CRLF article
 * terminator, or disconnect. DataAvailable treats a read as a command line when no command is
 * pending and as an article body when one is pending, passes the connection to
 * CoreService.ProcessCommand, and writes the reply. Multiline replies can be streamed through
 * LineSender while the core produces them, and SendResponse then adds only the closing dot.
 */
using System;
using System.IO;
using System.Text;
using System.Net.Sockets;
using System.Collections;
using System.Diagnostics;
using System.Collections.Generic;

using LANNEVEL.BrariZo.Common;
using LANNEVEL.Common.Collections;
using LANNEVEL.Common.TcpServer;

using ResponseCode = LANNEVEL.BrariZo.Common.ResponseCode;

namespace LANNEVEL.BrariZo.NNTP
{
    #region Module Entry
	[BrariZoModule("Newsreader access", "Provides access to your newsgroups through a newsreader", 5, 0, 0, 0)]
    public class NNTPModule : IModuleServer
	{
		/// --------------------------------------------------------------------
		/// <summary>
		/// The settings associated with the NNTP module.
		/// </summary>
		/// --------------------------------------------------------------------
		private NNTPSettings _oNNTPSettings;
        /// --------------------------------------------------------------------
        /// <summary>
        /// NNTP Servers running for each virtual server.
        /// </summary>
        /// --------------------------------------------------------------------
        private System.Collections.Hashtable _oRunningServers;
        /// --------------------------------------------------------------------
        /// <summary>
        /// A mapping of running servers to virtual server id.
        /// </summary>
        /// --------------------------------------------------------------------
        private System.Collections.Hashtable _oServerIDs;

        /// --------------------------------------------------------------------
        /// <summary>
        /// CRLF
        /// </summary>
        /// --------------------------------------------------------------------
        private byte[] _oLineTerminator = {(byte) '\r', (byte) '\n'};
        /// --------------------------------------------------------------------
        /// <summary>
        /// CRLF.CRLF
        /// </summary>
        /// --------------------------------------------------------------------
        private byte[] _oArticleTerminator = { (byte)'\r', (byte)'\n',
                                               (byte)'.', (byte)'\r', (byte)'\n'};

		public NNTPModule()
		{
            // Both tables are written together under the lock on _oRunningServers.SyncRoot, so
            // each listener in one has its virtual server in the other.
            _oRunningServers = new System.Collections.Hashtable();
            _oServerIDs = new System.Collections.Hashtable();
		}

		public NNTPSettings NNTPSettings
		{
            // Goes through Settings, so the first read here also creates the NNTPSettings lazily.
            get { return (NNTPSettings) this.Settings; }
		}

		public ModuleSettings Settings
		{
			get
			{
                // Created on first read and linked back to this module so the endpoint settings it
                // hands out can reach the module.
                if (_oNNTPSettings == null)
                {
                    _oNNTPSettings = new NNTPSettings();
                    _oNNTPSettings.Module = this;
                }

				return _oNNTPSettings;
			}
			set
			{
                // A value that is not an NNTPSettings throws InvalidCastException, and the Module
                // back-reference is reset on every assignment.
                _oNNTPSettings = (NNTPSettings) value;
                _oNNTPSettings.Module = this;
			}
		}
		#endregion

		#region IModule Members

        #region Server Management
        public void ServerStarted(VirtualServer server)
        {
            lock (_oRunningServers.SyncRoot)
            {
                // A repeated start notice for a server that already has a listener is ignored, so
                // its endpoints are never bound twice.
                if (_oRunningServers.ContainsKey(server))
                    return;

                // Null when the settings hold no entry for this server; then no listener is
                // created or recorded.
                EndPoints   oEndPoints = this.NNTPSettings.GetEndPoints(server);

                if (oEndPoints != null)
                {
                    TcpServer   oTcpServer = new TcpServer();

                    oTcpServer.NewConnection = new NewConnection(NewConnection);
                    oTcpServer.DataAvailable = new DataAvailable(DataAvailable);
                    oTcpServer.ConnectionClosed = new ConnectionClosed(ConnectionClosed);

                    // Every configured endpoint is bound on the same listener before Start, so one
                    // set of callbacks serves them all.
                    foreach (EndPoint oEndPoint in oEndPoints)
                    {
                        oTcpServer.BindTo(oEndPoint);
                    }

                    oTcpServer.ReceiveTimeout = TimeSpan.FromMinutes(3);
                    oTcpServer.SendTimeout = TimeSpan.FromMinutes(1);
                    oTcpServer.NoDelay = true;
                    oTcpServer.MaxBuffer = CommonSettings.Current.MaxArticleSize;

                    // The certificate comes from the common settings for this particular virtual
                    // server.
                    CertificateSetting  oCertSettings = CommonSettings.Current.GetCertificateSettings(server);
                    oTcpServer.Certificate = oCertSettings.Certificate;

                    try
                    {
                        oTcpServer.Start();
                    }
                    catch (SocketException oException)
                    {
                        // A bind failure is only logged, and the listener is still recorded below,
                        // so ServerStopped can find it and stop it.
                        CoreService.Current.LogError(String.Format("Unable to listen for NNTP connections to virtual server {0} - {1}", 
                                                                   server.Name, oException.Message),
                                                      EventLogEntryType.Error, FailureTypes.BindError, FailureCategories.ServerAdmin);
                    }

                    // Hashtable.Add throws on a duplicate key; the ContainsKey check under the
                    // same lock keeps this server from being added twice.
                    _oRunningServers.Add(server, oTcpServer);
                    _oServerIDs.Add(oTcpServer, server);
                }
            }
        }

        public void AfterExecuteCommand(ConnectionData connection)
        {
            // Do nothing.
        }
        
        public void UserConnected(ConnectionData connection, ResponseData response)
        {
            // Do nothing.
        }

        public void BeforeExecuteCommand(ConnectionData connection)
        {
            // Do nothing.
        }

		public void UserDisconnected(ConnectionData connection)
		{
            // Do nothing.
		}

        public void ServerStopped(VirtualServer server)
        {
            lock (_oRunningServers.SyncRoot)
            {
                // The Hashtable indexer yields null for a missing key, so stopping a server that
                // never got a listener does nothing.
                TcpServer   oTcpServer = (TcpServer) _oRunningServers[server];

                if (oTcpServer != null)
                {
                    oTcpServer.Stop();

                    _oRunningServers.Remove(server);
                    _oServerIDs.Remove(oTcpServer);
                }
            }
        }

        private void SendResponse(TcpConnection writer, ConnectionData connection)
        {
            SendResponse(writer, connection.CurrentResponse);
        }

        private void SendResponse(TcpConnection writer, ResponseData response)
        {
            try
            {
                // When LineSender has already streamed the status line and a nonzero body, only
                // the closing dot line is left to send.
                if (response.SentLineByLine && response.ResponseLength != 0)
                {
                    // Terminating line.
                    writer.Write(new byte[] {(byte) '.', (byte) '\r', (byte) '\n'});
                }
                else
                {
                    // Response line.
                    string oLine = String.Format("{0} {1}\r\n", (int) response.ResponseCode, response.ResponseLine);
                    // The status line is the numeric code, a space and the text; for example, code
                    // 200 with text "ready" becomes "200 ready\r\n".
                    writer.Write(Encoding.UTF8.GetBytes(oLine));

                    if (response.ResponseBytes != null ||
                        response.SentLineByLine)
                    {
                        // Body.
                        if (response.ResponseLength == 0)
                        {
                            // Terminating line.
                            writer.Write(new byte[] {(byte) '.', (byte) '\r', (byte) '\n'});

                        }
                        else if (!response.SentLineByLine)
                        {
                            // The stored body is followed by CRLF and then the dot line, which
                            // ends its last line and the whole reply together.
                            writer.Write(response.ResponseBytes);
                            writer.Write(new byte[] {(byte) '\r', (byte) '\n', (byte) '.', (byte) '\r', (byte) '\n'});
                        }
                    }
                }
            }
            catch (IOException)
            {
                
            }
        }
        #endregion

        #region Data Handling
        //
        //  Handle data.
        //
        private ReadData NewConnection(TcpConnection client)
        {
            // The default of a disconnect with no further reads applies whenever the greeting
            // fails or the service refuses the client.
            ReadData    oReturn;
            oReturn.State = null;
            oReturn.Type = ReadType.Disconnect;
            oReturn.Terminator = _oLineTerminator;
            oReturn.ByteCount = 0;

            try
            {
                // The accepting listener is looked up in _oServerIDs to find the virtual server
                // this client belongs to.
                ConnectionData  oConnection = new ConnectionData(client, 
                                                                 (VirtualServer) _oServerIDs[client.Server]);
            
                try
                {
                    ResponseData    oResponse = CoreService.Current.ConnectUser(oConnection);
                    SendResponse(client, oResponse);

                    // A ServerNotReady greeting keeps the default Disconnect, so no command is
                    // ever read from this client.
                    if (oResponse.ResponseCode == ResponseCode.ServerNotReady)
                    {
                        // Server has closed connection.
                    }
                    else
                    {
                        // Any other greeting starts the command loop: the next read hands one
                        // CRLF-terminated line to DataAvailable.
                        oReturn.Type = ReadType.Terminator;
                    }
                }
                catch (IOException)
                {
                    // Problem sending response.
                }
            }
            catch (Exception oException)
            {
                // Thread aborts are let through without logging, since they come from shutdown
                // rather than from a client.
                if (!(oException is System.Threading.ThreadAbortException))
                {
                    CoreService.Current.LogUnexpectedError(oException);
                }
            }

            return oReturn;
        }

        private ReadData DataAvailable(TcpConnection connection, byte[] data, Object state)
        {
            ReadData        oReturn;
            oReturn.State = null;
            // Unless a case below changes it, the next read is another command line ended by CRLF.
            oReturn.Type = ReadType.Terminator;
            oReturn.Terminator = _oLineTerminator;
            oReturn.ByteCount = 0;

            ConnectionData  oConnection = (ConnectionData) connection.State;

            if (oConnection.CurrentCommand == null)
            {
                // One trailing CRLF is stripped; a line that is only CRLF becomes empty and is
                // skipped below.
                string  oCommandLine = Encoding.UTF8.GetString(data);
                if (oCommandLine.EndsWith("\r\n"))
                {
                    oCommandLine = oCommandLine.Substring(0, oCommandLine.Length - 2);
                }

                // No reply is sent, and the connection just waits for the next line.
                if (oCommandLine == String.Empty)
                {
                    // We aren't interested in empty lines.
                    return oReturn;
                }

                oConnection.CurrentCommand = new CommandData(oCommandLine);

                // TAKETHIS sends its article right after the command line with no reply in
                // between, so the command stays pending and is only processed once the article
                // arrives on the next read.
                if (oConnection.CurrentCommand.Command.ToUpper() == "TAKETHIS")
                {
                    // An article is getting sent on the next call to Read.
                    oReturn.Terminator = _oArticleTerminator;
                    return oReturn;
                }
            }
            else
            {
                // We already have a command. Save the incoming information.
                try
                {
                    CommandData oCommand = oConnection.CurrentCommand;
                    // On a successful parse, control falls through to ProcessCommand with
                    // PostedArticle set on the pending command.
                    oCommand.PostedArticle = new NewsArticle(oConnection.VirtualServer, data);
                    // Force a set to resolve POST priority bug.
                    oConnection.CurrentCommand = null;
                    oConnection.CurrentCommand = oCommand;
                }
                catch (Exception oException)
                {
                    // The reply code depends on which command carried the article; for any other
                    // command the existing code is kept and only the text changes.
                    if (oConnection.CurrentCommand.Command.ToUpper() == "POST")
                    {
                        oConnection.CurrentResponse.ResponseCode = ResponseCode.PostingFailed;
                    }
                    else if (oConnection.CurrentCommand.Command.ToUpper() == "IHAVE")
                    {
                        oConnection.CurrentResponse.ResponseCode = ResponseCode.ArticleNotWanted;
                    }
                    else if (oConnection.CurrentCommand.Command.ToUpper() == "TAKETHIS")
                    {
                        oConnection.CurrentResponse.ResponseCode = ResponseCode.ArticleNotWanted;
                    }

                    oConnection.CurrentResponse.ResponseLine = "Error parsing message - " + oException.Message;

                    // After the error reply the pending command is cleared, so the next read is
                    // treated as a new command line.
                    SendResponse(connection, oConnection);
                    oConnection.CurrentCommand = null;
                    return oReturn;
                }
            }

            // The filter is added before processing, so a command that produces a multiline reply
            // writes each line as it is made; SendResponse below then adds only the terminator.
            oConnection.CurrentResponse.AddMultilineResponseFilter(new LineSender(connection, oConnection));

            CoreService.Current.ProcessCommand(oConnection);

            SendResponse(connection, oConnection);

            // The reply code decides what the next read is and whether the command stays pending.
            switch (oConnection.CurrentResponse.ResponseCode)
            {
                // The command is kept so that the next read, ended by CRLF.CRLF, is attached to it
                // as the article.
                case ResponseCode.SendArticle:
                case ResponseCode.PostArticle:
                    // POST or IHAVE.
                    oReturn.Terminator = _oArticleTerminator;
                    break;
                
                // After QUIT, the read type switches to Disconnect, unlike the Terminator reads
                // used for commands.
                case ResponseCode.Closing:
                    // QUIT.
                    oReturn.Type = ReadType.Disconnect;
                    break;
                
                // Every other reply finishes the command, so the next read is parsed as a new
                // command.
                default:
                    oConnection.CurrentCommand = null;
                    break;
            }

            return oReturn;
        }

        private void ConnectionClosed(TcpConnection connection)
        {
            // The core is told the user left, whatever state the connection was in.
            ConnectionData  oConnection = (ConnectionData) connection.State;
            CoreService.Current.DisconnectUser(oConnection);
        }
        #endregion
        #endregion

        #region Line Sender
        /// <summary>
        /// Writes each line of a multiline reply straight to the client as the core produces it,
        /// putting the status line ahead of the first line.
        /// </summary>
        private class LineSender : IMultilineResponseFilter
        {
            private TcpConnection   _oWriter;
            private ConnectionData  _oConnection;

            public LineSender(TcpConnection writer, ConnectionData connection)
            {
                _oWriter = writer;
                _oConnection = connection;
            }

            public byte[] FilterLine(byte[] line)
            {
                try
                {
                    // A zero ResponseLength marks the first line, so the status line is written
                    // once, just before it.
                    if (_oConnection.CurrentResponse.ResponseLength == 0)
                    {
                        string oLine = String.Format("{0} {1}\r\n", (int) _oConnection.CurrentResponse.ResponseCode, 
                                                                    _oConnection.CurrentResponse.ResponseLine);
                        _oWriter.Write(System.Text.Encoding.UTF8.GetBytes(oLine));
                    }

                    _oWriter.Write(line);
                    _oWriter.Write(new byte[] {(byte) '\r', (byte) '\n'});
                }
                catch (IOException)
                {
                }

                // The line is returned unchanged, so the reply still receives it as produced.
                return line;
            }
        }
        #endregion
    }
}
