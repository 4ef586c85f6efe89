using System.IO;
using LANNEVEL.Common;
using LANNEVEL.Common.Storage;

using LANNEVEL.BrariZo.Storage.Cache;

namespace LANNEVEL.BrariZo.Storage
{
	/// <summary>
	/// OldOverviewDatabase extends SharedCacheBTree to store OverviewHeaders.
	/// It follows the builder pattern, and uses the GOF Abstract factory pattern to create
	/// all the objects it needs of the correct type, and does support polymorphism,
	/// so it can be further subclassed and specialised if needed.
	/// OldOverviewDatabase uses OldOverviewDatabaseAccess to perform the Read/Write of Page Data.
	/// </summary>
	internal class OldOverviewDatabase : SharedCacheBTree
	{
		/// <summary>
		/// An empty constructor.
		/// </summary>
		public OldOverviewDatabase()
			: base()
		{
		}

		/// <summary>
		/// Construct on the given file
		/// </summary>
		public OldOverviewDatabase(FileInfo file)
			: base(file)
		{
		}

		/// <summary>
		/// Open the storage for reading and writing
		/// Marshals the fileheader 
		/// </summary>
		public override bool Open()
		{
			// Shrink the max key length to 4 bytes
			bool result = base.Open();
			// The key size is set to 4 bytes only after a successful open, because the file header
			// does not exist until then.
			if (result)
			{
				((OldOverviewFileHeader)PagedFileHeader).MaxKeySize = 4;
			}
			return result;
		}

		/// <summary>
		/// Create the storage file.
		/// it overrides the default file header size to the max without having it
		/// added automatically
		/// </summary>
		public override bool Create()
		{
			((OldOverviewFileHeader)PagedFileHeader).HeaderSize = 256;
			((OldOverviewFileHeader)PagedFileHeader).MaxKeySize = 4;
			((OldOverviewFileHeader)PagedFileHeader).PageSize = 192;
			((OldOverviewFileHeader)PagedFileHeader).PageHeaderSize = 95;
			return base.Create();
		}

		/// <summary>
		/// An overriden virtual method to create a new, default file header
		/// </summary>
		public override FileHeader CreateFileHeader()
		{
			return new OldOverviewFileHeader(this);
		}

		/// <summary>
		/// An overriden virtual method to create a new, default file header
		/// </summary>
		public override FileHeader CreateFileHeader(bool read)
		{
			return new OldOverviewFileHeader(this, read);
		}

		/// <summary>
		/// An overriden virtual method to create a new, default file header
		/// </summary>
		public override FileHeader CreateFileHeader(long pageCount)
		{
			return new OldOverviewFileHeader(this, pageCount);
		}

		/// <summary>
		/// An overriden virtual method to create a new, default file header
		/// </summary>
		public override FileHeader CreateFileHeader(long pageCount, int pageSize)
		{
			return new OldOverviewFileHeader(this, pageCount, pageSize);
		}

		/// <summary>
		/// An overriden virtual method to create a new, default page header
		/// </summary>
		public override PageHeader CreatePageHeader()
		{
			// The page header here has no fields set. OldOverviewPageHeader notes that Read or
			// Write is expected to follow straight away.
			return new OldOverviewPageHeader();
		}
	}
}
