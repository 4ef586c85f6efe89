namespace Infragistics.WebUI.WebNavBar
{
	using System;
	using System.Web.UI;	
	using System.ComponentModel;
	using System.Security.Permissions;
	using System.Web.UI.Design;
	using System.Web.UI.WebControls;
	using Infragistics.WebUI.UltraWebGrid;

	/// <summary>
	/// This class describes a clientside event that will can call your function on specified events<br/><br/>
	/// Specifying this on the designer will automatically insert the <b>script</b> tags for you into your form
	/// </summary>
	public class ClientSideEvents : IStateManager
	{
		/// <summary>
		/// When set, this instance holds no state of its own. All view state reads go through the
		/// parent, as the ViewState getter below shows.
		/// </summary>
		internal WebNavBar parent = null;
		/// <summary>
		/// The designer type is named by string, so the editor is only loaded at design time. The
		/// runtime assembly needs no reference to the design assembly.
		/// </summary>
		private const string ClientSideEventEditor = "Infragistics.WebUI.Design.ClientSideEventEditor, Pelvalio.WebUI.Design.v6.2, Version=6.2.20062.1079, Culture=neutral, PublicKeyToken=7dd5c3163f2cd0cb";
		
		/// <summary>
		/// Creates a new instance of this class.
		/// </summary>
		public ClientSideEvents()
		{

		}

		/// <summary>
		/// A parameterized constructor for internal use.
		/// </summary>                           
		internal ClientSideEvents(WebNavBar parent)
		{
			// Instances built with a parent share the parent's view state instead of keeping their
			// own bag.
			this.parent = parent;
		}

		/// <summary>
		/// <b>String - Default : ""</b><br/>
		/// The name of your clientside function called when the user clicks on an item<br/>
		/// </summary>		
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_Click")]
		[Editor(ClientSideEventEditor, typeof(System.Drawing.Design.UITypeEditor) )]
		[Infragistics.WebUI.Design.ClientSideEventArguments("oNavBar, oButton, oEvent" )]
		[NotifyParentProperty(true)]
		public string Click
		{
			get
			{
				// An unset key reads back as null, not the empty string named in DefaultValue.
				// Callers have to treat null and "" alike as no handler. The same holds for every
				// property below.
				object b = this.ViewState["Click"];
				if ( b != null )
					return (string)b;
				else
					return null;
			}
			set
			{
				// Assigning null stores null under the key, and the getter then returns null
				// again, so the handler reads as unset.
				this.ViewState["Click"] = value;
			}
		}

		/// <summary>
		/// <b>String - Default : ""</b><br/>
		/// The name of your clientside function called when the navbar has finished initializing<br/>
		/// </summary>
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_Initialize")]
		[Editor(ClientSideEventEditor, typeof(System.Drawing.Design.UITypeEditor) )]
		[Infragistics.WebUI.Design.ClientSideEventArguments("oNavBar, oEvent" )]
		[NotifyParentProperty(true)]
		public string Initialize
		{
			get
			{
				object b = this.ViewState["Initialize"];
				if ( b != null )
					return (string)b;
				else
					return null;
			}
			set
			{
				this.ViewState["Initialize"] = value;
			}
		}		
		

		/// <summary>
		/// <b>String - Default : ""</b><br/>
		/// The name of your clientside function called when the user hovers over a navbar item<br/>
		/// </summary>
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_MouseOver")]
		[Editor(ClientSideEventEditor, typeof(System.Drawing.Design.UITypeEditor) )]
		[Infragistics.WebUI.Design.ClientSideEventArguments("oNavBar, oItem, oEvent" )]
		[NotifyParentProperty(true)]
		public string MouseOver
		{
			get
			{
				object b = this.ViewState["MouseOver"];
				if ( b != null )
					return (string)b;
				else
					return null;
			}
			set
			{
				this.ViewState["MouseOver"] = value;
			}
		}

		/// <summary>
		/// <b>String - Default : ""</b><br/>
		/// The name of your clientside function called when the user moves off the navbar item<br/>
		/// </summary>
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_MouseOut")]
		[Editor(ClientSideEventEditor, typeof(System.Drawing.Design.UITypeEditor) )]
		[Infragistics.WebUI.Design.ClientSideEventArguments("oNavBar, oButton, oEvent" )]
		[NotifyParentProperty(true)]
		public string MouseOut
		{
			get
			{
				object b = this.ViewState["MouseOut"];
				if ( b != null )
					return (string)b;
				else
					return null;
			}
			set
			{
				this.ViewState["MouseOut"] = value;
			}
		}		
		
		/// <summary>
		/// <b>String - Default : ""</b><br/>
		/// The name of your clientside function called before the toolbar moves to the first item anchor<br/>
		/// </summary>
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_BeforeMoveToStart")]
		[Editor(ClientSideEventEditor, typeof(System.Drawing.Design.UITypeEditor) )]
		[Infragistics.WebUI.Design.ClientSideEventArguments("oNavBar, oButton, oEvent" )]
		[NotifyParentProperty(true)]
		public string BeforeMoveToStart
		{
			get
			{
				object b = this.ViewState["BeforeMoveToStart"];
				if ( b != null )
					return (string)b;
				else
					return null;
			}
			set
			{
				this.ViewState["BeforeMoveToStart"] = value;
			}
		}
		
		/// <summary>
		/// <b>String - Default : ""</b><br/>
		/// The name of your clientside function called after the toolbar moves back to the first item anchor<br/>
		/// </summary>
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_AfterMoveToStart")]
		[Editor(ClientSideEventEditor, typeof(System.Drawing.Design.UITypeEditor) )]
		[Infragistics.WebUI.Design.ClientSideEventArguments("oNavBar, oButton, oEvent" )]
		[NotifyParentProperty(true)]
		public string AfterMoveToStart
		{
			get
			{
				object b = this.ViewState["AfterMoveToStart"];
				if ( b != null )
					return (string)b;
				else
					return null;
			}
			set
			{
				this.ViewState["AfterMoveToStart"] = value;
			}
		}		
	
		/// <summary>
		/// <b>String - Default : ""</b><br/>
		/// The name of your clientside function called before the toolbar moves back a page<br/>
		/// </summary>
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_BeforeMoveBackward")]
		[Editor(ClientSideEventEditor, typeof(System.Drawing.Design.UITypeEditor) )]
		[Infragistics.WebUI.Design.ClientSideEventArguments("oNavBar, oButton, oEvent" )]
		[NotifyParentProperty(true)]
		public string BeforeMoveBackward
		{
			get
			{
				object b = this.ViewState["BeforeMoveBackward"];
				if ( b != null )
					return (string)b;
				else
					return null;
			}
			set
			{
				this.ViewState["BeforeMoveBackward"] = value;
			}
		}
		
		/// <summary>
		/// <b>String - Default : ""</b><br/>
		/// The name of your clientside function called after the toolbar moves back a page<br/>
		/// </summary>
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_AfterMoveBackward")]
		[Editor(ClientSideEventEditor, typeof(System.Drawing.Design.UITypeEditor) )]
		[Infragistics.WebUI.Design.ClientSideEventArguments("oNavBar, oButton, oEvent" )]
		[NotifyParentProperty(true)]
		public string AfterMoveBackward
		{
			get
			{
				object b = this.ViewState["AfterMoveBackward"];
				if ( b != null )
					return (string)b;
				else
					return null;
			}
			set
			{
				this.ViewState["AfterMoveBackward"] = value;
			}
		}		
	
		/// <summary>
		/// <b>String - Default : ""</b><br/>
		/// The name of your clientside function called before the toolbar moves to the previous item anchor<br/>
		/// </summary>
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_BeforeMovePrev")]
		[Editor(ClientSideEventEditor, typeof(System.Drawing.Design.UITypeEditor) )]
		[Infragistics.WebUI.Design.ClientSideEventArguments("oNavBar, oButton, oEvent" )]
		[NotifyParentProperty(true)]
		public string BeforeMovePrev
		{
			get
			{
				object b = this.ViewState["BeforeMovePrev"];
				if ( b != null )
					return (string)b;
				else
					return null;
			}
			set
			{
				this.ViewState["BeforeMovePrev"] = value;
			}
		}
		
		/// <summary>
		/// <b>String - Default : ""</b><br/>
		/// The name of your clientside function called after the toolbar moves to the previous item anchor<br/>
		/// </summary>
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_AfterMovePrev")]
		[Editor(ClientSideEventEditor, typeof(System.Drawing.Design.UITypeEditor) )]
		[Infragistics.WebUI.Design.ClientSideEventArguments("oNavBar, oButton, oEvent" )]
		[NotifyParentProperty(true)]
		public string AfterMovePrev
		{
			get
			{
				object b = this.ViewState["AfterMovePrev"];
				if ( b != null )
					return (string)b;
				else
					return null;
			}
			set
			{
				this.ViewState["AfterMovePrev"] = value;
			}
		}
		
		/// <summary>
		/// <b>String - Default : ""</b><br/>
		/// The name of your clientside function called before the toolbar moves to the next item anchor<br/>
		/// </summary>
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_BeforeMoveNext")]
		[Editor(ClientSideEventEditor, typeof(System.Drawing.Design.UITypeEditor) )]
		[Infragistics.WebUI.Design.ClientSideEventArguments("oNavBar, oButton, oEvent" )]
		[NotifyParentProperty(true)]
		public string BeforeMoveNext
		{
			get
			{
				object b = this.ViewState["BeforeMoveNext"];
				if ( b != null )
					return (string)b;
				else
					return null;
			}
			set
			{
				this.ViewState["BeforeMoveNext"] = value;
			}
		}
		
		/// <summary>
		/// <b>String - Default : ""</b><br/>
		/// The name of your clientside function called after the toolbar moves to the next item anchor<br/>
		/// </summary>
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_AfterMoveNext")]
		[Editor(ClientSideEventEditor, typeof(System.Drawing.Design.UITypeEditor) )]
		[Infragistics.WebUI.Design.ClientSideEventArguments("oNavBar, oButton, oEvent" )]
		[NotifyParentProperty(true)]
		public string AfterMoveNext
		{
			get
			{
				object b = this.ViewState["AfterMoveNext"];
				if ( b != null )
					return (string)b;
				else
					return null;
			}
			set
			{
				this.ViewState["AfterMoveNext"] = value;
			}
		}	
		
		/// <summary>
		/// <b>String - Default : ""</b><br/>
		/// The name of your clientside function called before the toolbar moves forward a page<br/>
		/// </summary>
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_BeforeMoveForward")]
		[Editor(ClientSideEventEditor, typeof(System.Drawing.Design.UITypeEditor) )]
		[Infragistics.WebUI.Design.ClientSideEventArguments("oNavBar, oButton, oEvent" )]
		[NotifyParentProperty(true)]
		public string BeforeMoveForward
		{
			get
			{
				object b = this.ViewState["BeforeMoveForward"];
				if ( b != null )
					return (string)b;
				else
					return null;
			}
			set
			{
				this.ViewState["BeforeMoveForward"] = value;
			}
		}

		/// <summary>
		/// <b>String - Default : ""</b><br/>
		/// The name of your clientside function called after the toolbar moves forward a page<br/>
		/// </summary>
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_AfterMoveForward")]
		[Editor(ClientSideEventEditor, typeof(System.Drawing.Design.UITypeEditor) )]
		[Infragistics.WebUI.Design.ClientSideEventArguments("oNavBar, oButton, oEvent" )]
		[NotifyParentProperty(true)]
		public string AfterMoveForward
		{
			get
			{
				object b = this.ViewState["AfterMoveForward"];
				if ( b != null )
					return (string)b;
				else
					return null;
			}
			set
			{
				this.ViewState["AfterMoveForward"] = value;
			}
		}					

		/// <summary>
		/// <b>String - Default : ""</b><br/>
		/// The name of your clientside function called before the toolbar moves to the last item anchor<br/>
		/// </summary>
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_BeforeMoveToEnd")]
		[Editor(ClientSideEventEditor, typeof(System.Drawing.Design.UITypeEditor) )]
		[Infragistics.WebUI.Design.ClientSideEventArguments("oNavBar, oButton, oEvent" )]
		[NotifyParentProperty(true)]
		public string BeforeMoveToEnd
		{
			get
			{
				object b = this.ViewState["BeforeMoveToEnd"];
				if ( b != null )
					return (string)b;
				else
					return null;
			}
			set
			{
				this.ViewState["BeforeMoveToEnd"] = value;
			}
		}
		
		/// <summary>
		/// <b>String - Default : ""</b><br/>
		/// The name of your clientside function called after the toolbar moves back to the last item anchor<br/>
		/// </summary>
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_AfterMoveToEnd")]
		[Editor(ClientSideEventEditor, typeof(System.Drawing.Design.UITypeEditor) )]
		[Infragistics.WebUI.Design.ClientSideEventArguments("oNavBar, oButton, oEvent" )]
		[NotifyParentProperty(true)]
		public string AfterMoveToEnd
		{
			get
			{
				object b = this.ViewState["AfterMoveToEnd"];
				if ( b != null )
					return (string)b;
				else
					return null;
			}
			set
			{
				this.ViewState["AfterMoveToEnd"] = value;
			}
		}
		
		/// <summary>
		/// <b>String - Default : ""</b><br/>
		/// The name of your clientside function called before the end row is inserted<br/>
		/// </summary>
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_BeforeInsertRow")]
		[Editor(ClientSideEventEditor, typeof(System.Drawing.Design.UITypeEditor) )]
		[Infragistics.WebUI.Design.ClientSideEventArguments("oNavBar, oButton, oEvent" )]
		[NotifyParentProperty(true)]
		public string BeforeInsertRow
		{
			get
			{
				object b = this.ViewState["BeforeInsertRow"];
				if ( b != null )
					return (string)b;
				else
					return null;
			}
			set
			{
				this.ViewState["BeforeInsertRow"] = value;
			}
		}
		
		/// <summary>
		/// <b>String - Default : ""</b><br/>
		/// The name of your clientside function called after the end row is inserted<br/>
		/// </summary>
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_AfterInsertRow")]
		[Editor(ClientSideEventEditor, typeof(System.Drawing.Design.UITypeEditor) )]
		[Infragistics.WebUI.Design.ClientSideEventArguments("oNavBar, oButton, oEvent" )]
		[NotifyParentProperty(true)]
		public string AfterInsertRow
		{
			get
			{
				object b = this.ViewState["AfterInsertRow"];
				if ( b != null )
					return (string)b;
				else
					return null;
			}
			set
			{
				this.ViewState["AfterInsertRow"] = value;
			}
		}

		/// <summary>
		/// <b>String - Default : ""</b><br/>
		/// The name of your clientside function called before current row is deleted<br/>
		/// </summary>
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_BeforeDeleteRow")]
		[Editor(ClientSideEventEditor, typeof(System.Drawing.Design.UITypeEditor) )]
		[Infragistics.WebUI.Design.ClientSideEventArguments("oNavBar, oButton, oEvent" )]
		[NotifyParentProperty(true)]
		public string BeforeDeleteRow
		{
			get
			{
				object b = this.ViewState["BeforeDeleteRow"];
				if ( b != null )
					return (string)b;
				else
					return null;
			}
			set
			{
				this.ViewState["BeforeDeleteRow"] = value;
			}
		}
		
		/// <summary>
		/// <b>String - Default : ""</b><br/>
		/// The name of your clientside function called after current row is delete<br/>
		/// </summary>
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_AfterDeleteRow")]
		[Editor(ClientSideEventEditor, typeof(System.Drawing.Design.UITypeEditor) )]
		[Infragistics.WebUI.Design.ClientSideEventArguments("oNavBar, oButton, oEvent" )]
		[NotifyParentProperty(true)]
		public string AfterDeleteRow
		{
			get
			{
				object b = this.ViewState["AfterDeleteRow"];
				if ( b != null )
					return (string)b;
				else
					return null;
			}
			set
			{
				this.ViewState["AfterDeleteRow"] = value;
			}
		}
		
		/// <summary>
		/// The string representation of this class
		/// </summary>
		public override string ToString(){return "";}

		/// <summary>
		/// Re-Initializes the <b>ClientSideEvents</b>
		/// </summary>
		public void Reset()
		{
			// Dropping the local bag clears every event name at once. The next read creates an
			// empty bag, or uses the parent's bag when a parent is set.
			this._viewState = null;
		}

		/// <summary>
		/// Copies all values from another ClientSideEvents to this one
		/// </summary>
		public ClientSideEvents CopyFrom(ClientSideEvents passin)
		{
			// Copying onto itself returns at once. Without this check the instance would read and
			// write its own bag to no effect.
			if(passin == this)
				return this;
	
			Click = passin.Click;
			Initialize = passin.Initialize;
			MouseOver = passin.MouseOver;
			MouseOut = passin.MouseOut;
			BeforeMoveToStart = passin.BeforeMoveToStart;
			AfterMoveToStart = passin.AfterMoveToStart;
			BeforeMoveBackward = passin.BeforeMoveBackward;
			AfterMoveBackward = passin.AfterMoveBackward;
			BeforeMovePrev = passin.BeforeMovePrev;
			AfterMovePrev = passin.AfterMovePrev;
			BeforeMoveNext = passin.BeforeMoveNext;
			AfterMoveNext = passin.AfterMoveNext;
			BeforeMoveForward = passin.BeforeMoveForward;
			AfterMoveForward = passin.AfterMoveForward;
			BeforeMoveToEnd = passin.BeforeMoveToEnd;
			AfterMoveToEnd = passin.AfterMoveToEnd;
			BeforeInsertRow = passin.BeforeInsertRow;
			AfterInsertRow = passin.AfterInsertRow;
			BeforeDeleteRow = passin.BeforeDeleteRow;
			AfterDeleteRow = passin.AfterDeleteRow;

			return this;
		}

		/// <summary>
		/// The setter is used by TrackViewState. The flag is kept apart from the bag so that
		/// tracking can start before any bag exists.
		/// </summary>
		protected bool IsTrackingViewState
		{
			get { return isTrackingViewState; }
			set { isTrackingViewState = value; }
		}

		private bool isTrackingViewState = false;
		private StateBag _viewState;
		/// <summary>
		/// The StateBag instance that stores this instance's view-state.
		/// </summary>
		[DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		protected StateBag ViewState
		{
			// When a parent is set and no local bag exists, every read goes to the parent's bag
			// from GetVS, so all event names live in the parent's view state. Nothing is cached
			// here, so _viewState stays null in that case.
			get
			{
				if(this._viewState == null)
				{
					// A standalone instance gets its own bag created on first access. If tracking
					// has already started, the new bag starts tracking at once, so values set
					// afterwards are marked dirty and get saved.
					if ( this.parent == null )
					{
						this._viewState = new StateBag(false);
						if(IsTrackingViewState)
							((IStateManager)this._viewState).TrackViewState();
					}
					else
						return parent.GetVS();
				}

				return this._viewState;
			}
		}

		/// <summary>
		/// Marks every key already in the local bag as dirty, so the whole bag is written out on
		/// the next save, not just the values changed since tracking began. Nothing happens when
		/// there is no local bag, as in the case where values live in the parent's bag.
		/// </summary>
		internal void SetDirty()
		{
			if (_viewState != null)
			{
				System.Collections.ICollection keys = _viewState.Keys;
					
				// Every key is marked, whether or not its value has changed.
				foreach( String key in keys)
				{
					_viewState.SetItemDirty(key, true);
				}
			}
		}

		bool IStateManager.IsTrackingViewState
		{ get { return this.IsTrackingViewState; } }

		void IStateManager.LoadViewState(object savedState)
		{
			// A null saved state is skipped, so no bag is created for nothing. A non-null state
			// loads through the ViewState property, which may create the local bag or write into
			// the parent's bag.
			if(null != savedState)
			{
				((IStateManager)ViewState).LoadViewState(savedState);
			}
		}

		object IStateManager.SaveViewState()
		{
			object savedState = null;
			// Only a locally created bag is saved. When the instance reads through its parent,
			// _viewState is null and this returns null, which leaves saving to the parent.
			if(this._viewState != null)
			{
				savedState = ((IStateManager)this._viewState).SaveViewState();
				return savedState;
			}
			return null;
		}

		void IStateManager.TrackViewState()
		{
			IsTrackingViewState = true;
			// If no local bag exists yet, the flag alone is recorded. The ViewState getter applies
			// it when the bag is created later.
			if ( null != _viewState )
				((IStateManager)_viewState).TrackViewState();
		}
	}
}
