/*
 * Parses one space-separated command line into a verb and its parameters, and can carry a posted
 * article with it. ToString writes the command back as text, adding the article on the lines that
 * follow.
 */
using System;

namespace LANNEVEL.BrariZo.Common
{
    using System.Collections.Specialized;
    using System.Text;

    public class CommandData : MarshalByRefObject
	{
        private string _strCommand;
        private StringCollection _oParameters;
        private NewsArticle _oPostedArticle;

        public CommandData(string command)
        {
            // The split is on single spaces only, so two spaces in a row give an empty token. For
            // example, "GROUP  alt.test" splits into "GROUP", "" and "alt.test".
            string[] strData = command.Split(' ');
            if (strData.Length == 0)
            {
                throw new FormatException("Commands must be in format \"verb arg1 arg2 ...\"");
            }
            // The first token becomes the verb exactly as written; its case is not changed.
            this._strCommand = strData[0];
            _oParameters = new StringCollection();
            for (int i = 1; i < strData.Length; i++)
            {
                // Empty tokens from repeated spaces are dropped, so the "GROUP  alt.test" example
                // gives the parameters ["alt.test"].
                if (strData[i] != String.Empty)
                {
                    _oParameters.Add(strData[i]);
                }
            }
        }

        public string Command
        {
            get
            {
                return this._strCommand;
            }
        }

        public StringCollection Parameters
        {
            get
            {
                return this._oParameters;
            }
        }

        public NewsArticle PostedArticle
        {
            get
            {
                return this._oPostedArticle;
            }
            set
            {
                this._oPostedArticle = value;
            }
        }

        /// <summary>
        /// Rebuilds the line with one space before each parameter. If an article is attached, a
        /// CRLF and the article's own text follow it.
        /// </summary>
        public override string ToString()
        {
            StringBuilder oBuilder = new StringBuilder();

            oBuilder.Append(this.Command);
            foreach (string strParameter in Parameters)
            {
                oBuilder.AppendFormat(" {0}", strParameter);
            }
            if (this.PostedArticle != null)
            {
                oBuilder.AppendFormat("\r\n{0}", PostedArticle.ToString());
            }
            return oBuilder.ToString();
        }
    }
}
