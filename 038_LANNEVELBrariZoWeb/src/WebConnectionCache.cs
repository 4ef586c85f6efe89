/*
 * Holds each web user's server connection under a random non-negative integer key, the value the
 * browser keeps in a cookie. CreateConnection connects through CoreService first and only then
 * stores the connection, under a writer lock. GetConnection reads under a reader lock, while
 * CloseConnection and a scheduled cleanup both disconnect and remove entries under the writer
 * lock. Idle time comes from the keys themselves: every successful equality match refreshes a
 * key's last-access time, so dictionary lookups count as use. Being MarshalByRefObject with no
 * lease, one instance can be reached from another application domain.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.Web
{
	/// <summary>
	/// Caches connections for web users
	/// </summary>
	public class WebConnectionCache : MarshalByRefObject
	{
		/// <summary>
		/// Wraps a connection key with the time it was last matched. Equality and hashing look at
		/// the integer alone.
		/// </summary>
		private class Key
		{
			private int _iValue;
			private DateTime _dtLastAccess;

			public Key(int value)
			{
				_iValue = value;
				_dtLastAccess = DateTime.Now;
			}

			public void Refresh()
			{
				_dtLastAccess = DateTime.Now;
			}

			#region Equality tests

			/// <summary>
			/// Hashing only the value sends a freshly built Key(n) to the same bucket as the stored
			/// Key(n), which lookups depend on.
			/// </summary>
			public override int GetHashCode()
			{
				return _iValue.GetHashCode();
			}

			/// <summary>
			/// On a match both keys are refreshed, so any lookup with a new Key also touches the
			/// stored instance and keeps that connection from expiring.
			/// </summary>
			public override bool Equals(object obj)
			{
				bool bResult = _iValue == ((Key)obj)._iValue;
				if (bResult)
				{
					Refresh(); ((Key)obj).Refresh();
				}
				return bResult;
			}

			#endregion

			public DateTime LastAccess
			{
				get { return _dtLastAccess; }
			}
		}

		private IDictionary<Key, ConnectionData> _oConnections;
		private ReaderWriterLock _oLock;
		private RandomNumberGenerator _oRandom;

		/// <summary>
		/// Creates a new WebConnectionCache
		/// </summary>
		public WebConnectionCache()
		{
			_oConnections = new Dictionary<Key, ConnectionData>();
			_oLock = new ReaderWriterLock();
			_oRandom = RandomNumberGenerator.Create();
			// Runs every 30 minutes. With the 30-minute idle limit, a connection last used at
			// 10:00 goes at the first run after 10:30, so by about 11:00 at the latest.
			LANNEVEL.Common.Threading.Scheduler.RegisterTask(new WaitCallback(CleanupCache), null,
				new LANNEVEL.Common.Threading.ConstantPeriodSchedule(TimeSpan.FromMinutes(30), false));
		}

		/// <summary>
		/// Prevents shared connections from expiring
		/// </summary>
		/// <returns></returns>
		public override object InitializeLifetimeService()
		{
			// A null lease keeps the remoting runtime from ever collecting this shared object.
			return null;
		}

		private static WebConnectionCache _oCurrent;

		/// <summary>
		/// Gets or sets the current web connection cache
		/// </summary>
		public static WebConnectionCache Current
		{
			get
			{
				// Created on first use unless a caller has already set the instance through the
				// setter.
				if (_oCurrent == null)
				{
					_oCurrent = new WebConnectionCache();
				}
				return _oCurrent;
			}
			set { _oCurrent = value; }
		}

		/// <summary>
		/// Creates a new connection and stores it in the cache
		/// </summary>
		/// <returns>An identifier for the connection</returns>
		public int CreateConnection(string userAddress, VirtualServer server)
		{
			// A parsed loopback address: Mono's IPAddress.Loopback cannot cross to the web domain.
			ConnectionData newCnn = new ConnectionData(System.Net.IPAddress.Parse(userAddress), System.Net.IPAddress.Parse("127.0.0.1"), server);

			// If the core service refuses the user, the response line is thrown and nothing is
			// cached.
			ResponseData response = CoreService.Current.ConnectUser(newCnn);
			if (response.ResponseCode != ResponseCode.ServerReady && response.ResponseCode != ResponseCode.ServerReadyReadOnly)
				throw new ApplicationException(response.ResponseLine);

			_oLock.AcquireWriterLock(-1);
			try
			{
				//Find a random unused key
				int key;
				Key tempkey;
				byte[] buffer = new byte[4];
				do
				{
					_oRandom.GetBytes(buffer);
					// Masking clears the sign bit: bytes reading as -5 become 2147483643. Keys
					// therefore stay in 0..Int32.MaxValue.
					key = BitConverter.ToInt32(buffer, 0) & Int32.MaxValue;
					tempkey = new Key(key);
				} while (_oConnections.ContainsKey(tempkey));
				_oConnections.Add(tempkey, newCnn);
				return key;
			}
			finally
			{
				_oLock.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// Gets a connection from the cache
		/// </summary>
		public ConnectionData GetConnection(int key)
		{
			// A missing key leaves temp null, so callers get null rather than an exception.
			_oLock.AcquireReaderLock(-1);
			try
			{
				ConnectionData temp;
				_oConnections.TryGetValue(new Key(key), out temp);
				return temp;
			}
			finally
			{
				_oLock.ReleaseReaderLock();
			}
		}

		/// <summary>
		/// Closes a connection
		/// </summary>
		public void CloseConnection(int key)
		{
			_oLock.AcquireWriterLock(-1);
			try
			{
				ConnectionData temp;
				Key keytest = new Key(key);
				if (_oConnections.TryGetValue(keytest, out temp))
				{
					// The core service is told of the disconnect before the entry leaves the
					// cache.
					CoreService.Current.DisconnectUser(temp);
					_oConnections.Remove(keytest);
				}
			}
			finally
			{
				_oLock.ReleaseWriterLock();
			}
		}

		private void CleanupCache(object state)
		{
			_oLock.AcquireWriterLock(-1);
			try
			{
				DateTime minLastAccess = DateTime.Now - TimeSpan.FromMinutes(30);
				List<Key> remove = null;
				// Expired keys are gathered first because the dictionary cannot be changed while
				// it is being enumerated.
				foreach (Key k in _oConnections.Keys)
				{
					if (k.LastAccess < minLastAccess)
					{
						if (remove == null)
							remove = new List<Key>();
						remove.Add(k);
					}
				}
				if (remove != null)
				{
					ConnectionData temp;
					foreach (Key k in remove)
					{
						if(_oConnections.TryGetValue(k, out temp))
						{
							CoreService.Current.DisconnectUser(temp);
							_oConnections.Remove(k);
						}
					}
				}
			}
			finally
			{
				_oLock.ReleaseWriterLock();
			}
		}
	}
}
