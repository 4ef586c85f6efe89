/*
 * Exposes the current virtual server's newsgroups as SOAP web methods. Read methods wrap each
 * server newsgroup in the Newsgroup class below. GetRootHeirarchies and GetSubHeirarchies build
 * their results from GetNewsgroups and GetMatchingNewsgroups and turn the names into Heirarchy
 * entries. Write methods look a group up by name in VirtualServer.Current.Newsgroups and throw
 * ArgumentOutOfRangeException when it is absent. They then change the group in place, remove it
 * from the virtual server, or delete it through CoreService's newsgroup cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.Services;

using Microsoft.Web.Services3;

using LANNEVEL.BrariZo.Common;

/// <summary>
/// Summary description for NewsgroupService
/// </summary>
[WebService(Namespace = "http://www.zenbera.example/brarizo/webservices/server")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
[Policy("ServicePolicy")]
public class NewsgroupService : System.Web.Services.WebService
{
	public NewsgroupService()
	{
	}

	/// <summary>
	/// This is not a web method; GetNewsgroups calls it and copies the list into an array.
	/// </summary>
	public IList<Newsgroup> GetNewsgroupList()
	{
		List<Newsgroup> list = new List<Newsgroup>();

		foreach (LANNEVEL.BrariZo.Common.Newsgroup group in VirtualServer.Current.Newsgroups)
		{
			list.Add(new Newsgroup(group));
		}

		return list;
	}

	[WebMethod]
	public Newsgroup[] GetNewsgroups()
	{
		IList<Newsgroup> list = GetNewsgroupList();
		Newsgroup[] result = new Newsgroup[list.Count];
		list.CopyTo(result, 0);
		return result;
	}

	[WebMethod]
	public Newsgroup[] GetMatchingNewsgroups(string wildmat)
	{
		// The pattern is compiled once and then tested against every newsgroup name.
		Wildmat w = Wildmat.Compile(wildmat);

		List<Newsgroup> result = new List<Newsgroup>();

		foreach (LANNEVEL.BrariZo.Common.Newsgroup group in VirtualServer.Current.Newsgroups)
		{
			if (w.Match(group.Name))
			{
				result.Add(new Newsgroup(group));
			}
		}

		return result.ToArray();
	}

	[WebMethod]
	public Heirarchy[] GetRootHeirarchies()
	{
		// A null parent gives depth 0, so each distinct top-level name part becomes one entry.
		return GetSubHeirarchies(null);
	}

	[WebMethod]
	public Heirarchy[] GetSubHeirarchies(string parent)
	{
		Newsgroup[] groups;
		if (string.IsNullOrEmpty(parent))
		{
			groups = GetNewsgroups();
		}
		else
		{
			groups = GetMatchingNewsgroups(parent + ".*");
		}

		// depth is the index of the name part listed at this level. For parent "comp.lang" it is
		// 2, so the third part of each group name is used.
		int depth = 0;
		if (!string.IsNullOrEmpty(parent))
		{
			depth = parent.Split('.').Length;
		}

		string lastHeirarchyPart = null;
		bool lastHeirarchyIsGroup = false;
		List<Heirarchy> heirarchies = new List<Heirarchy>();
		// An entry is added only when the part, or whether it ends a group, differs from the
		// previous group's, so repeats collapse only when they arrive next to each other. Example
		// with parent "comp.lang": "comp.lang.c" gives "comp.lang.c". Then "comp.lang.c.moderated"
		// has the same part but more parts, so it gives "comp.lang.c.*". A following
		// "comp.lang.c.x" adds nothing.
		foreach (Newsgroup group in groups)
		{
			string[] groupParts = group.Name.Split('.');
			string heirarchyPart = groupParts[depth];
			// This is true when the part at this level is the group's last one, so the group
			// itself sits at this level.
			bool heirarchyIsGroup = groupParts.Length == depth + 1;

			if (lastHeirarchyPart != heirarchyPart || lastHeirarchyIsGroup != heirarchyIsGroup)
			{
				// Rebuilds the prefix from parts 0 through depth. The ".*" suffix marks an entry
				// that has groups beneath it rather than being a group itself.
				string heirarchy = string.Empty;
				for (int i = 0; i <= depth; i++)
				{
					if (i > 0)
						heirarchy += ".";

					heirarchy += groupParts[i];
				}

				if (!heirarchyIsGroup)
				{
					heirarchy += ".*";
				}

				heirarchies.Add(new Heirarchy(heirarchy));

				lastHeirarchyPart = heirarchyPart;
				lastHeirarchyIsGroup = heirarchyIsGroup;
			}
		}

		return heirarchies.ToArray();
	}


	[WebMethod]
	public Newsgroup GetNewsgroupDetails(string name)
	{
		LANNEVEL.BrariZo.Common.Newsgroup group = VirtualServer.Current.Newsgroups[name];
		if (group != null)
		{
			return new Newsgroup(group);
		}
		throw new ArgumentOutOfRangeException("name", string.Format("Newsgroup {0} does not exist", name));
	}

	[WebMethod]
	public void UpdateNewsgroup(Newsgroup newsgroup)
	{
		LANNEVEL.BrariZo.Common.Newsgroup group;
		// OriginalName lets a client rename a group: the lookup uses the old name while Name
		// carries the new one. An empty OriginalName falls back to Name, so an unknown name
		// creates a new group.
		if (!string.IsNullOrEmpty(newsgroup.OriginalName))
		{
			group = VirtualServer.Current.Newsgroups[newsgroup.OriginalName];
		}
		else
		{
			group = VirtualServer.Current.Newsgroups[newsgroup.Name];
		}

		if (group == null)
		{
			group = CoreService.Current.NewsgroupCache.Add(
				newsgroup.Name,
				newsgroup.Description,
				newsgroup.Status,
				newsgroup.FriendlyName);

			// If adding to the virtual server fails, the group just created in the cache is
			// deleted again before the exception is rethrown.
			try
			{
				VirtualServer.Current.Newsgroups.Add(group);
			}
			catch
			{
				CoreService.Current.NewsgroupCache.Delete(group, null);
				throw;
			}
		}
		else
		{
			group.Name = newsgroup.Name;
			group.Description = newsgroup.Description;
			group.Status = newsgroup.Status;
			group.FriendlyName = newsgroup.FriendlyName;
		}

		// Type is set after either branch, so a newly created group also receives the requested
		// type.
		group.Type = newsgroup.Type;
	}

	[WebMethod]
	public void RemoveNewsgroup(string name)
	{
		LANNEVEL.BrariZo.Common.Newsgroup group = VirtualServer.Current.Newsgroups[name];
		if (group == null)
		{
			throw new ArgumentOutOfRangeException("name", string.Format("Newsgroup {0} does not exist", name));
		}

		// This removes the group from the virtual server's collection, whereas DeleteNewsgroup
		// deletes it through the newsgroup cache.
		VirtualServer.Current.Newsgroups.Remove(group);
	}

	[WebMethod]
	public void DeleteNewsgroup(string name)
	{
		LANNEVEL.BrariZo.Common.Newsgroup group = VirtualServer.Current.Newsgroups[name];
		if (group == null)
		{
			throw new ArgumentOutOfRangeException("name", string.Format("Newsgroup {0} does not exist", name));
		}

		CoreService.Current.NewsgroupCache.Delete(group, null);
	}

	[WebMethod]
	public void DeleteNewsgroupAndMoveMessages(string name, string moveTarget)
	{
		LANNEVEL.BrariZo.Common.Newsgroup group = VirtualServer.Current.Newsgroups[name];
		if (group == null)
		{
			throw new ArgumentOutOfRangeException("name", string.Format("Newsgroup {0} does not exist", name));
		}

		LANNEVEL.BrariZo.Common.Newsgroup moveGroup = VirtualServer.Current.Newsgroups[moveTarget];
		if (moveGroup == null)
		{
			throw new ArgumentOutOfRangeException("moveTarget", string.Format("Newsgroup {0} does not exist", moveTarget));
		}

		// Both names can resolve to the same object, for example when the same name is passed
		// twice. That case is refused before anything is deleted.
		if (group == moveGroup)
		{
			throw new ArgumentOutOfRangeException("moveTarget", "Cannot move messages to the same newsgroup that is being deleted");
		}

		CoreService.Current.NewsgroupCache.DeleteWithMove(group, moveGroup, null);
	}
}

/// <summary>
/// Summary description for Newsgroup
/// </summary>
public class Newsgroup
{
	private string _strOriginalName;
	private string _strName;
	private string _strFriendlyName;
	private string _strDescription;
	private int _iFirstMessageID;
	private int _iLastMessageID;
	private int _iMessageCount;
	private DateTime _dtCreated;
	private DateTime _dtLastMessageDate;
	private GroupStatus _eStatus;
	private NewsgroupType _eType;

	public Newsgroup()
	{
	}

	public Newsgroup(LANNEVEL.BrariZo.Common.Newsgroup newsgroup)
	{
		// OriginalName starts equal to Name, so UpdateNewsgroup can still find the group after a
		// client edits Name.
		_strOriginalName = newsgroup.Name;
		_strName = _strOriginalName;
		_strFriendlyName = newsgroup.FriendlyName;
		_strDescription = newsgroup.Description;
		_iFirstMessageID = newsgroup.FirstMessageID;
		_iLastMessageID = newsgroup.LastMessageID;
		// MessageCount is filled from the server's ArticleCount.
		_iMessageCount = newsgroup.ArticleCount;
		_dtCreated = newsgroup.Created;
		_dtLastMessageDate = newsgroup.LastMessageDate;
		_eStatus = newsgroup.Status;
		_eType = newsgroup.Type;
	}

	public string OriginalName { get { return _strOriginalName; } set { _strOriginalName = value; } }
	public string Name { get { return _strName; } set { _strName = value; } }
	public string FriendlyName { get { return _strFriendlyName; } set { _strFriendlyName = value; } }
	public string Description { get { return _strDescription; } set { _strDescription = value; } }
	public int FirstMessageID { get { return _iFirstMessageID; } set { _iFirstMessageID = value; } }
	public int LastMessageID { get { return _iLastMessageID; } set { _iLastMessageID = value; } }
	public int MessageCount { get { return _iMessageCount; } set { _iMessageCount = value; } }
	public DateTime Created { get { return _dtCreated; } set { _dtCreated = value; } }
	public DateTime LastMessageDate { get { return _dtLastMessageDate; } set { _dtLastMessageDate = value; } }
	public GroupStatus Status { get { return _eStatus; } set { _eStatus = value; } }
	public NewsgroupType Type { get { return _eType; } set { _eType = value; } }
}

public class Heirarchy
{
	private string _strName;
	private string _strShortName;
	private bool _bIsGroup;

	public Heirarchy()
	{
	}

	public Heirarchy(string name)
	{
		_strName = name;
		_strShortName = string.Empty;
		// A trailing ".*" marks a subtree; any other name is a group.
		_bIsGroup = !name.EndsWith(".*");

		string[] parts = name.Split('.');
		for (int i = 0; i < parts.Length; i++)
		{
			if (i > 0)
				_strShortName += ".";

			// && binds tighter than ||, so a group abbreviates every part before the last, and a
			// subtree abbreviates every part before the last two, keeping the final name part and
			// the "*". For example, "comp.lang.c" gives "c.l.c" and "comp.lang.c.*" gives
			// "c.l.c.*". Each abbreviated part must be non-empty, since Substring(0, 1) throws on
			// an empty string.
			if (_bIsGroup && i < parts.Length - 1 || !_bIsGroup && i < parts.Length - 2)
			{
				// part of the heirarchy, so only include the first character
				_strShortName += parts[i].Substring(0, 1);
			}
			else
			{
				// last part of the group, so only include the entire name
				_strShortName += parts[i];
			}
		}
	}

	public string Name
	{
		get { return _strName; }
		set { _strName = value; }
	}

	public string ShortName
	{
		get { return _strShortName; }
		set { _strShortName = value; }
	}

	public bool IsGroup
	{
		get { return _bIsGroup; }
		set { _bIsGroup = value; }
	}
}
