using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.NewsFeeds
{
	/// <summary>
	/// Provides management of rmgroup control messages in Usenet.
	/// </summary>
	public class RmGroupMessage : ControlMessage
	{
		private Newsgroup _oNewsgroup;

		/// <summary>
		/// Initialises the instance for the specified rmgroup article and
		/// looks up the newsgroup it names.
		/// </summary>
		/// <param name="article"></param>
		/// <param name="control"></param>
		public RmGroupMessage(NewsArticle article, string control) : base(article, control)
		{
			// The newsgroup is resolved when the message is built. An unknown name, or no
			// parameters, leaves it null and Execute does nothing.
			if ( ControlParameters.Length > 0 )
			{
				string name = ControlParameters[0];
				_oNewsgroup = CoreService.Current.NewsgroupCache[name];
			}
		}

		/// <summary>
		/// Removes the named newsgroup from the specified virtual server.
		/// </summary>
		/// <param name="server">The virtual server in which to process the commands.</param>
		public override void Execute(VirtualServer server)
		{
			// "Newsmasters who wish to obey the letter of the law should
			// therefore include the rmgroup of a newsgroup in a master list
			// even if they do not actually intend to remove that group for
			// local users in the near future.  However, the real basis for
			// the decision to act on a rmgroup or not should be based on
			// local conditions and local readers. "
			if ( _oNewsgroup != null )
			{
				server.Newsgroups.Remove(_oNewsgroup);
			}
		}
	}
}
