/*
 * Builds an editor for one FilterItem's options and writes edited values back. Setting FilterItem
 * adds, for each option, a paragraph with an input chosen by the value's runtime type, an optional
 * Refresh button and the encoded description. ApplyChanges later finds each input by its option
 * name, used as the control ID, and converts its text back to the option's original type. Refresh
 * buttons use ASP.NET client callbacks: RaiseCallbackEvent stores a "name=value" argument, and
 * GetCallbackResult returns the refreshed target values as a comma-separated string. OptionValues,
 * Descriptions and Refresh must each have at least as many entries as OptionNames.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;

public partial class FilterItemEditor : System.Web.UI.UserControl, ICallbackEventHandler
{
	/// <summary>
	/// The item being edited; ApplyChanges and GetCallbackResult change its OptionValues in place.
	/// </summary>
	private FilterItem _oItem;
	/// <summary>
	/// Set by RaiseCallbackEvent and read by GetCallbackResult, which ASP.NET calls in that order
	/// during a callback.
	/// </summary>
	private string _strCallbackArgs;

	protected void Page_Load(object sender, EventArgs e)
	{
	}

	public FilterItem FilterItem
	{
		get
		{
			return _oItem;
		}
		set
		{
			// Controls are added only when a different item is assigned, so assigning the same
			// reference again does not duplicate them.
			if (_oItem != value)
			{
				_oItem = value;
				for (int nOption = 0; nOption < _oItem.OptionNames.Length; nOption ++)
				{
					string strName = _oItem.OptionNames[nOption];
					object oValue = _oItem.OptionValues[nOption];
					string strDescription = _oItem.Descriptions[nOption];
					string strRefresh = _oItem.Refresh[nOption];
					
					LiteralControl oParagraphStart = new LiteralControl("<p>");
					Controls.Add(oParagraphStart);

					AddEditorControl(strName, oValue);

					// Refresh holds a comma-separated list of option names to update when this
					// option's button is pressed; an empty entry means no button.
					if (!string.IsNullOrEmpty(strRefresh))
					{
						AddRefreshButton(strName, strRefresh.Split(','));
					}

					LiteralControl oDescription = new LiteralControl("<br />" + HttpUtility.HtmlEncode(strDescription) + "</p>");
					Controls.Add(oDescription);
				}
			}
		}
	}

	/// <summary>
	/// Emits a button and two scripts named after the option. RefreshX sends "X=" plus the input's
	/// current value as the callback argument, and OnRefreshX splits the reply on commas and writes
	/// the values, by position, into the target inputs. Each target's client id is made by
	/// replacing the option name in X's client id, so with ClientID ctl00_Ed_X and targets A,B, a
	/// reply "1,2" sets ctl00_Ed_A to 1 and ctl00_Ed_B to 2. FindControl(name) works because
	/// AddEditorControl has already added the input.
	/// </summary>
	private void AddRefreshButton(string name, string[] targets)
	{
		Controls.Add(new LiteralControl("&nbsp;"));

		Button oButton = new Button();

		oButton.ID = "Refresh_" + name;
		// UseSubmitBehavior false and the trailing return false keep the click on the client, so
		// only the callback reaches the server.
		oButton.UseSubmitBehavior = false;
		oButton.OnClientClick = "Refresh" + name + "(); return false";
		oButton.Text = "Refresh";
		Controls.Add(oButton);

		Literal oLiteral = new Literal();

		oLiteral.Text = "<script> function Refresh" + name + "() {";
		oLiteral.Text += "var value = '" + name + "=' + document.getElementById('" + FindControl(name).ClientID + "').value;";
		oLiteral.Text += Page.ClientScript.GetCallbackEventReference(this, "value", "OnRefresh" + name, "null");
		oLiteral.Text += "}";
		oLiteral.Text += "function OnRefresh" + name + "(values) {";
		oLiteral.Text += "values = values.split(',');";

		for (int a = 0; a < targets.Length; a ++)
		{
			oLiteral.Text += "document.getElementById('" + FindControl(name).ClientID.Replace(name, targets[a]) + "').value = values[" + a.ToString() + "];";
		}

		oLiteral.Text += "}";
		oLiteral.Text += "</script>";

		Controls.Add(oLiteral);
	}

	private void AddEditorControl(string name, object value)
	{
		// value must not be null, because its runtime type picks the control.
		Type oType = value.GetType();
		Control oNewControl = null;
		Control[] oValidatorControls = null;

		// bool is tested before IsPrimitive because bool is itself a primitive type.
		if (oType == typeof(bool))
		{
			oNewControl = new CheckBox();
			((CheckBox)oNewControl).Text = name;
			((CheckBox)oNewControl).Checked = (bool)value;
		}
		else if (oType.IsPrimitive)
		{
			LiteralControl oDescriptiveText;
			oDescriptiveText = new LiteralControl("<strong>" + HttpUtility.HtmlEncode(name) + "</strong><br />");
			Controls.Add(oDescriptiveText);
			
			oNewControl = new TextBox();
			((TextBox)oNewControl).Text = value.ToString();

			RegularExpressionValidator oRegexValidator = new RegularExpressionValidator();
			// The option name is the ID given to the input below, so the validators find it by
			// that name.
			oRegexValidator.ControlToValidate = name;
			oRegexValidator.ErrorMessage = "You must enter a valid number";
			oRegexValidator.Display = ValidatorDisplay.Dynamic;
			// A fractional part is allowed only for floating-point options, so "12.5" passes for a
			// double option but not for an int option.
			oRegexValidator.ValidationExpression = "[0-9]+";
			if (oType == typeof(Single) || oType == typeof(Double) || oType == typeof(Decimal))
			{
				oRegexValidator.ValidationExpression += @"(\.[0-9]+)?";
			}

			RequiredFieldValidator oRequiredValidator = new RequiredFieldValidator();
			oRequiredValidator.ControlToValidate = name;
			oRequiredValidator.ErrorMessage = "You must enter a valid number";
			oRequiredValidator.Display = ValidatorDisplay.Dynamic;

			oValidatorControls = new Control[] { oRegexValidator, oRequiredValidator };
		}
		else if (oType == typeof(string))
		{
			LiteralControl oDescriptiveText;
			oDescriptiveText = new LiteralControl("<strong>" + HttpUtility.HtmlEncode(name) + "</strong><br />");
			Controls.Add(oDescriptiveText);
			
			oNewControl = new TextBox();
			((TextBox)oNewControl).Text = value.ToString();
		}
		else if (oType == typeof(string[]))
		{
			LiteralControl oDescriptiveText;
			oDescriptiveText = new LiteralControl("<strong>" + HttpUtility.HtmlEncode(name) + "</strong><br />");
			Controls.Add(oDescriptiveText);
			
			oNewControl = new TextBox();
			((TextBox)oNewControl).TextMode = TextBoxMode.MultiLine;
			((TextBox)oNewControl).Text = string.Join("\r\n", (string[])value);
		}
		else if (oType.IsEnum)
		{
			LiteralControl oDescriptiveText;
			oDescriptiveText = new LiteralControl("<strong>" + HttpUtility.HtmlEncode(name) + "</strong><br />");
			Controls.Add(oDescriptiveText);
			
			oNewControl = new DropDownList();
			((DropDownList)oNewControl).DataSource = Enum.GetNames(oType);
			((DropDownList)oNewControl).DataBind();
			((DropDownList)oNewControl).SelectedValue = value.ToString();
		}

		// The option name becomes the control ID, which ApplyChanges, the validators and the
		// refresh script all use to find the input.
		oNewControl.ID = name;

		Controls.Add(oNewControl);

		if (oValidatorControls != null)
		{
			foreach (Control oValidator in oValidatorControls)
			{
				Controls.Add(oValidator);
			}
		}
	}

	public void ApplyChanges()
	{
		for (int nOption = 0; nOption < _oItem.OptionNames.Length; nOption ++)
		{
			string strName = _oItem.OptionNames[nOption];
			object oValue = _oItem.OptionValues[nOption];
			Type oType = oValue.GetType();
			Control oNewControl = FindControl(strName);
			object oNewValue = null;

			if (oNewControl is TextBox)
			{
				// Multi-line boxes come only from string[] options; splitting on \r and \n with
				// empty entries removed drops blank lines.
				if (((TextBox)oNewControl).TextMode == TextBoxMode.MultiLine)
				{
					oNewValue = ((TextBox)oNewControl).Text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
				}
				else
				{
					oNewValue = ((TextBox)oNewControl).Text;
				}
			}
			else if (oNewControl is CheckBox)
			{
				oNewValue = ((CheckBox)oNewControl).Checked;
			}
			else if (oNewControl is DropDownList)
			{
				// The dropdown holds enum names, so Enum.Parse turns the selection back into the
				// option's enum type.
				oNewValue = Enum.Parse(oType, ((DropDownList)oNewControl).SelectedValue);
			}

			// Convert.ChangeType turns text into the original type, for example "42" into an int,
			// and throws FormatException for text that does not parse.
			_oItem.OptionValues[nOption] = Convert.ChangeType(oNewValue, oType);
		}
	}

	public string GetCallbackResult()
	{
		// The argument is split at the first '=', so "Port=8080" gives name "Port" and value
		// "8080", and the value may itself contain '='.
		string strName = _strCallbackArgs.Substring(0, _strCallbackArgs.IndexOf('='));
		string strValue = _strCallbackArgs.Substring(_strCallbackArgs.IndexOf('=') + 1);

		for (int nOption = 0; nOption < _oItem.OptionNames.Length; nOption ++)
		{
			if (_oItem.OptionNames[nOption] == strName)
			{
				_oItem.OptionValues[nOption] = Convert.ChangeType(strValue, _oItem.OptionValues[nOption].GetType());

				Filter oFilter = new Filter();
				// The same item fills both Actions and Rules of a temporary filter; the reply is
				// read from Actions when it holds exactly one item, otherwise from Rules.
				oFilter.Actions = new FilterItem[] { _oItem };
				oFilter.Rules = new FilterItem[] { _oItem };

				FilteringService oFiltering = new FilteringService();
				oFilter = oFiltering.UpdateTempFilter(oFilter);

				FilterItem oUpdatedItem;

				if (oFilter.Actions != null && oFilter.Actions.Length == 1)
				{
					oUpdatedItem = oFilter.Actions[0];
				}
				else
				{
					oUpdatedItem = oFilter.Rules[0];
				}

				StringBuilder oNewValues = new StringBuilder();

				for (int a = 0; a < oUpdatedItem.OptionNames.Length; a ++)
				{
					// Only options named in this option's Refresh list are returned, in the
					// updated item's option order; the client writes them to targets by position,
					// so the Refresh list should name targets in that same order.
					if (Array.IndexOf(_oItem.Refresh[nOption].Split(','), oUpdatedItem.OptionNames[a]) != -1)
					{
						if (oNewValues.Length > 0)
						{
							oNewValues.Append(',');
						}

						oNewValues.Append(oUpdatedItem.OptionValues[a]);
					}
				}

				return oNewValues.ToString();
			}
		}

		// An unknown option name yields an empty reply.
		return "";
	}

	public void RaiseCallbackEvent(string eventArgument)
	{
		_strCallbackArgs = eventArgument;
	}
}
