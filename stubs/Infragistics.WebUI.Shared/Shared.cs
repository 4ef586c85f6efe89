// Stands in for the vendor's Infragistics.WebUI.Shared assembly: the base classes, style and licence
// plumbing that the commit's Infragistics pieces (005-013) compile against. Only members those
// pieces use are here; the vendor's client scripts, designers and style sheets are not rebuilt.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Infragistics.Shared
{
	/// <summary>A calendar date without time.</summary>
	public struct SmartDate
	{
		public int Year, Month, Day;
	}
}

namespace Infragistics.WebUI.Shared
{
	/// <summary>An object with a string key, found by key in its collection.</summary>
	public class KeyedObjectBase
	{
		private string key;

		public virtual string Key
		{
			get { return key; }
			set { key = value; }
		}
	}

	public enum Cursors { NotSet, Default, Auto, Crosshair, Pointer, Move, Text, Wait, Help, Hand }

	public enum BrowserTarget { Auto, UpLevel, IE5, IE6, Mozilla, XML }

	public enum ProductType { Enterprise }

	/// <summary>A web style with the vendor's additions: text alignment and dirty tracking.</summary>
	public class Style : System.Web.UI.WebControls.Style
	{
		public Style()
		{
		}

		public Style(StateBag bag) : base(bag)
		{
		}

		public HorizontalAlign TextAlign
		{
			get { object o = ViewState["TextAlign"]; return o == null ? HorizontalAlign.NotSet : (HorizontalAlign)o; }
			set { ViewState["TextAlign"] = value; }
		}

		public new bool IsEmpty()
		{
			return base.IsEmpty && TextAlign == HorizontalAlign.NotSet;
		}

		public new void SetDirty()
		{
			base.SetDirty();
		}

		public void MergeWith(System.Web.UI.WebControls.Style style, bool overwrite)
		{
			if (overwrite)
				CopyFrom(style);
			else
				MergeWith(style);
		}

		public static bool HasData(System.Web.UI.WebControls.Style style)
		{
			return style != null && !style.IsEmpty;
		}

		public void SetDesignerOwner(Control owner, string propertyName)
		{
		}
	}

	/// <summary>A sub-object whose state lives in its own view state.</summary>
	public class WebComponentBase : IStateManager
	{
		private StateBag viewState;

		protected StateBag ViewState
		{
			get
			{
				if (viewState == null)
				{
					viewState = new StateBag();
					if (isTracking)
						((IStateManager)viewState).TrackViewState();
				}
				return viewState;
			}
		}

		private bool isTracking;

		public bool IsTrackingViewState { get { return isTracking; } }

		public void TrackViewState()
		{
			isTracking = true;
			if (viewState != null)
				((IStateManager)viewState).TrackViewState();
		}

		public object SaveViewState()
		{
			return viewState == null ? null : ((IStateManager)viewState).SaveViewState();
		}

		public void LoadViewState(object state)
		{
			if (state != null)
				((IStateManager)ViewState).LoadViewState(state);
		}
	}

	/// <summary>Design-time editor of text alignment (no designer here).</summary>
	public class TextAlignEditor : UITypeEditor
	{
	}

	public static class ImageUrls
	{
		/// <summary>The progress indicator image beside the page.</summary>
		public static string getProgressIndicatorImage(Page page)
		{
			return "ig_progressIndicator.gif";
		}
	}

	/// <summary>Shared style sheet of a page's Infragistics controls; the stand-ins render inline styles.</summary>
	public class StyleRepository
	{
		public static StyleRepository Create()
		{
			return new StyleRepository();
		}

		public void AddStyle(object owner, System.Web.UI.WebControls.Style style, int priority)
		{
		}

		public void AddInclusion(string link)
		{
		}

		public void RegisterControl(Control control)
		{
		}

		public void UnregisterControl(Control control, bool saveStyles)
		{
		}
	}

	public interface IProvideStyleSheet
	{
	}

	public class ParsedStyleCollection : ArrayList
	{
	}

	/// <summary>Parses a control's CSS style sheet at design time; never at run time.</summary>
	public class CSSParser
	{
		public class CannotParseCssException : Exception
		{
		}

		public void CheckForCssStyleSheet(Control control, ISite site, bool designTime)
		{
		}
	}

	/// <summary>Base of the vendor's panel-like controls.</summary>
	public class WebPanelBase : WebControl
	{
		public virtual string ImageDirectory
		{
			get { return (string)ViewState["ImageDirectory"] ?? string.Empty; }
			set { ViewState["ImageDirectory"] = value; }
		}

		public virtual BrowserTarget BrowserTarget
		{
			get { object o = ViewState["BrowserTarget"]; return o == null ? BrowserTarget.Auto : (BrowserTarget)o; }
			set { ViewState["BrowserTarget"] = value; }
		}

		[PersistenceMode(PersistenceMode.InnerProperty), TemplateInstance(TemplateInstance.Single)]
		public virtual ITemplate Template { get; set; }

		/// <summary>The control's own style, as the vendor's style type.</summary>
		public new Style Style
		{
			get { return (Style)ControlStyle; }
		}

		protected override System.Web.UI.WebControls.Style CreateControlStyle()
		{
			return new Style(ViewState);
		}

		protected bool IsDesignMode
		{
			get { return Site != null && Site.DesignMode; }
		}

		private Hashtable classNames = new Hashtable();

		protected void SetInternalDefaultClassName(System.Web.UI.WebControls.Style style, string className)
		{
			classNames[style] = className;
		}

		protected string GetInternalDefaultClassName(System.Web.UI.WebControls.Style style)
		{
			return (string)classNames[style];
		}

		protected string GetInternalClassName(System.Web.UI.WebControls.Style style)
		{
			return string.IsNullOrEmpty(style.CssClass) ? GetInternalDefaultClassName(style) : style.CssClass;
		}

		protected void UpdateDesigner(string propertyName)
		{
		}
	}

	// Licence plumbing. The vendor's licences cannot be had: the provider grants none, so
	// LicenseManager.Validate refuses every licensed component.

	public abstract class UltraProductInfoBase
	{
	}

	public class UltraProductInfo : UltraProductInfoBase
	{
		public UltraProductInfo(string name, string keyPath, string code, Guid id, bool isSuite, ProductType type, int major, int minor)
		{
		}
	}

	public abstract class UltraLicenseAttributeBase : Attribute
	{
		protected UltraLicenseAttributeBase(string componentName)
		{
		}

		public abstract UltraProductInfoBase[] LicensedWithProducts { get; }
	}

	public abstract class UltraLicense : License
	{
	}

	public class UltraLicenseProvider : LicenseProvider
	{
		/// <summary>Grants no licence.</summary>
		public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
		{
			return null;
		}
	}

	public interface IUltraLicensedComponent
	{
		UltraLicense License { get; }
	}
}

namespace Infragistics.WebUI.Shared.Render
{
	public interface IUIHierarchyNode
	{
	}
}

namespace Infragistics.WebUI.Shared.MultiPagedRendering
{
	internal class NamespaceHolder
	{
	}
}

namespace Infragistics.WebUI.UltraControlResources
{
	internal class NamespaceHolder
	{
	}
}
