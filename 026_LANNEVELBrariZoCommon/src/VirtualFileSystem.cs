using System;
using System.IO;

using LANNEVEL.Common;
using LANNEVEL.Common.Collections;

namespace LANNEVEL.BrariZo.Common
{
	/// <summary>
	/// VirtualFileSystemInfo represents a file system info but which has overridden
	/// the virtual path names, such as (root)
	/// </summary>
	public class VirtualFileSystemInfo : FileSystemInfo
	{
		/// <summary>
		/// The display name that stands for the virtual server root; ResolveVirtualPath strips it
		/// when mapping paths back.
		/// </summary>
		internal const string ROOT_NAME = "(root)";

		private bool _bVirtual;
		private FileSystemInfo _oRealFileSystem;
		private VirtualFileSystemInfo _oParent;

		/// <summary>
		/// Create a VirtualFileSystemInfo object from the specified FileSystemInfo
		/// object
		/// </summary>
		/// <param name="realFileSystem"></param>
		public VirtualFileSystemInfo(FileSystemInfo realFileSystem, VirtualFileSystemInfo parent, bool isVirtual)
		{
			_bVirtual = isVirtual;
			_oRealFileSystem = realFileSystem;
			_oParent = parent;
		}

		/// <summary>
		/// Virtual file systems don't support deletion
		/// </summary>
		public override void Delete()
		{
			// Throwing here stops callers from deleting real files through the virtual view.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Returns if the file or folder exists
		/// </summary>
		public override bool Exists
		{
			get
			{
				return _oRealFileSystem.Exists;
			}
		}

		/// <summary>
		/// Returns the attributes of this file or object
		/// </summary>
		public FileAttributes Attributes
		{
			get
			{
				return _oRealFileSystem.Attributes;
			}
		}

		/// <summary>
		/// Returns the name of this item, which maps "" to "(root)" if it is a folder
		/// </summary>
		public override string Name
		{
			get
			{
				// A virtual entry always shows "(root)" whatever the real folder name is.
				if (_bVirtual)
				{
					return ROOT_NAME;
				}
				else
				{
					return _oRealFileSystem.Name;
				}
			}
		}

		/// <summary>
		/// Returns the full name of this item, with mapped directory names
		/// </summary>
		public override string FullName
		{
			get
			{
				if (_oParent != null)
				{
					// The full name is built from the parents' display names, so it starts with
					// "(root)" and is not a real disk path.
					return System.IO.Path.Combine(_oParent.FullName, this.Name);
				}
				else
				{
					return this.Name;
				}
			}
		}

		/// <summary>
		/// Returns the parent folder
		/// </summary>
		public VirtualFileSystemInfo Parent
		{
			get
			{
				return _oParent;
			}
		}

		/// <summary>
		/// Returns all the directories that are contained in this level
		/// </summary>
		/// <returns></returns>
		public VirtualFileSystemInfoCollection GetDirectories()
		{
			VirtualFileSystemInfoCollection array = new VirtualFileSystemInfoCollection();
			// A file has no children, so an empty collection is returned instead of throwing.
			if (_oRealFileSystem is DirectoryInfo)
			{
				foreach (DirectoryInfo dir in ((DirectoryInfo)_oRealFileSystem).GetDirectories())
				{
					// Children are never virtual, so only the top node shows "(root)".
					array.Add(new VirtualFileSystemInfo(dir, this, false));
				}
			}
			return array;
		}

		/// <summary>
		/// Returns all the files that match the given search pattern
		/// </summary>
		/// <param name="searchPattern"></param>
		/// <returns></returns>
		public VirtualFileSystemInfoCollection GetFiles(string searchPattern)
		{
			VirtualFileSystemInfoCollection array = new VirtualFileSystemInfoCollection();
			if (_oRealFileSystem is DirectoryInfo)
			{
				foreach (FileInfo file in ((DirectoryInfo)_oRealFileSystem).GetFiles(searchPattern))
				{
					array.Add(new VirtualFileSystemInfo(file, this, false));
				}
			}
			return array;
		}
	}

	/// <summary>
	/// A collection of virtual file system objects
	/// </summary>
	public class VirtualFileSystemInfoCollection : RemoteCollection
	{
		public VirtualFileSystemInfoCollection()
		{
		}

		public new VirtualFileSystemInfo this[int index] 
		{
			get
			{
				return (VirtualFileSystemInfo)base[index];
			}

			set
			{
				base[index] = value;
			}
		}
	}
}
