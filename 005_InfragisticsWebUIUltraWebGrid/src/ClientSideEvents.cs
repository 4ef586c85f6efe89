namespace Infragistics.WebUI.UltraWebGrid
{
	using System;
	using System.Web.UI;
	using System.Drawing.Design;
	using System.ComponentModel;
	using Infragistics.WebUI.Shared;
	using Infragistics.WebUI.Design;
	
	/// <summary>
	/// This class is used to specify client side JavaScript methods.
	/// </summary>
	[Themeable(false)] 
	public class ClientSideEvents : WebComponentBase
	{		
		/// <summary>
		/// This is an assembly-qualified type name passed as a string to every Editor attribute
		/// below. The type is resolved by name only when a designer asks for the editor, so this
		/// assembly does not need a compile-time reference to it. The name must match the deployed
		/// design assembly exactly, or no editor is found.
		/// </summary>
		private const string ClientSideEventEditor = "Infragistics.WebUI.Design.ClientSideEventEditor, Pelvalio.WebUI.Design.v6.2, Version=6.2.20062.1079, Culture=neutral, PublicKeyToken=7dd5c3163f2cd0cb";
		
		/// <summary>
		/// Creates a new instance of ClientEvents class
		/// </summary>
		public ClientSideEvents()
		{			
		}

		#region DblClickHandler
		/// <summary>
		/// Gets or sets the call back function to be called when the control receives a double click event.
		/// Function needs to have 2 parameters (gridName & cellId).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_DblClickHandler")]
		[ClientSideEventArguments("gridName, cellId")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	DblClickHandler
		{			
			get
			{
				// Each handler is stored in the control's ViewState under a key equal to the
				// property name without the "Handler" suffix. The key, not the property name, is
				// what persists between requests.
				object tempObj = this.ViewState [ "DblClick" ];
				// A key that was never set reads as null, and that is reported as an empty string.
				// Assigning null through the setter has the same visible result. An empty string
				// therefore means no handler is registered.
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				// The value is stored as given, with no check that it names an existing browser
				// function. Because it is held in ViewState, it is kept across postbacks only
				// while view state is enabled and tracked for this object.
				this.ViewState [ "DblClick" ] = value;
			}
		}
		#endregion DblClickHandler

		#region EditKeyDownHandler

		/// <summary>
		/// Gets or sets the call back function to be called when the control receives a key down event on the edit element.
		/// Function needs to have 3 parameters (gridName, cellId, key).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_EditKeyDownHandler")]
		[ClientSideEventArguments("gridName, cellId, key")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	EditKeyDownHandler
		{			
			get
			{
				// The cast to string throws InvalidCastException if anything other than a string
				// was placed under this key elsewhere. The same applies to every getter in this
				// class.
				object tempObj = this.ViewState [ "EditKeyDown" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "EditKeyDown" ] = value;
			}
		}
		#endregion EditKeyDownHandler

		#region EditKeyUpHandler

		/// <summary>
		/// Gets or sets the call back function to be called when the control receives a key up event on the edit element.
		/// Function needs to have 3 parameters (gridName, cellId, key).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_EditKeyUpHandler")]
		[ClientSideEventArguments("gridName, cellId, key")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	EditKeyUpHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "EditKeyUp" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "EditKeyUp" ] = value;
			}
		}
		#endregion EditKeyUpHandler

		#region GridCornerImageClickHandler

		/// <summary>
		/// Gets or sets the call back function to be called when the control receives a corner image click on the grid.
		/// Function needs to have 1 parameter (gridName).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_GridCornerImageClickHandler")]
		[ClientSideEventArguments("gridName")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	GridCornerImageClickHandler
		{			
			get
			{
				// The corner-image handler is stored under the key "GridCornerImageClick".
				object tempObj = this.ViewState [ "GridCornerImageClick" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "GridCornerImageClick" ] = value;
			}
		}
		#endregion GridCornerImageClickHandler

		#region InitializeLayoutHandler

		/// <summary>
		/// Gets or sets the call back function to be called when the control receives a OnInitializeLayout event.
		/// Function needs to have 1 parameter (gridName).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_InitializeLayoutHandler")]
		[ClientSideEventArguments("gridName")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	InitializeLayoutHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "InitializeLayout" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "InitializeLayout" ] = value;
			}
		}
		#endregion InitializeLayoutHandler

		#region InitializeRowHandler

		/// <summary>
		/// Gets or sets the call back function to be called when the control receives a OnInitializeRow event.
		/// Function needs to have 2 parameters (gridName & rowId).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_InitializeRowHandler")]
		[ClientSideEventArguments("gridName, rowId")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	InitializeRowHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "InitializeRow" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "InitializeRow" ] = value;
			}
		}
		#endregion InitializeRowHandler

		#region KeyDownHandler

		/// <summary>
		/// Gets or sets the call back function to be called when the control receives a key down event.
		/// Function needs to have 3 parameters (gridName, cellId, key).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_KeyDownHandler")]
		[ClientSideEventArguments("gridName, cellId, key")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	KeyDownHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "KeyDown" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "KeyDown" ] = value;
			}
		}
		#endregion KeyDownHandler

		#region KeyUpHandler

		/// <summary>
		/// Gets or sets the call back function to be called when the control receives a key up event.
		/// Function needs to have 3 parameters (gridName, cellId, key).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_KeyUpHandler")]
		[ClientSideEventArguments("gridName, cellId, key")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	KeyUpHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "KeyUp" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "KeyUp" ] = value;
			}
		}
		#endregion KeyUpHandler

		#region MouseDownHandler

		/// <summary>
		/// Gets or sets the call back function to be called when the control receives a mouse down event.
		/// Function needs to have 3 parameters (gridName, id, button).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_MouseDownHandler")]
		[ClientSideEventArguments("gridName, id, button")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	MouseDownHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "MouseDown" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "MouseDown" ] = value;
			}
		}
		#endregion MouseDownHandler

		#region MouseOverHandler

		/// <summary>
		/// Gets or sets the call back function to be called when the control receives a mouse over event.
		/// Function needs to have 3 parameters (gridName, id, objectType).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_MouseOverHandler")]
		[ClientSideEventArguments("gridName, id, objectType")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	MouseOverHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "MouseOver" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "MouseOver" ] = value;
			}
		}
		#endregion MouseOverHandler

		#region MouseOutHandler

		/// <summary>
		/// Gets or sets the call back function to be called when the control receives a mouse out event.
		/// Function needs to have 3 parameters (gridName, id, objectType).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_MouseOutHandler")]
		[ClientSideEventArguments("gridName, id, objectType")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	MouseOutHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "MouseOut" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "MouseOut" ] = value;
			}
		}
		#endregion MouseOutHandler

		#region MouseUpHandler

		/// <summary>
		/// Gets or sets the call back function to be called when the control receives a mouse up event.
		/// Function needs to have 3 parameters (gridName, id, button).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_MouseUpHandler")]
		[ClientSideEventArguments("gridName, id, button")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	MouseUpHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "MouseUp" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "MouseUp" ] = value;
			}
		}
		#endregion MouseUpHandler

		
		#region RowSelectorClickHandler

		/// <summary>
		/// Gets or sets the call back function to be called when the control receives a row selector click event.
		/// Function needs to have 3 parameters (gridName, rowId, button).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_RowSelectorClickHandler")]
		[ClientSideEventArguments("gridName, rowId, button")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	RowSelectorClickHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "RowSelectorClick" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "RowSelectorClick" ] = value;
			}
		}
		#endregion RowSelectorClickHandler
		
		#region TemplateUpdateCellsHandler

		/// <summary>
		/// Gets or sets the call back function to be called when the row template is closing and result has to be updated in the grid.
		/// Function needs to have 3 parameters (gridName, controlId, cellId).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_TemplateUpdateCellsHandler")]
		[ClientSideEventArguments("gridName, controlId, cellId")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	TemplateUpdateCellsHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "TemplateUpdateCells" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "TemplateUpdateCells" ] = value;
			}
		}
		#endregion TemplateUpdateCellsHandler

		#region TemplateUpdateControlsHandler

		/// <summary>
		/// Gets or sets the call back function to be called when control template is opening and control values have to be updated according to the cell values.
		/// Function needs to have 4 parameters (gridName, controlId, cellId, value).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_TemplateUpdateControlsHandler")]
		[ClientSideEventArguments("gridName, controlId, cellId, value")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	TemplateUpdateControlsHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "TemplateUpdateControls" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "TemplateUpdateControls" ] = value;
			}
		}
		#endregion TemplateUpdateControlsHandler
		
		#region ValueListSelChangeHandler

		/// <summary>
		/// Gets or sets the call back function to be called when value list change.
		/// Function needs to have 3 parameters (gridName, selectId, cellId).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_ValueListSelChangeHandler")]
		[ClientSideEventArguments("gridName, selectId, cellId")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	ValueListSelChangeHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "ValueListSelChange" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "ValueListSelChange" ] = value;
			}
		}
		#endregion ValueListSelChangeHandler

		#region XmlVirtualScrollHandler

		/// <summary>
		/// Gets or sets the call back function to be called when virtual scrolling occur and in case of xml scrolling virtual url need to be recalculated.
		/// Function needs to have 2 parameters (gridName, topRowNo).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_XmlVirtualScroll")]
		[ClientSideEventArguments("gridName, topRowNo")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	XmlVirtualScrollHandler
		{			
			get
			{
				// The key here is "XmlVirtualScroll", the property name without its "Handler"
				// suffix.
				object tempObj = this.ViewState [ "XmlVirtualScroll" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "XmlVirtualScroll" ] = value;
			}
		}
		#endregion XmlVirtualScrollHandler
		
		#region Properties for Bug#8262
		
		/// <summary>
		/// Gets or sets the call back function to be called when a new column is moved.
		/// Function needs to have 2 parameters (gridName, columnId).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_AfterColumnMove")]
		[ClientSideEventArguments("gridName, columnId")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	AfterColumnMoveHandler
		{			
			get
			{
				// This property and the other handler properties after it follow the same pattern:
				// the key is the property name minus "Handler", and a missing key reads as an
				// empty string.
				object tempObj = this.ViewState [ "AfterColumnMove" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "AfterColumnMove" ] = value;
			}
		}			

		/// <summary>
		/// Gets or sets the call back function to be called when a new column is resized.
		/// Function needs to have 3 parameters (gridName, columnId, width).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_AfterColumnSizeChangeHandler")]
		[ClientSideEventArguments("gridName, columnId, width")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	AfterColumnSizeChangeHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "AfterColumnSizeChange" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "AfterColumnSizeChange" ] = value;
			}
		}			
		
		/// <summary>
		/// Gets or sets the call back function to be called when a cell updated.
		/// Function needs to have 2 parameters (gridName, cellId).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_AfterCellUpdateHandler")]
		[ClientSideEventArguments("gridName, cellId")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	AfterCellUpdateHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "AfterCellUpdate" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "AfterCellUpdate" ] = value;
			}
		}			
		/// <summary>
		/// Gets or sets the call back function to be called when a cell enters edit mode.
		/// Function needs to have 2 parameters (gridName, cellId).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_AfterEnterEditModeHandler")]
		[ClientSideEventArguments("gridName, cellId")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	AfterEnterEditModeHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "AfterEnterEditMode" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "AfterEnterEditMode" ] = value;
			}
		}			
		/// <summary>
		/// Gets or sets the call back function to be called when a cell leaves Edit mode.
		/// Function needs to have 2 parameters (gridName, cellId).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_AfterExitEditModeHandler")]
		[ClientSideEventArguments("gridName, cellId")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	AfterExitEditModeHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "AfterExitEditMode" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "AfterExitEditMode" ] = value;
			}
		}			
		/// <summary>
		/// Gets or sets the call back function to be called when the a row becomes active. (the row is first highlighted before it becomes active)
		/// Function needs to have 2 parameters (gridName, rowId).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_AfterRowActivateHandler")]
		[ClientSideEventArguments("gridName, rowId")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	AfterRowActivateHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "AfterRowActivate" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "AfterRowActivate" ] = value;
			}
		}			
		/// <summary>
		/// Gets or sets the call back function to be called after a row collapsed.
		/// Function needs to have 2 parameters (gridName, rowId).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_AfterRowCollapsedHandler")]
		[ClientSideEventArguments("gridName, rowId")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	AfterRowCollapsedHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "AfterRowCollapsed" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "AfterRowCollapsed" ] = value;
			}
		}			
		/// <summary>
		/// Gets or sets the call back function to be called when a row has been deleted.
		/// Function needs to have 2 parameters (gridName, rowId).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_AfterRowDeletedHandler")]
		[ClientSideEventArguments("gridName, rowId")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	AfterRowDeletedHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "AfterRowDeleted" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "AfterRowDeleted" ] = value;
			}
		}			
		/// <summary>
		/// Gets or sets the call back function to be called when a template has closed.
		/// Function needs to have 3 parameters (gridName, rowId, flag-bSaveChanges).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_AfterRowTemplateClose")]
		[ClientSideEventArguments("gridName, rowId, bSaveChanges")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	AfterRowTemplateCloseHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "AfterRowTemplateClose" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "AfterRowTemplateClose" ] = value;
			}
		}			
		/// <summary>
		/// Gets or sets the call back function to be called when a template is opened.
		/// Function needs to have 2 parameters (gridName, rowId).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_AfterRowTemplateOpen")]
		[ClientSideEventArguments("gridName, rowId")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	AfterRowTemplateOpenHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "AfterRowTemplateOpen" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "AfterRowTemplateOpen" ] = value;
			}
		}			
		/// <summary>
		/// Gets or sets the call back function to be called when a row is expanded.
		/// Function needs to have 2 parameters (gridName, rowId).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_AfterRowExpandedHandler")]
		[ClientSideEventArguments("gridName, rowId")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	AfterRowExpandedHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "AfterRowExpanded" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "AfterRowExpanded" ] = value;
			}
		}			
		/// <summary>
		/// Gets or sets the call back function to be called when a row has been inserted.
		/// Function needs to have 3 parameters (gridName, rowId, index).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_AfterRowInsertHandler")]
		[ClientSideEventArguments("gridName, rowId, index")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	AfterRowInsertHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "AfterRowInsert" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "AfterRowInsert" ] = value;
			}
		}			
		/// <summary>
		/// Gets or sets the call back function to be called when a row has been updated (add,modified or deleted).
		/// Function needs to have 2 parameters (gridName, rowId).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_AfterRowUpdateHandler")]
		[ClientSideEventArguments("gridName, rowId")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	AfterRowUpdateHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "AfterRowUpdate" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "AfterRowUpdate" ] = value;
			}
		}			
		/// <summary>
		/// Gets or sets the call back function to be called before a row is updated.
		/// Function needs to have 2 parameters (gridName, rowId).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_BeforeRowUpdateHandler")]
		[ClientSideEventArguments("gridName, rowId")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	BeforeRowUpdateHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "BeforeRowUpdate" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "BeforeRowUpdate" ] = value;
			}
		}			
		/// <summary>
		/// Gets or sets the call back function to be called when a row has been resized.
		/// Function needs to have 3 parameters (gridName, rowId, height).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_AfterRowSizeChangeHandler")]
		[ClientSideEventArguments("gridName, rowId, height")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	AfterRowSizeChangeHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "AfterRowSizeChange" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "AfterRowSizeChange" ] = value;
			}
		}			

		/// <summary>
		/// Gets or sets the call back function to be called after the selection has been changed.
		/// Function needs to have 2 parameters (gridName, id).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_AfterSelectChangeHandler")]
		[ClientSideEventArguments("gridName, id")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	AfterSelectChangeHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "AfterSelectChange" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "AfterSelectChange" ] = value;
			}
		}			
		/// <summary>
		/// Gets or sets the call back function to be called after a sort has been requested.
		/// Function needs to have 2 parameters (gridName, columnId).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_AfterSortColumnHandler")]
		[ClientSideEventArguments("gridName, columnId")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	AfterSortColumnHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "AfterSortColumn" ];
				// Unlike its Before counterpart, this key matches the property name minus
				// "Handler".
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "AfterSortColumn" ] = value;
			}
		}
			
		/// <summary>
		/// Gets or sets the call back function to be called before a a cell changes.
		/// Function needs to have 2 parameters (gridName, cellId).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_BeforeCellChangeHandler")]
		[ClientSideEventArguments("gridName, cellId")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	BeforeCellChangeHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "BeforeCellChange" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "BeforeCellChange" ] = value;
			}
		}			
		/// <summary>
		/// Gets or sets the call back function to be called when a cell value is about to be updated.
		/// Function needs to have 3 parameters (gridName, cellId, value).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_BeforeCellUpdateHandler")]
		[ClientSideEventArguments("gridName, cellId, value")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	BeforeCellUpdateHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "BeforeCellUpdate" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "BeforeCellUpdate" ] = value;
			}
		}			
		/// <summary>
		/// Gets or sets the call back function to be called when a new column is about to be moved.
		/// Function needs to have 2 parameters (gridName, columnId).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_BeforeColumnMove")]
		[ClientSideEventArguments("gridName, columnId")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	BeforeColumnMoveHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "BeforeColumnMove" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "BeforeColumnMove" ] = value;
			}
		}			
	
		/// <summary>
		/// Gets or sets the call back function to be called before a column has been resized.
		/// Function needs to have 3 parameters (gridName, columnId, width).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_BeforeColumnSizeChangeHandler")]
		[ClientSideEventArguments("gridName, columnId, width")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	BeforeColumnSizeChangeHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "BeforeColumnSizeChange" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "BeforeColumnSizeChange" ] = value;
			}
		}			
		/// <summary>
		/// Gets or sets the call back function to be called before a cell enters edit mode.
		/// Function needs to have 2 parameters (gridName, cellId).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_BeforeEnterEditModeHandler")]
		[ClientSideEventArguments("gridName, cellId")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	BeforeEnterEditModeHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "BeforeEnterEditMode" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "BeforeEnterEditMode" ] = value;
			}
		}			
		/// <summary>
		/// Gets or sets the call back function to be called when a cell is about to exit edit mode.
		/// Function needs to have 3 parameters (gridName, cellId, newValue).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_BeforeExitEditModeHandler")]
		[ClientSideEventArguments("gridName, cellId, newValue")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	BeforeExitEditModeHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "BeforeExitEditMode" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "BeforeExitEditMode" ] = value;
			}
		}			
		/// <summary>
		/// Gets or sets the call back function to be called before a row becomes active. (the row is first highlighted before it becomes active)
		/// Function needs to have 2 parameters (gridName, rowId).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_BeforeRowActivateHandler")]
		[ClientSideEventArguments("gridName, rowId")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	BeforeRowActivateHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "BeforeRowActivate" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "BeforeRowActivate" ] = value;
			}
		}			
		/// <summary>
		/// Gets or sets the call back function to be called before a row is collapsed.
		/// Function needs to have 2 parameters (gridName, rowId).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_BeforeRowCollapsedHandler")]
		[ClientSideEventArguments("gridName, rowId")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	BeforeRowCollapsedHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "BeforeRowCollapsed" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "BeforeRowCollapsed" ] = value;
			}
		}			
		/// <summary>
		/// Gets or sets the call back function to be called before a row has been deleted.
		/// Function needs to have 2 parameters (gridName, rowId).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_BeforeRowDeletedHandler")]
		[ClientSideEventArguments("gridName, rowId")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	BeforeRowDeletedHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "BeforeRowDeleted" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "BeforeRowDeleted" ] = value;
			}
		}			
		/// <summary>
		/// Gets or sets the call back function to be called before a template is closing.
		/// Function needs to have 3 parameters (gridName, rowId, flag-bSaveChanges).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_BeforeRowTemplateClose")]
		[ClientSideEventArguments("gridName, rowId, bSaveChanges")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	BeforeRowTemplateCloseHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "BeforeRowTemplateClose" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "BeforeRowTemplateClose" ] = value;
			}
		}			
		/// <summary>
		/// Gets or sets the call back function to be called before a template is opened.
		/// Function needs to have 3 parameters (gridName, rowId, templateId).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_BeforeRowTemplateOpen")]
		[ClientSideEventArguments("gridName, rowId, templateId")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	BeforeRowTemplateOpenHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "BeforeRowTemplateOpen" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "BeforeRowTemplateOpen" ] = value;
			}
		}			
		/// <summary>
		/// Gets or sets the call back function to be called before a row is expanded.
		/// Function needs to have 2 parameters (gridName, rowId).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_BeforeRowExpandedHandler")]
		[ClientSideEventArguments("gridName, rowId")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	BeforeRowExpandedHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "BeforeRowExpanded" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "BeforeRowExpanded" ] = value;
			}
		}			
		/// <summary>
		/// Gets or sets the call back function to be called before a row is inserted.
		/// Function needs to have 4 parameters (gridName, parentRowId, rowId, index).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_BeforeRowInsertHandler")]
		[ClientSideEventArguments("gridName, parentRowId, rowId, index")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	BeforeRowInsertHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "BeforeRowInsert" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "BeforeRowInsert" ] = value;
			}
		}			

		/// <summary>
		/// Gets or sets the call back function to be called before a row is sized.
		/// Function needs to have 2 parameters (gridName, rowId).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_BeforeRowSizeChangeHandler")]
		[ClientSideEventArguments("gridName, rowId")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	BeforeRowSizeChangeHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "BeforeRowSizeChange" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "BeforeRowSizeChange" ] = value;
			}
		}			
			
		/// <summary>
		/// Gets or sets the call back function to be called before a selection has changed.
		/// Function needs to have 2 parameters (gridName, id).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_BeforeSelectChangeHandler")]
		[ClientSideEventArguments("gridName, id")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	BeforeSelectChangeHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "BeforeSelectChange" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "BeforeSelectChange" ] = value;
			}
		}			
		/// <summary>
		/// Gets or sets the call back function to be called before a sort has been requested.
		/// Function needs to have 2 parameters (gridName, columnId).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_BeforeSortColumnHandler")]
		[ClientSideEventArguments("gridName, columnId")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	BeforeSortColumnHandler
		{			
			get
			{
				// The getter and setter must use exactly the same ViewState key. A value written
				// under one key is never read back under another, so if only one of the two
				// strings is edited, the handler is silently lost after the next postback.
				object tempObj = this.ViewState [ "eforeSortColumn" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				// This key must stay identical to the one the getter reads. Renaming it also
				// orphans values already saved in page state from earlier requests.
				this.ViewState [ "eforeSortColumn" ] = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the call back function to be called when a cell button has been clicked.
		/// Function needs to have 2 parameters (gridName, cellId).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_ClickCellButtonHandler")]
		[ClientSideEventArguments("gridName, cellId")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	ClickCellButtonHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "ClickCellButton" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "ClickCellButton" ] = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the call back function to be called when the control gets a cell change event.
		/// Function needs to have 2 parameters (gridName, cellId).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_CellChangeHandler")]
		[ClientSideEventArguments("gridName, cellId")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	CellChangeHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "CellChange" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "CellChange" ] = value;
			}
		}			
		
		/// <summary>
		/// Gets or sets the call back function to be called on a cell click.
		/// Function needs to have 3 parameters (gridName, cellId, button).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_CellClickHandler")]
		[ClientSideEventArguments("gridName, cellId, button")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	CellClickHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "CellClick" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "CellClick" ] = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the call back function to be called on a column drag.
		/// Function needs to have 3 parameters (gridName, columnId, insertBeforeColumnId).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_ColumnDragHandler")]
		[ClientSideEventArguments("gridName, columnId, insertBeforeColumnId")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	ColumnDragHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "ColumnDrag" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "ColumnDrag" ] = value;
			}
		}
		/// <summary>
		/// Gets or sets the call back function to be called when the control receives a column click event.
		/// Function needs to have 3 parameters (gridName, columnId, button).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_ColumnHeaderClickHandler")]
		[ClientSideEventArguments("gridName, columnId, button")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string	ColumnHeaderClickHandler
		{			
			get
			{
				object tempObj = this.ViewState [ "ColumnHeaderClick" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "ColumnHeaderClick" ] = value;
			}
		}	
		#endregion Properties for Bug#8262
		
		#region New properties for Bug#8262
	
		/// <summary>
		/// Gets or sets the call back function to be called after xmlHTTP request has been processed. 
		/// It has to be call manually in the CallBack function with a xmlDoc as parameter. If you don't 
		/// call it the function will not be processed.
		/// Function needs to have 3 parameters (gridName, rowId, gridResponse)
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_XmlHTTPResponse")]
		[ClientSideEventArguments("gridName, rowId, gridResponse")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string XmlHTTPResponseHandler
		{			
			get
			{
				// The key is "XmlHTTPResponse". Its capitalisation differs from the "XmlHttp"
				// spelling used by the neighbouring keys. Keys are compared exactly, so any code
				// that reads this entry directly must use this casing.
				object tempObj = this.ViewState [ "XmlHTTPResponse" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "XmlHTTPResponse" ] = value;
			}
		}	

		/// <summary>
		/// Gets or sets the call back function to be called after the response to an xmlHTTP request has been processed.
		/// Function needs to have 1 parameter (gridName).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_AfterHttpXmlResponseProcessed")]
		[ClientSideEventArguments("gridName")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string AfterXmlHttpResponseProcessed
		{			
			get
			{
				// For this property and the filter-related properties below, the property name has
				// no "Handler" suffix, so the ViewState key equals the property name.
				object tempObj = this.ViewState [ "AfterXmlHttpResponseProcessed" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "AfterXmlHttpResponseProcessed" ] = value;
			}
		}	

		/// <summary>
		/// Gets or sets the call back function to be called before an xmlHTTP request is sent.
		/// Function needs to have 2 parameters (gridName, type).
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_BeforeXmlHttpRequest")]
		[ClientSideEventArguments("gridName,type")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string BeforeXmlHttpRequest
		{			
			get
			{
				// The argument list attribute above has no space after the comma. Only the
				// attribute text differs; the stored value is unaffected.
				object tempObj = this.ViewState [ "BeforeXmlHttpRequest" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "BeforeXmlHttpRequest" ] = value;
			}
		}	

		/// <summary>
		/// Gets or sets the call back function to be called when a Filter is recieved from the database for the Excel-like UI.
		/// Function needs to have 5 parameters (gridName, oColumnFilter, oColumn, workingFilterList, lastKnownFilterList)
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_BeforeFilterPopulated")]
		[ClientSideEventArguments("gridName,oColumnFilter,oColumn, workingFilterList, lastKnownFilterList")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		
		public string BeforeFilterPopulated
		{			
			get
			{
				// This handler takes five arguments, the most of any event in this class, as
				// declared in the ClientSideEventArguments attribute.
				object tempObj = this.ViewState [ "BeforeFilterPopulated" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "BeforeFilterPopulated" ] = value;
			}
		}	
		/// <summary>
		/// Gets or sets the call back function to be called after the FilterDropDown is populated. 
		/// Function needs to have 3 parameters (gridName, oColumn, workingList)
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_AfterFilterPopulated")]
		[ClientSideEventArguments("gridName, oColumn, workingList")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string AfterFilterPopulated
		{			
			get
			{
				object tempObj = this.ViewState [ "AfterFilterPopulated" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "AfterFilterPopulated" ] = value;
			}
		}	

		/// <summary>
		/// Gets or sets the call back function to be called when the Filter is dropped down in the UI.
		/// Function needs to have 2 parameters (gridName, oFilterDropDown)
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_BeforeFilterDroppedDown")]
		[ClientSideEventArguments("gridName, oFilterDropDown")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string BeforeFilterDroppedDown
		{			
			get
			{
				object tempObj = this.ViewState [ "BeforeFilterDroppedDown" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "BeforeFilterDroppedDown" ] = value;
			}
		}	
		/// <summary>
		/// Gets or sets the call back function to be called after the FilterDropDown has been dropped down in the UI. 
		/// Function needs to have 2 parameters (gridName, oFilterDropDown)
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_AfterFilterDroppedDown")]
		[ClientSideEventArguments("gridName, oFilterDropDown")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string AfterFilterDroppedDown
		{			
			get
			{
				object tempObj = this.ViewState [ "AfterFilterDroppedDown" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "AfterFilterDroppedDown" ] = value;
			}
		}	

		/// <summary>
		/// Gets or sets the call back function to be called when the Filter is closed in the UI (in the Excel-like UI). 
		/// Function needs to have 2 parameters (gridName, oColumn)
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_BeforeFilterClosed")]
		[ClientSideEventArguments("gridName, oColumn")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string BeforeFilterClosed
		{			
			get
			{
				object tempObj = this.ViewState [ "BeforeFilterClosed" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "BeforeFilterClosed" ] = value;
			}
		}	
		/// <summary>
		/// Gets or sets the call back function to be called after the Filter is closed in the UI (in the Excel-like UI). 
		/// Function needs to have 2 parameters (gridName, oColumn)
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_AfterFilterClosed")]
		[ClientSideEventArguments("gridName, oColumn")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string AfterFilterClosed
		{			
			get
			{
				object tempObj = this.ViewState [ "AfterFilterClosed" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "AfterFilterClosed" ] = value;
			}
		}	

		/// <summary>
		/// Gets or sets the call back function to be called after a row has had a RowFilter applied to
		/// it. This occurs in the row checked method when a column evaluates to True and is applied. Function needs to have 2 parameters (gridName, oColumn)
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_AfterRowFilterApplied")]
		[ClientSideEventArguments("gridName, oColumn")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string AfterRowFilterApplied
		{			
			get
			{
				// This setting is stored independently of BeforeRowFilterApplied. Setting one does
				// not set the other.
				object tempObj = this.ViewState [ "AfterRowFilterApplied" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "AfterRowFilterApplied" ] = value;
			}
		}	
		/// <summary>
		/// Gets or sets the call back function to be called before a row has been checked for the first time. Function needs to have 2 parameters (gridName, oColumn)
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedDescription("LD_ClientSideEvents_P_BeforeRowFilterApplied")]
		[ClientSideEventArguments("gridName, oColumn")]
		[SwitchToDesignView(true)]
		[Editor(ClientSideEventEditor, typeof(UITypeEditor))]
		public string BeforeRowFilterApplied
		{			
			get
			{
				object tempObj = this.ViewState [ "BeforeRowFilterApplied" ];
				if ( tempObj != null )
					return (string)tempObj;
				return string.Empty;
			}
			set
			{
				this.ViewState [ "BeforeRowFilterApplied" ] = value;
			}
		}


		#endregion New properties for Bug#8262

		#region ToString

		/// <summary>
		/// Returns empty string since nothing to show
		/// </summary>
		/// <returns>String.Empty</returns>
		public override string ToString()
		{
			// This returns an empty string no matter how many handlers are set, so the text form
			// of this object never reveals its contents.
			return string.Empty;
		}

		#endregion

		#region CopyFrom

		/// <summary>
		/// Copies the events from the specified class instance to this object.
		/// </summary>	
		/// <param name="passin">The ClientSideEvents object that contains the events information that is copied to this instance.</param>
		public ClientSideEvents CopyFrom(ClientSideEvents passin)
		{
			// Copying onto itself would only rewrite each key with its own value, so it returns at
			// once. A null argument gets past this check and throws a NullReferenceException at
			// the first property read below.
			if (passin == this)
				return this;
		
			// The getters never return null, so every copied property is stored as a string,
			// possibly empty. After a copy, a property the source never set is present in this
			// instance's ViewState as an empty string rather than absent. Reads still return the
			// same empty string.
			this.AfterCellUpdateHandler = passin.AfterCellUpdateHandler;
			this.AfterColumnMoveHandler = passin.AfterColumnMoveHandler;
			this.AfterColumnSizeChangeHandler = passin.AfterColumnSizeChangeHandler;
			this.AfterEnterEditModeHandler = passin.AfterEnterEditModeHandler;
			this.AfterExitEditModeHandler = passin.AfterExitEditModeHandler;
			this.AfterRowActivateHandler = passin.AfterRowActivateHandler;
			this.AfterRowCollapsedHandler = passin.AfterRowCollapsedHandler;
			this.AfterRowDeletedHandler = passin.AfterRowDeletedHandler;
			this.AfterRowTemplateCloseHandler = passin.AfterRowTemplateCloseHandler;
			this.AfterRowTemplateOpenHandler = passin.AfterRowTemplateOpenHandler;
			this.AfterRowExpandedHandler = passin.AfterRowExpandedHandler;
			this.AfterRowInsertHandler = passin.AfterRowInsertHandler;
			this.AfterRowSizeChangeHandler = passin.AfterRowSizeChangeHandler;
			this.AfterSelectChangeHandler = passin.AfterSelectChangeHandler;
			// Properties are copied one by one through their setters. Each assignment writes its
			// own ViewState entry, so the order of these lines does not matter.
			this.BeforeCellChangeHandler = passin.BeforeCellChangeHandler;
			this.BeforeCellUpdateHandler = passin.BeforeCellUpdateHandler;
			this.BeforeColumnMoveHandler = passin.BeforeColumnMoveHandler;
			this.BeforeColumnSizeChangeHandler = passin.BeforeColumnSizeChangeHandler;
			this.BeforeEnterEditModeHandler = passin.BeforeEnterEditModeHandler;
			this.BeforeExitEditModeHandler = passin.BeforeExitEditModeHandler;
			this.BeforeRowActivateHandler = passin.BeforeRowActivateHandler;
			this.BeforeRowCollapsedHandler = passin.BeforeRowCollapsedHandler;
			this.BeforeRowDeletedHandler = passin.BeforeRowDeletedHandler;
			this.BeforeRowTemplateCloseHandler = passin.BeforeRowTemplateCloseHandler;
			this.BeforeRowTemplateOpenHandler = passin.BeforeRowTemplateOpenHandler;
			this.BeforeRowExpandedHandler = passin.BeforeRowExpandedHandler;
			this.BeforeRowInsertHandler = passin.BeforeRowInsertHandler;
			this.BeforeRowSizeChangeHandler = passin.BeforeRowSizeChangeHandler;
			this.BeforeSelectChangeHandler = passin.BeforeSelectChangeHandler;
			this.DblClickHandler = passin.DblClickHandler;
			this.EditKeyDownHandler = passin.EditKeyDownHandler;
			this.EditKeyUpHandler = passin.EditKeyUpHandler;
			this.GridCornerImageClickHandler = passin.GridCornerImageClickHandler;
			this.CellChangeHandler = passin.CellChangeHandler;
			this.CellClickHandler = passin.CellClickHandler;
			this.ClickCellButtonHandler = passin.ClickCellButtonHandler;
			this.ColumnDragHandler = passin.ColumnDragHandler;
			this.ColumnHeaderClickHandler = passin.ColumnHeaderClickHandler;
			this.InitializeLayoutHandler = passin.InitializeLayoutHandler;
			this.InitializeRowHandler = passin.InitializeRowHandler;
			this.KeyDownHandler = passin.KeyDownHandler;
			this.KeyUpHandler = passin.KeyUpHandler;
			this.MouseDownHandler = passin.MouseDownHandler;
			this.MouseOverHandler = passin.MouseOverHandler;
			this.MouseOutHandler = passin.MouseOutHandler;
			this.MouseUpHandler = passin.MouseUpHandler;
			this.RowSelectorClickHandler = passin.RowSelectorClickHandler;
			this.TemplateUpdateCellsHandler = passin.TemplateUpdateCellsHandler;
			this.TemplateUpdateControlsHandler = passin.TemplateUpdateControlsHandler;
			this.ValueListSelChangeHandler = passin.ValueListSelChangeHandler;
			// Only the properties listed in this method are transferred. Any handler property not
			// assigned here keeps this instance's current value after the copy.
			this.XmlHTTPResponseHandler = passin.XmlHTTPResponseHandler;
			this.XmlVirtualScrollHandler = passin.XmlVirtualScrollHandler;
			this.AfterSortColumnHandler = passin.AfterSortColumnHandler;
			this.BeforeSortColumnHandler = passin.BeforeSortColumnHandler;
			this.AfterXmlHttpResponseProcessed = passin.AfterXmlHttpResponseProcessed;
			this.BeforeXmlHttpRequest = passin.BeforeXmlHttpRequest;
			this.BeforeFilterPopulated = passin.BeforeFilterPopulated;
			this.AfterFilterPopulated = passin.AfterFilterPopulated;
			this.BeforeFilterDroppedDown = passin.BeforeFilterDroppedDown;
			this.AfterFilterDroppedDown = passin.AfterFilterDroppedDown;
			this.BeforeFilterClosed = passin.BeforeFilterClosed;
			this.AfterFilterClosed = passin.AfterFilterClosed;
			this.AfterRowFilterApplied = passin.AfterRowFilterApplied;
			this.BeforeRowFilterApplied = passin.BeforeRowFilterApplied;
			this.AfterRowUpdateHandler = passin.AfterRowUpdateHandler;
			this.BeforeRowUpdateHandler = passin.BeforeRowUpdateHandler;

			// Returning the same instance lets callers chain the copy with further assignments.
			return this;
		}

		#endregion // CopyFrom
	}
}
