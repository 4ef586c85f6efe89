using System;
using System.ComponentModel;
using LANNEVEL.BrariZo.Common;
using System.Text;
using LANNEVEL.Common;

namespace LANNEVEL.BrariZo.Filtering
{
	/// <summary>
	/// Adds a header to an article before it is posted.
	/// </summary>
	[Description("Add a custom header to the article")]
	public class AddHeaderAction : Action
	{
		private string _strHeaderName = string.Empty;
		private string _strHeaderValue = string.Empty;
		
		/// <summary>
		/// Create a new AddHeaderAction instance.
		/// </summary>
		public AddHeaderAction()
		{
		}

		/// <summary>
		/// Gets or sets the string comparison for headers. The default is
		/// <see cref="System.StringComparison.OrdinalIgnoreCase"/>
		/// </summary>
		public static System.StringComparison HeaderCase
		{
			get { return _eHeaderCase; }
			set { _eHeaderCase = value; }
		}

		/// <summary>
		/// Shared by every add and delete action, so changing HeaderCase changes matching for all
		/// of them at once.
		/// </summary>
		private static System.StringComparison _eHeaderCase =
			System.StringComparison.OrdinalIgnoreCase;

		/// <summary>
		/// Performs the action.
		/// </summary>
		/// <param name="connection">The client's connection.</param>
		public override void Execute(ConnectionData connection)
		{
			// The raw header text is rebuilt only when no header with this name exists; it carries
			// every existing header plus the new one, so no header is lost.
			string strHeaders = string.Empty;
			if(connection.CurrentCommand.PostedArticle.ClientArticle.Headers != null)
			{
				foreach(HeaderLine line in connection.CurrentCommand.PostedArticle.ClientArticle.Headers)
				{
					strHeaders += line.Name + ": " + line.Value + Environment.NewLine;
					// An existing header with a matching name is overwritten in place and the
					// method returns at once, so at most the first match changes and later
					// duplicates keep their values.
					if(string.Compare(line.Name, HeaderName, AddHeaderAction.HeaderCase) == 0)
					{
						line.Value = HeaderValue;
						return;
					}
				}
			}

			// No trailing newline is appended after the added header, unlike the lines copied
			// before it.
			strHeaders += HeaderName + ": " + HeaderValue;
			connection.CurrentCommand.PostedArticle.ClientArticle.SetRawHeaders(strHeaders);
		}

		/// <summary>
		/// Gets or sets the name of the header.
		/// </summary>
		[Description("The name of the header to edit")]
		public string HeaderName
		{
			get { return _strHeaderName; }
			set { _strHeaderName = value; }
		}

		/// <summary>
		/// Gets or sets the value of the header.
		/// </summary>
		[Description("The new value of the header, or the value to be inserted")]
		public string HeaderValue
		{
			get { return _strHeaderValue; }
			set { _strHeaderValue = value; }
		}

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>A string that represents the current object.</returns>
		public override string ToString()
		{
			return string.Format(
				Properties.Resources.HeaderRuleToString,
				HeaderName,
				HeaderValue
				);
		}
	}

	/// <summary>
	/// Removes headers from an article before it is posted.
	/// </summary>
	[Description("Delete a custom header from the article")]
	public class DeleteHeaderAction : Action
	{
		private string _strHeaderName = string.Empty;
		
		/// <summary>
		/// Create a new DeleteHeaderAction instance.
		/// </summary>
		public DeleteHeaderAction()
		{
		}

		/// <summary>
		/// Performs the action.
		/// </summary>
		/// <param name="connection">The client's connection.</param>
		public override void Execute(ConnectionData connection)
		{
			// With no headers there is nothing to remove, so the raw headers are left untouched.
			if(connection.CurrentCommand.PostedArticle.ClientArticle.Headers != null)
			{
				StringBuilder sbHeaders = new StringBuilder();
				foreach(HeaderLine line in connection.CurrentCommand.PostedArticle.ClientArticle.Headers)
				{
					// Every header whose name matches is dropped, not just the first; the rest
					// keep their original order.
					if(string.Compare(line.Name, Name, AddHeaderAction.HeaderCase) != 0)
					{
						sbHeaders.Append(line.Name);
						sbHeaders.Append(": ");
						sbHeaders.Append(line.Value);
						sbHeaders.Append(Environment.NewLine);
					}
				}

				connection.CurrentCommand.PostedArticle.ClientArticle.SetRawHeaders(sbHeaders.ToString());
			}
		}

		/// <summary>
		/// Gets or sets the name of the header.
		/// </summary>
		[Description("The name of the header to remove")]
		public string Name
		{
			get { return _strHeaderName; }
			set { _strHeaderName = value; }
		}

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>A string that represents the current object.</returns>
		public override string ToString()
		{
			return string.Format(
				Properties.Resources.HeaderDeleteRuleToString,
				Name
				);
		}
	}
}
