using System;
using System.ComponentModel;
using System.Web.UI;

namespace Infragistics.WebUI.WebDialog
{
	/// <summary>
	/// Represents the attribute that is used to mark the description of a 
	/// dialog box property and lpcalized it.
	/// </summary>
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
	internal sealed class LocalizedDescriptionAttribute : DescriptionAttribute
	{
		/// <summary>
		/// Makes sure the resource lookup runs only on the first read of Description.
		/// </summary>
		private bool loaded;

		/// <summary>
		/// Initializes a new instance of the LocalizedDescriptionAttribute class 
		/// using the specified key to look up the localized description.
		/// </summary>
		/// <param name="description">description name</param>
		public LocalizedDescriptionAttribute(string description) : base(description)
		{
		}

		/// <summary>
		/// Gets the description stored in this attribute.
		/// </summary>
		/// <value>The dialog box decription.</value>
		public override string Description
		{
			get
			{
				if (!this.loaded)
				{
					// The flag is set before the lookup, so a failed lookup is not retried.
					this.loaded = true;
					// The base Description holds the resource key until this point and is replaced
					// by the localized text. When the key is missing, SR returns the key, so the
					// value stays the same.
					DescriptionValue = SR.GetString(base.Description);
				}

				return base.Description;
			}
		}
	}
}
