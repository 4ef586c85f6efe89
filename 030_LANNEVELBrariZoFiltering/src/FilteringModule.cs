namespace LANNEVEL.BrariZo.Filtering
{
	using System;
	using LANNEVEL.BrariZo.Common;

	/// <summary>
	/// Registers the module with the server under the name Filtering.
	/// </summary>
	[BrariZoModule("Filtering", "Filters out unwanted messages", 5, 0, 3, Int32.MaxValue)]
	public class FilteringModule : IModuleServer
	{
		private FilteringSettings _oSettings;

		public FilteringModule()
		{
		}

		#region IModuleServer Members

		//---------------------------------------------------------------------

		/// <summary>
		/// Gets the configuration settings for the module
		/// </summary>
		public FilteringSettings FilteringSettings
		{
			get	{ return _oSettings; }
		}

		/// <summary>
		/// Gets the configuration settings for the module
		/// </summary>
		/// <value>The settings.</value>
		public ModuleSettings Settings
		{
			get
			{
				// If the settings don't already exist, create them
				if (_oSettings == null)
				{
					// Settings are created on first read, so FilteringSettings returns null until
					// Settings has been read or set.
					_oSettings = new FilteringSettings(true);
				}

				return _oSettings; 
			}
			set
			{
				// This will only ever be called with a settings object of type FilteringSettings
				_oSettings = (FilteringSettings) value;
			}
		}
		#endregion

		//---------------------------------------------------------------------

		//---------------------------------------------------------------------

		#region IModuleServer Members

		/// <summary>
		/// Called immediately after the server is initialised and about
		/// to start listening for incoming connections.
		/// </summary>
		/// <param name="server">The server that was started</param>
		public void ServerStarted(VirtualServer server)
		{
		}

		//---------------------------------------------------------------------

		/// <summary>
		/// Called after a connection is established and welcome response sent.
		/// </summary>
		/// <param name="connection">The connection</param>
		/// <param name="response">The response that will be returned if the connection is dropped after this method returns</param>
		public void UserConnected(ConnectionData connection, ResponseData response)
		{
		}

		//---------------------------------------------------------------------

		/// <summary>
		/// Called immediately before a command is executed
		/// </summary>
		/// <param name="connection">The connection</param>
		public void BeforeExecuteCommand(ConnectionData connection)
		{
			// Filtering only runs for commands carrying an article, when no earlier step has set a
			// response and the connection's articles are not already approved.
			if (connection.CurrentCommand.PostedArticle != null &&
				connection.CurrentResponse.ResponseCode == ResponseCode.BadCommand && !connection.ArticlesApproved)
			{
				FilterCollection	filters = this.FilteringSettings.GetFilters(connection.VirtualServer);

				ProcessFilters(connection, filters);
			}
		}

		//---------------------------------------------------------------------

		private bool ProcessFilters(ConnectionData connection, FilterCollection filters)
		{
			// Filters run in order; the first rejecting match stops the loop, but non-rejecting
			// matches before it have already run their actions.
			foreach (Filter filter in filters)
			{
				if (filter.Enabled && filter.IsMatch(connection))
				{
					if (filter.Reject)
					{
						// The response code follows the command used: POST, IHAVE and TAKETHIS
						// each have their own rejection code, and anything else gets the POST one.
						if (StringComparer.InvariantCultureIgnoreCase.Compare(connection.CurrentCommand.Command, "POST") == 0)
						{
							connection.CurrentResponse.ResponseCode = ResponseCode.PostingBlocked;
						}
						else if (StringComparer.InvariantCultureIgnoreCase.Compare(connection.CurrentCommand.Command, "IHAVE") == 0)
						{
							connection.CurrentResponse.ResponseCode = ResponseCode.TransferRejected;
						}
						else if (StringComparer.InvariantCultureIgnoreCase.Compare(connection.CurrentCommand.Command, "TAKETHIS") == 0)
						{
							connection.CurrentResponse.ResponseCode = ResponseCode.ArticleStreamFailed;
						}
						else
						{
							connection.CurrentResponse.ResponseCode = ResponseCode.PostingBlocked;
						}
						// The filter's message becomes the response line sent to the client.
						connection.CurrentResponse.ResponseLine = filter.Message;
						return true;
					}

					// A non-rejecting filter changes the article and lets later filters see those
					// changes.
					foreach (Action action in filter.Actions)
					{
						action.Execute(connection);
					}
				}
			}
			return false;
		}

		//---------------------------------------------------------------------

		/// <summary>
		/// Called immediately after a command has been executed
		/// </summary>
		/// <param name="connection">The connection</param>
		public void AfterExecuteCommand(ConnectionData connection)
		{
			if (connection.VirtualServer != null && connection.CurrentCommand.PostedArticle != null)
			{
				// Rules are only told about articles the server actually accepted, through posting
				// or either transfer command.
				if (connection.CurrentResponse.ResponseCode == ResponseCode.ArticlePosted ||
					connection.CurrentResponse.ResponseCode == ResponseCode.ArticleStreamed ||
					connection.CurrentResponse.ResponseCode == ResponseCode.ArticleTransfered)
				{
					FilterCollection	filters = this.FilteringSettings.GetFilters(connection.VirtualServer);

					foreach (Filter filter in filters)
					{
						// Every rule is notified, including those in disabled filters and those
						// whose filter did not match.
						foreach (Rule rule in filter.Rules)
						{
							rule.NotifySaved(connection);
						}
					}
				}
			}
		}

		//---------------------------------------------------------------------

		/// <summary>
		/// Called after a client has disconnected.  No response for the client is possible
		/// </summary>
		/// <param name="connection">The connection</param>
		public void UserDisconnected(ConnectionData connection)
		{
		}

		//---------------------------------------------------------------------

		/// <summary>
		/// Called straight after the server has been shut down
		/// </summary>
		/// <param name="server">The server that was shut down</param>
		public void ServerStopped(VirtualServer server)
		{
		}

		#endregion
	}
}
