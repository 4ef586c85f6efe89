/*
 * Web service over the core newsgroup cache: it lists groups, filters them by wildmat, and builds
 * one level of the dotted name hierarchy at a time. It also reads, adds, renames, updates and
 * deletes groups. Cache entries are copied into a serializable Newsgroup that remembers the name
 * it was read under, so UpdateNewsgroup can find the group again after a rename. GetSubHeirarchies
 * turns the matching groups into Heirarchy items, each carrying a full name, an abbreviated name
 * and a group flag.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.Services;
using System.Web.Services.Protocols;
using LANNEVEL.BrariZo.Common;
using System.Collections.Generic;
using Microsoft.Web.Services3;

[Policy("ServicePolicy")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
[WebService(Namespace = "http://www.newsserver.example/brarizo/webservices/host")]
public class NewsgroupService : System.Web.Services.WebService
{
    public NewsgroupService()
    {
    }

    /// <summary>
    /// List newsgroups
    /// </summary>
    public IList<Newsgroup> GetNewsgroupList()
    {
        List<Newsgroup> groupList = new List<Newsgroup>();

        foreach (LANNEVEL.BrariZo.Common.Newsgroup group in CoreService.Current.NewsgroupCache)
        {
            groupList.Add(new Newsgroup(group));
        }

        return groupList;
    }

    /// <summary>
    /// List newsgroups
    /// </summary>
    [WebMethod]
    public Newsgroup[] GetNewsgroups()
    {
        IList<Newsgroup> groupList = GetNewsgroupList();

        Newsgroup[] groups = new Newsgroup[groupList.Count];
        groupList.CopyTo(groups, 0);
        
        return groups;
    }

    /// <summary>
    /// Identify all newsgroups that match a wildmat
    /// </summary>
    [WebMethod]
    public Newsgroup[] GetMatchingNewsgroups(string wildmat)
    {
        // Compiles the pattern once and tests it against every cached group name.
        Wildmat compiled = Wildmat.Compile(wildmat);

        List<Newsgroup> groupList = new List<Newsgroup>();

        foreach (LANNEVEL.BrariZo.Common.Newsgroup group in CoreService.Current.NewsgroupCache)
        {
            if (compiled.Match(group.Name)) {
                groupList.Add(new Newsgroup(group));
            }
        }

        return groupList.ToArray();
    }

    /// <summary>
    /// Find all root heirachies
    /// </summary>
    [WebMethod]
    public Heirarchy[] GetRootHeirarchies()
    {
        // An empty parent means the top level, so this returns the first name component of every
        // group.
        return GetSubHeirarchies(null);
    }

    /// <summary>
    /// Find sub-heirarchies for a heirarchy
    /// </summary>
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
            // Only groups below parent are fetched; for parent "comp" the pattern is "comp.*".
            groups = GetMatchingNewsgroups(parent + ".*");
        }

        int heirarchyLength = 0;

        if (!string.IsNullOrEmpty(parent))
        {
            // The number of components in parent is also the index of the next component;
            // "comp.lang" gives 2.
            heirarchyLength = parent.Split('.').Length;
        }

        string currentItem = null;
        bool currentIsGroup = false;

        List<Heirarchy> heirarchies = new List<Heirarchy>();

        foreach (Newsgroup group in groups)
        {
            string[] parts = group.Name.Split('.');
            string item = parts[heirarchyLength];

            // A group whose name ends at this level is a leaf; a longer name means a branch below
            // it.
            bool isGroup = (parts.Length == heirarchyLength + 1);

            // A new item is emitted only when the component, or its group or branch kind, differs
            // from the previous group's. Duplicates are therefore dropped only when they sit next
            // to each other in the cache's order.
            if (currentItem != item || currentIsGroup != isGroup)
            {
                string name = string.Empty;

                // Rebuilds the name up to and including this level; a branch gets ".*" so it can
                // be passed back as a wildmat. With parent "comp", "comp.lang.c" and
                // "comp.lang.java" yield one "comp.lang.*", and "comp.os" yields the group
                // "comp.os".
                for (int index = 0; index <= heirarchyLength; index++)
                {
                    if (index > 0)
                    {
                        name += ".";
                    }

                    name += parts[index];
                }

                if (!isGroup)
                {
                    name += ".*";
                }

                heirarchies.Add(new Heirarchy(name));

                currentItem = item;
                currentIsGroup = isGroup;
            }

        }

        return heirarchies.ToArray();
    }

    /// <summary>
    /// Get newsgroup details
    /// </summary>
    [WebMethod]
    public Newsgroup GetNewsgroupDetails(string name)
    {
        // An unknown name raises ArgumentOutOfRangeException instead of returning null.
        LANNEVEL.BrariZo.Common.Newsgroup newsgroup = CoreService.Current.NewsgroupCache[name];

        if (newsgroup != null)
        {
            return new Newsgroup(newsgroup);
        }
        else
        {
            throw new ArgumentOutOfRangeException("name", string.Format("Newsgroup {0} does not exist", name));
        }
    }

    /// <summary>
    /// Update a newsgroup
    /// </summary>
    [WebMethod]
    public void UpdateNewsgroup(Newsgroup newsgroup)
    {
        LANNEVEL.BrariZo.Common.Newsgroup groupToUpdate;

        // OriginalName holds the name the group was read under, so a changed Name renames the
        // existing group. Without OriginalName, Name is the lookup key.
        if (!string.IsNullOrEmpty(newsgroup.OriginalName))
        {
            groupToUpdate = CoreService.Current.NewsgroupCache[newsgroup.OriginalName];
        }
        else
        {
            groupToUpdate = CoreService.Current.NewsgroupCache[newsgroup.Name];
        }

        // When no group matches, a new group is created from the submitted values.
        if (groupToUpdate == null)
        {
            groupToUpdate = CoreService.Current.NewsgroupCache.Add(newsgroup.Name, newsgroup.Description, newsgroup.Status, newsgroup.FriendlyName);
        }
        else
        {
            groupToUpdate.Name = newsgroup.Name;
            groupToUpdate.Description = newsgroup.Description;
            groupToUpdate.Status = newsgroup.Status;
            groupToUpdate.FriendlyName = newsgroup.FriendlyName;
        }

        // Type is set after the add or update, so both paths apply it.
        groupToUpdate.Type = newsgroup.Type;
    }

    /// <summary>
    /// Delete a newsgroup
    /// </summary>
    [WebMethod]
    public void DeleteNewsgroup(string name)
    {
        LANNEVEL.BrariZo.Common.Newsgroup groupToDelete = CoreService.Current.NewsgroupCache[name];

        if (groupToDelete == null)
        {
            throw new ArgumentOutOfRangeException("name", string.Format("Newsgroup {0} does not exist", name));
        }

        CoreService.Current.NewsgroupCache.Delete(groupToDelete, null);
    }

    /// <summary>
    /// Delete a newsgroup and move messages
    /// </summary>
    [WebMethod]
    public void DeleteNewsgroupAndMoveMessages(string name, string moveTarget)
    {
        LANNEVEL.BrariZo.Common.Newsgroup groupToDelete = CoreService.Current.NewsgroupCache[name];

        if (groupToDelete == null)
        {
            throw new ArgumentOutOfRangeException("name", string.Format("Newsgroup {0} does not exist", name));
        }

        // Both groups are checked before anything is deleted, and a group cannot be its own move
        // target.
        LANNEVEL.BrariZo.Common.Newsgroup targetGroup = CoreService.Current.NewsgroupCache[moveTarget];

        if (targetGroup == null)
        {
            throw new ArgumentOutOfRangeException("moveTarget", string.Format("Newsgroup {0} does not exist", moveTarget));
        }

        if (groupToDelete == targetGroup)
        {
            throw new ArgumentOutOfRangeException("moveTarget", "Cannot move messages to the same newsgroup that is being deleted");
        }

        CoreService.Current.NewsgroupCache.DeleteWithMove(groupToDelete, targetGroup, null);
    }
}

/// <summary>
/// Serializable snapshot of a cached group for web service callers; changes reach the cache only
/// through UpdateNewsgroup.
/// </summary>
[Serializable()]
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
        // OriginalName and Name start out equal. A caller that changes Name keeps OriginalName, so
        // the rename can be applied.
        _strOriginalName = newsgroup.Name;
        _strName = _strOriginalName;
        _strFriendlyName = newsgroup.FriendlyName;
        _strDescription = newsgroup.Description;
        _iFirstMessageID = newsgroup.FirstMessageID;
        _iLastMessageID = newsgroup.LastMessageID;
        _iMessageCount = newsgroup.ArticleCount;
        _dtCreated = newsgroup.Created;
        _dtLastMessageDate = newsgroup.LastMessageDate;
        _eStatus = newsgroup.Status;
        _eType = newsgroup.Type;
    }

    public string OriginalName
    {
        get { return _strOriginalName; }
        set { _strOriginalName = value; }
    }

    public string Name
    {
        get { return _strName; }
        set { _strName = value; }
    }

    public string FriendlyName
    {
        get { return _strFriendlyName; }
        set { _strFriendlyName = value; }
    }

    public string Description
    {
        get { return _strDescription; }
        set { _strDescription = value; }
    }

    public int FirstMessageID
    {
        get { return _iFirstMessageID; }
        set { _iFirstMessageID = value;  }
    }

    public int LastMessageID
    {
        get { return _iLastMessageID; }
        set { _iLastMessageID = value; }
    }

    public int MessageCount
    {
        get { return _iMessageCount; }
        set { _iMessageCount = value; }
    }

    public DateTime Created
    {
        get { return _dtCreated; }
        set { _dtCreated = value; }
    }

    public DateTime LastMessageDate
    {
        get { return _dtLastMessageDate; }
        set { _dtLastMessageDate = value; }
    }

    public GroupStatus Status
    {
        get { return _eStatus; }
        set { _eStatus = value; }
    }

    public NewsgroupType Type
    {
        get { return _eType; }
        set { _eType = value; }
    }
}

/// <summary>
/// One node in the hierarchy view: either a group, or a branch whose name ends in ".*".
/// </summary>
[Serializable()]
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
        // The group flag comes from the name alone: a trailing ".*" marks a branch.
        _bIsGroup = !name.EndsWith(".*");

        string[] parts = name.Split('.');

        for (int index = 0; index < parts.Length; index++)
        {
            if (index > 0)
            {
                _strShortName += ".";
            }

            // Every component before the last real one is cut to its first letter. For example,
            // "comp.lang.c" becomes "c.l.c", and the branch "comp.lang.*" becomes "c.lang.*",
            // keeping the wildcard.
            if ((_bIsGroup && index < parts.Length - 1) || (!_bIsGroup && index < parts.Length - 2))
            {
                _strShortName += parts[index].Substring(0, 1);
            }
            else
            {
                _strShortName += parts[index];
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
