using System;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;

namespace LANNEVEL.BrariZo.Common
{
	/// <summary>Implements an RFC 2980-compatible implementation
	/// of wildmat-style expression matching.
	/// </summary>
	public class Wildmat
	{
		/// <summary>
		/// Poisoned comes from an @ section and rejects the whole text regardless of other matches.
		/// </summary>
		private enum MatchResult
		{
			Matched,
			NotMatched,
			Poisoned
		}
		
		/// <summary>Stores data about one section of the
		/// complete pattern.
		/// </summary>
		private class WildmatSection
		{
			private Regex _oRegex;
			private MatchResult _eResult;
			
			public WildmatSection(string pattern, bool compile)
			{
				// A leading ! or @ sets the section's result and is stripped before conversion;
				// any other section means a match.
				if(pattern.Length > 0 && pattern[0] == '!')
				{
					_eResult = MatchResult.NotMatched;
				}
				else if(pattern.Length > 0 && pattern[0] == '@')
				{
					_eResult = MatchResult.Poisoned;
				}
				else
				{
					_eResult = MatchResult.Matched;
				}
				if(_eResult != MatchResult.Matched)
				{
					pattern = pattern.Substring(1);
				}
				try
				{
					RegexOptions opts = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;
					if(compile)
					{
						opts |= RegexOptions.Compiled;
					}
					_oRegex = new Regex(WildmatToRegex(pattern), opts);
				}
				catch(ArgumentException)
				{
					_oRegex = null;
				}
			}

			public bool Matches(string text)
			{
				if(_oRegex == null)
				{
					return false;
				}

				return _oRegex.IsMatch(text);
			}

			public MatchResult Result
			{
				get
				{
					return _eResult;
				}
			}
			
			private static string WildmatToRegex(string pattern)
			{
				// convert a wildmat expression to a regular expression.
				StringBuilder sb = new StringBuilder();
				sb.Append('^');
				bool escaped = false;
				// Regex specials are escaped, bracket classes pass through verbatim up to the
				// closing bracket, and * and ? become .* and .; so "comp.*" turns into
				// "^comp\..*$".
				for(int index = 0;index < pattern.Length;index++)
				{
					if(escaped)
					{
						string s = new string(pattern[index], 1);
						sb.Append(Regex.Escape(s));
						escaped = false;
					}
					else if(pattern[index] == '\\')
					{
						escaped = true;
					}
					else if(pattern[index] == '.' || 
							pattern[index] == '+' ||
							pattern[index] == '|' ||
							pattern[index] == '{' || pattern[index] == '}' ||
							pattern[index] == '(' || pattern[index] == ')' ||
							pattern[index] == '^' || pattern[index] == '$' ||
							pattern[index] == '#')
					{
						sb.Append('\\');
						sb.Append(pattern[index]);
					}
					else if(pattern[index] == '[')
					{
						for(;index < pattern.Length && pattern[index] != ']';index++)
						{
							sb.Append(pattern[index]);
						}
						// An unclosed bracket copies the rest of the pattern as is, which then
						// usually fails regex parsing and disables the section.
						if(index < pattern.Length)
						{
							sb.Append(pattern[index]);
						}
					}
					else if(pattern[index] == '*' || pattern[index] == '?')
					{
						sb.Append('.');
						if(pattern[index] == '*')
						{
							sb.Append('*');
						}
					}
					else
					{
						sb.Append(pattern[index]);
					}
				}
				// A trailing lone backslash leaves the pattern unanchored at the end.
				if(!escaped)
				{
					sb.Append('$');
				}
				return sb.ToString();
			}
		}

		private ArrayList _oWildmatSections;

		/// <summary>Constructs a Wildmat object from a wildmat-style pattern.</summary>
		/// <param name="pattern">A wildmat-style pattern to compile.
		/// </param>
		private Wildmat(string pattern, bool compile)
		{
			_oWildmatSections = new ArrayList();

			if(pattern == null)
			{
				return;
			}

			// Split the pattern into its various comma-separated sections.
			foreach(string subPattern in pattern.Split(new char[] {','}))
			{
				_oWildmatSections.Add(new WildmatSection(subPattern, compile));
			}
		}

		public bool Match(string text)
		{
			bool matched = false;
			// Split the text into its various comma-separated sections.
			foreach(string subText in text.Split(new char[] {','}))
			{
				MatchResult result = this.GetMatch(subText);
				if(result == MatchResult.Poisoned)
				{
					return false;
				}
				if(result == MatchResult.Matched)
				{
					matched = true;
				}
			}
			return matched;
		}

		private MatchResult GetMatch(string text)
		{
			MatchResult result = MatchResult.NotMatched;
			// Later sections override earlier ones, so order matters: "*,!alt.*" matches all but
			// alt groups; a poisoned match stops at once.
			foreach(WildmatSection section in _oWildmatSections)
			{
				if(section.Matches(text))
				{
					result = section.Result;
					if(result == MatchResult.Poisoned)
					{
						break;
					}
				}
			}
			return result;
		}


		/// <summary>Compiles a Wildmat object and uses RegexOptions.Compiled
		/// in the internal regular expression objects.
		/// </summary>
		/// <param name="pattern">A wildmat-style pattern to compile.
		/// </param>
		public static Wildmat Compile(string pattern)
		{
			return new Wildmat(pattern, true);
		}

		/// <summary>Compiles and attempts to match a pattern against the given string.</summary>
		/// <param name="pattern">A wildmat-style pattern to compile and check against the text parameter.
		/// </param>
		/// <param name="text">The text to check for matches against the wildmat-style pattern.
		/// </param>
		public static bool Match(string pattern, string text)
		{
			Wildmat m = new Wildmat(pattern, false);
			return m.Match(text);
		}
	}
}
