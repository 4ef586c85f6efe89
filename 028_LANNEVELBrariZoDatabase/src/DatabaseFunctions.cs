using System;
using System.Data;

namespace LANNEVEL.BrariZo.Database
{
	/// <summary>
	/// Defines the static functions for accessing a database.
	/// </summary>
	public class DatabaseFunctions
	{
		#region Constants

		/// <summary>The field name for the server identifier.</summary>
		public const string FIELD_SERVERS_ID = "Servers.ID";
		/// <summary>The field name for the server name.</summary>
		public const string FIELD_SERVERS_NAME = "Servers.Name";
		/// <summary>The field name for the server virtual path.</summary>
		public const string FIELD_SERVERS_VIRTUALPATH = "Servers.VirtualPath";
		/// <summary>The field name for the newsgroups list used by a server during replication.</summary>
		public const string FIELD_SERVERS_NEWSGROUPS = "Servers.Newsgroups";
		/// <summary>The field name for the local timezone used by a server.</summary>
		public const string FIELD_SERVERS_TIMEZONENAME = "Servers.TimeZoneName";
		/// <summary>The field name for the server identifier in cross reference table.</summary>
		public const string FIELD_SERVERGROUPS_SERVERID = "ServerGroups.ServerID";
		/// <summary>The field name for the group identifier in cross reference table.</summary>
		public const string FIELD_SERVERGROUPS_GROUPID = "ServerGroups.GroupID";
		/// <summary>The field name for the group identifier.</summary>
		public const string FIELD_GROUPS_ID = "Groups.ID";
		/// <summary>The field name for the group name.</summary>
		public const string FIELD_GROUPS_NAME = "Groups.Name";
		/// <summary>The field name for the group created date.</summary>
		public const string FIELD_GROUPS_CREATEDDATE = "Groups.CreatedDate";
		/// <summary>The field name for the group descripton.</summary>
		public const string FIELD_GROUPS_DESCRIPTION = "Groups.Description";
		/// <summary>The field name for the first message identifier in the group.</summary>
		public const string FIELD_GROUPS_FIRSTMESSAGEID = "Groups.FirstMessageID";
		/// <summary>The field name for the last message identifier in the group.</summary>
		public const string FIELD_GROUPS_LASTMESSAGEID = "Groups.LastMessageID";
		/// <summary>The field name for the posting status in the group.</summary>
		public const string FIELD_GROUPS_POSTINGSTATUS = "Groups.PostingStatus";
		/// <summary>The field name for the message count in the group.</summary>
		public const string FIELD_GROUPS_MESSAGECOUNT = "Groups.MessageCount";
		/// <summary>The field name for the last message date in the group.</summary>
		public const string FIELD_GROUPS_LASTMESSAGEDATE = "Groups.LastMessageDate";
		/// <summary>The field name for the friendly group name.</summary>
		public const string FIELD_GROUPS_FRIENDLYNAME = "Groups.FriendlyName";
		/// <summary>The field name for the thread count in the group.</summary>
		public const string FIELD_GROUPS_THREADCOUNT = "Groups.ThreadCount";
		/// <summary>The field name for the group type in the group.</summary>
		public const string FIELD_GROUPS_GROUPTYPE = "Groups.GroupType";
		/// <summary>The field name for the group identifier in the cross reference table.</summary>
		public const string FIELD_GROUPMESSAGES_GROUPID = "GroupMessages.GroupID";
		/// <summary>The field name for the message identifier in the cross reference table.</summary>
		public const string FIELD_GROUPMESSAGES_MESSAGEID = "GroupMessages.MessageID";
		/// <summary>The field name for the group message identifier.</summary>
		public const string FIELD_GROUPMESSAGES_ID = "GroupMessages.ID";
		/// <summary>The field name for the parent group message identifier.</summary>
		public const string FIELD_GROUPMESSAGES_PARENTID = "GroupMessages.ParentID";
		/// <summary>The field name for the message identifier in the message.</summary>
		public const string FIELD_MESSAGES_MESSAGEID = "Messages.MessageID";
		/// <summary>The field name for the message subject.</summary>
		public const string FIELD_MESSAGES_SUBJECT = "Messages.Subject";
		/// <summary>The field name for the message posted date.</summary>
		public const string FIELD_MESSAGES_POSTEDDATE = "Messages.PostedDate";
		/// <summary>The field name for the timezone bias of the message date.</summary>
		public const string FIELD_MESSAGES_TIMEZONEBIAS = "Messages.TimeZoneBias";
		/// <summary>The field name for the message sender name.</summary>
		public const string FIELD_MESSAGES_FROMNAME = "Messages.FromName";
		/// <summary>The field name for the message body.</summary>
		public const string FIELD_MESSAGES_BODY = "Messages.Body";
		/// <summary>The field name for the list of referenced messages.</summary>
		public const string FIELD_MESSAGES_REFERENCEDMESSAGES = "Messages.ReferencedMessages";
		/// <summary>Depreciated.</summary>
		public const string FIELD_MESSAGES_BODYLINES = "Messages.BodyLines";
		/// <summary>Depreciated.</summary>
		public const string FIELD_MESSAGES_BODYBYTES = "Messages.BodyBytes";
		/// <summary>The field name for the mesage identifier in the headers table.</summary>
		public const string FIELD_HEADERS_MESSAGEID = "Headers.MessageID";
		/// <summary>The field name for the header name.</summary>
		public const string FIELD_HEADERS_HEADERNAME = "Headers.HeaderName";
		/// <summary>The field name for the header value.</summary>
		public const string FIELD_HEADERS_HEADERVALUE = "Headers.HeaderValue";

		#endregion

		#region Current (IDatabase) Property

		/// <summary>Stores the currently assign database module.</summary>
		static DatabaseModule _oCurrent;
		/// <summary>Gets or sets the active module that handles database services.</summary>
		public static DatabaseModule Current
		{
			get
			{
				// Every call in BrariZoTransaction reads this property, so it must be set before
				// any transaction is created.
				return _oCurrent;
			}
			set
			{
				_oCurrent = value;
			}
		}

		#endregion

		#region CreateParam Function

		/// <summary>Creates a paramerter object used for queries.</summary>
		/// <param name="field">The field or parameter in the query being set.</param>
		/// <param name="value">The actual value to be used in the query.</param>
		/// <returns>an initialized ParameterSettings object.</returns>
		public static ParameterSettings CreateParam(string field, object value)
		{
			// Fields not listed below get Size -1, and Precision and Scale are always -1, so those
			// values are left for the database module to interpret.
			ParameterSettings oReturn = new ParameterSettings();
			// The switch matches the exact constant text, so a field name with different case or
			// without its table prefix falls to the default size.
			switch (field)
			{
				// These text fields share a 255 size; a message identifier uses this size whether
				// it comes from the Messages, GroupMessages or Headers table.
				case FIELD_SERVERS_NAME:
				case FIELD_SERVERS_VIRTUALPATH:
				case FIELD_SERVERS_NEWSGROUPS:
				case FIELD_GROUPS_NAME:
				case FIELD_MESSAGES_MESSAGEID:
				case FIELD_GROUPMESSAGES_MESSAGEID:
				case FIELD_HEADERS_MESSAGEID:
					oReturn.Size = 255;
					break;
				case FIELD_HEADERS_HEADERNAME:
					oReturn.Size = 80;
					break;
				case FIELD_GROUPS_POSTINGSTATUS:
					// The posting status is a single character, so the size is 1.
					oReturn.Size = 1;
					break;
				default:
					oReturn.Size = -1;
					break;
			}
			oReturn.Precision = -1;
			oReturn.Scale = -1;
			oReturn.Value = value;
			// A null value has no type to inspect, so it is typed as AnsiString; the parameter
			// value itself stays null.
			if (value == null)
			{
				oReturn.DbType = DbType.AnsiString;
			}
			else
			{
				// Only string, int and DateTime are matched exactly; any other type, including
				// long, bool or a nullable int holding a value, leaves DbType at whatever
				// ParameterSettings starts with.
				Type oType = value.GetType();
				// Strings map to AnsiString rather than String, so they are sent as non-Unicode
				// text.
				if (oType == typeof(string))
				{
					oReturn.DbType = DbType.AnsiString;
				}
				else if (oType == typeof(int))
				{
					oReturn.DbType = DbType.Int32;
				}
				else if (oType == typeof(System.DateTime))
				{
					oReturn.DbType = DbType.DateTime;
				}
			}
			return oReturn;
		}

		#endregion
	}
}
