/*
 * Holds one group's name, last high number, last access time, pull flag, status text and timeout
 * count, and orders groups by name; the constructors chain down to the five-argument one, so
 * omitted values get the defaults shown there.
 */
using System;

namespace LANNEVEL.BrariZo.NewsFeeds
{
	public class GroupDetails : System.MarshalByRefObject, System.IComparable
	{
		private string _strName;
		private int _iLastHigh;
		private DateTime _dtLastAccess;
		private bool _bPull;
		private string _strStatus;

		private int _iTimeouts;

		/// <summary>
		/// The parameterless constructor lets XmlSerializer create instances.
		/// </summary>
		public GroupDetails() : this(string.Empty)
		{}

		public GroupDetails(string name) : this(name, 0)
		{}

		public GroupDetails(string name, int lastHigh) : this(name, lastHigh, DateTime.Now, true, "y")
		{}

		public GroupDetails(string name, int lastHigh, DateTime lastAccess, bool pull, string status)
		{
			_strName = name;
			_iLastHigh = lastHigh;
			_dtLastAccess = lastAccess;
			_bPull = pull;
			_strStatus = status;
		}

		public string Name
		{
			get
			{
				return _strName;
			}
			set
			{
				_strName = value;
			}
		}

		public int LastHigh
		{
			get
			{
				return _iLastHigh;
			}
			set
			{
				_iLastHigh = value;
			}
		}

		public DateTime LastAccess
		{
			get
			{
				return _dtLastAccess;
			}
			set
			{
				_dtLastAccess = value;
			}
		}

		public Boolean Pull
		{
			get
			{
				return _bPull;
			}
			set
			{
				_bPull = value;
			}
		}

		public string Status
		{
			get
			{
				return _strStatus;
			}
			set
			{
				_strStatus = value;
			}
		}

		/// <summary>
		/// XmlSerializer skips this, so a deserialized instance starts at 0 timeouts.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public int Timeouts
		{
			get
			{
				return _iTimeouts;
			}
			set
			{
				_iTimeouts = value;
			}
		}


		#region IComparable Members

		/// <summary>
		/// Only an exact GroupDetails or string is compared by name; subclasses and other types
		/// count as equal (0), and a null argument throws at GetType.
		/// </summary>
		public int CompareTo(object obj)
		{

			if( obj.GetType() == typeof(GroupDetails) )
				return this.Name.CompareTo(((GroupDetails)obj).Name);
			else if( obj.GetType() == typeof(string) )
				return this.Name.CompareTo(((string)obj));
			else
				return 0;

		}

		#endregion

	}
}
