using System;
using System.Text.RegularExpressions;
using System.Reflection;

using Infragistics.WebUI.UltraWebGrid;

public class ObjectBinder
{
	/// <summary>
	/// Pads the IP address to three digits per section (192.168.0.1 -> 192.168.  0.  1)
	/// </summary>
	/// <param name="address">The address.</param>
	public static string GetMaskedIPAddress(string address)
	{
		return new Regex("[0-9]+").Replace(address, delegate(Match match)
		{
			return new string(' ', Math.Max(0, 3 - match.Length)) + match.Value;
		});
	}

	/// <summary>
	/// Applies the cell text
	/// </summary>
	/// <param name="target">The target object</param>
	/// <param name="e">The event arguments.</param>
	public static void ApplyUpdatedCell(object target, CellEventArgs e)
	{
		// Find the property that matches the column key
		Type type = target.GetType();

		// The column's base name must be the name of a public property on the target; otherwise
		// prop is null and the next line throws.
		PropertyInfo prop = type.GetProperty(e.Cell.Column.BaseColumnName);

		// Convert the value to the correct type
		object value = e.Cell.Text;
		if (prop.PropertyType.IsEnum)
		{
			// Enums are parsed by member name, case-sensitive; Convert.ChangeType cannot turn a
			// string into an enum.
			value = Enum.Parse(prop.PropertyType, (string)value);
		}
		else
		{
			value = Convert.ChangeType(value, prop.PropertyType);
		}

		// Set the property
		prop.SetValue(target, value, null);
	}
}
