/*
 * Holds one blacklisted network range as its ID plus address and subnet mask strings, copied from
 * a NetworkAddressRange. The parameterless constructor and setters let it be built empty and
 * filled field by field.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using LANNEVEL.BrariZo.Common;

/// <summary>
/// Summary description for Blacklist
/// </summary>
public class Blacklist
{
	private Guid _oID;
	private string _strNetAddress;
	private string _strSubnetMask;

	public Blacklist(NetworkAddressRange range)
	{
		_oID = range.ID;
		_strNetAddress = range.NetAddressString;
		_strSubnetMask = range.SubnetMaskString;
	}

	public Blacklist()
	{
	}

	public Guid ID
	{
		get { return _oID; }
		set { _oID = value; }
	}

	public string NetAddress
	{
		get { return _strNetAddress; }
		set { _strNetAddress = value; }
	}

	public string SubnetMask
	{
		get { return _strSubnetMask; }
		set { _strSubnetMask = value; }
	}
}
