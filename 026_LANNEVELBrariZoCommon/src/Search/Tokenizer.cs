using System;

using Lucene.Net.Analysis;
using Lucene.Net.Analysis.TokenAttributes;

using System.IO;
using System.Text.RegularExpressions;

namespace LANNEVEL.BrariZo.Common.Search
{
    /// <summary>
    /// This custom tokenizer implementation does not use a DFA since it doesn't need to. It simply
    /// uses a regular espression value applied to a line at a time to parse the line into tokens.
    /// </summary>
    class Tokenizer : Lucene.Net.Analysis.Tokenizer
    {
        #region Constructors/Destructors
        static Tokenizer()
        {
            // A token is one run of word characters, optionally followed by one dash or apostrophe
            // and another run. For example "don't" and "e-mail" are single tokens, while "a-b-c"
            // gives "a-b" then "c".
            _oRegex = new Regex(@"(\w+)([-']\w+)?", RegexOptions.Compiled);
        }

        /// <summary>
        /// Creates a new tokenizer
        /// </summary>
        /// <param name="reader">The source text to tokenize</param>
        public Tokenizer(TextReader reader) : base(reader)
        {
            _oTermAtt = AddAttribute<ICharTermAttribute>();
            _oOffsetAtt = AddAttribute<IOffsetAttribute>();
        }

        /// <summary>
        /// Starts on the <see cref="TextReader"/> to tokenize; Lucene's Tokenizer closes it on
        /// Dispose
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            _oReader = m_input;
            _strCurrentLine = null;
            _iCurrentIndex = 0;
            _iPos = 0;
        }
        #endregion


        #region Variables/Properties
        /// <summary>
        /// This is where the next line tokenized is retrieved from
        /// </summary>
        TextReader _oReader;

        /// <summary>
        /// These receive the text and offsets of each token
        /// </summary>
        ICharTermAttribute _oTermAtt;
        IOffsetAttribute _oOffsetAtt;

        /// <summary>
        /// This is the line of text returned from the reader that is being tokenized
        /// </summary>
        string _strCurrentLine;

        /// <summary>
        /// This is the position in the current string at which to apply the next token matching 
        /// attempt
        /// </summary>
        int _iCurrentIndex;

        /// <summary>
        /// This is the starting position of the current line in the underlying string.
        /// </summary>
        int _iPos;
        #endregion


        #region Parsing
        /// <summary>
        /// This regex is used to return all alpha-numeric characters next to eachother. It is
        /// possible to have one dash or apostrophe within the group of characters, but no other
        /// special characters are allowed.
        /// </summary>
        static Regex _oRegex;

        /// <summary>
        /// This method tokenizes the underlying <see cref="TextReader"/> using the regular
        /// expression <see cref="_oRegex"/>
        /// </summary>
        /// <returns>Whether a next token was tokenized</returns>
        public sealed override bool IncrementToken()
        {
            ClearAttributes();

            // A new line is read when none has been read yet or the current one is used up.
            if (_strCurrentLine == null || _iCurrentIndex >= _strCurrentLine.Length)
            {
                if (_strCurrentLine != null)
                {
                    // Offsets run across the whole input, so the finished line's length is added
                    // before the next is read. ReadLine drops line terminators, so they are not
                    // counted.
                    _iPos += _strCurrentLine.Length;
                }

                _strCurrentLine = _oReader.ReadLine();

                if (_strCurrentLine == null)
                {
                    return false;
                }

                _iCurrentIndex = 0;
            }

            Match oTokenMatch = _oRegex.Match(_strCurrentLine, _iCurrentIndex);

            // If the match isn't successful then we skip to the next line and try again
            if (!oTokenMatch.Success)
            {
                _iCurrentIndex = _strCurrentLine.Length;
                // Recursion moves to the next line; a long run of lines without tokens recurses
                // once per line.
                return IncrementToken();
            }

            string strToken = oTokenMatch.Value;
            // For example, with 12 characters of earlier lines and a match at index 3 of length 5,
            // the token spans offsets 15 to 20.
            int iStart = _iPos + oTokenMatch.Index;
            int iStop = iStart + oTokenMatch.Length;

            // The next match starts in the current line, after this token.
            _iCurrentIndex = oTokenMatch.Index + oTokenMatch.Length;

            _oTermAtt.SetEmpty().Append(strToken);
            _oOffsetAtt.SetOffset(iStart, iStop);
            return true;
        }
        #endregion
    }
}
