/*
 * Answers NNTP-style news commands for a module host. The host calls UserConnected to build the
 * greeting and BeforeExecuteCommand before each command. BeforeExecuteCommand sends the command
 * verb to one handler, which fills the connection's CurrentResponse with a code plus a line, a
 * body, article bytes or streamed lines. Handlers share per-connection state on ConnectionData:
 * GROUP, LISTGROUP, numbered article selection and LAST/NEXT write CurrentGroup and
 * CurrentMessage, and other commands read them. Handlers that stream with SendResponseLine set
 * SentLineByLine afterwards, and only if their own response code is still in place.
 */
using System;
using System.IO;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Principal;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.Common.Net;

namespace LANNEVEL.BrariZo.CoreCommands
{
	/// <summary>
	/// Provides core commands
	/// </summary>
	[BrariZoModule("BrariZo Core", "Provides the basic features of newsgroups", 5, 0, int.MaxValue, 0, true)]
	public class CoreCommands : IModuleServer
	{
		/// <summary>
		/// File version of this assembly, read once by the static constructor and placed in both
		/// forms of the connection greeting.
		/// </summary>
		private static string	_strVersion;

		static CoreCommands()
		{
			FileVersionInfo	verInfo;
			
			// Reads the version resource of the file this assembly was loaded from; being in the
			// static constructor, this happens once per process before the class is first used.
			verInfo = FileVersionInfo.GetVersionInfo(typeof(CoreCommands).Assembly.Location);
			_strVersion = verInfo.FileVersion;
		}

		/// <summary>
		/// Ctor.
		/// </summary>
		public CoreCommands()
		{
		}


		/// <summary>
		/// Get or set the module settings.
		/// </summary>
		public ModuleSettings Settings
		{
			// The module has no settings object of its own; it exposes the process-wide
			// CommonSettings.Current.
			get																	{ return CommonSettings.Current; }
			// The cast means a ModuleSettings of any other non-null type throws
			// InvalidCastException.
			set																	{ CommonSettings.Current = (CommonSettings)value; }
		}


		/// <summary>
		/// Called when the specified server is started.
		/// </summary>
		/// <param name="server">The server.</param>
		public void ServerStarted(VirtualServer server)
		{
		}


		/// <summary>
		/// Called when the specified virtual server is stopped.
		/// </summary>
		/// <param name="server">The server.</param>
		public void ServerStopped(VirtualServer server)
		{
		}


		/// <summary>
		/// Called when the specified user connects.
		/// </summary>
		/// <param name="connection">The connection.</param>
		/// <param name="response">The response.</param>
		public void UserConnected(ConnectionData connection, ResponseData response)
		{
			// BadCommand, the code every response starts with, works as the "nothing has answered
			// yet" marker. The greeting is set only if no other module has already filled it in.
			if(response.ResponseCode == ResponseCode.BadCommand)
			{
				response.ResponseCode = ResponseCode.ServerReady;
				if(connection.VirtualServer != null)
				{
					// With a virtual server the greeting names it first, then the product and
					// version, for example "Main news server (BrariZo <version>) ready - posting
					// allowed".
					response.ResponseLine = String.Format("{0} news server (BrariZo {1}) ready - posting allowed", connection.VirtualServer.Name, _strVersion);
				}
				else
				{
					response.ResponseLine = String.Format("BrariZo news server {0} ready - posting allowed", _strVersion);
				}
			}
		}


		/// <summary>
		/// Called when the specified user disconnects.
		/// </summary>
		/// <param name="connection">The connection.</param>
		public void UserDisconnected(ConnectionData connection)
		{
		}


		/// <summary>
		/// Called before a command is executed.
		/// </summary>
		/// <param name="connection">Connection information.</param>
		public void BeforeExecuteCommand(ConnectionData connection)
		{
			// Leaves the response alone when anything other than BadCommand is already set, so
			// only a command still unanswered is dispatched.
			if(connection.CurrentResponse.ResponseCode != ResponseCode.BadCommand) return;

			this.ProcessCommand(connection);
		}
		
		
		/// <summary>
		/// Called after a command has been executed.
		/// </summary>
		/// <param name="connection">Connection information.</param>
		public void AfterExecuteCommand(ConnectionData connection)
		{
		}


		/// <summary>
		/// Processes a command.
		/// </summary>
		/// <param name="connection">Connection information.</param>	
		public void ProcessCommand(ConnectionData connection)
		{
			// The verb is upper-cased with the invariant culture, so "group", "Group" and "GROUP"
			// all reach the same handler; a verb with no case here falls to default and the
			// response is left as it was.
			switch(connection.CurrentCommand.Command.ToUpper(CultureInfo.InvariantCulture))
			{
				case "MODE":
					this.ProcessCommandMode(connection);
					break;
				
				case "SLAVE":
					this.ProcessCommandSlave(connection);
					break;
				
				case "LIST":
					this.ProcessCommandList(connection);
					break;
				
				case "GROUP":
					this.ProcessCommandGroup(connection);
					break;
				
				case "XOVER":
					this.ProcessCommandXOver(connection);
					break;
				
				case "XHDR":
					this.ProcessCommandXHdr(connection);
					break;
				
				case "ARTICLE":
					this.ProcessCommandArticle(connection);
					break;
				
				case "HEAD":
					this.ProcessCommandHead(connection);
					break;
				
				case "BODY":
					this.ProcessCommandBody(connection);
					break;
				
				case "STAT":
					this.ProcessCommandStat(connection);
					break;
				
				case "NEWGROUPS":
					this.ProcessCommandNewGroups(connection);
					break;
				
				case "NEWNEWS":
					this.ProcessCommandNewNews(connection);
					break;
				
				case "POST":
					this.ProcessCommandPost(connection);
					break;

				case "LISTGROUP":
					this.ProcessCommandListGroup(connection);
					break;

				case "DATE":
					this.ProcessCommandDate(connection);
					break;

				case "HELP":
					this.ProcessCommandHelp(connection);
					break;

				case "LAST":
					this.ProcessCommandLast(connection);
					break;

				case "NEXT":
					this.ProcessCommandNext(connection);
					break;

				case "QUIT":
					this.ProcessCommandQuit(connection);
					break;

				default:
					break;
			}
		}
		
		
		/// <summary>
		/// Processes the MODE command.
		/// </summary>
		/// <param name="connection">Connection information.</param>
		private void ProcessCommandMode(ConnectionData connection)
		{
			// Any MODE form gets ServerReady; the arguments, such as READER or STREAM, are not
			// examined.
			connection.CurrentResponse.ResponseCode = ResponseCode.ServerReady;
		}


		/// <summary>
		/// Processes the SLAVE command.
		/// </summary>
		/// <param name="connection">Connection information.</param>
		private void ProcessCommandSlave(ConnectionData connection)
		{
			connection.CurrentResponse.ResponseCode = ResponseCode.SlaveNoted;
		}


		/// <summary>
		/// Processes the LIST command.
		/// </summary>
		/// <param name="connection">Connection information.</param>
		private void ProcessCommandList(ConnectionData connection)
		{
			string		strParam;
			Wildmat		wildMat;

			// Only the first keyword is upper-cased, and with the current culture; a bare LIST
			// leaves strParam null and is served exactly like LIST ACTIVE.
			if(connection.CurrentCommand.Parameters.Count > 0) strParam = connection.CurrentCommand.Parameters[0].ToUpper();
			else strParam = null;
			if(strParam == null || strParam == "ACTIVE")
			{
				connection.CurrentResponse.ResponseCode = ResponseCode.ListFollows;
				wildMat = null;
				// A wildmat filter is applied only to the explicit "LIST ACTIVE pattern" form; a
				// bare LIST always lists every group of the virtual server.
				if(strParam == "ACTIVE" && connection.CurrentCommand.Parameters.Count > 1)
				{
					wildMat = Wildmat.Compile(connection.CurrentCommand.Parameters[1]);
				}
				foreach(Newsgroup group in connection.VirtualServer.Newsgroups)
				{
					if(wildMat == null || wildMat.Match(group.Name))
					{
						// Each line is "name last first status", with Status cast to a single
						// character; a group holding articles 1 to 42 gives "misc.test 42 1 x"
						// when Status casts to 'x'.
						connection.CurrentResponse.SendResponseLine(Encoding.UTF8.GetBytes(String.Format("{0} {1} {2} {3}", group.Name, group.LastMessageID, group.FirstMessageID, (char)group.Status)));
					}
				}
				// The streamed-lines flag is set only if the code is still ListFollows after all
				// lines were sent.
				if(connection.CurrentResponse.ResponseCode == ResponseCode.ListFollows)
				{
					connection.CurrentResponse.SentLineByLine = true;
				}
			}
			else if(strParam == "NEWSGROUPS")
			{
				connection.CurrentResponse.ResponseCode = ResponseCode.ListFollows;
				wildMat = null;
				// For NEWSGROUPS the pattern is the second parameter; with none, every group is
				// listed as "name description".
				if(connection.CurrentCommand.Parameters.Count > 1)
				{
					wildMat = Wildmat.Compile(connection.CurrentCommand.Parameters[1]);
				}
				foreach(Newsgroup group in connection.VirtualServer.Newsgroups)
				{
					if(wildMat == null || wildMat.Match(group.Name))
					{
						connection.CurrentResponse.SendResponseLine(Encoding.UTF8.GetBytes(String.Format("{0} {1}", group.Name, group.Description)));
					}
				}
				if(connection.CurrentResponse.ResponseCode == ResponseCode.ListFollows)
				{
					connection.CurrentResponse.SentLineByLine = true;
				}
			}
			else if(strParam == "OVERVIEW.FMT")
			{
				connection.CurrentResponse.ResponseCode = ResponseCode.ListFollows;
				// The field order here matches the order XOVER writes after the article number:
				// Subject, From, Date, Message-ID, References, Bytes, Lines. Any other LIST
				// keyword matches no branch and leaves the response untouched.
				connection.CurrentResponse.ResponseBody = "Subject:\r\nFrom:\r\nDate:\r\nMessage-ID:\r\nReferences:\r\nBytes:\r\nLines:";
			}
		}


		/// <summary>
		/// Processes the GROUP command.
		/// </summary>
		/// <param name="connection">Connection information.</param>
		private void ProcessCommandGroup(ConnectionData connection)
		{
			string			strName;
			Newsgroup		group;

			// GROUP needs exactly one parameter; none or two or more gives a syntax error.
			if(connection.CurrentCommand.Parameters.Count != 1)
			{
				connection.CurrentResponse.ResponseCode = ResponseCode.CommandSyntaxError;
				return;
			}
			strName = connection.CurrentCommand.Parameters[0];
			group = connection.VirtualServer.Newsgroups[strName];
			if(group != null)
			{
				connection.CurrentResponse.ResponseCode = ResponseCode.GroupSelected;
				// The reply reads "count first last name", for example "40 1 42 misc.test group
				// selected"; the name is echoed as the client typed it.
				connection.CurrentResponse.ResponseLine = String.Format("{0} {1} {2} {3} group selected", group.ArticleCount, group.FirstMessageID, group.LastMessageID, strName);
				// Only the group is changed here; CurrentMessage keeps whatever value it had.
				connection.CurrentGroup = group;
			}
			else connection.CurrentResponse.ResponseCode = ResponseCode.BadNewsgroup;
		}


		/// <summary>
		/// Processes the XOVER command.
		/// </summary>
		/// <param name="connection">Connection information.</param>
		private void ProcessCommandXOver(ConnectionData connection)
		{
			// XOVER works only inside a selected group.
			if(connection.CurrentGroup == null)
			{
				connection.CurrentResponse.ResponseCode = ResponseCode.NoGroupSelected;
				return;
			}
			// At most one range parameter is accepted.
			if(connection.CurrentCommand.Parameters.Count > 1)
			{
				connection.CurrentResponse.ResponseCode = ResponseCode.CommandSyntaxError;
				return;
			}
			try
			{
				ArticleRange	range;
				byte			nTab = (byte)9;
				string			temp1, temp2, temp3;
				int				len1, len2, len3;
				byte[]			data;
				int				offset;

				connection.CurrentResponse.ResponseCode = ResponseCode.OverviewRetrieved;
				if(connection.CurrentCommand.Parameters.Count == 1)
				{
					// The range text is parsed by ArticleRange; a FormatException from it is
					// caught below and turned into a syntax error. With no parameter the range is
					// built from the current article alone.
					range = new ArticleRange(connection.CurrentGroup, (string)connection.CurrentCommand.Parameters[0]);
				}
				else
				{
					range = new ArticleRange(connection.CurrentGroup, connection.CurrentMessage);
				}
				// Storage is opened for the range's group and disposed once streaming ends, even
				// when an exception leaves the loop.
				using(INewsgroupStorage storage = CoreService.Current.Storage.Open(range.Newsgroup))
				{
					using(IOverviewStorage overStorage = storage.OpenOverview())
					{
						// Each overview record in the range becomes one tab-separated response
						// line.
						foreach(Overview over in overStorage.GetOverview(range.StartIndex, range.EndIndex))
						{
							temp1 = over.Index.ToString();
							temp2 = over.Lines.ToString();
							temp3 = over.Bytes.ToString();
							len1 = Encoding.UTF8.GetByteCount(temp1);
							len2 = Encoding.UTF8.GetByteCount(temp2);
							len3 = Encoding.UTF8.GetByteCount(temp3);
							// The size is the UTF-8 length of the three numbers plus the five byte
							// fields plus 7 tabs between the eight fields. For index "5", lines
							// "12" and bytes "340" that is 1 + 2 + 3 + the field lengths + 7.
							data = new byte[len1 + len2 + len3 + over.Author.Length + over.Date.Length + over.MessageID.Length + (over.References == null ? 0 : over.References.Length) + over.Subject.Length + 7];
							offset = 0;
							// The numeric strings hold only ASCII digits, so their character count
							// equals their byte count.
							Encoding.UTF8.GetBytes(temp1, 0, temp1.Length, data, offset);
							offset += len1;
							data[offset] = nTab; offset++;
							over.Subject.CopyTo(data, offset); offset += over.Subject.Length;
							data[offset] = nTab; offset++;
							over.Author.CopyTo(data, offset); offset += over.Author.Length;
							data[offset] = nTab; offset++;
							over.Date.CopyTo(data, offset); offset += over.Date.Length;
							data[offset] = nTab; offset++;
							over.MessageID.CopyTo(data, offset); offset += over.MessageID.Length;
							data[offset] = nTab; offset++;
							// A record without References leaves an empty field, giving two tabs
							// in a row.
							if(over.References != null)
							{
								over.References.CopyTo(data, offset);
								offset += over.References.Length;
							}
							data[offset] = nTab; offset++;
							// Bytes comes before Lines, as the OVERVIEW.FMT list gives them.
							Encoding.UTF8.GetBytes(temp3, 0, temp3.Length, data, offset);
							offset += len3;
							data[offset] = nTab; offset++;
							// The last field has no trailing tab, which is why the buffer holds
							// exactly 7 tab bytes.
							Encoding.UTF8.GetBytes(temp2, 0, temp2.Length, data, offset);
							connection.CurrentResponse.SendResponseLine(data);
						}
					}
				}
				// The streamed-lines flag is set only if the code is still OverviewRetrieved after
				// all records were sent.
				if(connection.CurrentResponse.ResponseCode == ResponseCode.OverviewRetrieved)
				{
					connection.CurrentResponse.SentLineByLine = true;
				}
			}
			catch(FormatException)
			{
				connection.CurrentResponse.ResponseCode = ResponseCode.CommandSyntaxError;
			}
		}


		/// <summary>
		/// Processes the XHDR command.
		/// </summary>
		/// <param name="connection">Connection information.</param>
		private void ProcessCommandXHdr(ConnectionData connection)
		{
			string			strHeader;
			ArticleRange	range;
			string			id;

			// XHDR takes a header name and an optional message ID or range, so one or two
			// parameters.
			if(connection.CurrentCommand.Parameters.Count == 0 || connection.CurrentCommand.Parameters.Count > 2)
			{
				connection.CurrentResponse.ResponseCode = ResponseCode.CommandSyntaxError;
				return;
			}
			strHeader = connection.CurrentCommand.Parameters[0];
			range = null;
			id = null;
			if(connection.CurrentCommand.Parameters.Count == 2)
			{
				// A second parameter starting with "<" is taken as a message ID and skips range
				// parsing.
				if(connection.CurrentCommand.Parameters[1].StartsWith("<"))
				{
					id = connection.CurrentCommand.Parameters[1];
				}
				else
				{
					try
					{
						// The range is parsed before the group check. Text that ArticleRange
						// cannot parse, such as "abc", falls to the catch and is looked up as a
						// message ID instead.
						range = new ArticleRange(connection.CurrentGroup, (string)connection.CurrentCommand.Parameters[1]);
						if(connection.CurrentGroup == null)
						{
							connection.CurrentResponse.ResponseCode = ResponseCode.NoGroupSelected;
							return;
						}
					}
					catch(FormatException)
					{
						id = connection.CurrentCommand.Parameters[1];
					}
				}
			}
			else
			{
				// Without a second parameter the current article of the selected group is used, so
				// both must exist.
				if(connection.CurrentGroup == null)
				{
					connection.CurrentResponse.ResponseCode = ResponseCode.NoGroupSelected;
					return;
				}
				if(connection.CurrentMessage == 0)
				{
					connection.CurrentResponse.ResponseCode = ResponseCode.NoCurrentArticle;
					return;
				}
				range = new ArticleRange(connection.CurrentGroup, connection.CurrentMessage);
			}
			// The success code and the "header data follows" line are set before any lookup. A
			// message ID that finds no article still gets this code with no lines.
			connection.CurrentResponse.ResponseCode = ResponseCode.HeadRetrieved;
			connection.CurrentResponse.ResponseLine = String.Format("{0} data follows", strHeader);
			if(range == null)
			{
				// A message ID can index several group entries; only the first is used, and its
				// group comes from the service's newsgroup cache.
				ArticleIndex[]	indexes = CoreService.Current.Storage.ArticleLookup.FindArticle(id);
				if(indexes.Length > 0)
				{
					range = new ArticleRange(CoreService.Current.NewsgroupCache[indexes[0].Newsgroup], indexes[0].Index);
				}
			}
			if(range != null)
			{
				// These headers are read from overview data instead of full articles. Their
				// positions 0 to 6 match the switch cases below, and BYTES at 6 takes the default
				// case.
				string[]		validMetaData = new string[] { "MESSAGE-ID", "SUBJECT", "FROM", "DATE", "REFERENCES", "LINES", "BYTES" };
				int				metaDataIndex;
				int				i;
				NewsArticle		article;
				byte[]			data;
				string			temp;
				int				len;
				byte[]			sent;

				// The header name is compared case-insensitively, so "subject" selects position 1.
				metaDataIndex = Array.IndexOf(validMetaData, strHeader.ToUpperInvariant());
				if(metaDataIndex > -1)
				{
					using(INewsgroupStorage storage = CoreService.Current.Storage.Open(range.Newsgroup))
					{
						using(IOverviewStorage overStorage = storage.OpenOverview())
						{
							foreach(Overview over in overStorage.GetOverview(range.StartIndex, range.EndIndex))
							{
								switch(metaDataIndex)
								{
									case 0:
										data = over.MessageID;
										break;

									case 1:
										data = over.Subject;
										break;

									case 2:
										data = over.Author;
										break;

									case 3:
										data = over.Date;
										break;

									case 4:
										data = over.References;
										break;

									case 5:
										data = Encoding.UTF8.GetBytes(over.Lines.ToString());
										break;

									default:
										data = Encoding.UTF8.GetBytes(over.Bytes.ToString());
										break;
								}
								// An empty overview field, for example missing References, is sent
								// as "(none)".
								if(data == null)
								{
									data = Encoding.UTF8.GetBytes("(none)");
								}
								// Each line is "number value", for example "5 Re: hello".
								temp = over.Index.ToString() + " ";
								len = Encoding.UTF8.GetByteCount(temp);
								sent = new byte[len + data.Length];
								Encoding.UTF8.GetBytes(temp, 0, temp.Length, sent, 0);
								data.CopyTo(sent, len);
								connection.CurrentResponse.SendResponseLine(sent);
							}
						}
					}
				}
				else
				{
					// Any other header needs the full article, loaded by number; numbers with no
					// article are skipped silently.
					for(i = range.StartIndex; i <= range.EndIndex; i++)
					{
						article = range.Newsgroup.Articles[i];
						if(article != null)
						{
							// Only one value of the named header is taken from each article.
							data = article.GetSingleHeader(strHeader);
							if(data == null)
							{
								data = Encoding.UTF8.GetBytes("(none)");
							}
							temp = i.ToString() + " ";
							len = Encoding.UTF8.GetByteCount(temp);
							sent = new byte[len + data.Length];
							Encoding.UTF8.GetBytes(temp, 0, temp.Length, sent, 0);
							data.CopyTo(sent, len);
							connection.CurrentResponse.SendResponseLine(sent);
						}
					}
				}
			}
			// The streamed-lines flag is set only if the code is still HeadRetrieved after the
			// lines were sent.
			if(connection.CurrentResponse.ResponseCode == ResponseCode.HeadRetrieved)
			{
				connection.CurrentResponse.SentLineByLine = true;
			}
		}


		/// <summary>
		/// Processes the ARTICLE command.
		/// </summary>
		/// <param name="connection">Connection information.</param>
		private void ProcessCommandArticle(ConnectionData connection)
		{
			int			index;
			string		id;

			index = 0; id = "";
			// Head and body flags both true make SelectArticle build the whole article. The reply
			// reads "number id", where the number is 0 when the client named a message ID.
			if(this.SelectArticle(connection, true, true, ref index, ref id))
			{
				connection.CurrentResponse.ResponseCode = ResponseCode.ArticleRetrieved;
				connection.CurrentResponse.ResponseLine = String.Format("{0} {1} article retrieved - head and body follow", index, id);
			}
		}

		
		/// <summary>
		/// Processes the HEAD command.
		/// </summary>
		/// <param name="connection">Connection information.</param>
		private void ProcessCommandHead(ConnectionData connection)
		{
			int			index;
			string		id;

			index = 0; id = "";
			// Head only.
			if(this.SelectArticle(connection, true, false, ref index, ref id))
			{
				connection.CurrentResponse.ResponseCode = ResponseCode.HeadRetrieved;
				connection.CurrentResponse.ResponseLine = String.Format("{0} {1} article retrieved - head follows", index, id);
			}
		}

		
		/// <summary>
		/// Processes the BODY command.
		/// </summary>
		/// <param name="connection">Connection information.</param>
		private void ProcessCommandBody(ConnectionData connection)
		{
			int			index;
			string		id;

			index = 0; id = "";
			// Body only.
			if(this.SelectArticle(connection, false, true, ref index, ref id))
			{
				connection.CurrentResponse.ResponseCode = ResponseCode.BodyRetrieved;
				connection.CurrentResponse.ResponseLine = String.Format("{0} {1} article retrieved - body follows", index, id);
			}
		}


		/// <summary>
		/// Processes the STAT command.
		/// </summary>
		/// <param name="connection">Connection information.</param>
		private void ProcessCommandStat(ConnectionData connection)
		{
			int			index;
			string		id;

			index = 0; id = "";
			// Neither flag, so SelectArticle checks and records the article without building any
			// bytes.
			if(this.SelectArticle(connection, false, false, ref index, ref id))
			{
				connection.CurrentResponse.ResponseCode = ResponseCode.ArticleIDRequestText;
				connection.CurrentResponse.ResponseLine = String.Format("{0} {1} article retrieved - request text separately", index, id);
			}
		}


		/// <summary>
		/// Selects an article for the specified operation.
		/// </summary>
		/// <param name="connection">Connection information.</param>	
		/// <param name="head">Whether to retrieve the head.</param>	
		/// <param name="body">Whether to retrieve the body.</param>	
		/// <param name="index">Returns the selected article number.</param>	
		/// <param name="id">Return the message ID for the selected article.</param>	
		/// <returns>True iif an article was selected.</returns>	
		private bool SelectArticle(ConnectionData connection, bool head, bool body, ref int index, ref string id)
		{
			NewsArticle	article;

			// Accepts no parameter, an article number or a message ID; more than one parameter is
			// a syntax error.
			if(connection.CurrentCommand.Parameters.Count > 1)
			{
				connection.CurrentResponse.ResponseCode = ResponseCode.CommandSyntaxError;
				return(false);
			}
			article = null;
			try
			{
				if(connection.CurrentCommand.Parameters.Count == 0)
				{
					// With no parameter the current article is used, and 0 means none is set.
					index = connection.CurrentMessage;
					if(index == 0)
					{
						connection.CurrentResponse.ResponseCode = ResponseCode.NoCurrentArticle;
						return(false);
					}
				}
				else if(((string)connection.CurrentCommand.Parameters[0]).StartsWith("<"))
				{
					// An index of 0 routes the lookup below to the server-wide message ID table.
					index = 0;
					id = (string)connection.CurrentCommand.Parameters[0];
				}
				else
				{
					// Text that is not a number throws FormatException, and the catch then tries
					// it as a message ID. A value outside the int range throws OverflowException,
					// which this method does not catch.
					index = int.Parse((string)connection.CurrentCommand.Parameters[0]);
				}
				if(index != 0)
				{
					if(connection.CurrentGroup == null)
					{
						connection.CurrentResponse.ResponseCode = ResponseCode.NoGroupSelected;
						return(false);
					}
					// Numbered lookups are made only within the selected group.
					article = connection.CurrentGroup.Articles[index];
					if(article == null)
					{
						connection.CurrentResponse.ResponseCode = ResponseCode.NoSuchArticle;
						return(false);
					}
					id = article.MessageID;
					// An article with no Message-ID header is shown as "<0>" in the reply line.
					if(id == null) id = "<0>";
					// Only selection by number moves the current article; selection by message ID
					// leaves CurrentMessage unchanged.
					connection.CurrentMessage = index;
				}
				else
				{
					article = connection.VirtualServer.Articles[id];
					if(article == null)
					{
						connection.CurrentResponse.ResponseCode = ResponseCode.BadArticle;
						return(false);
					}
				}
			}
			catch(FormatException)
			{
				// Non-numeric text is looked up as a message ID, so "ARTICLE abc" reports
				// BadArticle, not a syntax error.
				index = 0;
				id = (string)connection.CurrentCommand.Parameters[0];
				article = connection.VirtualServer.Articles[id];
				if(article == null)
				{
					connection.CurrentResponse.ResponseCode = ResponseCode.BadArticle;
					return(false);
				}
			}
			if(head || body)
			{
				// The article is rendered with only the requested parts; STAT skips this step but
				// still records the article below.
				connection.CurrentResponse.ResponseBytes = article.ToString(head, body);
			}
			connection.CurrentResponse.RetrievedArticle = article;
			return(true);
		}

		
		/// <summary>
		/// Processes the NEWGROUPS command.
		/// </summary>
		/// <param name="connection">Connection information.</param>
		private void ProcessCommandNewGroups(ConnectionData connection)
		{
			string		datePart, timePart;
			bool		utc;
			DateTime	pubDateTime;

			// Date and time are required; a third parameter is optional and any further ones are
			// ignored.
			if(connection.CurrentCommand.Parameters.Count < 2)
			{
				connection.CurrentResponse.ResponseCode = ResponseCode.CommandSyntaxError;
				return;
			}
			datePart = connection.CurrentCommand.Parameters[0];
			timePart = connection.CurrentCommand.Parameters[1];
			utc = false;
			if(connection.CurrentCommand.Parameters.Count >= 3)
			{
				// Only a third parameter of "GMT", in any case, makes the time UTC; anything else
				// is treated as server local time.
				utc = CaseInsensitiveComparer.DefaultInvariant.Compare(connection.CurrentCommand.Parameters[2], "GMT") == 0;
			}
			try
			{
				// The date and time are joined and parsed strictly as two-digit year, month, day,
				// then hours, minutes and seconds, for example "991231 235959"; any other shape
				// throws FormatException and gives a syntax error.
				pubDateTime = DateTime.ParseExact(String.Format("{0} {1}", datePart, timePart), "yyMMdd HHmmss", CultureInfo.InvariantCulture);
				if(utc == false)
				{
					// Local input is moved to UTC by subtracting the server's offset. With an
					// offset of +2 hours, 12:00 local becomes 10:00.
					pubDateTime -= TimeZone.CurrentTimeZone.GetUtcOffset(pubDateTime);
				}
				connection.CurrentResponse.ResponseCode = ResponseCode.NewNewsgroups;
				foreach(Newsgroup group in connection.VirtualServer.Newsgroups)
				{
					// The comparison is strict, so a group created exactly at the cut-off is not
					// listed.
					if(group.Created > pubDateTime)
					{
						// Lines use the same "name last first status" format as LIST ACTIVE.
						connection.CurrentResponse.SendResponseLine(Encoding.UTF8.GetBytes(String.Format("{0} {1} {2} {3}", group.Name, group.LastMessageID, group.FirstMessageID, (char)group.Status)));
					}
				}
				if(connection.CurrentResponse.ResponseCode == ResponseCode.NewNewsgroups)
				{
					connection.CurrentResponse.SentLineByLine = true;
				}
			}
			catch(FormatException)
			{
				connection.CurrentResponse.ResponseCode = ResponseCode.CommandSyntaxError;
			}
		}


		/// <summary>
		/// Processes the NEWNEWS command.
		/// </summary>
		/// <param name="connection">Connection information.</param>
		private void ProcessCommandNewNews(ConnectionData connection)
		{
			string		wildmat, datePart, timePart;
			bool		utc;
			DateTime	subDateTime;
			Wildmat		wildMat;

			if(connection.CurrentCommand.Parameters.Count < 3)
			{
				connection.CurrentResponse.ResponseCode = ResponseCode.CommandSyntaxError;
				return;
			}
			wildmat = connection.CurrentCommand.Parameters[0];
			datePart = connection.CurrentCommand.Parameters[1];
			timePart = connection.CurrentCommand.Parameters[2];
			utc = false;
			if(connection.CurrentCommand.Parameters.Count >= 4)
			{
				utc = CaseInsensitiveComparer.DefaultInvariant.Compare(connection.CurrentCommand.Parameters[3], "GMT") == 0;
			}
			// The pattern is compiled before the try block, so its failures are not turned into a
			// syntax error here.
			wildMat = Wildmat.Compile(wildmat);
			try
			{
				subDateTime = DateTime.ParseExact(String.Format("{0} {1}", datePart, timePart), "yyMMdd HHmmss", CultureInfo.InvariantCulture);
				if(utc == false)
				{
					subDateTime -= TimeZone.CurrentTimeZone.GetUtcOffset(subDateTime);
				}
				connection.CurrentResponse.ResponseCode = ResponseCode.NewArticles;
				foreach(Newsgroup group in connection.VirtualServer.Newsgroups)
				{
					if(wildMat.Match(group.Name))
					{
						using(INewsgroupStorage groupStorage = CoreService.Current.Storage.Open(group))
						{
							using(IOverviewStorage overviewStorage = groupStorage.OpenOverview())
							{
								// Every overview record of each matching group is read, from 1 to
								// int.MaxValue.
								foreach(Overview overview in overviewStorage.GetOverview(1, int.MaxValue))
								{
									try
									{
										DateTimeTZ	dateTimeTZ;

										// The article's own Date header, not its arrival time,
										// decides inclusion. A date that cannot be parsed throws
										// FormatException, and the empty catch below skips that
										// article.
										dateTimeTZ = new DateTimeTZ(Encoding.UTF8.GetString(overview.Date));
										// Unlike NEWGROUPS, this test is inclusive, so an article
										// dated exactly at the cut-off is listed.
										if(dateTimeTZ.UtcDateTime >= subDateTime)
										{
											// Message IDs are sent as stored bytes, and nothing
											// removes duplicates across groups, so an ID listed in
											// several matching groups is sent once per group.
											connection.CurrentResponse.SendResponseLine(overview.MessageID);
										}
									}
									catch(FormatException)
									{
									}
								}
							}
						}
					}
				}
				if(connection.CurrentResponse.ResponseCode == ResponseCode.NewArticles)
				{
					connection.CurrentResponse.SentLineByLine = true;
				}
			}
			catch(FormatException)
			{
				connection.CurrentResponse.ResponseCode = ResponseCode.CommandSyntaxError;
			}
		}


		/// <summary>
		/// Processes the POST command.
		/// </summary>
		/// <param name="connection">Connection information.</param>
		private void ProcessCommandPost(ConnectionData connection)
		{
			// POST takes no parameters.
			if(connection.CurrentCommand.Parameters.Count != 0)
			{
				connection.CurrentResponse.ResponseCode = ResponseCode.CommandSyntaxError;
				return;
			}
			// Without an attached article the reply is PostArticle, inviting the client to send
			// one; with an article attached, the code below stores it.
			if(connection.CurrentCommand.PostedArticle == null)
			{
				connection.CurrentResponse.ResponseCode = ResponseCode.PostArticle;
				return;
			}
			// Unless the connection is approved, the Path header is set to the poster's host when
			// the AddPostingHost setting is on.
			if(connection.ArticlesApproved == false && CommonSettings.Current.AddPostingHost)
			{
				string		host;

				host = null;
				if(null != connection.ClientHost)
				{
					// Uses the client's resolved host name when available; otherwise falls back to
					// the text form of its address.
					host = connection.ClientHost.HostName;
				}
				if(host == null)
				{
					host = connection.ClientAddress.ToString();
				}
				connection.CurrentCommand.PostedArticle.SetHeaderValue(Headers.Path, host);
			}
			try
			{
				// ArticlePosted is set only after Save returns; any exception leaves
				// PostingFailed.
				connection.CurrentCommand.PostedArticle.Save(connection);
				connection.CurrentResponse.ResponseCode = ResponseCode.ArticlePosted;
			}
			catch(Exception exc)
			{
				connection.CurrentResponse.ResponseCode = ResponseCode.PostingFailed;
				// The exception message is sent to the client as the reply line.
				connection.CurrentResponse.ResponseLine = exc.Message;
				// The type test is exact, so only ArgumentException itself goes unlogged;
				// subclasses such as ArgumentNullException are still logged.
				if(exc.GetType() != typeof(ArgumentException))
				{
					CoreService.Current.LogUnexpectedError(exc);
				}
			}
		}


		/// <summary>
		/// Processes the LISTGROUP command.
		/// </summary>
		/// <param name="connection">Connection information.</param>
		private void ProcessCommandListGroup(ConnectionData connection)
		{
			Newsgroup	group;

			// At most one parameter, the group name.
			if(connection.CurrentCommand.Parameters.Count > 1)
			{
				connection.CurrentResponse.ResponseCode = ResponseCode.CommandSyntaxError;
				return;
			}
			if(connection.CurrentCommand.Parameters.Count == 1)
			{
				// A named group is looked up on the virtual server; without a name the selected
				// group is used.
				group = connection.VirtualServer.Newsgroups[(string)connection.CurrentCommand.Parameters[0]];
				if(group == null)
				{
					connection.CurrentResponse.ResponseCode = ResponseCode.BadNewsgroup;
				}
			}
			else
			{
				group = connection.CurrentGroup;
				if(group == null)
				{
					connection.CurrentResponse.ResponseCode = ResponseCode.NoGroupSelected;
				}
			}
			if(group != null)
			{
				// As GROUP does, this selects the group, but the reply line is fixed text and not
				// counts.
				connection.CurrentResponse.ResponseCode = ResponseCode.GroupSelected;
				connection.CurrentResponse.ResponseLine = "list of article numbers follow";
				connection.CurrentGroup = group;
				using(INewsgroupStorage groupStorage = CoreService.Current.Storage.Open(group))
				{
					using(IOverviewStorage overviewStorage = groupStorage.OpenOverview())
					{
						// Article numbers come from the overview store, so only numbers with an
						// overview record are listed.
						foreach(Overview overview in overviewStorage.GetOverview(1, int.MaxValue))
						{
							connection.CurrentResponse.SendResponseLine(Encoding.UTF8.GetBytes(overview.Index.ToString()));
						}
					}
				}
				// The streamed-lines flag is set only if the code is still GroupSelected after the
				// numbers were sent.
				if(connection.CurrentResponse.ResponseCode == ResponseCode.GroupSelected)
				{
					connection.CurrentResponse.SentLineByLine = true;
				}
			}
		}


		/// <summary>
		/// Processes the DATE command.
		/// </summary>
		/// <param name="connection">Connection information.</param>
		private void ProcessCommandDate(ConnectionData connection)
		{
			DateTime	currentTime;

			connection.CurrentResponse.ResponseCode = ResponseCode.ServerDate;
			currentTime = DateTime.UtcNow;
			// The reply is the current UTC time as 14 digits: four-digit year, then month, day,
			// hour, minute and second.
			connection.CurrentResponse.ResponseLine = currentTime.ToString("yyyyMMddHHmmss");
		}


		/// <summary>
		/// Processes the HELP command.
		/// </summary>
		/// <param name="connection">Connection information.</param>
		private void ProcessCommandHelp(ConnectionData connection)
		{
			connection.CurrentResponse.ResponseCode = ResponseCode.Help;
			// The help text is fixed. It also lists commands that have no case in ProcessCommand,
			// such as IHAVE, CHECK, TAKETHIS and AUTHINFO.
			connection.CurrentResponse.ResponseBody = "ARTICLE\tDisplay the current article or specify a different article to display\r\n" + 
				"BODY\tDisplays the body of the current article or specify a different article to display\r\n" + 
				"GROUP\tSelect a different group to read\r\n" +
				"HEAD\tDisplays the head of the current article or specify a different article to display\r\n" +
				"HELP\tDisplays this help information\r\n" +
				"IHAVE\tOffer an article to transfer to this server\r\n" +
				"LAST\tMove to the previous article in the group\r\n" +
				"LIST\tLists the available news groups\r\n" +
				"NEWGROUPS\tLists the news groups created since some date\r\n" +
				"NEWNEWS\tLists the articles posted since some date\r\n" +
				"NEXT\tMove to the next article in the group\r\n" +
				"POST\tSend a new article to this server\r\n" +
				"QUIT\tDisconnect from the server\r\n" +
				"SLAVE\tIndicate that you are another news server rather than a news reader\r\n" +
				"STAT\tChange to a different article\r\n" +
				"CHECK\tCheck if this server is carrying a particular message\r\n" +
				"MODE STREAM\tUse a stream mode of communication\r\n" +
				"TAKETHIS\tSend an article to this server\r\n" +
				"LIST ACTIVE\tLists the active news groups matching a wildcard expression\r\n" +
				"LIST NEWSGROUPS\tLists the available news groups and information about them\r\n" +
				"LIST OVERVIEW.FMT\tLists any additional fields that will be returned in the overview format\r\n" +
				"LISTGROUP\tLists the articles in a group\r\n" +
				"MODE READER\tRegister the client as a news reader\r\n" +
				"XHDR\tRetrieve specific header information\r\n" +
				"XOVER\tRetrieve overview information for a range of articles\r\n" +
				"AUTHINFO USER\tSend a user name to use for authentication\r\n" +
				"AUTHINFO PASS\tSend a password to use for authentication\r\n" +
				"AUTHINFO GENERIC\tSend authentication information\r\n" +
				"DATE\tRetrieve the date on this server";
		}


		/// <summary>
		/// Processes the LAST command.
		/// </summary>
		/// <param name="connection">Connection information.</param>
		private void ProcessCommandLast(ConnectionData connection)
		{
			// LAST is NEXT walking toward lower numbers.
			this.ProcessCommandLastNext(connection, false);
		}


		/// <summary>
		/// Processes the NEXT command.
		/// </summary>
		/// <param name="connection">Connection information.</param>
		private void ProcessCommandNext(ConnectionData connection)
		{
			this.ProcessCommandLastNext(connection, true);
		}


		/// <summary>
		/// Processes the LAST and NEXT commands.
		/// </summary>
		/// <param name="connection">Connection information.</param>
		/// <param name="next">Whether to get the next article.</param>
		private void ProcessCommandLastNext(ConnectionData connection, bool next)
		{
			int			targetMessage;

			// Both a selected group and a current article are required before stepping.
			if(connection.CurrentGroup == null)
			{
				connection.CurrentResponse.ResponseCode = ResponseCode.NoGroupSelected;
				return;
			}
			else if(connection.CurrentMessage == 0)
			{
				connection.CurrentResponse.ResponseCode = ResponseCode.NoCurrentArticle;
				return;
			}
			// The walk stops at the group's last number going forward or its first number going
			// back.
			if(next) targetMessage = connection.CurrentGroup.LastMessageID;
			else targetMessage = connection.CurrentGroup.FirstMessageID;
			// If the current article already sits at or past the bound (after expiry), the loop body
			// never runs and the "no next" or "no previous" code is sent.
			for(int index = connection.CurrentMessage; next ? index < targetMessage : index > targetMessage; )
			{
				NewsArticle		article;

				// The index moves before the lookup, so the current article is never returned and
				// missing numbers are skipped. From 5, with 6 missing and 7 present, NEXT lands on
				// 7.
				if(next) index++; else index--;
				article = connection.CurrentGroup.Articles[index];
				if(article != null)
				{
					connection.CurrentResponse.ResponseCode = ResponseCode.ArticleIDRequestText;
					connection.CurrentResponse.ResponseLine = String.Format("{0} {1} article retrieved - request text separately", index, article.MessageID);
					connection.CurrentMessage = index;
					break;
				}
			}
			// Dispatch happens only while the code is BadCommand, so the code equals
			// ArticleIDRequestText here only if the loop found an article.
			if(connection.CurrentResponse.ResponseCode != ResponseCode.ArticleIDRequestText)
			{
				if(next)
				{
					connection.CurrentResponse.ResponseCode = ResponseCode.NoNextArticle;
				}
				else
				{
					connection.CurrentResponse.ResponseCode = ResponseCode.NoPreviousArticle;
				}
			}
		}


		/// <summary>
		/// Processes the QUIT command.
		/// </summary>
		/// <param name="connection">Connection information.</param>
		private void ProcessCommandQuit(ConnectionData connection)
		{
			// Only the Closing code is set here; nothing in this method closes the connection.
			connection.CurrentResponse.ResponseCode = ResponseCode.Closing;
		}


		/// <summary>
		/// Cleans up overview data.
		/// </summary>
		/// <param name="value">Overview data to clean.</param>
		/// <returns>Cleaned overview data.</returns>
		private byte[] CleanOverviewData(byte[] value)
		{
			// Tabs become spaces, CR and LF bytes are dropped, and trailing whitespace is trimmed,
			// so "Hi\tthere \r\n" becomes "Hi there".
			ArrayList	list;

			list = new ArrayList();
			for(int i = 0; i < value.Length; i++)
			{
				byte	c;

				c = value[i];
				if(c == (byte)9)
				{
					list.Add((byte)32);
				}
				else if(c != (byte)13 && c != (byte)10)
				{
					list.Add(c);
				}
			}
			while(list.Count > 0)
			{
				// Each byte is tested as the char of the same value, so any trailing byte that
				// char.IsWhiteSpace accepts, such as space or 0xA0, is removed.
				if(char.IsWhiteSpace((char)(byte)list[list.Count - 1]))
				{
					list.RemoveAt(list.Count - 1);
				}
				else break;
			}
			// An empty or all-whitespace input gives an empty array, never null.
			return((byte[])list.ToArray(typeof(byte)));
		}
	}
}
