namespace LANNEVEL.BrariZo.Filtering
{
	using System;
	using System.ComponentModel;
	using LANNEVEL.BrariZo.Common;

	/// <summary>
	/// Summary description for DeleteHeaderAction.
	/// </summary>
	[Description("Delete a header")]
	public class DeleteHeaderAction : Action
	{
		private string	_strHeader;

		/// <summary>
		/// Initializes a new instance of the <see cref="DeleteHeaderAction"/> class.
		/// </summary>
		public DeleteHeaderAction()
		{
			// This default header is removed unless another name is configured.
			_strHeader = "X-MimeOLE";
		}

		/// <summary>
		/// Gets or sets the Header property
		/// </summary>
		/// <value>A <see cref="System.String"/> value containing the header name.</value>
		[Category("Data"), Description("The name of the header to delete")]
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

		public override void Execute(ConnectionData connection)
		{
			// Changes the posted article in place before the command runs.
			connection.CurrentCommand.PostedArticle.DeleteHeaderValue(Header);
		}

		/// <summary>
		/// Gets a string representation of the action
		/// </summary>
		/// <returns>A string representation of the action</returns>
		public override string ToString()
		{
			return String.Format("Remove the header '{0}'", Header);
		}
	}
}
