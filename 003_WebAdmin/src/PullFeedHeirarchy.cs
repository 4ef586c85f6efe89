using LANNEVEL.BrariZo.Web.UI;

/// <summary>
/// A web admin version of the <see cref="Heirarchy"/> 
/// class.
/// </summary>
public class PullFeedHeirarchy : Heirarchy
{
	#region Private variables

	/// <summary>
	/// Defaults to false when the serializer builds the object through the parameterless
	/// constructor.
	/// </summary>
	private bool _bSelected;

	#endregion

	#region Constructors

	/// <summary>
	/// Initializes a new instance of the <see cref="PullFeedHeirarchy"/> class.
	/// </summary>
	/// <param name="name">The name.</param>
	/// <param name="selected">if set to <c>true</c> [selected].</param>
	public PullFeedHeirarchy(string name, bool selected)
		: base(name)
	{
		// The name goes to the base class; this class only adds the selection flag for the page.
		_bSelected = selected;
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="PullFeedHeirarchy"/> class.
	/// </summary>
	public PullFeedHeirarchy()
	{
	}

	#endregion

	#region Public properties

	/// <summary>
	/// Gets or sets a value indicating whether this <see cref="PullFeedHeirarchy"/> is selected.
	/// </summary>
	/// <value><c>true</c> if selected; otherwise, <c>false</c>.</value>
	public bool Selected
	{
		// A plain flag with no link to any feed; whoever reads it decides what selection means.
		get { return _bSelected; }
		set { _bSelected = value; }
	}

	#endregion
}
