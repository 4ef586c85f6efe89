// Stand-in for System.ServiceProcess.ServiceController (Windows service control), which Mono 6.8
// does not implement. A service named N is the program N.exe beside this assembly, run by Mono's
// mono-service with the lock file N.lock beside it: Start runs it, Stop ends it through the process id
// in its lock file, and Status says Running while that process lives, else Stopped.
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace System.ServiceProcess
{
	public enum ServiceControllerStatus
	{
		Stopped = 1,
		Running = 4
	}

	public class ServiceController : Component
	{
		private string _strServiceName;

		public ServiceController()
		{
		}

		public ServiceController(string name)
		{
			_strServiceName = name;
		}

		public string ServiceName
		{
			get { return _strServiceName; }
			set { _strServiceName = value; }
		}

		private string LockFile
		{
			get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _strServiceName + ".lock"); }
		}

		private Process RunningProcess
		{
			get
			{
				try
				{
					return Process.GetProcessById(int.Parse(File.ReadAllText(LockFile).Trim()));
				}
				catch (Exception)
				{
					return null;
				}
			}
		}

		public ServiceControllerStatus Status
		{
			get { return RunningProcess == null ? ServiceControllerStatus.Stopped : ServiceControllerStatus.Running; }
		}

		public void Refresh()
		{
		}

		public void Start()
		{
			string strProgram = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _strServiceName + ".exe");

			if (!File.Exists(strProgram))
			{
				throw new InvalidOperationException("Cannot start service " + _strServiceName + ": " + strProgram + " is missing");
			}

			ProcessStartInfo oStart = new ProcessStartInfo("mono-service", "-l:" + LockFile + " -d:\"" + Path.GetDirectoryName(strProgram) + "\" \"" + strProgram + "\"");
			oStart.UseShellExecute = false;
			Process.Start(oStart).WaitForExit();
		}

		public void Stop()
		{
			Process oProcess = RunningProcess;

			if (oProcess != null)
			{
				Process.Start("kill", oProcess.Id.ToString()).WaitForExit();
			}
		}

		public void WaitForStatus(ServiceControllerStatus desiredStatus)
		{
			while (Status != desiredStatus)
			{
				Thread.Sleep(250);
			}
		}

		public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
		{
			DateTime dtEnd = DateTime.Now + timeout;

			while (Status != desiredStatus)
			{
				if (DateTime.Now > dtEnd)
				{
					throw new TimeoutException("The service " + _strServiceName + " did not reach " + desiredStatus);
				}

				Thread.Sleep(250);
			}
		}
	}
}
