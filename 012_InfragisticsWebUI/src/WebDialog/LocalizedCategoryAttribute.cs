using System;
using System.ComponentModel;


namespace Infragistics.WebUI.WebDialog
{
	/// <summary>
    /// Provides a attribute for marking a property as a localizable property.
	/// </summary>
	/// <remarks>
	/// This attribute is required for better lozalization.
	/// </remarks>
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
	internal sealed class LocalizedCategoryAttribute : CategoryAttribute
	{
		/// <summary>
		/// Initializes a new instance of the LocalizedCategoryAttribute class 
		/// using the specified key to look up the localized string.
		/// </summary>
		/// <param name="category"></param>
		public LocalizedCategoryAttribute(string category) : base(category)
		{
		}

		/// <summary>
		/// Gets the string for the specified value.
		/// </summary>
		/// <param name="value">String</param>
		/// <returns></returns>
		protected override string GetLocalizedString(string value)
		{
			// The category text is treated as a resource key. If the key is not found, SR returns
			// the key itself, so plain names like "Behavior" show unchanged.
			return SR.GetString(value);
		}
	}
}
