using System;
using System.Net.Sockets;

using LANNEVEL.Common;
using LANNEVEL.Common.IO;
using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.NewsFeeds
{
	/// <summary>
	/// Represents a thread that may be used to connect to an NNTP
	/// server to send or receive articles.
	/// </summary>
	/// <remarks>
	/// FeedWorker is an abstract class that defines the basic functionality
	/// required by all mechanisms that can be used to accept or distribute
	/// news articles.  Subclasses override the public <see cref="Start"/>
	/// and <see cref="Stop"/> methods, and other methods as necessary.
	/// </remarks>
	public abstract class FeedWorker
	{
		/// <summary>The owning feed object.</summary>
		protected Feed _oFeed;
		/// <summary>The connection to the remote server.</summary>
		protected TcpClient _oClient;
		/// <summary>Reader for the remote server's responses.</summary>
		protected BinaryLineReader _oReader;
		/// <summary>Writer for commands sent to the remote server.</summary>
		protected System.IO.StreamWriter _oWriter;

		/// <summary>
		/// Creates a new instance of the FeedWorker class.
		/// </summary>
		/// <param name="feed">The owning feed object.</param>
		public FeedWorker(Feed feed)
		{
			_oFeed = feed;
			_oClient = null;

			// Runs during base construction, before any subclass constructor body, so overrides
			// must not depend on subclass fields set in those constructors.
			Start();
		}

		/// <summary>
		/// Called when the worker object is created.  This method is
		/// overridden by subclasses to start their work.
		/// </summary>
		public virtual void Start()
		{
		}

		/// <summary>
		/// Called when the service is being shut down or the worker
		/// object is being explicitly stopped.  This method is
		/// overridden by subclasses to tidy up resources.
		/// </summary>
		public virtual void Stop()
		{
		}

		/// <summary>
		/// Connects to the remote server, reconnecting if the existing
		/// connection is no longer usable.
		/// </summary>
		protected void Connect()
		{
			bool firstTime = false;
			if ( _oClient == null )
			{
				_oClient = new TcpClient();
				firstTime = true;
			}
			try
			{
				// Used as a liveness probe: GetStream throws InvalidOperationException when the
				// client is not connected.
				_oClient.GetStream();
			}
			catch ( InvalidOperationException )
			{
				if ( !firstTime )
				{
					// disconnect
					_oClient.Close();
					// A closed TcpClient cannot reconnect, so a fresh one replaces it.
					_oClient = new TcpClient();
				}
				// connect or reconnect
				_oFeed.NewsFeed.ConnectToServer(_oClient, _oFeed.BytesCounter, ref _oReader, ref _oWriter);
			}
		}

		/// <summary>
		/// Closes the connection to the remote server.
		/// </summary>
		protected void Disconnect()
		{
			if ( _oClient != null )
			{
				try
				{
					// Failures while closing are ignored so that the fields below are always
					// reset.
					_oClient.Close();
				}
				catch
				{
				}
				// A null client makes the next Connect build a new connection.
				_oClient = null;
				_oReader = null;
				_oWriter = null;
			}
		}
	}
}
