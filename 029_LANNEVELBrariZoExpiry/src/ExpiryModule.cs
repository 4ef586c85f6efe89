using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.Expiry
{
	// no virtual server override
	
	[BrariZoModule("Expiry", "Automatically removes old articles", 5, 0, 5, 0)]
	public class ExpiryModule : IModuleServer
	{
		private ExpirySettings _oExpirySettings = null;

		private long _lRunningServers = 0;

		public ExpiryModule() {}

		public ExpirySettings ExpirySettings 
		{
			get { return (ExpirySettings) Settings; }
		}

		#region IModule Members

		public ModuleSettings Settings 
		{
			get 
			{ 
				// returns global settings if this is not a virtual server
				if (_oExpirySettings == null) 
					_oExpirySettings = new ExpirySettings(); 

				return _oExpirySettings; 
			}

			set 
			{ _oExpirySettings = (ExpirySettings) value; }			
		}
		#endregion

		public void ServerStarted(VirtualServer server) 
		{
			// Only the first server to start launches the expiry run and only the last to stop
			// ends it, so several virtual servers share one schedule.
			if (System.Threading.Interlocked.Increment(ref _lRunningServers) == 1) 
			{
				// this is the first - start the robot
				_oExpirySettings.Running(true);
			}
		}

		public void UserConnected(ConnectionData connection, ResponseData response) 
		{ 
			// nothing to do
		}

		public void BeforeExecuteCommand(ConnectionData connection) 
		{
			// Posts that carry the approved flag skip the age check entirely.
			if (connection.CurrentCommand.PostedArticle != null && 
				connection.CurrentCommand.PostedArticle.Newsgroups != null &&
				!connection.ArticlesApproved)
			{
				// work out the actual age of the article

				System.DateTime dtPosted = System.DateTime.UtcNow;

				if (connection.CurrentCommand.PostedArticle.Date != null)
				{
					// got a date header
					try
					{
						// With no Date header, the post counts as sent now and so is never
						// rejected as too old.
						dtPosted = new LANNEVEL.Common.Net.DateTimeTZ(connection.CurrentCommand.PostedArticle.Date).UtcDateTime;
					}
					catch (System.FormatException)
					{
						// date not in valid format - so skip the age check
						return;
					}
				}

				// article must pass all newsgroups
				string[] astrNewsgroups = connection.CurrentCommand.PostedArticle.Newsgroups.Split(',');

				// start off with pretty high max age
				int iMaxAge = int.MaxValue;

				// The tightest rule across all target groups wins: a post to groups limited to 10
				// and 30 days is held to 10.
				foreach(string strNewsgroup in astrNewsgroups)
				{
					// check each newsgroup...
					foreach (ExpiryRule rule in _oExpirySettings.Rules)
					{
						if (rule.AppliesTo(strNewsgroup))
						{
							if (rule.MaxAge < iMaxAge)
								iMaxAge = rule.MaxAge;
						}
					}
				}

				// int.MaxValue means no rule matched any group, so no age limit applies.
				if (iMaxAge != int.MaxValue)
				{
					System.DateTime dtMaxDate = System.DateTime.UtcNow.Subtract(System.TimeSpan.FromDays(iMaxAge));

					if (dtPosted < dtMaxDate)
					{
						// too old!

						if (System.Collections.CaseInsensitiveComparer.DefaultInvariant.Compare(connection.CurrentCommand.Command, "POST") == 0)
						{
							connection.CurrentResponse.ResponseCode = ResponseCode.PostingBlocked;
						}
						else if (System.Collections.CaseInsensitiveComparer.DefaultInvariant.Compare(connection.CurrentCommand.Command, "IHAVE") == 0)
						{
							connection.CurrentResponse.ResponseCode = ResponseCode.TransferRejected;
						}
						else if (System.Collections.CaseInsensitiveComparer.DefaultInvariant.Compare(connection.CurrentCommand.Command, "TAKETHIS") == 0)
						{
							connection.CurrentResponse.ResponseCode = ResponseCode.ArticleStreamFailed;
						}
						else
						{
							// shouldn't happen anyway!
							connection.CurrentResponse.ResponseCode = ResponseCode.PostingBlocked;
						}

						connection.CurrentResponse.ResponseLine = string.Format("Article is too old - maximum age is {0} days", iMaxAge);
					}
				}
			}
		}

		public void AfterExecuteCommand(ConnectionData connection) 
		{ 
			// nothing to do
		}

		public void UserDisconnected(ConnectionData connection) 
		{ 
			// nothing to do
		}

		public void ServerStopped(VirtualServer server) 
		{
			if (System.Threading.Interlocked.Decrement(ref _lRunningServers) == 0) 
			{
				// this is the last - stop the robot
				_oExpirySettings.Running(false);
			}
		}
	}
}
