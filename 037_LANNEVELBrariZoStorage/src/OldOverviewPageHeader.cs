/*
 * Holds the per-node link fields of the older overview b+tree file: sibling, first-child, parent,
 * thread and by-date sibling links stored as page numbers, plus a descendant count. Read and Write
 * move these fields after the base page header in one fixed order, so both methods must change
 * together or existing files will no longer decode. Each setter takes the same lock as Read and
 * Write and sets Dirty. The link fields start at -1, which the migration code in OverviewDatabase
 * treats, like 0, as having no link.
 */
using System.IO;

using LANNEVEL.Common.Storage;

namespace LANNEVEL.BrariZo.Storage
{
	/// <summary>
	/// OverviewPageHeader records details for each node in the b+tree holding 
	/// overview data.
	/// OverviewPageHeaders keep some additional information about each node in the 
	/// tree that isn't strictly needed for a b+tree.
	/// </summary>
	public class OldOverviewPageHeader : BTreePageHeader
	{
		/// <summary>
		/// The fields are declared with the count first, but Read and Write put it last, after the
		/// eight page links.
		/// </summary>
		private int _iNumDecendents = 0;
		private long _lNextSiblingPage = -1;
		private long _lPrevSiblingPage = -1;
		private long _lFirstChildPage = -1;
		private long _lParentPage = -1;
		private long _lThreadPage = -1;
		private long _lNextSiblingByDate = -1;
		private long _lPrevSiblingByDate = -1;
		private long _lMostRecentChild = -1;

		/// <summary>
		/// Empty constructor only called from OldOverviewDatabase.CreatePageHeader
		/// CreatePageHeader always calls Read/Write immediately afterwards
		/// </summary>
		public OldOverviewPageHeader()
		{
		}

		/// <summary>
		/// Read the OverviewPageHeader from the stream
		/// </summary>
		public OldOverviewPageHeader(Stream dis)
			: base(dis)
		{
		}

		/// <summary>
		/// Deserialise page header from stream
		/// </summary>
		public override void Read(Stream dis)
		{
			// Locks on the instance, as the setters do, so a setter can't change a field halfway
			// through a Read.
			lock (this)
			{
				base.Read(dis);
				// Read in exactly the order Write uses: the base header, then eight 64-bit page
				// links, then the 32-bit descendant count, which makes 68 bytes after the base
				// header.
				_lNextSiblingPage = Paged.ReadLong(dis);
				_lPrevSiblingPage = Paged.ReadLong(dis);
				_lFirstChildPage = Paged.ReadLong(dis);
				_lParentPage = Paged.ReadLong(dis);
				_lThreadPage = Paged.ReadLong(dis);
				_lNextSiblingByDate = Paged.ReadLong(dis);
				_lPrevSiblingByDate = Paged.ReadLong(dis);
				_lMostRecentChild = Paged.ReadLong(dis);
				_iNumDecendents = Paged.ReadInt(dis);
			}
		}

		/// <summary>
		/// Serialise page header to stream
		/// </summary>
		public override void Write(Stream dos)
		{
			lock (this)
			{
				// The base header is written first, so the layout matches Read when the page is
				// loaded again.
				base.Write(dos);
				Paged.WriteLong(dos, _lNextSiblingPage);
				Paged.WriteLong(dos, _lPrevSiblingPage);
				Paged.WriteLong(dos, _lFirstChildPage);
				Paged.WriteLong(dos, _lParentPage);
				Paged.WriteLong(dos, _lThreadPage);
				Paged.WriteLong(dos, _lNextSiblingByDate);
				Paged.WriteLong(dos, _lPrevSiblingByDate);
				Paged.WriteLong(dos, _lMostRecentChild);
				Paged.WriteInt(dos, _iNumDecendents);
			}
		}

		internal long NextSiblingPage
		{
			get
			{
				return _lNextSiblingPage;
			}
			set
			{
				lock (this)
				{
					_lNextSiblingPage = value;
					// Marks the header as changed. The getters take no lock and return the field
					// as it stands.
					Dirty = true;
				}
			}
		}

		internal long PrevSiblingPage
		{
			get
			{
				return _lPrevSiblingPage;
			}
			set
			{
				lock (this)
				{
					_lPrevSiblingPage = value;
					Dirty = true;
				}
			}
		}

		internal long FirstChildPage
		{
			get
			{
				return _lFirstChildPage;
			}
			set
			{
				lock (this)
				{
					_lFirstChildPage = value;
					Dirty = true;
				}
			}
		}

		internal long ParentPage
		{
			get
			{
				return _lParentPage;
			}
			set
			{
				lock (this)
				{
					_lParentPage = value;
					Dirty = true;
				}
			}
		}

		internal long ThreadPage
		{
			get
			{
				return _lThreadPage;
			}
			set
			{
				lock (this)
				{
					_lThreadPage = value;
					Dirty = true;
				}
			}
		}

		internal long NextSiblingByDate
		{
			get
			{
				return _lNextSiblingByDate;
			}
			set
			{
				lock (this)
				{
					_lNextSiblingByDate = value;
					Dirty = true;
				}
			}
		}

		internal long PrevSiblingByDate
		{
			get
			{
				return _lPrevSiblingByDate;
			}
			set
			{
				lock (this)
				{
					_lPrevSiblingByDate = value;
					Dirty = true;
				}
			}
		}

		internal long MostRecentChild
		{
			get
			{
				return _lMostRecentChild;
			}
			set
			{
				lock (this)
				{
					_lMostRecentChild = value;
					Dirty = true;
				}
			}
		}

		internal int NumDecendents
		{
			get
			{
				return _iNumDecendents;
			}
			set
			{
				lock (this)
				{
					_iNumDecendents = value;
					Dirty = true;
				}
			}
		}
	}
}
