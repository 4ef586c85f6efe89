using System;
using System.Diagnostics;
using System.Collections;
using System.Xml.Serialization;

namespace LANNEVEL.BrariZo.NewsFeeds
{
	/// <summary>
	/// A Feed is responsible for connecting to other servers and transferring News
	///	articles. This is the base class for feeds, allowing polymorphic access to
	/// base properties.
	/// </summary>
	public abstract class Feed : System.MarshalByRefObject, IDisposable, ICloneable
	{
		/// <summary>The NewsFeed this feed is part of</summary>
		protected NewsFeed _oFeed;
        /// <summary>The number of instances of this feed to use</summary>
        protected int _iWorkerCount;
		/// <summary>The workers that this feed has dispatched</summary>
		protected ArrayList _oWorkers;
		/// <summary>The performance counter for bytes transferred</summary>
		protected PerformanceCounter _oBytesCounter;
		/// <summary>The performance counter for articles transferred</summary>
		protected PerformanceCounter _oArticlesCounter;

        /// <summary>
        /// Creates a worker object for the feed to use
        /// </summary>
        /// <param name="index">The index of the worker - the first worker is zero</param>
        /// <returns>The worker</returns>
        protected abstract FeedWorker CreateWorker(int index);

		/// <summary>
		/// Creates a new Feed based on this one
		/// </summary>
		/// <returns>A new Feed with a default state, but identical configuration options</returns>
		/// <remarks>
		/// <para>A new NewsFeed should be assigned to the Feed before starting it.</para>
		/// </remarks>
		public abstract object Clone();

		/// <summary>
		/// Creates a new Feed object for a Feed pair
		/// </summary>
		/// <param name="feed">The NewsFeed the feed is part of</param>
		public Feed(NewsFeed feed) : this()
		{
			_oFeed= feed;
		}

		/// <summary>
		/// Initializes a new Feed object
		/// </summary>
		public Feed()
		{
            // Each feed starts three workers unless WorkerCount is changed before Start.
            _iWorkerCount= 3;
            _oWorkers= new ArrayList();
		}

		/// <summary>
		/// Disposed of the Feed object
		/// </summary>
		public virtual void Dispose()
		{
			DisposeCounters();
            // The counters are disposed before the workers are told to stop, and Stop does not
            // wait for them. Workers still running may therefore find the counters null.
            Stop();
		}

        /// <summary>
        /// Disposes the performance counters
        /// </summary>
        protected virtual void DisposeCounters()
        {
            if (_oBytesCounter != null)
            {
                _oBytesCounter.Dispose();
                _oBytesCounter= null;
            }
            if (_oArticlesCounter != null)
            {
                _oArticlesCounter.Dispose();
                _oArticlesCounter= null;
            }
        }

        /// <summary>
        /// Gets and sets the NewsFeed that this Feed is a part of
        /// </summary>
        /// <value>The NewsFeed this Feed is part of</value>
        /// <remarks>
        /// <para>Setting the news feed also disposes the performance counters</para>
        /// </remarks>
        [XmlIgnore]
        public virtual NewsFeed NewsFeed
        {
            get { return _oFeed; }
            set
            {
                _oFeed= value;
                // The counters belong to the old NewsFeed, so they are dropped when it changes.
                DisposeCounters();
            }
        }

        /// <summary>
        /// Gets and sets the number of workers that the feed will start on Start()
        /// </summary>
        /// <value>A 32 bit integer containing the number of workers required</value>
        public int WorkerCount
        {
            get { return _iWorkerCount; }
            set { _iWorkerCount= value; }
        }

        /// <summary>
        /// Gets the number of bytes transferred by the Feed
        /// </summary>
        /// <value>The PerformanceCounter for bytes</value>
        internal PerformanceCounter BytesCounter
        {
            get { return _oBytesCounter; }
        }

        /// <summary>
        /// Gets the total number of articles transferred by the Feed
        /// </summary>
        /// <value>The PerformanceCounter for articles</value>
        internal PerformanceCounter ArticlesCounter
        {
            get { return _oArticlesCounter; }
        }

        /// <summary>
        /// Creates the workers and starts them working
        /// </summary>
        public virtual void Start()
        {
            // Each worker gets its index, starting at zero. Calling Start again without Stop adds
            // more workers alongside the ones already running.
            for (int c= 0; c < WorkerCount; c++)
                _oWorkers.Add(CreateWorker(c));
        }

        /// <summary>
        /// Signals to the workers to exit as soon as possible
        /// </summary>
        /// <remarks>
        /// <para>This does not wait for the workers to terminate</para>
        /// </remarks>
        public virtual void Stop()
        {
            if (_oWorkers != null)
            {
                foreach (FeedWorker worker in _oWorkers)
                    worker.Stop();
                // The list is cleared straight after signalling, so workers that are still exiting
                // are no longer tracked.
                _oWorkers.Clear();
            }
        }
	}
}
