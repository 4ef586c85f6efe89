/*
 * Holds the grid's image URL settings in an ASP.NET StateBag, so they survive postbacks through
 * IStateManager, and turns each setting into the URL that is actually emitted. Setters change
 * backslashes to forward slashes and store the value under a key equal to the property name; in
 * design mode they also notify the owning grid. Getters return null when nothing is stored. Each
 * *Resolved property passes its setting and a built-in file name to LocalImgPath. That method
 * keeps full or rooted URLs, falls back to an embedded web resource when neither an image nor a
 * directory is configured, and otherwise prefixes the resolved ImageDirectory. The grid field must
 * be assigned for design notifications and web-resource lookups, and the bag is created lazily,
 * starting to track at once if TrackViewState already ran.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Web.UI;
using Infragistics.WebUI.Shared.Util;
namespace Infragistics.WebUI.UltraWebGrid
{

	/// <summary>
	/// Exposes properties that define paths to image files used by the UltraWebGrid components.
	/// </summary>
	public class ImageUrls : System.Web.UI.IStateManager
	{
		internal const string imageDirectoryDefault = null;

		/// <summary>
		/// Built-in file names that the matching *Resolved property falls back to; LocalImgPath
		/// appends one either to the resolved ImageDirectory or to IMG_Path to form an embedded
		/// resource name.
		/// </summary>
		internal const string IMG_blankImage = "ig_tblBlank.gif";
		internal const string IMG_fixedHeaderOffImage = "ig_tblFixedOff.gif";
		internal const string IMG_fixedHeaderOnImage = "ig_tblFixedOn.gif";
		internal const string IMG_groupByImage = "ig_tblGroupBy.gif";
		internal const string IMG_collapseImage = "ig_tblMinus.gif";
		internal const string IMG_newRowImage = "ig_tblNewrow.gif";
		internal const string IMG_groupDownArrow = "ig_tblPimgDn.gif";
		internal const string IMG_groupUpArrow = "ig_tblPimgUp.gif";
		internal const string IMG_expandImage = "ig_tblPlus.gif";
		internal const string IMG_sortAscending = "ig_tblSortAsc.gif";
		internal const string IMG_sortDescending = "ig_tblSortDesc.gif";
		internal const string IMG_currentRowImage = "ig_tblTri.gif";
		internal const string IMG_currentEditRowImage = "ig_tblTriEdit.gif";
		internal const string IMG_unGroupByImage = "ig_tblUnGroupBy.gif";
		internal const string IMG_filterImage = "ig_tblFilter.gif";
		internal const string IMG_filterAppliedImage = "ig_tblFilterApplied.gif";

		/// <summary>
		/// Null defaults, the same value the DefaultValue(null) attributes on the public URL
		/// properties declare.
		/// </summary>
		internal const string blankImageDefault = null;
		internal const string fixedHeaderOffImageDefault = null;
		internal const string fixedHeaderOnImageDefault = null;
		internal const string groupByImageDefault = null;
		internal const string collapseImageDefault = null;
		internal const string newRowImageDefault = null;
		internal const string groupDownArrowDefault = null;
		internal const string groupUpArrowDefault = null;
		internal const string expandImageDefault = null;
		internal const string sortAscendingDefault = null;
		internal const string sortDescendingDefault = null;
		internal const string currentRowImageDefault = null;
		internal const string currentEditRowImageDefault = null;
		internal const string unGroupByImageDefault = null;

        /// <summary>
        /// Prefix for embedded resource names; LocalImgPath appends a file name to it, so
        /// IMG_collapseImage yields IMG_Path followed by "ig_tblMinus.gif".
        /// </summary>
        internal const string IMG_Path = "Infragistics.WebUI.UltraWebGrid.img.";

		internal const string filterAppliedImageDefault = null;
		internal const string filterImageDefault = null;


		/// <summary>
		/// Owning grid, null until assigned from outside; while it is null, setters raise no
		/// design-time change and LocalImgPath skips the web-resource fallback.
		/// </summary>
		internal UltraWebGrid grid = null;


		#region Constructor

		/// <summary>
		/// Starts with no StateBag and no grid; the bag appears on first property access.
		/// </summary>
		public ImageUrls()
		{
		}

		#endregion


		#region Standard Overrides

		/// <summary>
		/// Returns an empty string whatever URLs are stored, so the text form of this object
		/// carries none of its settings.
		/// </summary>
		public override string ToString()
		{
			return String.Empty;
		}
		#endregion

		#region Properties

		/// <summary>
		/// Specifies the virtual or physical path to the default images directory.
		/// </summary>
		[ Editor( typeof( Infragistics.WebUI.Design.FilePathUIEditor ), typeof( UITypeEditor ) ) ]
		[NotifyParentProperty( true )]
		[LocalizedDescription("LD_ImageUrls_P_ImageDirectory")]
		[DefaultValue(null)]
		[UrlProperty]
		public string ImageDirectory
		{
			get
			{
				// Null when the key was never set or after Reset discarded the bag.
				object oValue = this.ViewState["ImageDirectory"];

				if (oValue != null)
					return (string)oValue;
				return null;
			}
			set
			{

				// A null value is ignored rather than stored, so the directory cannot be cleared
				// by assigning null; assigning an empty string stores "" instead.
				if (null == value)
					return;

				// Example: "images\grid" becomes "images/grid" here, then gains a trailing slash
				// below to give "images/grid/"; "" stays "" because the length check skips the
				// append.
				value = value.Replace('\\', '/');

                // The trailing slash lets LocalImgPath append a bare file name directly to the
                // directory string.
                if (value != null && value.Length > 0 && !value.EndsWith("/"))
                {
                    value = GridRendererBase.concat(new System.Text.StringBuilder(), new string[] { value, "/" });
                }

				this.ViewState["ImageDirectory"] = value;
				// Only at design time with a grid attached is the grid told its settings changed;
				// otherwise the value is just stored.
				if ( grid != null && grid.IsDesign )
				{
					RaiseComponentChanged();
				}
			}
		}


		/// <summary>
		/// Unlike ImageDirectory, this setter and the other image setters pass null through to the
		/// bag, so the getter then returns null and LocalImgPath falls back to the built-in file.
		/// Backslashes become forward slashes, e.g. "img\minus.gif" is stored as "img/minus.gif".
		/// </summary>
		[ Editor( typeof( Infragistics.WebUI.Design.FilePathUIEditor ), typeof( UITypeEditor ) ) ]
		[NotifyParentProperty( true )]
		[DefaultValue(null)]
		[LocalizedDescription("LD_ImageUrls_P_CollapseImage")]
		[UrlProperty]
		public string CollapseImage
		{
			get
			{
				object oValue = ViewState["CollapseImage"];

				if (oValue != null)
					return (string)oValue;
				return null;
			}
			set
			{
				if (value != null)
					value = value.Replace('\\', '/');

				this.ViewState["CollapseImage"] = value;
				if ( grid != null && grid.IsDesign )
				{
					RaiseComponentChanged();
				}
			}
		}


		[ Editor( typeof( Infragistics.WebUI.Design.FilePathUIEditor ), typeof( UITypeEditor ) ) ]
		[NotifyParentProperty( true )]
		[DefaultValue(null)]
		[LocalizedDescription("LD_ImageUrls_P_ExpandImage")]
		[UrlProperty]
		public string ExpandImage
		{
			get
			{
				object oValue = ViewState["ExpandImage"];

				if (oValue != null)
					return (string)oValue;
				return null;
			}
			set
			{
				if (value != null)
					value = value.Replace('\\', '/');

				this.ViewState["ExpandImage"] = value;
				if ( grid != null && grid.IsDesign )
				{
					RaiseComponentChanged();
				}
			}
		}


		[ Editor( typeof( Infragistics.WebUI.Design.FilePathUIEditor ), typeof( UITypeEditor ) ) ]
		[NotifyParentProperty( true )]
		[DefaultValue(null)]
		[LocalizedDescription("LD_ImageUrls_P_CurrentRowImage")]
		[UrlProperty]
		public string CurrentRowImage
		{
			get
			{
				object oValue = ViewState["CurrentRowImage"];

				if (oValue != null)
					return (string)oValue;
				return null;
			}
			set
			{
				if (value != null)
					value = value.Replace('\\', '/');

				this.ViewState["CurrentRowImage"] = value;
				if ( grid != null && grid.IsDesign )
				{
					RaiseComponentChanged();
				}
			}
		}


		[ Editor( typeof( Infragistics.WebUI.Design.FilePathUIEditor ), typeof( UITypeEditor ) ) ]
		[NotifyParentProperty( true )]
		[DefaultValue(null)]
		[LocalizedDescription("LD_ImageUrls_P_CurrentEditRowImage")]
		[UrlProperty]
		public string CurrentEditRowImage
		{
			get
			{
				object oValue = ViewState["CurrentEditRowImage"];

				if (oValue != null)
					return (string)oValue;
				return null;
			}
			set
			{
				if (value != null)
					value = value.Replace('\\', '/');

				this.ViewState["CurrentEditRowImage"] = value;
				if ( grid != null && grid.IsDesign )
				{
					RaiseComponentChanged();
				}
			}
		}
						
		[ Editor( typeof( Infragistics.WebUI.Design.FilePathUIEditor ), typeof( UITypeEditor ) ) ]
		[NotifyParentProperty( true )]
		[DefaultValue(null)]
		[LocalizedDescription("LD_ImageUrls_P_NewRowImage")]
		[UrlProperty]
		public string NewRowImage
		{
			get
			{
				object oValue = ViewState["NewRowImage"];

				if (oValue != null)
					return (string)oValue;
				return null;
			}
			set
			{
				if (value != null)
					value = value.Replace('\\', '/');

				this.ViewState["NewRowImage"] = value;
				if ( grid != null && grid.IsDesign )
				{
					RaiseComponentChanged();
				}
			}
		}


		[ Editor( typeof( Infragistics.WebUI.Design.FilePathUIEditor ), typeof( UITypeEditor ) ) ]
		[NotifyParentProperty( true )]
		[DefaultValue(null)]
		[LocalizedDescription("LD_ImageUrls_P_GroupByImage")]
		[UrlProperty]
		public string GroupByImage
		{
			get
			{
				object oValue = ViewState["GroupByImage"];

				if (oValue != null)
					return (string)oValue;
				return null;
			}
			set
			{
				if (value != null)
					value = value.Replace('\\', '/');

				this.ViewState["GroupByImage"] = value;
				if ( grid != null && grid.IsDesign )
				{
					RaiseComponentChanged();
				}
			}
		}

		[ Editor( typeof( Infragistics.WebUI.Design.FilePathUIEditor ), typeof( UITypeEditor ) ) ]
		[NotifyParentProperty( true )]
		[DefaultValue(null)]
		[LocalizedDescription("LD_ImageUrls_P_UnGroupByImage")]
		[UrlProperty]
		public string UnGroupByImage
		{
			get
			{
				object oValue = ViewState["UnGroupByImage"];

				if (oValue != null)
					return (string)oValue;
				return null;
			}
			set
			{
				if (value != null)
					value = value.Replace('\\', '/');

				this.ViewState["UnGroupByImage"] = value;
				if ( grid != null && grid.IsDesign )
				{
					RaiseComponentChanged();
				}
			}
		}




		[ Editor( typeof( Infragistics.WebUI.Design.FilePathUIEditor ), typeof( UITypeEditor ) ) ]
		[NotifyParentProperty( true )]
		[DefaultValue(null)]
		[LocalizedDescription("LD_ImageUrls_P_GroupDownArrow")]
		[UrlProperty]
		public string GroupDownArrow
		{
			get
			{
				object oValue = ViewState["GroupDownArrow"];

				if (oValue != null)
					return (string)oValue;
				return null;
			}
			set
			{
				if (value != null)
					value = value.Replace('\\', '/');

				this.ViewState["GroupDownArrow"] = value;
				if ( grid != null && grid.IsDesign )
				{
					RaiseComponentChanged();
				}
			}
		}

		[ Editor( typeof( Infragistics.WebUI.Design.FilePathUIEditor ), typeof( UITypeEditor ) ) ]
		[NotifyParentProperty( true )]
		[DefaultValue(null)]
		[LocalizedDescription("LD_ImageUrls_P_GroupUpArrow")]
		[UrlProperty]
		public string GroupUpArrow
		{
			get
			{
				object oValue = ViewState["GroupUpArrow"];

				if (oValue != null)
					return (string)oValue;
				return null;
			}
			set
			{
				if (value != null)
					value = value.Replace('\\', '/');

				this.ViewState["GroupUpArrow"] = value;
				if ( grid != null && grid.IsDesign )
				{
					RaiseComponentChanged();
				}
			}
		}

		[ Editor( typeof( Infragistics.WebUI.Design.FilePathUIEditor ), typeof( UITypeEditor ) ) ]
		[NotifyParentProperty( true )]
		[DefaultValue(null)]
		[LocalizedDescription("LD_ImageUrls_P_SortAscending")]
		[UrlProperty]
		public string SortAscending
		{
			get
			{
				object oValue = ViewState["SortAscending"];

				if (oValue != null)
					return (string)oValue;
				return null;
			}
			set
			{
				if (value != null)
					value = value.Replace('\\', '/');

				this.ViewState["SortAscending"] = value;
				if ( grid != null && grid.IsDesign )
				{
					RaiseComponentChanged();
				}
			}
		}

		[ Editor( typeof( Infragistics.WebUI.Design.FilePathUIEditor ), typeof( UITypeEditor ) ) ]
		[NotifyParentProperty( true )]
		[DefaultValue(null)]
		[LocalizedDescription("LD_ImageUrls_P_SortDescending")]
		[UrlProperty]
		public string SortDescending
		{
			get
			{
				object oValue = ViewState["SortDescending"];

				if (oValue != null)
					return (string)oValue;
				return null;
			}
			set
			{
				if (value != null)
					value = value.Replace('\\', '/');

				this.ViewState["SortDescending"] = value;
				if ( grid != null && grid.IsDesign )
				{
					RaiseComponentChanged();
				}
			}
		}

		[ Editor( typeof( Infragistics.WebUI.Design.FilePathUIEditor ), typeof( UITypeEditor ) ) ]
		[NotifyParentProperty( true )]
		[DefaultValue(null)]
		[LocalizedDescription("LD_ImageUrls_P_BlankImage")]
		[UrlProperty]
		public string BlankImage
		{
			get
			{
				object oValue = ViewState["BlankImage"];

				if (oValue != null)
					return (string)oValue;
				return null;
			}
			set
			{
				if (value != null)
					value = value.Replace('\\', '/');

				this.ViewState["BlankImage"] = value;
				if ( grid != null && grid.IsDesign )
				{
					RaiseComponentChanged();
				}
			}
		}

		/// <summary>
		/// Has no built-in file of its own; RowLabelBlankImageResolved falls back to the same blank
		/// file as BlankImage.
		/// </summary>
		[ Editor( typeof( Infragistics.WebUI.Design.FilePathUIEditor ), typeof( UITypeEditor ) ) ]
		[NotifyParentProperty( true )]
		[DefaultValue(null)]
		[LocalizedDescription("LD_ImageUrls_P_RowLabelBlankImage")]
		[UrlProperty]
		public string RowLabelBlankImage
		{
			get
			{
				object oValue = ViewState["RowLabelBlankImage"];

				if (oValue != null)
					return (string)oValue;
				return null;
			}
			set
			{
				if (value != null)
					value = value.Replace('\\', '/');

				this.ViewState["RowLabelBlankImage"] = value;
				if ( grid != null && grid.IsDesign )
				{
					RaiseComponentChanged();
				}
			}
		}

		/// <summary>
		/// Like RowLabelBlankImage, its resolved form falls back to the shared blank file when
		/// unset.
		/// </summary>
		[ Editor( typeof( Infragistics.WebUI.Design.FilePathUIEditor ), typeof( UITypeEditor ) ) ]
		[NotifyParentProperty( true )]
		[DefaultValue(null) ]
		[LocalizedDescription("LD_ImageUrls_P_GridCornerImage")]
		[UrlProperty]
		public string GridCornerImage
		{
			get
			{
				object oValue = ViewState["GridCornerImage"];

				if (oValue != null)
					return (string)oValue;
				return null;
			}
			set
			{
				if (value != null)
					value = value.Replace('\\', '/');

				this.ViewState["GridCornerImage"] = value;
				if ( grid != null && grid.IsDesign )
				{
					RaiseComponentChanged();
				}
			}
		}


        /// <summary>
        /// Gets or sets the image to display when fixed headers are turned off. Fixed headers are implemented with Dynamic HTML.
        /// </summary>
		[ Editor( typeof( Infragistics.WebUI.Design.FilePathUIEditor ), typeof( UITypeEditor ) ) ]
		[NotifyParentProperty( true )]
		[DefaultValue(null)]
		[LocalizedDescription("LD_ImageUrls_P_FixedHeaderOffImage")]
		[UrlProperty]
		public string FixedHeaderOffImage
		{
			get
			{
				object oValue = ViewState["FixedHeaderOffImage"];

				if (oValue != null)
					return (string)oValue;
				return null;
			}
			set
			{
				if (value != null)
					value = value.Replace('\\', '/');

				this.ViewState["FixedHeaderOffImage"] = value;
				if ( grid != null && grid.IsDesign )
				{
					RaiseComponentChanged();
				}
			}
		}


        /// <summary>
        /// Gets or sets the image to display when fixed headers are turned on. Fixed headers are implemented with Dynamic HTML.
        /// </summary>
		[ Editor( typeof( Infragistics.WebUI.Design.FilePathUIEditor ), typeof( UITypeEditor ) ) ]
		[NotifyParentProperty( true )]
		[DefaultValue(null)]
		[LocalizedDescription("LD_ImageUrls_P_FixedHeaderOnImage")]
		[UrlProperty]
		public string FixedHeaderOnImage
		{
			get
			{
				object oValue = ViewState["FixedHeaderOnImage"];

				if (oValue != null)
					return (string)oValue;
				return null;
			}
			set
			{
				if (value != null)
					value = value.Replace('\\', '/');

				this.ViewState["FixedHeaderOnImage"] = value;
				if ( grid != null && grid.IsDesign )
				{
					RaiseComponentChanged();
				}
			}
		}




		/// <summary>
		/// ImageUrl for the filter image use to filter rows by values. Note that this represents only the filter 
		/// activation image, which turns into the filter-activated state when pressed. The state of filtering
		/// in use can be via FilterAppliedImage.
		/// </summary>
		[ Editor( typeof( Infragistics.WebUI.Design.FilePathUIEditor ), typeof( UITypeEditor ) ) ]
		[NotifyParentProperty( true )]
		[DefaultValue(null)]
		[LocalizedDescription("LD_ImageUrls_P_FilterImage")]
		[UrlProperty]
		public string FilterImage
		{
			get
			{
				object oValue = ViewState["FilterImage"];

				if (oValue != null)
					return (string)oValue;
				return null;
			}
			set
			{
				if (value != null)
					value = value.Replace('\\', '/');

				ViewState["FilterImage"] = value;
				if ( grid != null && grid.IsDesign )
				{
					RaiseComponentChanged();
				}
			}
		}

		/// <summary>
		/// FilterImage resolved through LocalImgPath, with IMG_filterImage as the built-in
		/// fallback.
		/// </summary>
		internal string FilterImageResolved
		{
			get
			{
				return LocalImgPath( FilterImage, IMG_filterImage );
			}
		}

		/// <summary>
		/// ImageUrl for the filter image used to display that filtering is applied. URL resolution for this
		/// property follow th basic pattern as dictated by the various ImageURL properties (image directory appended).
		/// </summary>
		[ Editor( typeof( Infragistics.WebUI.Design.FilePathUIEditor ), typeof( UITypeEditor ) ) ]
		[NotifyParentProperty( true )]
		[DefaultValue(null)]
		[LocalizedDescription("LD_ImageUrls_P_FilterAppliedImage")]
		[UrlProperty]
		public string FilterAppliedImage
		{
			get
			{
				object oValue = ViewState["FilterAppliedImage"];

				if (oValue != null)
					return (string)oValue;
				return null;
			}
			set
			{
				if (value != null)
					value = value.Replace('\\', '/');

				ViewState["FilterAppliedImage"] = value;
				if ( grid != null && grid.IsDesign )
				{
					RaiseComponentChanged();
				}
			}
		}

		/// <summary>
		/// FilterAppliedImage resolved the same way, falling back to IMG_filterAppliedImage.
		/// </summary>
		internal string FilterAppliedImageResolved
		{
			get
			{
				return LocalImgPath( FilterAppliedImage, IMG_filterAppliedImage );
			}
		}




		// Resolve the ImageURL based on assorted state
		internal string LocalImgPath(string img, string defImg)
		{
			

				// A stored URL is examined first; only when it is null or matches none of these
				// forms does the directory or resource logic below apply.
				if ( img != null )
				{
					// A full address with a scheme is used as given.
					if ( img.IndexOf( "://" ) >= 0 )
						return img;
					// Rooted, dot-relative or "~"-prefixed paths bypass ImageDirectory entirely
					// and are resolved against the grid by ClientScript.ResolveUrl, so
					// "~/img/a.gif" is never combined with the directory.
					if ( img.StartsWith( "/" )
						|| img.StartsWith( "./" )
						|| img.StartsWith( "../" )
                        || img.StartsWith("~"))
					{
						return ClientScript.ResolveUrl(img, this.grid);
					}
				}
				

				// Embedded resources are served only when neither a directory nor an image is set,
				// the configuration names no script directory, and the grid sits on a page; any
				// non-empty img, such as "a.gif", skips this branch.
				if (string.IsNullOrEmpty(ImageDirectory)
					&& string.IsNullOrEmpty(img)
					&& !ClientScript.IsScriptDirectoryDefinedInConfig()
					&& this.grid != null
					&& this.grid.Page != null)
				{
                    // Example: defImg "ig_tblPlus.gif" requests the resource named IMG_Path +
                    // "ig_tblPlus.gif"; a null defImg requests IMG_Path alone.
                    return ClientScript.GetWebResourceUrl(grid.Page, typeof(UltraWebGrid), IMG_Path + ( defImg != null ? defImg : string.Empty));
				}


			// No ImageURL in this object, or the inherited type, so set to the 
			// defImg, which may cause issues if it is set to "" from inheritance and
			// actually does not have an ImageURL attribute
			if ( img == null || img == "" )
				img = defImg;

			// Writes "" through the ImageDirectory setter, so the bag then holds an empty
			// directory and, with a design-time grid, a component change is raised from inside
			// this lookup.
			if ( ImageDirectory == null)
				ImageDirectory = "";
			
			// Example: ImageDirectory "images/" and CollapseImage unset, so img becomes
			// "ig_tblMinus.gif" and the result is ResolveImageDirectory's output for "images/"
			// followed by that name. A plain relative img such as "pics/a.gif" is appended to the
			// directory the same way.
			return ClientScript.ResolveImageDirectory( ImageDirectory, this.grid ) + img;
		}

		/// <summary>
		/// Each *Resolved property pairs one stored URL with its built-in fallback file and leaves
		/// every rule to LocalImgPath.
		/// </summary>
		internal string CollapseImageResolved
		{
			get
			{
				return LocalImgPath( CollapseImage, IMG_collapseImage );
			}
		}

		internal string ExpandImageResolved
		{
			get
			{
				return LocalImgPath( ExpandImage, IMG_expandImage );
			}
		}

		internal string CurrentRowImageResolved
		{
			get
			{
				return LocalImgPath( CurrentRowImage, IMG_currentRowImage );
			}
		}
		
		internal string CurrentEditRowImageResolved
		{
			get
			{
				return LocalImgPath( CurrentEditRowImage, IMG_currentEditRowImage );
			}
		}
				
		internal string NewRowImageResolved
		{
			
			get
			{
				return LocalImgPath( NewRowImage, IMG_newRowImage );
			}
		
		}
		
		
		internal string GroupByImageResolved
		{
			get
			{
				return LocalImgPath( GroupByImage, IMG_groupByImage );
			}
		}

		internal string UnGroupByImageResolved
		{
            
			get
			{
				return LocalImgPath( UnGroupByImage, IMG_unGroupByImage );
			}
       
		}

		
		internal string GroupDownArrowResolved
		{
			get
			{
				return LocalImgPath( GroupDownArrow, IMG_groupDownArrow );
			}
		}

		internal string GroupUpArrowResolved
		{
			get
			{
				return LocalImgPath( GroupUpArrow, IMG_groupUpArrow );
			}
		}

		internal string SortAscendingResolved
		{
			get
			{
				return LocalImgPath( SortAscending, IMG_sortAscending );
			}
		}

		internal string SortDescendingResolved
		{
			get
			{
				return LocalImgPath( SortDescending, IMG_sortDescending );
			}
		}

		internal string BlankImageResolved
		{
			get
			{
				return LocalImgPath( BlankImage, IMG_blankImage );
			}
		}

		/// <summary>
		/// Row label, grid corner and BlankImage all fall back to the same blank file, yet each can
		/// be overridden on its own.
		/// </summary>
		internal string RowLabelBlankImageResolved
		{
			get
			{
				return LocalImgPath( RowLabelBlankImage, IMG_blankImage );
			}
		}

		internal string GridCornerImageResolved
		{
			get
			{
				return LocalImgPath( GridCornerImage, IMG_blankImage );
			}
		}


		internal string FixedHeaderOffImageResolved
		{
			get
			{
				return LocalImgPath( FixedHeaderOffImage, IMG_fixedHeaderOffImage );
			}
		}

		internal string FixedHeaderOnImageResolved
		{
			get
			{
				return LocalImgPath( FixedHeaderOnImage, IMG_fixedHeaderOnImage );
			}
		}

		#endregion // Properties

		#region Methods

		/// <summary>
		/// Reached only after the caller has checked that grid is non-null; with grid null this
		/// call would throw.
		/// </summary>
		private void RaiseComponentChanged()
		{
			grid.RaiseComponentChanged();
		}

		/// <summary>
		/// Drops the whole StateBag, so every property reads null and SaveViewState returns null
		/// until something is set again. The next ViewState access creates a fresh bag that tracks
		/// if tracking was on; the grid is not notified and the grid link stays.
		/// </summary>
		public void Reset()
		{

			this._viewState = null;
		}

		#endregion


		/// <summary>
		/// The copy gets its own StateBag but no grid, so it raises no design-time events and
		/// cannot use the web-resource fallback until grid is assigned.
		/// </summary>
		public ImageUrls Clone( )
		{

			ImageUrls copy = new ImageUrls();
			copy.CopyFrom(this);
			return copy;
		}

		/// <summary>
		/// Copies through the setters, so values are normalized again and, in design mode, each
		/// assignment raises a change on this object's grid. A null source ImageDirectory is
		/// ignored by the setter, leaving this object's directory unchanged, and a null passin
		/// throws NullReferenceException.
		/// </summary>
		public ImageUrls CopyFrom( ImageUrls passin )
		{

			// Copying onto itself would change nothing, so it returns at once.
			if ( passin == this )
				return this;

			this.CollapseImage = passin.CollapseImage;
			this.ExpandImage = passin.ExpandImage;
			this.ImageDirectory = passin.ImageDirectory;
			this.NewRowImage = passin.NewRowImage;
			this.CurrentRowImage = passin.CurrentRowImage;
			this.GroupByImage = passin.GroupByImage;
			this.UnGroupByImage = passin.UnGroupByImage;
			this.GroupDownArrow	= passin.GroupDownArrow;
			this.GroupUpArrow = passin.GroupUpArrow;
			this.SortAscending = passin.SortAscending;
			this.SortDescending = passin.SortDescending;
			this.BlankImage = passin.BlankImage;
			this.RowLabelBlankImage = passin.RowLabelBlankImage;
			this.GridCornerImage = passin.GridCornerImage;
			this.CurrentEditRowImage = passin.CurrentEditRowImage;
			this.FixedHeaderOffImage = passin.FixedHeaderOffImage;
			this.FixedHeaderOnImage = passin.FixedHeaderOnImage;
			this.FilterImage = passin.FilterImage;
			this.FilterAppliedImage = passin.FilterAppliedImage;
			return this;
		}




		#region IStateManager implementation
		/// <summary>
		/// Created on first access with case-sensitive keys (StateBag(false)); if TrackViewState
		/// already ran, the new bag starts tracking so later sets are marked dirty and saved.
		/// </summary>
		[Browsable( false )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		protected System.Web.UI.StateBag ViewState
		{
			get 
			{
				if ( this._viewState == null )
				{
					this._viewState = new System.Web.UI.StateBag( false );
					if ( this._isTrackingViewState )
						((System.Web.UI.IStateManager)this._viewState).TrackViewState();
				}

				return this._viewState;
			}
		}

        /// <summary>
        /// Reports only the flag TrackViewState sets, not the bag's own tracking state.
        /// </summary>
        bool System.Web.UI.IStateManager.IsTrackingViewState
		{
			get
			{
				return this._isTrackingViewState;
			}
		}

        /// <summary>
        /// Goes through the ViewState property so a bag exists to load into even if no property was
        /// touched yet.
        /// </summary>
        void System.Web.UI.IStateManager.LoadViewState( object savedState )
		{
			((System.Web.UI.IStateManager)this.ViewState).LoadViewState(savedState);	
		}

        object System.Web.UI.IStateManager.SaveViewState()
		{
			// With no bag nothing was ever set since construction or Reset, so null is returned
			// and nothing is persisted.
			return ((this._viewState != null) ? ((System.Web.UI.IStateManager)this._viewState).SaveViewState() : null);
		}

        void System.Web.UI.IStateManager.TrackViewState()
		{
			// The flag lets a bag created later by the ViewState getter also track; under usual
			// StateBag behavior, values set before tracking starts are not marked dirty and so are
			// not saved.
			this._isTrackingViewState = true;

			if (this._viewState != null)
				((System.Web.UI.IStateManager)this._viewState).TrackViewState();
		}
		#endregion

	
		/// <summary>
		/// Set only by TrackViewState and never cleared, not even by Reset.
		/// </summary>
		private bool _isTrackingViewState = false;
		/// <summary>
		/// Backing bag for every URL property; null until first use or after Reset.
		/// </summary>
		private System.Web.UI.StateBag _viewState = null;
	}
}
