/*
 * Holds a snapshot of a rule or action: its type name, its Guid and parallel arrays of property
 * names and values. It also keeps the item's ToString text and a description, category and refresh
 * string per property, read from attributes. The FilterItem constructor fills all of this by
 * reflection, while the parameterless constructor leaves it empty. After that, the three attribute
 * arrays, which are read-only and marked XmlIgnore, stay null until Create runs. Create calls the
 * subclass's CreateInstance, copies the stored values back through FilterItem.Deserialize, then
 * fills the attribute arrays.
 */
namespace LANNEVEL.BrariZo.Filtering
{
	using System;
	using System.Reflection;
	using System.ComponentModel;
	using System.Xml.Serialization;
	using LANNEVEL.BrariZo.Common;

	[Serializable]
	public abstract class SerializedItem
	{
		private Guid		_oID;
		private string		_strType;
		private string[]	_strProperties;
		private object[]	_oValues;
		private string[]	_strDescriptions;
		private string[]	_strCategories;
		private string[]	_strRefresh;
		private string		_strToString;

		//---------------------------------------------------------------------

		protected abstract object CreateInstance();

		public SerializedItem()
		{
		}

		public SerializedItem(FilterItem item)
		{
			_strType = item.GetType().FullName;
			_oID = item.ID;

			// Every property except ID is captured, so the arrays are one shorter than the
			// property list. This counts on the type exposing ID, which FilterItem provides.
			PropertyInfo[] properties = item.GetType().GetProperties();

			// ID should never be set by anything but the constructor
			_strProperties = new string[properties.Length - 1];
			_oValues = new object[properties.Length - 1];

			int index = 0;
			for (int i = 0; i < properties.Length; i++)
			{
				if (properties[i].Name != "ID")
				{
					_strProperties[index] = properties[i].Name;
					_oValues[index] = properties[i].GetValue(item, null);
					index++;
				}
			}

			ExtractAttributes(item);

			// The display text is fixed here, and ToString returns it unchanged even if Values are
			// edited later.
			_strToString = item.ToString();
		}

		//---------------------------------------------------------------------

		public Guid ID
		{
			get	{ return _oID; }
			set	{ _oID = value; }
		}

		//---------------------------------------------------------------------

		public string Type
		{
			get { return _strType; }
			set { _strType = value; }
		}

		//---------------------------------------------------------------------

		public string[] Properties 
		{
			get { return _strProperties; }
			set { _strProperties = value; }
		}

		//---------------------------------------------------------------------

		public object[] Values
		{
			get	{ return _oValues; }
			set	{ _oValues = value; }
		}

		//---------------------------------------------------------------------

		[XmlIgnore()]
		public string[] Descriptions
		{
			get { return _strDescriptions; }
		}

		//---------------------------------------------------------------------

		[XmlIgnore()]
		public string[] Categories
		{
			get { return _strCategories; }
		}

		//---------------------------------------------------------------------

		[XmlIgnore()]
		public string[] Refresh
		{
			get { return _strRefresh; }
		}

		//---------------------------------------------------------------------

		private void ExtractAttributes(object item)
		{
			// This runs once per object, and later calls do nothing once the arrays exist. Each
			// index lines up with the same index in Properties because the same ID skip is
			// applied.
			if (_strDescriptions == null)
			{
				PropertyInfo[] properties = item.GetType().GetProperties();
		
				// ID should never be set by anything but the constructor
				_strDescriptions = new string[properties.Length - 1];
				_strCategories = new string[properties.Length - 1];
				_strRefresh = new string[properties.Length - 1];

				int index = 0;
				for (int i = 0; i < properties.Length; i++)
				{
					if (properties[i].Name != "ID")
					{
						object[] descriptionAttribute = 
							properties[i].GetCustomAttributes(typeof(DescriptionAttribute), true);
						// The value is read only when exactly one attribute is present; otherwise
						// the entry stays null.
						if (descriptionAttribute.Length == 1)
						{
							_strDescriptions[index] = ((DescriptionAttribute) descriptionAttribute[0]).Description;
						}

						object[] categoryAttribute = 
							properties[i].GetCustomAttributes(typeof(CategoryAttribute), true);
						if (categoryAttribute.Length == 1)
						{
							_strCategories[index] = ((CategoryAttribute) categoryAttribute[0]).Category;
						}

						object[] refreshAttribute = 
							properties[i].GetCustomAttributes(typeof(RefreshAttribute), true);
						if (refreshAttribute.Length == 1)
						{
							_strRefresh[index] = ((RefreshAttribute) refreshAttribute[0]).Refresh;
						}

						index++;
					}
				}
			}
		}

		//---------------------------------------------------------------------

		public object Create()
		{
			object	item;

			try
			{
				// Any failure in CreateInstance is logged and turned into a null return, which
				// Filter.LoadRuleDetails and LoadActionDetails skip.
				item = CreateInstance();
				if (item == null)
				{
					return null;
				}
			}
			catch (TargetInvocationException ex)
			{
				// Exceptions thrown inside a reflection-invoked constructor arrive wrapped, so the
				// inner exception is the one logged.
				CoreService.Current.LogUnexpectedError(ex.InnerException);
				return null;
			}
			catch (Exception ex)
			{
				CoreService.Current.LogUnexpectedError(ex);
				return null;
			}

			((FilterItem)item).Deserialize(this);

			// If the created item is of the recorded type, extract its attributes
			if (item.GetType().FullName == Type)
			{
				ExtractAttributes(item);
			}

			return item;
		}

		public override string ToString()
		{
			return _strToString;
		}
	}
}
