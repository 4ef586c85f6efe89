using System.Xml.Serialization;

using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.Logging;

[Microsoft.Web.Services3.Policy("ServicePolicy")]
[System.Web.Services.WebService(Namespace = "http://www.newsserver.example/brarizo/webservices/host")]
[System.Web.Services.WebServiceBinding(ConformsTo = System.Web.Services.WsiProfiles.BasicProfile1_1)]
public class LoggingService : System.Web.Services.WebService {

	/// <summary>
	/// SOAP services need a public parameterless constructor.
	/// </summary>
	public LoggingService () {
	}

	#region Helper methods

	/// <summary>
	/// Gets the settings.
	/// </summary>
	private LoggingSettings GetSettings()
	{
		// Shared module settings; each Update method changes them in place and then saves.
		return (LoggingSettings)CoreService.Current.GetModuleSettings(typeof(LoggingModule));
	}

	/// <summary>
	/// Saves the settings.
	/// </summary>
	private void SaveSettings()
	{
		CoreService.Current.SaveSettings(typeof(LoggingModule));
	}

	#endregion

	#region Web service methods

	/// <summary>
	/// Returns the log path
	/// </summary>
	[System.Web.Services.WebMethod]
	public string GetLogPath()
	{
		return GetSettings().LogPath;
	}

	/// <summary>
	/// Updates the log path
	/// </summary>
	/// <param name="path">The log path</param>
	[System.Web.Services.WebMethod]
	public void UpdateLogPath(string path)
	{
		GetSettings().LogPath = path;
		// Each update saves the whole module at once, so four updates in a row mean four saves.
		SaveSettings();
	}


	/// <summary>
	/// Returns the maximum number of log files to keep
	/// </summary>
	[System.Web.Services.WebMethod]
	public int GetMaxLogs()
	{
		return GetSettings().MaxLogs;
	}

	/// <summary>
	/// Updates the maximum number of log files to keep
	/// </summary>
	/// <param name="maxLogs">The maximum number of logs to keep</param>
	[System.Web.Services.WebMethod]
	public void UpdateMaxLogs(int maxLogs)
	{
		GetSettings().MaxLogs = maxLogs;
		SaveSettings();
	}


	/// <summary>
	/// Returns whether to log the client host entry.
	/// </summary>
	[System.Web.Services.WebMethod]
	public bool GetLogClientHost()
	{
		return GetSettings().LogClientHost;
	}

	/// <summary>
	/// Updates whether to log the client host entry.
	/// </summary>
	/// <param name="logClientHost"></param>
	[System.Web.Services.WebMethod]
	public void UpdateLogClientHost(bool logClientHost)
	{
		GetSettings().LogClientHost = logClientHost;
		SaveSettings();
	}


	/// <summary>
	/// Returns whether to log passwords.
	/// </summary>
	[System.Web.Services.WebMethod]
	public bool GetLogPasswords()
	{
		// Only reads the flag; whether passwords are logged depends on the logging module.
		return GetSettings().LogPasswords;
	}

	/// <summary>
	/// Updates whether to log passwords.
	/// </summary>
	/// <param name="logPasswords"></param>
	[System.Web.Services.WebMethod]
	public void UpdateLogPasswords(bool logPasswords)
	{
		// Saved like the other flags; this code asks for no extra confirmation.
		GetSettings().LogPasswords = logPasswords;
		SaveSettings();
	}

	#endregion
}
