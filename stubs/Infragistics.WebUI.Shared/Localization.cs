// Stands in for the vendor's per-assembly LocalizedDescription/LocalizedCategory attributes and SR
// string loader: one public copy in Infragistics.WebUI serves every Infragistics part (012's
// WebDialog keeps its own). The vendor's string resources are not shipped, so a key reads as itself.
using System;
using System.ComponentModel;

namespace Infragistics.WebUI
{
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
	public sealed class LocalizedDescriptionAttribute : DescriptionAttribute
	{
		public LocalizedDescriptionAttribute(string description) : base(SR.GetString(description))
		{
		}
	}

	[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
	public sealed class LocalizedCategoryAttribute : CategoryAttribute
	{
		public LocalizedCategoryAttribute(string category) : base(category)
		{
		}

		protected override string GetLocalizedString(string value)
		{
			return SR.GetString(value);
		}
	}

	public static class SR
	{
		/// <summary>Returns the key: the vendor's string resources are absent.</summary>
		public static string GetString(string name)
		{
			return name;
		}
	}
}
