/*
 * Static helpers for display binding: one pads each run of digits in an address to width three so
 * addresses line up, the other writes an edited grid cell back into the matching property of an
 * object by reflection.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
public class ObjectBinder
{
    /// <summary>
    /// Pads each number in the address with leading spaces to three characters.
    /// </summary>
    /// <param name="address">IP Address</param>
    /// <returns></returns>
    public static string GetMaskedIPAddress(string address) 
    {
        return new Regex("[0-9]+").Replace(
            address,
            delegate(Match match)
            {
                // Shorter runs get leading spaces, longer runs stay as they are: '7.42.100'
                // becomes '  7. 42.100'.
                return new string(' ', Math.Max(0, 3 - match.Length)) + match.Value;
            }
        );
    }

    public static void ApplyUpdatedCell(object target, Infragistics.WebUI.UltraWebGrid.CellEventArgs e)
    {
        // Apply the update
        Type t = target.GetType();
        // The column's base name must match a public property; enums are parsed by name, other
        // types converted, e.g. '5' into an int property gives 5.
        PropertyInfo oProperty = t.GetProperty(e.Cell.Column.BaseColumnName);
        object value = e.Cell.Text;

        if (oProperty.PropertyType.IsEnum)
        {
            value = Enum.Parse(oProperty.PropertyType, (string)value);
        }
        else
        {
            value = Convert.ChangeType(value, oProperty.PropertyType);
        }

        oProperty.SetValue(target, value, null);
    }
}
