// Stands in for the vendor's design-time attributes and editors (Infragistics.WebUI.Design), its
// client-script URL helper (Infragistics.WebUI.Shared.Util.ClientScript) and the border, margin and
// padding details of its styles. No designer and no client script are rebuilt.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Infragistics.WebUI.Design
{
	/// <summary>
	/// Adds nothing to UITypeEditor, whose edit style is None, so a property grid offers no file
	/// picker for a property that names this editor.
	/// </summary>
	public class FilePathUIEditor : UITypeEditor
	{
	}

	public class TagConverter : StringConverter
	{
	}

	public enum FileTypes { IMG }

	[AttributeUsage(AttributeTargets.All)]
	public sealed class ClientSideEventArgumentsAttribute : Attribute
	{
		public ClientSideEventArgumentsAttribute(string arguments)
		{
		}
	}

	[AttributeUsage(AttributeTargets.All)]
	public sealed class SwitchToDesignViewAttribute : Attribute
	{
		public SwitchToDesignViewAttribute(bool switchView)
		{
		}
	}

	[AttributeUsage(AttributeTargets.All)]
	public sealed class IntellisenseTargetNamespaceAttribute : Attribute
	{
		public IntellisenseTargetNamespaceAttribute(string targetNamespace)
		{
		}
	}

	[AttributeUsage(AttributeTargets.All)]
	public sealed class FileEditorTypeAttribute : Attribute
	{
		public FileEditorTypeAttribute(FileTypes type)
		{
		}
	}
}

namespace Infragistics.WebUI.Shared.Util
{
	/// <summary>Resolves the URLs of the vendor's client files (scripts, images, style sheets under /ig_common/).</summary>
	public class ClientScript
	{
		private const string CommonDirectory = "/ig_common/";

		public static bool IsScriptDirectoryDefinedInConfig()
		{
			return false;
		}

		public static string ResolveUrl(string url, Control control)
		{
			return control == null ? url : control.ResolveUrl(url);
		}

		public static string ResolveImageDirectory(string directory, Control control)
		{
			return ResolveDirectory(directory, CommonDirectory + "images/", control);
		}

		public static string ResolveCSSDirectory(string directory, Control control)
		{
			return ResolveDirectory(directory, CommonDirectory + "styles/", control);
		}

		private static string ResolveDirectory(string directory, string fallback, Control control)
		{
			string dir = string.IsNullOrEmpty(directory) ? fallback : ResolveUrl(directory, control);
			return dir.EndsWith("/") ? dir : dir + "/";
		}

		public static string GetWebResourceUrl(Page page, Type type, string resourceName)
		{
			return page.ClientScript.GetWebResourceUrl(type, resourceName);
		}

		public static string RegisterCommonScriptResource(Control control, Page page, string scriptPath)
		{
			return string.IsNullOrEmpty(scriptPath) ? CommonDirectory + "scripts/ig_shared.js" : ResolveUrl(scriptPath, control);
		}

		public static string ResolveAndRegisterClientScriptInclude(string directory, string resourcePath, string scriptPath, string fileName, Control control, string key, Type type)
		{
			string url = string.IsNullOrEmpty(scriptPath) ? CommonDirectory + "scripts/" + fileName : ResolveUrl(scriptPath, control);
			if (control.Page != null)
				control.Page.ClientScript.RegisterClientScriptInclude(type, key, url);
			return url;
		}
	}
}

namespace Infragistics.WebUI
{
	/// <summary>Lets 008 and 013 name Util.ClientScript from namespace Infragistics.WebUI.*.</summary>
	namespace Util
	{
		public class ClientScript : Infragistics.WebUI.Shared.Util.ClientScript
		{
		}
	}
}

namespace Infragistics.WebUI.Shared
{
	/// <summary>Per-side border colours, styles and widths of a style.</summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class BorderDetails
	{
		public Color ColorLeft, ColorTop, ColorRight, ColorBottom;
		public BorderStyle StyleLeft, StyleTop, StyleRight, StyleBottom;
		public Unit WidthLeft, WidthTop, WidthRight, WidthBottom;

		public bool IsEmpty
		{
			get
			{
				return ColorLeft.IsEmpty && ColorTop.IsEmpty && ColorRight.IsEmpty && ColorBottom.IsEmpty
					&& StyleLeft == BorderStyle.NotSet && StyleTop == BorderStyle.NotSet && StyleRight == BorderStyle.NotSet && StyleBottom == BorderStyle.NotSet
					&& WidthLeft.IsEmpty && WidthTop.IsEmpty && WidthRight.IsEmpty && WidthBottom.IsEmpty;
			}
		}
	}

	/// <summary>Per-side sizes of a margin or padding.</summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class Spacing
	{
		public Unit Left, Top, Right, Bottom;

		public bool IsEmpty
		{
			get { return Left.IsEmpty && Top.IsEmpty && Right.IsEmpty && Bottom.IsEmpty; }
		}
	}

	public class Margin : Spacing
	{
	}

	public class Padding : Spacing
	{
	}
}
