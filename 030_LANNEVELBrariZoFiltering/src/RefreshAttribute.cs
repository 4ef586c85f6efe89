/*
 * Attribute that holds one string per property, which SerializedItem copies into its Refresh
 * array.
 */
namespace LANNEVEL.BrariZo.Filtering
{
	using System;

	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public class RefreshAttribute : Attribute
	{
		private string	_strRefresh;

		public RefreshAttribute(string refresh)
		{
			_strRefresh = refresh;
		}

		public string Refresh
		{
			get	{ return _strRefresh; }
		}
	}
}
