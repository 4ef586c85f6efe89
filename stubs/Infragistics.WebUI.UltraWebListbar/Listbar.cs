// Stands in for the vendor's UltraWebListbar control and the types around its Group
// (Infragistics.WebUI.UltraWebListbar); compiled into part 006 so the commit's Group.cs builds.
// Only what Group uses is here; the listbar's rendering and client script are not rebuilt.
using System;
using System.Collections;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Infragistics.WebUI.UltraWebListbar
{
	public enum ViewType { Listbar, ExplorerBar }
	public enum PostChange { Off, On }
	public enum ItemIconStyle { NotSet, Large, Small }
	public enum ItemSelectionStyle { NotSet, ItemAndIcon, Icon }
	public enum ImageTextAlign { NotSet, Left, Right }

	/// <summary>Hides a property at design time from listbars of another view type.</summary>
	[AttributeUsage(AttributeTargets.Property)]
	internal sealed class HideFromTypeAttribute : Attribute
	{
		internal ViewType hiddenFrom;

		public HideFromTypeAttribute(ViewType hiddenFrom)
		{
			this.hiddenFrom = hiddenFrom;
		}
	}

	/// <summary>The look of a group's header.</summary>
	public class HeaderAppearance : IStateManager
	{
		private StateBag viewState = new StateBag();

		public bool IsEmpty { get { return viewState.Count == 0; } }

		internal void SetDirty()
		{
			viewState.SetDirty(true);
		}

		bool IStateManager.IsTrackingViewState { get { return ((IStateManager)viewState).IsTrackingViewState; } }
		void IStateManager.LoadViewState(object state) { ((IStateManager)viewState).LoadViewState(state); }
		object IStateManager.SaveViewState() { return ((IStateManager)viewState).SaveViewState(); }
		void IStateManager.TrackViewState() { ((IStateManager)viewState).TrackViewState(); }
	}

	public class Item
	{
		internal void SetDirty()
		{
		}
	}

	/// <summary>The items of a group, kept in view state with it.</summary>
	public class Items : CollectionBase, IStateManager
	{
		internal Group ownerGroup;
		private bool tracking;

		internal Items(Group group)
		{
			ownerGroup = group;
		}

		internal void setReferences()
		{
		}

		bool IStateManager.IsTrackingViewState { get { return tracking; } }
		void IStateManager.LoadViewState(object state) { }
		object IStateManager.SaveViewState() { return null; }
		void IStateManager.TrackViewState() { tracking = true; }
	}

	public class Groups : CollectionBase
	{
		internal UltraWebListbar Control;

		public int IndexOf(Group group)
		{
			return List.IndexOf(group);
		}

		internal int index(Group group)
		{
			return List.IndexOf(group);
		}
	}

	/// <summary>The naming container of a group's template.</summary>
	public class TemplateGroup : Control, INamingContainer
	{
	}

	public class UltraWebListbar : WebControl
	{
		public ViewType ViewType { get; set; }
		internal PostChange postChangeGroupState;
		internal PostChange postChangeValidate;
		internal ArrayList visibleIndicies;
		internal ItemIconStyle ItemIconStyle2;
		internal ItemSelectionStyle ItemSelectionStyle2;

		public new void EnsureChildControls()
		{
			base.EnsureChildControls();
		}
	}
}
