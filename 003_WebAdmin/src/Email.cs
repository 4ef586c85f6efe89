/*
 * Exposes web methods that read and write the SMTP settings kept in the CoreCommands module's
 * CommonSettings. The getter copies five fields into a new EmailSettings, and the update copies
 * the same five back onto the settings object from the core service and then saves it. No earlier
 * values are restored, so if the save throws the settings object keeps the new values.
 */
using System.Web;
using System.Web.UI;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using Microsoft.Web.Services3;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.CoreCommands;

/// <summary>
/// Email Settings Webservice
/// </summary>
[WebService(Namespace = "http://www.zenbera.co.uk/brarizo/webservices/host")]
[Microsoft.Web.Services3.PolicyAttribute("ServicePolicy")]
[WebServiceBinding( ConformsTo = WsiProfiles.BasicProfile1_1)]
public class EmailService : WebService
{
	public EmailService()
	{
	}

	private CommonSettings GetSettings()
	{
		return (CommonSettings)CoreService.Current.GetModuleSettings( typeof( CoreCommands ) );
	}

	private void SaveSettings()
	{
		CoreService.Current.SaveSettings( typeof( CoreCommands ) );
	}

	[WebMethod] public EmailSettings GetEmailSettings()
	{
		EmailSettings settings = new EmailSettings();

		CommonSettings cs = GetSettings();
		settings.Server		 	= cs.SMTPServer;
		settings.Port			= cs.SMTPPort;
		settings.Username		= cs.SMTPUsername;
		settings.Password		= cs.SMTPPassword;
		settings.FromAddress	= cs.SMTPFromAddress;

		return settings;
	}

	/// <summary>
	/// Fields are copied without checks; null strings and a zero port are stored as given.
	/// </summary>
	[WebMethod] public void UpdateEmailSettings( EmailSettings settings )
	{
		CommonSettings cs		= GetSettings();
		cs.SMTPServer			= settings.Server;
		cs.SMTPPort				= settings.Port;
		cs.SMTPUsername			= settings.Username;
		cs.SMTPPassword			= settings.Password;
		cs.SMTPFromAddress		= settings.FromAddress;

		SaveSettings();
	}

}

/// <summary>
/// Serializable carrier for the five SMTP fields; a new instance holds null strings and port 0.
/// </summary>
public class EmailSettings
{
	public EmailSettings()
	{
	}		

	private string _strServer;
	
	public string Server
	{
		get { return _strServer; }
		set { _strServer = value; }
	}

	private int _iPort;

	public int Port
	{
		get { return _iPort; }
		set { _iPort = value; }
	}

	private string _strUsername;
	
	public string Username
	{
		get { return _strUsername; }
		set { _strUsername = value; }
	}
	
	private string _strPassword;

	public string Password
	{
		get { return _strPassword; }
		set { _strPassword = value; }
	}

	private string _strFromAddress;
	
	public string FromAddress
	{
		get { return _strFromAddress; }
		set { _strFromAddress = value; }
	}
}
