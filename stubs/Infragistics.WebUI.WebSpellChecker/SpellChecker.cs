// Stands in for the vendor's spell-checking engine, its options, and the WebSpellChecker control
// (Infragistics.WebUI.WebSpellChecker); compiled into part 013. The vendor's engine and
// dictionaries cannot be had: the engine finds no bad words, and the WebSpellChecker control
// checks nothing (it renders nothing and never opens the licensed WebSpellCheckerDialog, whose
// licence check stays in force and refuses).
using System;
using System.Collections;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Infragistics.WebUI.WebControls;
using Style = Infragistics.WebUI.Shared.Style;

namespace Infragistics.WebUI.WebSpellChecker
{
	public enum ShowButton { NotSet, Visible, Hidden, None }
	public enum LanguageType { English }
	public enum SuggestionsMethod { HashingSuggestions, PhoneticSuggestions }

	public class DictFile
	{
		public DictFile(string fileName)
		{
			FileName = fileName;
		}

		public string FileName { get; private set; }
	}

	public class UserDictionary
	{
		/// <summary>No user dictionary can be read without the vendor's engine.</summary>
		public bool IsValid()
		{
			return false;
		}
	}

	public class BadWord
	{
		public string Word { get; set; }
		public ArrayList Suggestions { get; set; }
	}

	public class PerformanceOptions
	{
		public bool AllowCapitalizedWords { get; set; }
		public bool CheckCompoundWords { get; set; }
		public int ConsiderationRange { get; set; }
		public int SplitWordThreshold { get; set; }
		public bool SuggestSplitWords { get; set; }
	}

	public class SpellOptions
	{
		public bool AllowXML { get; set; }
		public bool CheckHyphenatedText { get; set; }
		public LanguageType LanguageParser { get; set; }
		public bool SeparateHyphenWords { get; set; }
		public bool AllowWordsWithDigits { get; set; }
		public bool AllowMixedCase { get; set; }
		public bool AllowCaseInsensitiveSuggestions { get; set; }
		public bool IncludeUserDictionaryInSuggestions { get; set; }
		public SuggestionsMethod SuggestionsMethod { get; set; }
		public PerformanceOptions PerformanceOptions { get; } = new PerformanceOptions();
	}

	public interface ICheckerEngine
	{
		bool AllowXML { set; }
		bool CheckHyphenatedText { set; }
		LanguageType LanguageParser { set; }
		bool SuggestSplitWords { set; }
		bool CheckCompoundWords { set; }
		bool AllowWordsWithDigits { set; }
		bool AllowMixedCase { set; }
		bool AllowCaseInsensitiveSuggestions { set; }
		int SplitWordThreshold { set; }
		DictFile DictFile { set; }
		void Check(string text);
		BadWord NextBadWord();
		ArrayList FindSuggestions();
		void SetSuggestionsMethod(SuggestionsMethod method);
		void SetAllowCapitalizedWords(bool allow);
		void SetConsiderationRange(int range);
		void SetSeparateHyphenWords(bool separate);
		void SetIncludeUserDictionaryInSuggestions(bool include);
		void SetUserDictionary(string fileName);
		void SetUserDictionary(UserDictionary dictionary);
	}

	/// <summary>An engine without dictionaries: every text checks clean.</summary>
	public class SpellChecker : ICheckerEngine
	{
		public bool AllowXML { private get; set; }
		public bool CheckHyphenatedText { private get; set; }
		public LanguageType LanguageParser { private get; set; }
		public bool SuggestSplitWords { private get; set; }
		public bool CheckCompoundWords { private get; set; }
		public bool AllowWordsWithDigits { private get; set; }
		public bool AllowMixedCase { private get; set; }
		public bool AllowCaseInsensitiveSuggestions { private get; set; }
		public int SplitWordThreshold { private get; set; }
		public DictFile DictFile { private get; set; }

		public void Check(string text) { }
		public BadWord NextBadWord() { return null; }
		public ArrayList FindSuggestions() { return new ArrayList(); }
		public void SetSuggestionsMethod(SuggestionsMethod method) { }
		public void SetAllowCapitalizedWords(bool allow) { }
		public void SetConsiderationRange(int range) { }
		public void SetSeparateHyphenWords(bool separate) { }
		public void SetIncludeUserDictionaryInSuggestions(bool include) { }
		public void SetUserDictionary(string fileName) { }
		public void SetUserDictionary(UserDictionary dictionary) { }

		/// <summary>Decodes HTML character entities in the text to be checked.</summary>
		public static string convertHtmlEntities(string text)
		{
			return HttpUtility.HtmlDecode(text);
		}
	}

	/// <summary>Writes the dialog's client creation script and style strings.</summary>
	internal class WebSpellCheckerDialogRenderer
	{
		private WebSpellCheckerDialog dialog;

		internal WebSpellCheckerDialogRenderer(WebSpellCheckerDialog dialog)
		{
			this.dialog = dialog;
		}

		internal void InitializeStyles(Infragistics.WebUI.Shared.StyleRepository styles)
		{
		}

		internal string RenderControlCreateString(string controlType)
		{
			return "<script type=\"text/javascript\">var " + dialog.ClientID + "_type=\"" + controlType + "\";</script>";
		}

		internal string GetStyleString(Style style)
		{
			CssStyleCollection attributes = style.GetStyleAttributes(null);
			StringBuilder css = new StringBuilder();
			foreach (string key in attributes.Keys)
				css.Append(key).Append(':').Append(attributes[key]).Append(';');
			return css.ToString();
		}
	}

	/// <summary>The spell-check button of a text component; it checks nothing here and renders nothing.</summary>
	public class WebSpellChecker : WebControl
	{
		public Control TextComponent { get; set; }

		protected override void Render(HtmlTextWriter writer)
		{
		}
	}
}
