/*
 * Looks up localized strings in one embedded resource set through a single lazily created loader
 * shared by all callers; each GetString overload passes a null culture or null arguments down to
 * the four-argument one.
 */
using System.Globalization;
using System.Resources;

namespace Infragistics.WebUI.WebDialog
{
	internal sealed class SR
	{
		private static SR loader;

		private ResourceManager resources;

		private SR() 
		{
			string assemblyName = "Infragistics.WebUI.WebSchedule.Strings";

			this.resources = new ResourceManager(assemblyName, GetType().Assembly);
		}

		/// <summary>
		/// The second null test inside the lock keeps two threads from both creating a loader.
		/// </summary>
		private static SR GetLoader() 
		{
			if (loader == null) 
			{
				lock(typeof(SR)) 
				{
					if (loader == null) 
					{
						loader = new SR();
					}
				}
			}
			return loader;
		}

		public static string GetString(string name) 
		{
			return GetString(null, name);
		}

		public static string GetString(string name, params object[] args) 
		{
			return GetString(null, name, args);
		}

		public static string GetString(CultureInfo culture, string name) 
		{
			return GetString(culture, name, null);
		}

		public static string GetString(CultureInfo culture, string name, params object[] args) 
		{
			SR sys = GetLoader();
			if (sys == null)
				return null;

			// A null culture makes ResourceManager use the current UI culture.
			string res = sys.resources.GetString(name, culture);
		
			if (args != null && args.Length > 0) 
			{
				return string.Format(res, args);
			}
			else 
			{
				// A missing key returns the key itself, so GetString("Behavior") yields "Behavior"
				// when no entry exists.
				if( res == null )
					return name;
				return res;
			}
		}
	}

}
