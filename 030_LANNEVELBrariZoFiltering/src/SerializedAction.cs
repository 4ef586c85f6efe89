using System;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Security;
using System.Security.Cryptography;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.Common.Scripting;
using System.Xml.XPath;
using LANNEVEL.Common.Collections;

namespace LANNEVEL.BrariZo.Filtering
{
	/// <summary>
	/// Serializes a FilterItem instance so that it can be remoted to clients
	/// </summary>
	[Serializable]
	public class SerializedAction : SerializedItem
	{
		/// <summary>
		/// Default constructor for the <see cref="SerializedAction"/> class.
		/// </summary>
		public SerializedAction()
		{
		}

		/// <summary>
		/// Constructs a new <see cref="SerializedAction"/> instance using the
		/// specified action.
		/// </summary>
		/// <param name="action">The action to populate this instance from.</param>
		public SerializedAction(Action action) : base(action)
		{
		}

		/// <summary>
		/// Creates an instance of the action represented by this object.
		/// </summary>
		/// <returns>A instance of <see cref="Action"/>.</returns>
		protected override object CreateInstance()
		{
			// Action types resolve through the global settings, so a type name that is neither a
			// core action nor a configured plugin gives null here.
			return ((FilteringSettings)CoreService.Current.GetModuleSettings(typeof(FilteringModule))).CreateAction(Type);
		}
	}
}
