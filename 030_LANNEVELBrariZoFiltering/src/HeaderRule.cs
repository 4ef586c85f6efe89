namespace LANNEVEL.BrariZo.Filtering
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using LANNEVEL.BrariZo.Common;

	/// <summary>
	/// Filter rule to test the value of an arbitrary header
	/// </summary>
	[Description("Limit articles with certain header values")]
	public class HeaderRule : Rule
	{
		private string				_strHeader;
		private string				_strValue;
		private StringComparison	_eComparison;

		/// <summary>
		/// Initializes a new instance of the <see cref="HeaderRule"/> class.
		/// </summary>
		public HeaderRule()
		{
			_strHeader = "Subject";
			_strValue = "";
			_eComparison = StringComparison.Equals;
		}

		/// <summary>
		/// Gets or sets the name of the header to test.
		/// </summary>
		/// <value>A <see cref="System.String"/> value containing the header name.</value>
		[Description("The name of the header to check the value of"), Category("Data")]
		public string Header
		{
			get { return _strHeader; }
			set { _strHeader = value; }
		}

		/// <summary>
		/// Gets or sets the value to compare the header against.
		/// </summary>
		/// <value>A <see cref="System.String"/> value containing the case-sensitive header value.</value>
		[Description("The value to compare the header against"), Category("Data")]
		public string Value
		{
			get { return _strValue; }
			set { _strValue = value; }
		}

		/// <summary>
		/// Gets or sets the type of comparison bewtween the header and the supplied value.
		/// </summary>
		/// <value>A member of the <see cref="StringComparison"/> enumeration.</value>
		[Category("Comparison"), Description("The type of comparison to perform")]
		public StringComparison Comparison
		{
			get
			{
				return _eComparison;
			}
			set
			{
				_eComparison = value;
			}
		}

		/// <summary>
		/// Test whether the rule is true for a connection
		/// </summary>
		/// <param name="connection">A connected user</param>
		/// <returns>True if the rule applies to the connection; otherwise false</returns>
		public override bool IsMatch(ConnectionData connection)
		{
			// There may be 0 more instances of the header.
			// If there is, the value may be equal to _strValue
			// or it may partially contain _strValue
			IEnumerable	headers = connection.CurrentCommand.PostedArticle.GetMultilineHeaderString(Header);
			// bIsEqual implies bIsPartial, since an equal value also contains itself.
			bool	bIsEqual = false;
			bool	bIsPartial = false;
			
			if (headers != null)
			{
				foreach (string strValue in headers)
				{
					// The comparison is ordinal and case-sensitive, as the Value description
					// states.
					if (strValue == Value)
					{
						bIsEqual = true;
						bIsPartial = true;

						// An exact match settles every comparison type, so scanning stops.
						break;
					}

					if (strValue.IndexOf(Value) > -1)
					{
						bIsPartial = true;
						// For the equality comparisons the scan continues, because a later
						// instance may still be an exact match.
						if (Comparison == StringComparison.Contains || Comparison == StringComparison.DoesNotContain)
						{
							break;
						}
					}
				}
			}

			// A missing header leaves both flags false, so NotEquals and DoesNotContain match and
			// Equals and Contains do not.
			switch (Comparison)
			{
				case StringComparison.Equals:
					return bIsEqual;
				case StringComparison.NotEquals:
					return !bIsEqual;
				case StringComparison.Contains:
					return bIsPartial;
				case StringComparison.DoesNotContain:
					return !bIsPartial;
				default:
					// Any comparison value not listed here never matches.
					return false;
			}
		}

		public override void NotifySaved(ConnectionData connection)
		{
		}

		/// <summary>
		/// Gets a string representation of the rule
		/// </summary>
		/// <returns>A string representation of the rule</returns>
		public override string ToString()
		{
			switch (Comparison)
			{
				case StringComparison.Equals:
					return String.Format("the {0} header is equal to '{1}'", Header, Value);
				case StringComparison.NotEquals:
					return String.Format("the {0} header is not equal to '{1}'", Header, Value);
				case StringComparison.Contains:
					return String.Format("the {0} header contains '{1}'", Header, Value);
				case StringComparison.DoesNotContain:
					return String.Format("the {0} header does not contain '{1}'", Header, Value);
				default:
					return String.Empty;
			}
		}
	}
}
