/*
 * Turns access-control objects into simple get/set classes. PermissionDetails copies a
 * DefaultPermission's ID, name, four flags, wildmat and group permissions. Member wraps any
 * IMember with a description and a selection flag. Each class has a parameterless constructor and
 * public setters, so an instance can also be built empty and filled field by field. Member picks
 * which detail object to create from the runtime type of the member it is given, while its Group
 * flag comes from the caller.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using LANNEVEL.BrariZo.Common;

using LANNEVEL.BrariZo.AccessControl;

/// <summary>
/// Summary description for PermissionDetails
/// </summary>
public class PermissionDetails
{
	private Guid _oID;
	private string _strName;
	private bool _bRead;
	private bool _bPost;
	private bool _bFeed;
	private bool _bReply;
	private string _strWildmat;
	private string[] _oNewsgroupPermissions;

	public PermissionDetails()
	{
	}

	public PermissionDetails(LANNEVEL.BrariZo.AccessControl.DefaultPermission permission)
	{
		_oID = permission.ID;
		_strName = permission.Name;
		_bRead = permission.Read;
		_bPost = permission.Post;
		_bFeed = permission.Feed;
		_bReply = permission.Reply;
		_strWildmat = permission.Wildmat;
		// GroupPermissions is turned into a plain string array here, so the property holds an
		// array rather than the source collection.
		_oNewsgroupPermissions = permission.GroupPermissions.ToArray();
	}

	public Guid ID
	{
		get { return _oID; }
		set { _oID = value; }
	}

	public string Name
	{
		get { return _strName; }
		set { _strName = value; }
	}

	public bool Read
	{
		get { return _bRead; }
		set { _bRead = value; }
	}

	public bool Post
	{
		get { return _bPost; }
		set { _bPost = value; }
	}

	public bool Feed
	{
		get { return _bFeed; }
		set { _bFeed = value; }
	}

	public bool Reply
	{
		get { return _bReply; }
		set { _bReply = value; }
	}

	public string Wildmat
	{
		get { return _strWildmat; }
		set { _strWildmat = value; }
	}

	public string[] NewsgroupPermissions
	{
		get { return _oNewsgroupPermissions; }
		set { _oNewsgroupPermissions = value; }
	}
}

/// <summary>
/// Summary description for Member
/// </summary>
public class Member
{
	private Guid _oID;
	private bool _bGroup;
	private string _strDescription;
	private bool _bSelected;
	private User _oUser;
	private Group _oGroup;

	public Member()
	{
	}

	/// <summary>
	/// The group argument is stored as given and is not checked against the member's runtime type.
	/// Description is taken from the member's ToString.
	/// </summary>
	public Member(LANNEVEL.BrariZo.AccessControl.IMember member, bool group, bool selected)
	{
		_oID = member.ID;
		_bGroup = group;
		_strDescription = member.ToString();
		_bSelected = selected;

		// At most one of UserDetails or GroupDetails is filled: a DefaultPrincipal yields a User,
		// a DefaultGroup yields a Group, and any other IMember leaves both null.
		if (member is LANNEVEL.BrariZo.AccessControl.DefaultPrincipal)
		{
			_oUser = new User((LANNEVEL.BrariZo.AccessControl.DefaultPrincipal)member);
		}
		else if (member is LANNEVEL.BrariZo.AccessControl.DefaultGroup)
		{
			_oGroup = new Group((LANNEVEL.BrariZo.AccessControl.DefaultGroup)member);
		}
	}

	public Guid ID
	{
		get { return _oID; }
		set { _oID = value; }
	}
	public bool Group
	{
		get { return _bGroup; }
		set { _bGroup = value; }
	}
	public string Description
	{
		get { return _strDescription; }
		set { _strDescription = value; }
	}
	public bool Selected
	{
		get { return _bSelected; }
		set { _bSelected = value; }
	}
	public User UserDetails
	{
		get { return _oUser; }
		set { _oUser = value; }
	}
	public Group GroupDetails
	{
		get { return _oGroup; }
		set { _oGroup = value; }
	}
}
