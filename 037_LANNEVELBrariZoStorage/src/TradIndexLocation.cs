/*
 * Describes one storage location: a wildmat pattern that selects newsgroups and a root folder that
 * holds their files. The pattern is compiled only when first needed and recompiled after it
 * changes. Changing the root moves the existing contents to the new one.
 */
using System;
using System.IO;

namespace LANNEVEL.BrariZo.Storage
{
	using Common;

	public class TradIndexLocation : MarshalByRefObject
	{
		private string _strWildmat;
		private string _strRootDirectory;
		private Wildmat _oWildmat;

		public TradIndexLocation() { }

		public string Wildmat
		{
			get { return _strWildmat; }
			set 
			{ 
				_strWildmat = value;
				_oWildmat = null;
			}
		}

		public string RootDirectory
		{
			get { return _strRootDirectory; }
			set
			{
				// On the first assignment the old root is null and does not exist, so nothing
				// moves. Later changes move the old root's top-level files and subfolders, each
				// under its own name.
				if (_strRootDirectory != value)
				{
					if (Directory.Exists(_strRootDirectory))
					{
						if (!Directory.Exists(value))
						{
							Directory.CreateDirectory(value);
						}
						foreach (string strFile in Directory.GetFiles(_strRootDirectory))
						{
							File.Move(strFile, Path.Combine(value, Path.GetFileName(strFile)));
						}
						foreach (string strDirectory in Directory.GetDirectories(_strRootDirectory))
						{
							// Each subfolder keeps its own name under the new root.
							Directory.Move(strDirectory, Path.Combine(value, Path.GetFileName(strDirectory)));
						}
					}
				}
				_strRootDirectory = value;
			}
		}

		public Wildmat CompiledWildmat
		{
			get
			{
				if (_oWildmat == null)
				{
					_oWildmat = Common.Wildmat.Compile(Wildmat);
				}
				return _oWildmat;
			}
		}

		public string GetNewsgroupPath(string newsgroup)
		{
            // Dots in the escaped name become folder levels, so each part of the group name
            // becomes one nested folder. The folder is created if it is missing.
            string strPath = Path.Combine(RootDirectory, TradIndex.EscapeFileName(newsgroup).Replace('.', Path.DirectorySeparatorChar));

			if (!Directory.Exists(strPath))
			{
				Directory.CreateDirectory(strPath);
			}

			return strPath;
		}
	}
}
