namespace LANNEVEL.BrariZo.Filtering
{
	using System;
	using System.ComponentModel;
	using LANNEVEL.BrariZo.Common;

	/// <summary>
	/// Summary description for AddHeaderAction.
	/// </summary>
	[Description("Add a header")]
	public class AddHeaderAction : Action
	{
		private string	_strHeader;
		private string	_strValue;
		private bool	_bOverwrite;

		/// <summary>
		/// Initializes a new instance of the <see cref="AddHeaderAction"/> class.
		/// </summary>
		public AddHeaderAction()
		{
			_strHeader = "Organization";
			_strValue = "My Organization";
			// By default the header value replaces any existing one.
			_bOverwrite = true;
		}

		/// <summary>
		/// Gets or sets the Header property
		/// </summary>
		/// <value>A <see cref="System.String"/> value containing the header name.</value>
		[Description("The name of the header to add"), Category("Data")]
		public string Header
		{
			get
			{
				return _strHeader;
			}
			set
			{
				_strHeader = value;
			}
		}

		/// <summary>
		/// Gets or sets the Value property
		/// </summary>
		/// <value>A <see cref="System.String"/> value containing the header value.</value>
		[Category("Data"), Description("The value of the header to add")]
		public string Value
		{
			get
			{
				return _strValue;
			}
			set
			{
				_strValue = value;
			}
		}

		/// <summary>
		/// Gets or sets the Overwrite property
		/// </summary>
		/// <value>A <see cref="System.Boolean"/> value.</value>
		[Category("Overwrite"), Description("Indicates whether any existing header value should be removed")]
		public bool Overwrite
		{
			get
			{
				return _bOverwrite;
			}
			set
			{
				_bOverwrite = value;
			}
		}

		public override void Execute(ConnectionData connection)
		{
			if (Overwrite)
			{
				// Overwrite replaces existing values; otherwise the value is added next to any
				// already present.
				connection.CurrentCommand.PostedArticle.SetHeaderValue(Header, Value);
			}
			else
			{
				connection.CurrentCommand.PostedArticle.AddHeaderValue(Header, Value);
			}
		}

		/// <summary>
		/// Gets a string representation of the action
		/// </summary>
		/// <returns>A string representation of the action</returns>
		public override string ToString()
		{
			if (Overwrite)
			{
				return String.Format("Set the '{0}' header to '{1}'", Header, Value);
			}
			return String.Format("Add the value '{0}' to the header '{1}'", Value, Header);
		}
	}
}
