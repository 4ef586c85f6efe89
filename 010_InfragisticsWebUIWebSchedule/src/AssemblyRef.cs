/*
 * Holds string constants: assembly-qualified type names for design-time use, and the names of
 * embedded script and image resources. The design-time names all end with one shared version,
 * culture and key suffix, so changing that constant changes each of them.
 */
using System;
using System.Xml.Serialization;

using Infragistics.WebUI.WebSchedule;

namespace Infragistics.WebUI.WebSchedule
{
	/// <summary>
	/// Constains any constant values that necessary for settting up.
	/// </summary>
	class AssemblyRef
	{
		// BaseResourceName must point to the default resource file under current namespace.

		#region Const Members

		const string AssemblyVersionString = "Version=6.2.20062.1079, Culture=neutral, PublicKeyToken=7dd5c3163f2cd0cb";

		public const string BaseResourceName				= "Infragistics.WebUI.WebSchedule.strings";

		public const string Design							= "Pelvalio.WebUI.Design.v6.2, " + AssemblyRef.AssemblyVersionString;
		/// <summary>
		/// This constant uses DesignerAssembly, which is declared below it; C# allows this because
		/// constants may refer to later constants.
		/// </summary>
		public const string Designer						= "Infragistics.WebUI.WebSchedule.Design.WebDateChooserDesigner, " + AssemblyRef.DesignerAssembly;
		public const string DesignerAssembly                = "Pelvalio.WebUI.WebDateChooser.v6.2.Design, " + AssemblyRef.AssemblyVersionString;


		public const string StyleEditor						= "Infragistics.WebUI.Design.StyleEditor, Pelvalio.WebUI.Design.v6.2, " + AssemblyRef.AssemblyVersionString;

		/// <summary>
		/// These resource names add the namespace to the file name, and must match the embedded
		/// resource names exactly.
		/// </summary>
		public const string ResCalendarJavaScript			= "Infragistics.WebUI.WebSchedule.ig_calendar.js";
		public const string ResDropDownJavaScript			= "Infragistics.WebUI.WebSchedule.ig_WebDropDown.js";

		public const string ResImageUp						= "Infragistics.WebUI.WebSchedule.Res.igsch_xpblueup.gif";
		public const string ResImageDown					= "Infragistics.WebUI.WebSchedule.Res.igsch_xpbluedn.gif";

		#endregion // Const Members
	}
}
