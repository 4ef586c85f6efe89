/*
 * User control that builds, at run time, an editing form for one FilterItem's options, read from
 * the parallel arrays OptionNames, OptionValues, Descriptions and Refresh. Setting FilterItem adds
 * a paragraph per option with an editor chosen by the value's type, so it must be set again on
 * every request, as EditRule does from Page_Init, for the controls to exist when postback data and
 * the Save click arrive. ApplyChanges reads the editors back into OptionValues. Options with
 * refresh targets get a button whose script makes a client callback; RaiseCallbackEvent stores the
 * argument and GetCallbackResult recalculates the item through the service and returns the new
 * target values.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Text;

public class FilterItemEditor : UserControl, ICallbackEventHandler
{
    /// <summary>
    /// The item being edited; ApplyChanges and callbacks overwrite its OptionValues entries in
    /// place.
    /// </summary>
    FilterItem _oItem;

    /// <summary>
    /// Raw callback argument of the form name=value, held from RaiseCallbackEvent until
    /// GetCallbackResult.
    /// </summary>
    string _strCallbackArgs;

    protected void Page_Load(object sender, EventArgs e) 
    {
    }

    public FilterItem FilterItem
    {
        get { return _oItem; }
        set
        {
            // Reference comparison: assigning the same object again adds no controls, and a
            // different object adds its controls without clearing earlier ones.
            if ((object)_oItem != (object)value)
            {
                _oItem = value;

                // Index i names the same option in all four arrays, so the other arrays must be at
                // least as long as OptionNames.
                for (int i = 0; i < _oItem.OptionNames.Length; i++) 
                {
                    string strName = _oItem.OptionNames[i];
                    object oValue = _oItem.OptionValues[i];
                    string strDesc = _oItem.Descriptions[i];
                    string strRefresh = _oItem.Refresh[i];

                    LiteralControl lit = new LiteralControl("<p>");
                    this.Controls.Add(lit);

                    // Add the appropriate editor control
                    AddEditorControl(strName, oValue);

                    // Add the reset button, if required
                    if (!string.IsNullOrEmpty(strRefresh))
                    {
                        // Refresh holds comma-separated names of other options the server
                        // recalculates, e.g. "B,C" gives targets B and C.
                        AddRefreshButton(strName, strRefresh.Split(','));
                    }

                    // and add the description
                    LiteralControl des = new LiteralControl(
                        "<br />" + 
                        Server.HtmlEncode(strDesc) + 
                        "</p>"
                    );
                    this.Controls.Add(des);
                }
            }
        }
    }

    /// <summary>
    /// Adds a Refresh button plus script functions named after the option: RefreshX sends 'X=' and
    /// the editor's current text through the page callback, and OnRefreshX splits the
    /// comma-separated reply and fills the target editors in order.
    /// </summary>
    private void AddRefreshButton(string name, string[] targets)
    {
        this.Controls.Add(new LiteralControl("&nbsp;"));

        Button cmd = new Button();
        cmd.ID = "Refresh_" + name;
        // Together with the click script's return false, this keeps the button from posting the
        // page; it only runs the callback.
        cmd.UseSubmitBehavior = false;
        cmd.OnClientClick = "Refresh" + name + "(); return false";
        cmd.Text = "Refresh";
        this.Controls.Add(cmd);

        Literal lit = new Literal();
        lit.Text = "<script> function Refresh" + name + "() {";
        // FindControl(name) finds the editor because AddEditorControl has already added it in the
        // FilterItem setter.
        lit.Text += "var value = '" + name + 
            "=' + document.getElementById('" + 
            FindControl(name).ClientID +
            "').value;";
        lit.Text += Page.ClientScript.GetCallbackEventReference(
            this,
            "value",
            "OnRefresh" + name,
            "null"
        );
        lit.Text += "}";

        lit.Text += "function OnRefresh" + name + "(values) {";

        lit.Text += "values = values.split(',');";
        for (int i = 0; i < targets.Length; i++)
        {
            // A target's client ID is the source ClientID with the option name replaced, as all
            // editors share this control's prefix; a source ending _X and target Y gives an ID
            // ending _Y.
            lit.Text += "document.getElementById('" +
                FindControl(name).ClientID.Replace(name, targets[i]) + 
                "').value = values[" + i.ToString() + "];";
        }

        lit.Text += "}";

        lit.Text += "</script>";

        this.Controls.Add(lit);
    }

    /// <summary>
    /// Chooses the editor from the value's runtime type, gives it the option name as its ID, which
    /// ApplyChanges and the refresh script use, and adds any validators after it.
    /// </summary>
    private void AddEditorControl(string name, object value)
    {
        Type vType = value.GetType();

        Control oControl = null;
        Control[] oValidationControls = null;

        // bool is tested before IsPrimitive because bool is itself a primitive type.
        if (vType == typeof(bool))
        {
            oControl = new CheckBox();
            ((CheckBox)oControl).Text = name;
            ((CheckBox)oControl).Checked = (bool)value;
        }
        else if (vType.IsPrimitive)
        {
            this.Controls.Add(new LiteralControl("<strong>" + Server.HtmlEncode(name) + "</strong><br />"));

            oControl = new TextBox();
            ((TextBox)oControl).Text = value.ToString();

            {
                RegularExpressionValidator oNumber = new RegularExpressionValidator();
                oNumber.ControlToValidate = name;
                oNumber.ErrorMessage = "You must enter a valid number";
                oNumber.Display = ValidatorDisplay.Dynamic;
                // No real negatives yet!
                oNumber.ValidationExpression = @"[0-9]+";

                // The regular expression validator must match the whole input, so for an int '12'
                // passes and '1.5' fails; floating types add an optional fraction so '1.5' passes.
                if (vType == typeof(float) ||
                    vType == typeof(double) ||
                    vType == typeof(decimal))
                {
                    oNumber.ValidationExpression += @"(\.[0-9]+)?";
                }

                // The regular expression validator lets empty input pass, so this one rejects a
                // blank number.
                RequiredFieldValidator oRequired = new RequiredFieldValidator();
                oRequired.ControlToValidate = name;
                oRequired.ErrorMessage = "You must enter a valid number";
                oRequired.Display = ValidatorDisplay.Dynamic;

                oValidationControls = new Control[] { oNumber, oRequired };
            }
        }
        else if (vType == typeof(string))
        {
            this.Controls.Add(new LiteralControl("<strong>" + Server.HtmlEncode(name) + "</strong><br />"));

            oControl = new TextBox();
            ((TextBox)oControl).Text = value.ToString();
        }
        else if (vType == typeof(string[]))
        {
            this.Controls.Add(new LiteralControl("<strong>" + Server.HtmlEncode(name) + "</strong><br />"));

            // A string array shows one entry per line; ApplyChanges splits it back.
            oControl = new TextBox();
            ((TextBox)oControl).TextMode = TextBoxMode.MultiLine;
            ((TextBox)oControl).Text = String.Join("\r\n", (string[])value);
        }
        else if (vType.IsEnum)
        {
            this.Controls.Add(new LiteralControl("<strong>" + Server.HtmlEncode(name) + "</strong><br />"));

            // Lists the enum's member names and selects the current one by name, which
            // ApplyChanges parses back.
            oControl = new DropDownList();
            ((DropDownList)oControl).DataSource = Enum.GetNames(vType);
            ((DropDownList)oControl).DataBind();
            ((DropDownList)oControl).SelectedValue = value.ToString();
        }
        oControl.ID = name;
        this.Controls.Add(oControl);

        if (oValidationControls != null)
        {
            foreach (Control oValidationControl in oValidationControls)
            {
                this.Controls.Add(oValidationControl);
            }
        }
    }

    /// <summary>
    /// Converts each editor's value to the type of the option's current value and stores it in
    /// OptionValues, e.g. an int option whose textbox holds '42' becomes 42. Needs the editors
    /// rebuilt and postback data loaded, as in a button click.
    /// </summary>
    public void ApplyChanges()
    {
        for (int i = 0; i < _oItem.OptionNames.Length; i++)
        {
            string strName = _oItem.OptionNames[i];
            object oValue = _oItem.OptionValues[i];

            Type t = oValue.GetType();

            // Find the control
            Control oControl = FindControl(strName);

            object oResult = null;

            if (oControl is TextBox)
            {
                if (((TextBox)oControl).TextMode == TextBoxMode.MultiLine)
                {
                    // One entry per non-empty line, whether the lines end in CRLF or LF.
                    oResult = ((TextBox)oControl).Text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                }
                else
                {
                    oResult = ((TextBox)oControl).Text;
                }
            }
            else if (oControl is CheckBox)
            {
                oResult = ((CheckBox)oControl).Checked;
            }
            else if (oControl is DropDownList)
            {
                oResult = Enum.Parse(t, ((DropDownList)oControl).SelectedValue);                
            }
            
            // A split string array already has the target type, so ChangeType returns it
            // unchanged.
            _oItem.OptionValues[i] = Convert.ChangeType(oResult, t);
        }
    }

    /// <summary>
    /// Splits the argument at the first '=', e.g. 'Port=25' gives Port and '25', stores the
    /// converted value, and runs the item through UpdateTempFilter as both only rule and only
    /// action of a throwaway Filter. Returns the returned item's values for this option's Refresh
    /// targets joined by commas, in that item's option order; an unknown name gives an empty
    /// string.
    /// </summary>
    public string GetCallbackResult()
    {
        string strName = _strCallbackArgs.Substring(0, _strCallbackArgs.IndexOf('='));
        string strValue = _strCallbackArgs.Substring(_strCallbackArgs.IndexOf('=') + 1);

        for (int i = 0; i < _oItem.OptionNames.Length; i++)
        {
            if (_oItem.OptionNames[i] == strName)
            {
                _oItem.OptionValues[i] = Convert.ChangeType(strValue, _oItem.OptionValues[i].GetType());

                Filter oFilter = new Filter();
                oFilter.Actions = new FilterItem[] { _oItem };
                oFilter.Rules = new FilterItem[] { _oItem };

                FilteringService oService = new FilteringService();
                oFilter = oService.UpdateTempFilter(oFilter);

                FilterItem oItem;
                // Exactly one returned action selects it; otherwise the first rule is used.
                if (oFilter.Actions != null && oFilter.Actions.Length == 1)
                {
                    oItem = oFilter.Actions[0];
                }
                else
                {
                    oItem = oFilter.Rules[0];
                }

                StringBuilder oResults = new StringBuilder();

                for (int j = 0; j < oItem.OptionNames.Length; j++)
                {
                    // i is still the changed option's index, so its Refresh list decides which
                    // values go back.
                    string[] targets = _oItem.Refresh[i].Split(',');
                    if (Array.IndexOf(targets, oItem.OptionNames[j]) != -1)
                    {
                        if (oResults.Length > 0)
                        {
                            oResults.Append(',');
                        }

                        oResults.Append(oItem.OptionValues[j]);
                    }
                }

                return oResults.ToString();
            }
        }

        return "";
    }

    /// <summary>
    /// Runs before GetCallbackResult and only keeps the argument.
    /// </summary>
    public void RaiseCallbackEvent(string eventArgument)
    {
        _strCallbackArgs = eventArgument;
    }
}
