/*
 * Base for feeds passed across remoting boundaries. Each keeps a link to its MailFeed, and Start
 * and Stop do nothing unless a subclass overrides them.
 */
using System;
using LANNEVEL.Common.Collections;

namespace LANNEVEL.BrariZo.MailGateway
{
	public abstract class Feed : MarshalByRefObject
	{
		private MailFeed _oMailFeed;

		protected Feed()
		{
		}

		internal MailFeed MailFeed
		{
			get
			{
				return _oMailFeed;
			}
			set
			{
				_oMailFeed = value;
			}
		}

		internal virtual void Start()
		{
		}

		internal virtual void Stop()
		{
		}
	}
}
