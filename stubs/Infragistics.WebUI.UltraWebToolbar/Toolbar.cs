// Stands in for the vendor's UltraWebToolbar control and the base types of its buttons
// (Infragistics.WebUI.UltraWebToolbar); compiled into part 008 so the commit's TBarButton.cs
// builds. Only what TBarButton uses is here; the toolbar's rendering and client script are not
// rebuilt.
using System;
using System.Collections;
using System.Web.UI;
using System.Web.UI.WebControls;
using Style = Infragistics.WebUI.Shared.Style;

namespace Infragistics.WebUI.UltraWebToolbar
{
	public enum PostChange { Off, On }
	public enum TargetUrlTriggerMode { OnToggleSelectOff, OnToggleSelectOn, Always }
	public enum ButtonEvent { Click }

	/// <summary>Creates the client event holders of a button type.</summary>
	public class EventFactory
	{
		private Type eventType;

		public static EventFactory CreateFactory(Type eventType)
		{
			EventFactory factory = new EventFactory();
			factory.eventType = eventType;
			return factory;
		}
	}

	public interface IButtonImagePropertySpecifiedFlagProvider
	{
		bool IsDefaultImageSpecified { get; }
		bool IsSelectedImageSpecified { get; }
		bool IsHoverImageSpecified { get; }
		bool IsDisabledImageSpecified { get; }
	}

	/// <summary>Supplies a button's image URLs in place of its own properties.</summary>
	public interface IButtonImagePropertyProvider
	{
		bool RequiresChangeIndicators { get; }
		IButtonImagePropertySpecifiedFlagProvider SpecifiedFlags { set; }
		string GetDefaultImage();
		string GetSelectedImage();
		string GetHoverImage();
		string GetDisabledImage();
	}

	public interface ITBarButton
	{
		TBarButton Button { get; }
	}

	/// <summary>Writes the CSS rules of the toolbar's items.</summary>
	public class ToolBarRendererBase
	{
		internal bool IsRenderingButton;

		internal string writeStyles(Style style, string newline, string imageUrl)
		{
			CssStyleCollection attributes = style.GetStyleAttributes(null);
			System.Text.StringBuilder css = new System.Text.StringBuilder();
			foreach (string key in attributes.Keys)
				css.Append(key).Append(':').Append(attributes[key]).Append(';').Append(newline);
			return css.ToString();
		}
	}

	/// <summary>A focusable toolbar item kept in view state.</summary>
	public abstract class TBFocusable : ICloneable
	{
		private StateBag viewState = new StateBag();
		internal PostChange postChangeState;

		public object Parent { get; set; }
		public string AccessKey { get; set; }
		public short TabIndex { get; set; }
		public object Tag { get; set; }
		public string ToolTip { get; set; }
		public bool Visible { get; set; }

		internal StateBag ViewState { get { return viewState; } }

		public UltraWebToolbar ToolBar
		{
			get
			{
				TBButtonGroup group = Parent as TBButtonGroup;
				return (group != null ? group.Parent : Parent) as UltraWebToolbar;
			}
		}

		protected bool IsTrackingViewState { get { return ((IStateManager)viewState).IsTrackingViewState; } }

		protected void TrackViewState()
		{
			((IStateManager)viewState).TrackViewState();
		}

		protected void LoadViewState(object state)
		{
			if (state != null)
				((IStateManager)viewState).LoadViewState(state);
		}

		protected object SaveViewState()
		{
			return ((IStateManager)viewState).SaveViewState();
		}

		public object Clone()
		{
			return MemberwiseClone();
		}

		protected internal string MergeWithDefaultClsName(string className)
		{
			return className;
		}

		protected internal abstract bool HasDefaultImage { get; }
		protected internal abstract bool HasHoverImage { get; }
		protected internal abstract bool HasSelectedImage { get; }
		protected internal abstract bool HasDefaultStyle { get; }
		protected internal abstract bool HasHoverStyle { get; }
		protected internal abstract bool HasSelectedStyle { get; }
		protected internal abstract string GetDefaultImage();
		protected internal abstract string GetSelectedImage();
		protected internal abstract string GetHoverImage();
		protected internal abstract string GetDefStyleClsName();
		protected internal abstract string GetHovStyleClsName();
		protected internal abstract string GetSelStyleClsName();
		protected internal abstract string WriteDefaultStyle(ToolBarRendererBase renderer, string newline);
		protected internal abstract string WriteSelectedStyle(ToolBarRendererBase renderer, string newline);
		protected internal abstract string WriteHoverStyle(ToolBarRendererBase renderer, string newline);
	}

	public class ButtonsCollection : CollectionBase
	{
		public int Index(TBarButton button)
		{
			return List.IndexOf(button);
		}
	}

	public class TBButtonGroup
	{
		internal string MergeWithDefaultClsName(string className) { return className; }

		internal PostChange postChangeState;

		public object Parent { get; set; }
		public ButtonsCollection Buttons { get; } = new ButtonsCollection();

		internal string GetDefStyleClsName() { return string.Empty; }
		internal string GetHovStyleClsName() { return string.Empty; }
		internal string GetSelStyleClsName() { return string.Empty; }
	}

	public class ItemsCollection : CollectionBase
	{
		public int Index(object item)
		{
			return List.IndexOf(item);
		}
	}

	/// <summary>The toolbar's render settings.</summary>
	internal class RenderProps
	{
		internal string ImageDirectory;
	}

	public class UltraWebToolbar : WebControl
	{
		internal PostChange postChangeState;
		internal PostChange postChangeValidate;
		internal RenderProps rp = new RenderProps();
		internal bool HasNotInitialized;

		public ItemsCollection Items { get; } = new ItemsCollection();
		public Style DefaultStyle { get; } = new Style();
		internal Style HoverStyleMerged { get; } = new Style();
		internal Style SelectedStyleMerged { get; } = new Style();

		internal string GetDefStyleClsName() { return string.Empty; }
		internal string GetHovStyleClsName() { return string.Empty; }
		internal string GetSelStyleClsName() { return string.Empty; }

		/// <summary>Lets the toolbar refuse a button's change of visibility (it never does).</summary>
		internal bool OnVisibleChanging(TBarButton button, bool visible)
		{
			return true;
		}
	}
}
