using System;
using System.Web;

namespace LANNEVEL.BrariZo.Common
{
	/// <summary>
	/// This class extends the <see cref="LANNEVEL.Common.AspNetHandler.AspNetHandler"/> type. It is used
	/// to call the base <see cref="LANNEVEL.Common.AspNetHandler.AspNetHandler"/> constructor and set up
	/// defaults specific to BrariZo.
	/// </summary>
	public class AspNetHandler : LANNEVEL.Common.AspNetHandler.AspNetHandler
	{

		#region Constructors
		/// <summary>
		/// This constructor calls the behavior defined in the super-class's constructor and registers an
		/// exception handler to handle cleanup after unhandled exceptions occur.
		/// </summary>
		public AspNetHandler()
		{
			// Every handler instance adds another subscription to the app-domain event, so each
			// unhandled exception is logged once per constructed handler.
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
		}
		#endregion


		#region Exception Handler
		/// <summary>
		/// This method uses the <see cref="CoreService.LogUnhandledException"/> method to log unhandled
		/// exceptions.
		/// </summary>
		/// <param name="sender">The object in and appdomain that the exception occured in</param>
		/// <param name="e">The arguments of the exception</param>
		private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			// The app domain may be terminating when this runs, so logging is the only work done
			// here.
			CoreService.Current.LogUnhandledException(sender, e);
		}
		#endregion
	}
}
