using System;
using System.Collections.Generic;
using System.Web.SessionState;
using System.Web;
using System.IO;

namespace LANNEVEL.BrariZo.Web
{
	/// <summary>
	/// Http module that handles cleaning up file upload temp directories
	/// </summary>
	public class AttachmentFolderManager : IHttpModule
	{
		/// <summary>
		/// Maps a session ID to the folder names created for it, so they can be removed when the
		/// session ends. One map serves every pooled instance of the application, since a session's
		/// requests may reach any of them. Guarded by locking the dictionary itself.
		/// </summary>
		private static IDictionary<string, IList<string>> _oDirectoriesBySession = new Dictionary<string, IList<string>>();
		private static string _strPhysicalRoot;

		#region IHttpModule Members

		/// <summary>
		/// IHttpModule implementation
		/// </summary>
		public void Dispose()
		{
		}

		/// <summary>
		/// IHttpModule implementation
		/// </summary>
		/// <param name="context"></param>
		public void Init(HttpApplication context)
		{
			// Mono keeps the application's module list empty when a module reads it during Init
			// (Current needs it), and raises End only to global.asax.
			SessionStateModule module = Type.GetType("Mono.Runtime") != null ? null : (SessionStateModule)context.Modules["Session"];
			if (module != null)
			{
				module.End += new EventHandler(SessionModule_End);				
			}
			// The runtime disposes pooled instances while the application runs; the folders go
			// when the application's domain ends.
			AppDomain.CurrentDomain.DomainUnload += new EventHandler(Application_Disposed);
		}

		private void Application_Disposed(object sender, EventArgs e)
		{
			// On application shutdown every session's folders are removed.
			CleanUpTempDirectories((HttpSessionState)null);
		}

		private void SessionModule_End(object sender, EventArgs e)
		{
			HttpSessionState state = (HttpSessionState)sender;
			CleanUpTempDirectories(state);
		}

		#endregion

		/// <summary>
		/// Creates a new instance
		/// </summary>
		public AttachmentFolderManager()
		{			
		}

		/// <summary>
		/// Gets the instance of this module for the current application
		/// </summary>
		public static AttachmentFolderManager Current
		{
			get { return (AttachmentFolderManager)HttpContext.Current.ApplicationInstance.Modules["AttachmentFolderManager"]; }
		}

		private string PhysicalRoot
		{
			get
			{
				if (_strPhysicalRoot == null)
				{
					_strPhysicalRoot = HttpContext.Current.Server.MapPath("~/Upload");
				}
				return _strPhysicalRoot;
			}
		}

		private string VirtualRoot
		{
			get
			{
				return "~/Upload/";
			}
		}

		/// <summary>
		/// Creates a new temporary directory for the current session
		/// </summary>
		/// <returns>The relative web path to the new directory</returns>
		public string CreateTempDirectory()
		{
			IList<string> list;
			lock (_oDirectoriesBySession)
			{
				if (!_oDirectoriesBySession.TryGetValue(HttpContext.Current.Session.SessionID, out list))
				{
					list = new List<string>();
					_oDirectoriesBySession.Add(HttpContext.Current.Session.SessionID, list);
				}
			}

			// GetTempFileName is used only to obtain a unique name; the file is deleted and a
			// folder of that name is made under the upload root instead.
			string strNewFile = System.IO.Path.GetTempFileName();
			File.Delete(strNewFile);
			strNewFile = Path.Combine(PhysicalRoot, Path.GetFileName(strNewFile));
			Directory.CreateDirectory(strNewFile);
			strNewFile = Path.GetFileName(strNewFile);
			list.Add(strNewFile);
			return VirtualRoot + strNewFile;
		}

		/// <summary>
		/// Gets a physical possibly-rooted path from a virtual path
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public string GetPhysicalTempPath(string path)
		{
			// Accepts either "~/Upload/name" or a bare name. GetFullPath resolves ".." so the
			// prefix test rejects paths that leave the upload root.
			if (path.StartsWith(VirtualRoot))
				path = path.Substring(VirtualRoot.Length);

			string strValue = Path.GetFullPath(Path.Combine(PhysicalRoot, path));
			if(strValue.StartsWith(PhysicalRoot + Path.DirectorySeparatorChar))
				return strValue;
			return null;
		}

		/// <summary>
		/// Deletes a temp directory completely (if it was created during this session)
		/// </summary>
		/// <param name="path"></param>
		public void DeleteTempDirectory(string path)
		{
			DeleteTempDirectory(HttpContext.Current.Session.SessionID, path);
		}

		private void DeleteTempDirectory(string session, string path)
		{
			if (String.IsNullOrEmpty(path) || String.IsNullOrEmpty(session))
				return;

			string physicalPath = GetPhysicalTempPath(path);
			if (physicalPath == null)
				return; //Not a temp directory

			IList<string> list;
			lock (_oDirectoriesBySession)
			{
				if (_oDirectoriesBySession.TryGetValue(session, out list))
				{
					// The folder is deleted only when it is listed for the session.
					if (list.Remove(physicalPath.Substring(PhysicalRoot.Length + 1)))
						DeleteDirectoryAndFiles(physicalPath);
				}
			}
		}

		/// <summary>
		/// Best effort: locked or missing files are skipped, and any folder that cannot be emptied
		/// stays on disk.
		/// </summary>
		private void DeleteDirectoryAndFiles(string dir)
		{
			try
			{
				foreach (string file in Directory.GetFiles(dir))
				{
					try
					{
						File.Delete(file);
					}
					catch { }
				}
				foreach (string subDir in Directory.GetDirectories(dir))
				{
					DeleteDirectoryAndFiles(subDir);
				}
				Directory.Delete(dir);
			}
			catch { }
		}

		/// <summary>
		/// Removes temporary directories for the specified session, or all sessions if the specified session is null
		/// </summary>
		/// <param name="session"></param>
		public void CleanUpTempDirectories(HttpSessionState session)
		{
			if (session != null)
			{
				CleanUpTempDirectories(session.SessionID);
			}
			else
			{
				// Keys are copied first because CleanUpTempDirectories removes entries while
				// looping.
				IList<string> sessions = new List<string>(_oDirectoriesBySession.Keys);
				foreach (string s in sessions)
				{
					CleanUpTempDirectories(s);
				}
			}
		}

		private void CleanUpTempDirectories(string session)
		{
			lock (_oDirectoriesBySession)
			{
				IList<string> list;
				if (_oDirectoriesBySession.TryGetValue(session, out list))
				{
					if (list.Count > 0)
					{
						// Copied because DeleteTempDirectory removes items from the list being
						// iterated.
						list = new List<string>(list);
						foreach (string dir in list)
						{
							DeleteTempDirectory(session, dir);
						}
					}
					_oDirectoriesBySession.Remove(session);
				}
			}
		}
	}
}
