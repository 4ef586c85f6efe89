// Stands in for the vendor's GridRendererBase (Infragistics.WebUI.UltraWebGrid), the base of the
// commit's RenderDHTMLGrid pieces: the writing helpers they call and the Render* methods they
// override. The layout and band are typed dynamic, so the renderer's reach into the vendor layout
// needs no stub members. The stand-in grid renders itself and never creates this renderer.
using System;
using System.Drawing;
using System.Text;
using System.Web.UI;

namespace Infragistics.WebUI.UltraWebGrid
{
	internal abstract class GridRendererBase
	{
		internal const string QUOTE = "\"";
		internal const string COMMA = ",";
		internal const string DASH = "-";
		internal const string SEMICOLON = ";";
		internal const string SPACE = " ";

		internal dynamic lo;
		internal dynamic currentBand;
		internal HtmlTextWriter o;
		internal bool addNewIncl;
		internal bool writeHorizontalAlign;
		private int level;
		private StringBuilder buffer = new StringBuilder();

		internal string headerClassStr = "hc", selectedHeaderClassStr = "shc", footerClassStr = "fc",
			itemClassStr = "rc", altItemClassStr = "arc", selectedItemClassStr = "src", editCellClassStr = "ec",
			rowLabelClassStr = "rlc", expAreaClassStr = "eac", groupByRowClassStr = "gc",
			selectedGroupByRowClassStr = "sgc", filterDropDownClassString = "fddc", filterHighlightRowClassString = "fhrc";

		internal abstract string RenderGridPropertiesArray();
		internal abstract void RenderTableFrameStyle();
		internal abstract void RenderRowEditTemplates();
		internal abstract void RenderHeadingArea();
		internal abstract void RenderGroupByBox();
		internal abstract void RenderGroupByBoxItemColumn(UltraGridBand band, UltraGridColumn column);
		internal abstract void RenderGroupByBoxItemColumnStyleClass();
		internal abstract void RenderGroupByBoxItemBand(UltraGridBand band);

		internal void w(string text) { o.Write(text); }
		internal void wf(string format, object arg) { o.Write(format, arg); }
		internal void siw(string text) { o.Write(new string('\t', level) + text); }
		internal void siwl(string text) { o.WriteLine(new string('\t', level) + text); }
		internal void swl(string text) { o.WriteLine(text); }
		internal void indent() { level++; }
		internal void outdent() { level--; }

		internal string concat(string[] parts)
		{
			return concat(buffer, parts);
		}

		internal static string concat(StringBuilder sb, string[] parts)
		{
			sb.Length = 0;
			foreach (string part in parts)
				sb.Append(part);
			return sb.ToString();
		}

		internal static string tohex(int argb)
		{
			return (argb & 0xFFFFFF).ToString("X6");
		}

		internal string writeColor(Color color)
		{
			return color.IsNamedColor ? color.Name : "#" + tohex(color.ToArgb());
		}

		/// <summary>Writes the CSS of one attribute of a style ("" writes its custom rules).</summary>
		internal void writeStyle(GridItemStyle style, string attribute)
		{
			w(StyleText(style, attribute));
		}

		internal string writeStyles(GridItemStyle style, string attribute)
		{
			return StyleText(style, attribute);
		}

		private static string StyleText(GridItemStyle style, string attribute)
		{
			if (attribute.Length == 0)
				return style.CustomRules ?? string.Empty;
			string value = style.GetStyleAttributes(null)[attribute];
			return value == null ? string.Empty : attribute + ":" + value + ";";
		}

		internal string GetStyleName(GridItemStyle style, string defaultName)
		{
			if (style == null || style.IsEmpty())
				return string.Empty;
			return string.IsNullOrEmpty(style.CssClass) ? defaultName : style.CssClass + " " + defaultName;
		}

		internal string ResolveStyleString(UltraGridColumn column)
		{
			return string.IsNullOrEmpty(column.CellStyle.CssClass) ? string.Empty : " class=\"" + column.CellStyle.CssClass + "\"";
		}

		internal void RenderGroupByBoxBandLabelStyleClass()
		{
		}

		/// <summary>
		/// Writes nothing in this stub, whereas the vendor renderer writes the grid's add-new box
		/// markup here.
		/// </summary>
		internal void RenderAddNewBox()
		{
		}

		internal void RenderHeaderStationary()
		{
		}
	}
}
