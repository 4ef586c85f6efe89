using System;
using System.Data;
using System.IO;
using System.Text;
using System.Collections;
using System.Threading;

using LANNEVEL.Common.Cryptography;
using LANNEVEL.Common;
using LANNEVEL.Common.Collections;
using LANNEVEL.Common.Threading;
using LANNEVEL.BrariZo.Common;


namespace LANNEVEL.BrariZo.NewsFeeds
{
    /// <summary>
    /// Allows newsgroups in one server to be shared with peers
    /// </summary>
    [BrariZoModule("News feeds", "Allows this server to share news articles with others", 5, 0, 10, 01)]
    public class NewsFeedsModule : IModuleServer
    {
        /// <summary>The result code used for an article that has just been processed but which should be seen as posted and not have all forwarding applied</summary>
        private const int FORWARDED_TEMP_RESULT = 635;

        /// <summary>The settings for this module</summary>
        private NewsFeedsSettings _oNewsFeedsSettings;
        /// <summary>Connections that are to overwrite existing articles</summary>
        private ArrayList _oOverwriteConnections;
        /// <summary>Event handles on items being pulled of feeds</summary>
        private Hashtable _oPendingCompletion;
        /// <summary>The number of servers that are currently running</summary>
        private static long _lRunningServers;

        /// <summary>
        /// Default constructor
        /// </summary>
        public NewsFeedsModule() : base()
        {
            // Both collections are wrapped as synchronized because connections on different
            // threads add and remove entries at the same time.
            _oOverwriteConnections= ArrayList.Synchronized(new ArrayList());
            _oPendingCompletion= Hashtable.Synchronized(new Hashtable());
        }

        /// <summary>
        /// Gets the current settings for the module
        /// </summary>
        /// <value>A ModuleSettings object containing the various settings</value>
        private NewsFeedsSettings NewsFeedsSettings
        {
            get { return(NewsFeedsSettings)Settings; }
        }

        /// <summary>
        /// Gets the current settings for the module
        /// </summary>
        public ModuleSettings Settings
        {
            get
            {
                if (_oNewsFeedsSettings== null)
                    _oNewsFeedsSettings= new NewsFeedsSettings();
                return _oNewsFeedsSettings;
            }
            set { _oNewsFeedsSettings= (NewsFeedsSettings)value; }
        }

        /// <summary>
        /// A new virtual server has started
        /// </summary>
        /// <param name="server">The virtual server that has started</param>
        public void ServerStarted(VirtualServer server)
        {
            // The counter is shared by every virtual server, so the feeds start only when the
            // first server starts, however many servers there are.
            if (Interlocked.Increment(ref _lRunningServers) == 1)
                NewsFeedsSettings.StartFeeds();
        }

        /// <summary>
        /// A virtual server has stopped
        /// </summary>
        /// <param name="server">The virtual server that has stopped</param>
        public void ServerStopped(VirtualServer server)
        {
            // The feeds stop only when the last running server stops, which mirrors the start in
            // ServerStarted.
            if (Interlocked.Decrement(ref _lRunningServers) == 0)
                NewsFeedsSettings.StopFeeds();
        }

        /// <summary>
        /// Gets whether there are any running feeds
        /// </summary>
        internal static bool FeedsRunning
        {
            get { return _lRunningServers > 0; }
        }

        /// <summary>
        /// A command is about to be executed on a connection
        /// </summary>
        /// <param name="connection">The connection about to execute a command</param>
        public void BeforeExecuteCommand(ConnectionData connection)
        {
            // Only commands the core did not recognise get special handling here

            if (connection.CurrentResponse.ResponseCode == ResponseCode.BadCommand)
            {
                #region Check if the article is waiting for completion

                // Step 1: look at the headers to see if the article is incomplete and has been forwarded from a peer

                if (connection.CurrentCommand.PostedArticle != null)
                {
                    // A body starting with "\x0001\r\n" marks a placeholder article, and
                    // placeholders are never numbered or handed to push feeds here.
                    if (!connection.CurrentCommand.PostedArticle.Body.StartsWith("\x0001\r\n"))
                    {
                        if (connection.CurrentCommand.PostedArticle != null)
                        {
                            bool waiting= false;

                            // Look at each feed and look for an article that is waiting for completion

                            foreach (NewsFeed feed in NewsFeedsSettings.Feeds)
                            {
                                if (feed.PushFeed != null)
                                {
                                    // A pull feed's own connection is skipped so an article
                                    // fetched from a peer is not offered straight back to that
                                    // feed.
                                    if (feed.PullFeed == null || (! feed.PullFeed.OwnsConnection(connection)))
                                    {
                                        waiting= feed.PushFeed.NumberArticle(connection.CurrentCommand.PostedArticle);

                                        // If any feed returns true, stop looking, this article is waiting for the feed to complete it

                                        if (waiting)
                                            break;
                                    }
                                }
                            }

                            // If an article is waiting for completion, mark the response as forwarded

                            if (waiting)
                            {
                                switch (connection.CurrentCommand.Command.ToUpper(System.Globalization.CultureInfo.InvariantCulture))
                                {
                                    case "POST":
                                        connection.CurrentResponse.ResponseCode= ResponseCode.ArticlePostedOk;
                                        break;
                                    case "IHAVE":
                                        connection.CurrentResponse.ResponseCode= ResponseCode.ArticleTransferredOk;
                                        break;
                                    case "TAKETHIS":
                                        connection.CurrentResponse.ResponseCode= ResponseCode.TakeThisOk;
                                        break;
                                }

                                // The temporary code overwrites the success code set just above.
                                // AfterExecuteCommand then turns it back into the real success
                                // code without forwarding the article again.
                                connection.CurrentResponse.ResponseCode= (ResponseCode)FORWARDED_TEMP_RESULT;
                                return;
                            }
                        }
                    }
                }
                #endregion

                // Only unrecognised commands get this far, so IHAVE, CHECK and TAKETHIS are
                // handled here and not by the core.
                switch (connection.CurrentCommand.Command.ToUpper(System.Globalization.CultureInfo.InvariantCulture))
                {
                    // Step 2: If a command we're interested in, process it ourselves
                    case "IHAVE":
                        ProcessCommandIHave(connection);
                        break;
                    case "CHECK":
                        ProcessCommandCheck(connection);
                        break;
                    case "TAKETHIS":
                        ProcessCommandTakeThis(connection);
                        break;
                }

                // Control messages are acted on for any posted article, whatever response the
                // command above produced.
                if (connection.CurrentCommand.PostedArticle != null)
                    ProcessControlMessage(connection.CurrentCommand.PostedArticle);
            }
        }

        /// <summary>
        /// A command has just been executed on a connection
        /// </summary>
        /// <param name="connection">The connection that has executed the command</param>
        public void AfterExecuteCommand(ConnectionData connection)
        {
            // If we queued the command before it could be completed, restore the success code now
            if (connection.CurrentResponse.ResponseCode == (ResponseCode)FORWARDED_TEMP_RESULT)
            {
                // The temporary code is swapped back to the success code for the command. The
                // return that follows means the article is never sent to push feeds a second time.
                switch (connection.CurrentCommand.Command.ToUpper(System.Globalization.CultureInfo.InvariantCulture))
                {
                    case "POST":
                        connection.CurrentResponse.ResponseCode= ResponseCode.ArticlePostedOk;
                        break;
                    case "IHAVE":
                        connection.CurrentResponse.ResponseCode= ResponseCode.ArticleTransferredOk;
                        break;
                    case "TAKETHIS":
                        connection.CurrentResponse.ResponseCode= ResponseCode.TakeThisOk;
                        break;
                }
                return;
            }

            // Check for a fetched article that we're currently completing
            if (connection.CurrentResponse.RetrievedArticle != null)
                CheckCompleteArticle(connection);

            // Check if an article has been posted or accepted to be fed from here
            if (connection.CurrentCommand.PostedArticle != null)
            {
                if (!connection.CurrentCommand.PostedArticle.Body.StartsWith("\x0001\r\n"))
                {
                    // Only an article that was actually accepted is forwarded. A rejected or
                    // unwanted transfer is never pushed on.
                    if ((connection.CurrentResponse.ResponseCode == ResponseCode.ArticlePostedOk
                        || connection.CurrentResponse.ResponseCode == ResponseCode.TakeThisOk
                        || connection.CurrentResponse.ResponseCode == ResponseCode.ArticleTransferredOk))
                    {
                        foreach (NewsFeed feed in NewsFeedsSettings.Feeds)
                        {
                            // The connection a pull feed owns is skipped, so the feed that
                            // supplied the article does not get it back.
                            if (feed.PullFeed == null || (! feed.PullFeed.OwnsConnection(connection)))
                            {
                                if (feed.PushFeed != null)
                                    feed.PushFeed.SendArticle(connection.CurrentCommand.PostedArticle);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A user has connected
        /// </summary>
        /// <param name="connection">The connection the user has connected on</param>
        /// <param name="response">The response that was/will be sent to the user</param>
        public void UserConnected(ConnectionData connection, ResponseData response)
        {
            // Do nothing
        }

        /// <summary>
        /// A user has disconnected
        /// </summary>
        /// <param name="connection">The connection the user was on</param>
        public void UserDisconnected(ConnectionData connection)
        {
            // Do nothing
        }

        #region Client processsing

        /// <summary>
        /// Processes the IHAVE command, which is also used by CHECK and TAKETHIS
        /// </summary>
        /// <param name="connection">The connection the command was passed on</param>
        private void ProcessCommandIHave(ConnectionData connection)
        {
            // Exactly one parameter, the message ID, is required. Any other count is a syntax
            // error.
            if (connection.CurrentCommand.Parameters.Count != 1)
            {
                connection.CurrentResponse.ResponseCode= ResponseCode.SyntaxError;
                return;
            }

            // With no article attached this is the offer stage of the command, and the else branch
            // only decides whether to ask for the article.
            if (connection.CurrentCommand.PostedArticle != null)
            {
                NewsArticle article= connection.CurrentCommand.PostedArticle;

                if (article.MessageID== null)
                {
                    connection.CurrentResponse.ResponseCode= ResponseCode.TransferFailed;
                    connection.CurrentResponse.ResponseLine= "missing Message-ID header";
                    return;
                }

                bool changeXref= false;
                if (NewsFeedsSettings.XrefMasterWildmat!= null)
                {
                    string xrefHeader= article.GetSingleHeaderString(Headers.Xref);
                    if (xrefHeader != null)
                    {
                        string[] split= xrefHeader.Split(' ');
                        // Only the first space-separated word of Xref is matched, which is the
                        // name of the server that numbered the article.
                        if (NewsFeedsSettings.XrefMasterWildmat.Match(split[0]))
                            changeXref= true;
                    }
                }

                // Connections in this list come from PullCompleteArticle. They must replace the
                // stored placeholder with the full copy.
                bool overwrite= _oOverwriteConnections.Contains(connection);

                if (! overwrite && ! article.Body.StartsWith("\x0001\r\n"))
                {
                    // Check for an existing incomplete article - if present, allow an overwrite
                    NewsArticle existing= CoreService.Current.VirtualServerCache.MainServer.Articles[article.MessageID];
                    // A full article may replace a stored placeholder. A stored complete article
                    // is never overwritten this way.
                    if (existing != null && existing.Body.StartsWith("\x0001\r\n"))
                        overwrite= true;
                }

                try
                {
                    NewsArticleSaveOptions options= NewsArticleSaveOptions.ExpandMimeHeaders;
                    if (overwrite)
                        options|= NewsArticleSaveOptions.Overwrite;
                    if (changeXref)
                        options|= NewsArticleSaveOptions.ChangeXref;
                    // A placeholder is saved with the incomplete flag, so it can later be
                    // recognised and completed.
                    if (article.Body.StartsWith("\x0001\r\n"))
                        options |= NewsArticleSaveOptions.IncompleteArticle;

                    article.Save(connection, options);
                    connection.CurrentResponse.ResponseCode= ResponseCode.ArticleTransferredOk;
                }
                catch (ConstraintException ex)
                {
                    // A constraint failure means the article is not wanted and the peer should not
                    // retry. An argument failure means the peer should send it again.
                    connection.CurrentResponse.ResponseCode= ResponseCode.ArticleNotWanted;
                    connection.CurrentResponse.ResponseLine+= " " + ex.Message;
                }
                catch (ArgumentException ex)
                {
                    connection.CurrentResponse.ResponseCode= ResponseCode.TransferFailed;
                    connection.CurrentResponse.ResponseLine+= " " + ex.Message;
                }
            }
            else
            {
                // Check for an existing article
                string messageId= connection.CurrentCommand.Parameters[0];
                NewsArticle existing= CoreService.Current.VirtualServerCache.MainServer.Articles[messageId];
                // The article is wanted again if only a placeholder is stored, so a full copy can
                // replace it.
                if (existing != null && ! existing.Body.StartsWith("\x0001\r\n"))
                    connection.CurrentResponse.ResponseCode= ResponseCode.ArticleNotWanted;
                else
                    connection.CurrentResponse.ResponseCode= ResponseCode.SendArticle;
            }
        }

        /// <summary>
        /// Processes the CHECK command
        /// </summary>
        /// <param name="connection">The connection that the command was passed on</param>
        private void ProcessCommandCheck(ConnectionData connection)
        {
            if (connection.CurrentCommand.Parameters.Count != 1)
            {
                connection.CurrentResponse.ResponseCode= ResponseCode.SyntaxError;
                return;
            }

            // Just do an IHAVE and return the answer from that
            ProcessCommandIHave(connection);
            // Every result other than "send it" becomes "don't send", including a syntax error
            // from the IHAVE handling.
            if (connection.CurrentResponse.ResponseCode == ResponseCode.SendArticle)
                connection.CurrentResponse.ResponseCode= ResponseCode.ArticleStreamWanted;
            else
                connection.CurrentResponse.ResponseCode= ResponseCode.ArticleAlreadyStreamed;
            // CHECK replies must start with the message ID so the peer can match replies that were
            // pipelined.
            connection.CurrentResponse.ResponseLine= connection.CurrentCommand.Parameters[0] + " " + connection.CurrentResponse.ResponseLine;
        }

        /// <summary>
        /// Processes the TAKETHIS command
        /// </summary>
        /// <param name="connection">The connection that the command was passed on</param>
        private void ProcessCommandTakeThis(ConnectionData connection)
        {
            if (connection.CurrentCommand.Parameters.Count != 1)
            {
                connection.CurrentResponse.ResponseCode= ResponseCode.SyntaxError;
                return;
            }

            // Just do an IHAVE and return the answer from that
            ProcessCommandIHave(connection);
            // The response line is captured before the code is changed, so the reason text from
            // IHAVE is kept in the reply.
            string response= connection.CurrentResponse.ResponseLine;
            if (connection.CurrentResponse.ResponseCode == ResponseCode.ArticleTransferredOk)
                connection.CurrentResponse.ResponseCode= ResponseCode.TakeThisOk;
            else
                connection.CurrentResponse.ResponseCode= ResponseCode.ArticleStreamFailed;
            connection.CurrentResponse.ResponseLine= connection.CurrentCommand.Parameters[0] + " " + response;
        }
        #endregion

        /// <summary>
        /// Checks if a downloaded article is incomplete, and if so tries to complete it
        /// </summary>
        /// <param name="connection"></param>
        private void CheckCompleteArticle(ConnectionData connection)
        {
            string body= connection.CurrentResponse.RetrievedArticle.Body;
            // The placeholder body is the marker line, then the feed name, then "group:index", for
            // example "misc.test:42".
            if (connection.CurrentResponse.RetrievedArticle.Body.StartsWith("\x0001\r\n"))
            {
                StringReader reader= new StringReader(body);
                reader.ReadLine();
                string feed= reader.ReadLine();
                string location= reader.ReadLine();
                if (feed == null || location == null)
                    return;
                string[] groupAndIndex= location.Split(':');
                int index;
                // A malformed location leaves the placeholder response unchanged and nothing is
                // fetched.
                if (groupAndIndex.Length < 2 || ! int.TryParse(groupAndIndex[1], out index))
                    return;
                PullCompleteArticle(connection, feed, groupAndIndex[0], index);
            }
        }

        /// <summary>
        /// Tries to pull a complete article from the specified feed
        /// </summary>
        /// <param name="connection">The connection the command was passed on</param>
        /// <param name="feed">The feed the article was sent from</param>
        /// <param name="group">The group that the article was sent to on the originator</param>
        /// <param name="index">The index within the group at which the article exists</param>
        private void PullCompleteArticle(ConnectionData connection, string feed, string group, int index)
        {
            // The original reply is saved and restored only if a full copy is obtained. Otherwise
            // the failure code set below is what is sent.
            ResponseCode oldResponse= connection.CurrentResponse.ResponseCode;
            string oldLine= connection.CurrentResponse.ResponseLine;

            // Report failure until a complete article has been found - we may not get the article!
            if (connection.CurrentCommand.Parameters.Count == 0)
                connection.CurrentResponse.ResponseCode= ResponseCode.BadArticleNumber;
            else
            {
                try
                {
                    // A numeric parameter means the article was asked for by number. Anything else
                    // means it was asked for by message ID, and the error code matches the form
                    // used.
                    int.Parse(connection.CurrentCommand.Parameters[0]);
                    connection.CurrentResponse.ResponseCode= ResponseCode.BadArticleNumber;
                }
                catch (Exception) {connection.CurrentResponse.ResponseCode= ResponseCode.BadArticle;}
            }

            // Make sure we don't send the existing bodt
            connection.CurrentResponse.ResponseBody= null;

            // Get the incomplete article and reset it so it's not returned
            NewsArticle article= connection.CurrentResponse.RetrievedArticle;
            // The placeholder is cleared from the response so it is never returned to the reader.
            connection.CurrentResponse.RetrievedArticle= null;

            // Try to get a complete copy of this article

            NewsArticle full= null;
            SingleUseEvent completer;
            bool found;
            // Only one thread fetches a given message ID. Later requests for the same ID wait on
            // that thread's event and share its result.
            lock (_oPendingCompletion.SyncRoot)
            {
                // Try and find out who's completing this message
                completer= (SingleUseEvent)_oPendingCompletion[article.MessageID];
                found= (completer != null);
                if (completer == null)
                {
                    completer= new SingleUseEvent();
                    _oPendingCompletion.Add(article.MessageID, completer);
                }
            }

            // If it's someone else, wait for them and return the result

            if (found)
            {
                // This thread blocks until the fetching thread calls Set, and the result may be
                // null.
                full= (NewsArticle)completer.Wait();
            }
            else
            {
                // First select the named feed

                NewsFeed preferred= NewsFeedsSettings.GetFeed(feed);
                NewsFeed source= preferred;
                // The named feed is asked by group and number first. The other feeds can only be
                // asked by message ID.
                if (preferred != null && preferred.Enabled && preferred.PullFeed != null)
                    full= preferred.PullFeed.PullCompleteArticle(group, index);

                // If we still didn't find the article, try the other feeds

                if (full== null)
                {
                    foreach (NewsFeed other in NewsFeedsSettings.Feeds)
                    {
                        if (other != preferred && other.Enabled && other.PullFeed != null)
                        {
                            source= other;
                            full= other.PullFeed.PullCompleteArticle(article.MessageID);
                            if (full != null)
                                break;
                        }
                    }
                }

                if (full != null)
                {
                    // Now we have a full article, accept it into this server with a TAKETHIS command

                    ConnectionData takeThis= ConnectionData.CreateInternalConnection();
                    // The internal connection is added to the overwrite list and to the pull feed.
                    // This lets the save replace the placeholder and stops the article being
                    // pushed back to its source.
                    _oOverwriteConnections.Add(takeThis);
                    source.PullFeed.AddConnection(takeThis);
                    try
                    {
                        takeThis.CurrentCommand= new CommandData(String.Format("TAKETHIS {0}", full.MessageID));
                        takeThis.CurrentCommand.PostedArticle= full;
                        // The full copy goes through normal TAKETHIS processing, so Xref handling,
                        // saving and control messages all apply to it as well.
                        CoreService.Current.ProcessCommand(takeThis);
                    }
                    finally
                    {
                        source.PullFeed.RemoveConnection(takeThis);
                        _oOverwriteConnections.Remove(takeThis);
                    }

                    // If the save fails, the copy is logged and dropped, so waiters are told it
                    // failed and the reader gets the error code.
                    if (takeThis.CurrentResponse.ResponseCode != ResponseCode.TakeThisOk)
                    {
                        ((LogFile)source.LogFiles.Current).WriteEntry(System.Diagnostics.EventLogEntryType.Warning, String.Format("Could not save complete contents of article - {0}", takeThis.CurrentResponse.ResponseLine), full);
                        full= null;
                    }
                }

                // Waiting threads are released even when the result is null, so none of them block
                // forever.
                completer.Set(full);
            }

            // The entry is removed only once Complete reports that no one is still waiting, so a
            // late waiter never finds a missing event.
            lock (_oPendingCompletion.SyncRoot)
            {
                // No-one else waiting, terminate for this message ID
                if (completer.Complete)
                    _oPendingCompletion.Remove(article.MessageID);
            }

            // If we got a complete copy, return it

            if (full != null)
            {
                connection.CurrentResponse.RetrievedArticle= full;

                bool needsHead= true;
                bool needsBody= true;

                switch (connection.CurrentCommand.Command.ToUpper(System.Globalization.CultureInfo.InvariantCulture))
                {
                    case "HEAD":
                        needsBody= false;
                        break;
                    case "BODY":
                        needsHead= false;
                        break;
                    case "STAT":
                        needsHead= needsBody= false;
                        break;
                }

                // STAT needs no article text. HEAD and BODY need only their own part.
                if (needsHead || needsBody)
                    connection.CurrentResponse.ResponseBytes= full.ToString(needsHead, needsBody);

                connection.CurrentResponse.ResponseCode= oldResponse;
                connection.CurrentResponse.ResponseLine= oldLine;
            }
        }

        /// <summary>
        /// Processes a control article, if it is one
        /// </summary>
        /// <param name="article">The article to process</param>
        private void ProcessControlMessage(NewsArticle article)
        {
            string control= article.GetSingleHeaderString(Headers.Control);
            if (control == null)
            {
                // When there is no Control header, a subject beginning "cmsg " is read as the
                // control line with that prefix removed.
                control= article.Subject;
                if (control != null && control.StartsWith("cmsg "))
                    control= control.Substring(5);
                else
                    control= null;
            }

            if (control == null)
                return;

            string[] split= control.Split(' ');
            string verb= split[0];

            bool newgroup= (verb == "newgroup");
            bool rmgroup= (verb == "rmgroup");
            bool cancel= (verb == "cancel");

            // Cancel messages are ignored here and are not logged as unknown.
            if (cancel)
                return;

            if (! newgroup && ! rmgroup)
            {
                CoreService.Current.LogError(String.Format("Article {0} contains unknown control message type '{1}'", article.MessageID, verb), System.Diagnostics.EventLogEntryType.Warning, FailureTypes.UnknownControlMessage, FailureCategories.FeedError);
                return;
            }

            // Convert to the appropriate type now, but don't validate anything at this stage

            ControlMessage message= null;

            if (newgroup)
                message= new NewGroupMessage(article, control);
            else if (rmgroup)
                message= new RmGroupMessage(article, control);

            if (message != null)
            {
                // Now locate a filter that will pass this type of control message

                foreach (ControlMessageFilter filter in NewsFeedsSettings.ControlFilters)
                {
                    // Only the first filter that accepts the message is used. Its virtual servers
                    // get the change and later filters are never checked.
                    if (filter.Validate(message))
                    {
                        // Finally execute the control message on the servers with this filter
                        foreach (VirtualServer server in filter.VirtualServers)
                            message.Execute(server);

                        // Don't process with any more filters
                        break;
                    }
                }
            }
        }
    }



    /// <summary>
    /// Used to create and compare news article control messages
    /// </summary>
    public abstract class ControlMessage
    {
        /// <summary>The article this message was built from</summary>
        private NewsArticle _oArticle;
        /// <summary>The from line, which may be used in PGP verification</summary>
        private string _strFrom;
        /// <summary>The control verb entered at the beginning of the Control: header</summary>
        private string _strControlVerb;
        /// <summary>The parameters of this message</summary>
        private string[] _strControlParameters;

        /// <summary>
        /// Executes this control message
        /// </summary>
        /// <param name="server">The virtual server to execute it on</param>
        /// <remarks>
        /// <para>This message may be executed on any number of virtual servers</para>
        /// </remarks>
        public abstract void Execute(VirtualServer server);

        /// <summary>
        /// Initializes a new ControlMessage object
        /// </summary>
        /// <param name="article">The article that the control message was extracted from</param>
        /// <param name="control">The control message within the article</param>
        public ControlMessage(NewsArticle article, string control)
        {
            _oArticle= article;
            _strFrom= article.From;

            string[] split= control.Split(' ');

            _strControlVerb= split[0];
			// The parameters are every word after the verb. A control line with only a verb gives
			// an empty array.
			_strControlParameters= new string[split.Length-1];
			Array.Copy(split, 1, _strControlParameters, 0, _strControlParameters.Length);

        }

        /// <summary>
        /// Gets the From header of the article that this control message was sent with
        /// </summary>
        /// <value>The From header of the UseNet article</value>
        public string From
        {
            get { return _strFrom; }
        }

        /// <summary>
        /// Gets the control verb of this control message
        /// </summary>
        /// <value>The verb specified as the first part of the control header</value>
        public string ControlVerb
        {
            get { return _strControlVerb; }
        }

        /// <summary>
        /// Gets the control parameters specified with this control message
        /// </summary>
        /// <value>The parameters of the control header, starting from the second element</value>
        public string[] ControlParameters
        {
            get { return _strControlParameters; }
        }

        /// <summary>
        /// Validates the PGP signature of the article
        /// </summary>
        /// <param name="publicKeyRing">A string containing the public keyring</param>
        /// <returns>True if the PGP signature is valid, false if it isn't</returns>
        /// <remarks>
        /// <para>If the article is invalid, the failure will be logged</para>
        /// </remarks>
        public bool PGPValid(string publicKeyRing)
        {
            bool results= false;

            string pgp= _oArticle.GetSingleHeaderString("X-PGP-Sig");
            if (pgp != null)
            {
                string[] split= pgp.Split(' ');
                string version= split[0];
                // At least two words are assumed, the version and the comma-separated list of
                // signed headers. The remaining words are the signature's lines, the last one its
                // "=" checksum, which the armour needs on lines of their own.
                string signedHeaders= split[1];
                pgp= String.Empty;

                for (int c= 2; c < split.Length; c++)
                    pgp+= (c > 2 ? "\r\n" : "") + split[c];

                // A clearsigned message is rebuilt from the signed headers in the order given and
                // then the body, so that the signature can be checked.
                StringBuilder builder= new StringBuilder();
                builder.Append("-----BEGIN PGP SIGNED MESSAGE-----\r\n");
                builder.Append("\r\n");
                builder.AppendFormat("X-Signed-Headers: {0}\r\n", signedHeaders);

                foreach (string splitHeader in signedHeaders.Split(','))
                {
                    // Every value of a header that repeats is written as its own line, under the
                    // header name as listed.
                    foreach (string header in _oArticle.GetMultilineHeaderString(splitHeader))
                        builder.AppendFormat("{0}: {1}\r\n", splitHeader, header);
                }

                builder.Append("\r\n");
                builder.AppendFormat("{0}\r\n", _oArticle.Body);
                builder.Append("\r\n");

                builder.Append("-----BEGIN PGP SIGNATURE-----\r\n");
                builder.AppendFormat("Version: {0}", version);
                // An empty line ends the armour headers.
                builder.Append("\r\n\r\n");
                builder.AppendFormat("{0}\r\n", pgp);
                builder.Append("-----END PGP SIGNATURE-----");

                PGP pgpVerifier= new PGP(CommonSettings.Current.PGP);
                results= pgpVerifier.VerifySignature(builder.ToString(), publicKeyRing);

                if (! results)
                    CoreService.Current.LogError(String.Format("Article {0} contains an invalid PGP signature", _oArticle.MessageID), System.Diagnostics.EventLogEntryType.Warning, FailureTypes.BadPGPSignature, FailureCategories.FeedError);
            }
            return results;
        }
    }

    /// <summary>
    /// Deals with the NEWGROUP control message
    /// </summary>
    public class NewGroupMessage : ControlMessage
    {
        /// <summary>The newsgroup being created</summary>
        private string _strNewsgroup;
        /// <summary>The status of the newsgroup</summary>
        private GroupStatus _eStatus;
        /// <summary>The description of the newsgroup found in the body of the article</summary>
        private string _strDescription;
        /// <summary>The real newsgroup, after being added</summary>
        private Newsgroup _oNewsgroup;

        /// <summary>
        /// Initializes a new NewGroupMessage object
        /// </summary>
        /// <param name="article">The article containing the control message</param>
        /// <param name="control">The control message sent within the article</param>
        /// <remarks>
        /// <para>The description of the newsgroup is read from the body of the article</para>
        /// </remarks>
        public NewGroupMessage(NewsArticle article, string control) : base(article, control)
        {
            if (ControlParameters.Length >= 1)
                _strNewsgroup= ControlParameters[0];

            // When no status is given the group is a normal one. Any status word that is not
            // recognised also gives a normal group.
            string status= "y";
            if (ControlParameters.Length >= 2)
            {
                status= ControlParameters[1];
                if (status == "moderated")
                    status= "m";
            }

            switch (status)
            {
                case "y":
                    _eStatus= GroupStatus.Active;
                    break;
                case "m":
                    _eStatus= GroupStatus.Moderated;
                    break;
                case "n":
                    _eStatus= GroupStatus.Archived;
                    break;
                default:
                    _eStatus= GroupStatus.Active;
                    break;
            }

            // Now read the body of the message for the description

            _strDescription= String.Empty;
            // The description is the text after the group name and a tab, on the line after "For
            // your newsgroups file:". It runs to the end of that line.
            string marker= "For your newsgroups file:\r\n" + _strNewsgroup + "\t";

            int markerIndex= article.Body.IndexOf(marker);
            if (markerIndex > -1)
            {
                _strDescription= article.Body.Substring(markerIndex + marker.Length);
                if (_strDescription.IndexOf("\r\n") > -1)
                    _strDescription= _strDescription.Substring(0, _strDescription.IndexOf("\r\n"));

                // Strip the moderation marker from the description
                string subject= " (Moderated)";
                if (_strDescription.EndsWith(subject))
                    _strDescription= _strDescription.Substring(0, _strDescription.Length - subject.Length);
            }
        }

        /// <summary>
        /// Executes this control message
        /// </summary>
        /// <param name="server"></param>
        public override void Execute(VirtualServer server)
        {
            // The group is added to the cache only once, and that same object is then added to
            // every virtual server the message runs on.
            if (_oNewsgroup== null)
                _oNewsgroup= CoreService.Current.NewsgroupCache.Add(_strNewsgroup, _strDescription, _eStatus);

            server.Newsgroups.Add(_oNewsgroup);
        }
    }
}
