/*
 * Base for rules and actions. It gives each item a Guid identity and restores its state from a
 * SerializedItem by setting public properties by name through reflection.
 */
namespace LANNEVEL.BrariZo.Filtering
{
	using System;
	using System.Reflection;
	using LANNEVEL.Common.Collections;

	/// <summary>
	/// Summary description for FilterItem.
	/// </summary>
	public abstract class FilterItem : MarshalByRefObject, IObjectWithIdentity
	{
		private Guid	_oID;

		//---------------------------------------------------------------------

		public abstract SerializedItem Serialize();

		//---------------------------------------------------------------------

		public FilterItem()
		{
			_oID = System.Guid.NewGuid();
		}

		//---------------------------------------------------------------------

		public Guid ID
		{
			get	{ return _oID; }
			set	{ _oID = value; }
		}

		//---------------------------------------------------------------------

		public void Deserialize(SerializedItem serializedItem)
		{
			ID = serializedItem.ID;

			// A null Properties array restores only the ID. Otherwise Properties and Values are
			// read as parallel arrays.
			if (serializedItem.Properties != null)
			{
				for (int i = 0; i < serializedItem.Properties.Length; i++)
				{
					string	propertyName = serializedItem.Properties[i];
					object	propertyValue = serializedItem.Values[i];

					// Names that have no matching public property on this type are ignored.
					PropertyInfo property = this.GetType().GetProperty(propertyName);
					if (property != null)
					{
						// Use Enum.ToObject if the value is Enum so that none-well known Enums can be used 
						// (and serialized properly)
						if (property.PropertyType.IsEnum)
						{
							// Enum.ToObject turns a stored integral value into the property's enum
							// type, so the setter receives a value of its own type.
							property.SetValue(this, 
								Enum.ToObject(property.PropertyType,propertyValue), null);
						}
						else
						{
							property.SetValue(this, propertyValue, null);
						}
					}
				}
			}
		}
	}
}
