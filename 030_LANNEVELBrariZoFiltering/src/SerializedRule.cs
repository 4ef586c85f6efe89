/*
 * Serialized form of a Rule. CreateInstance rebuilds it by asking the filtering module's settings
 * for a rule whose type matches the recorded Type name.
 */
namespace LANNEVEL.BrariZo.Filtering
{
	using System;
	using System.Xml.Serialization;
	using LANNEVEL.BrariZo.Common;

	[Serializable()]
	public class SerializedRule : SerializedItem
	{
		public SerializedRule()
		{
		}

		public SerializedRule(Rule rule) : base(rule)
		{
		}

		//---------------------------------------------------------------------

		protected override object CreateInstance()
		{
			FilteringSettings oSettings = (FilteringSettings)CoreService.Current.GetModuleSettings(typeof(FilteringModule));
			return oSettings.CreateRule(Type);
		}
	}
}
