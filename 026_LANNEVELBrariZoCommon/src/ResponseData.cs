using System;

namespace LANNEVEL.BrariZo.Common
{
    using System.Collections;
    using System.Data;
    using System.ComponentModel;
    using System.Reflection;
    using System.Text;

    public class ResponseData : MarshalByRefObject
	{
        private ResponseCode _eResponseCode;
        private string _strResponseLine;
        private byte[] _oResponseBody;
        private NewsArticle _oRetrievedArticle;
        private ArrayList _oResponseFilters;
        private bool _bSentLineByLine;
        private int _iResponseLength;

        private static Hashtable _oResponseCodeDescriptions;

        /// <summary>
        /// Maps each ResponseCode value with a DescriptionAttribute to its text, so setting a code
        /// also fills in the default response line.
        /// </summary>
        static ResponseData()
        {
            _oResponseCodeDescriptions = new Hashtable();
            Type oType = typeof(ResponseCode);
            foreach (FieldInfo fld in oType.GetFields())
            {
                object[] oAttributes = fld.GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (oAttributes.Length == 1)
                {
                    _oResponseCodeDescriptions.Add(fld.GetValue(null), ((DescriptionAttribute)oAttributes[0]).Description);
                }
            }
        }

        internal ResponseData()
        {
            // A new response starts as BadCommand, so if no module handles the command the client
            // gets that answer.
            this.ResponseCode = Common.ResponseCode.BadCommand;
            this.ResponseBody = null;
            _oResponseFilters = null;
        }

        public ResponseCode ResponseCode
        {
            get
            {
                return _eResponseCode;
            }
            set
            {
                _eResponseCode = value;
                // Codes without a description keep whatever response line was set before.
                string strDescription = (string)_oResponseCodeDescriptions[value];
                if (strDescription != null)
                {
                    this.ResponseLine = strDescription;
                }
            }
        }

        public string ResponseLine 
        {
            get
            {
                return this._strResponseLine;
            }
            set
            {
                this._strResponseLine = value;
            }
        }

        /// <summary>
        /// Gets or sets the response body as UTF-8 text.  The caller MUST
        /// properly RLE all periods in the response body.
        /// </summary>
        public string ResponseBody
        {
            get
            {
                if (this.ResponseBytes == null)
                {
                    return null;
                }
                return Encoding.UTF8.GetString(this.ResponseBytes);
            }
            set
            {
                if (value == null)
                {
                    this.ResponseBytes = null;
                    return;
                }
                this.ResponseBytes = Encoding.UTF8.GetBytes(value);
            }
        }

        /// <summary>
        /// Gets or sets the response body.  Setting it is not possible once the
        /// response is sent line by line.  The caller MUST
        /// properly RLE all periods in the response body.  CRLF line breaks must
        /// also be present.
        /// </summary>
        public byte[] ResponseBytes
        {
            get
            {
                return this._oResponseBody;
            }
            set
            {
                if (_bSentLineByLine)
                {
                    throw new ReadOnlyException();
                }
                this._oResponseBody = value;
                if (value == null)
                {
                    _iResponseLength = 0;
                    return;
                }
                _iResponseLength = value.Length;
            }
        }

        /// <summary>
        /// Gets the length of the response.  The length of the response is computed
        /// whenever ResponseBody is set, or as lines are sent via SendResponseLine().
        /// </summary>
        public int ResponseLength
        {
            get
            {
                return _iResponseLength;
            }
        }

        public NewsArticle RetrievedArticle
        {
            get
            {
                return _oRetrievedArticle;
            }
            set
            {
                _oRetrievedArticle = value;
            }
        }

        /// <summary>
        /// Add a multiline response filter.  Filters are processed in LIFO order so
        /// that the first filter added to the response will be the last filter to see
        /// a given line.
        /// </summary>
        /// <param name="filter">Filter to add.</param>
        public void AddMultilineResponseFilter(IMultilineResponseFilter filter)
        {
            if (this._oResponseFilters == null)
            {
                _oResponseFilters = new ArrayList();
            }
            this._oResponseFilters.Add(filter);
        }

        /// <summary>
        /// SendResponseLine is called by the networking stack when each line of a response
        /// is known to be complete.  This method passes the line to the response filters
        /// and updates the response length.
        /// </summary>
        /// <param name="line">A response line to send.</param>
        public void SendResponseLine(byte[] line)
        {
            // A response is either a whole body or a series of lines; once a body exists, lines
            // cannot be sent.
            if (this._oResponseBody != null)
            {
                throw new ReadOnlyException();
            }
            if (_oResponseFilters != null)
            {
                // Runs the filters from the newest to the oldest, so the first one added sees the
                // line last.
                for (int i = _oResponseFilters.Count - 1; i >= 0; i--)
                {
                    IMultilineResponseFilter oFilter = (IMultilineResponseFilter)_oResponseFilters[i];
                    line = oFilter.FilterLine(line);
                    if (line == null)
                    {
                        /* The filter has taken the line for itself */
                        return;
                    }
                }
            }
            if (line != null)
            {
                // Adds 2 for the CRLF between lines: lines of 3 and 4 bytes give 3 + 2 + 4 = 9. A
                // line sent while the length is still 0 adds no separator.
                if (_iResponseLength > 0)
                {
                    _iResponseLength += 2;
                }
                _iResponseLength += line.Length;
            }
        }

        public bool SentLineByLine
        {
            get
            {
                return _bSentLineByLine;
            }
            set
            {
                _bSentLineByLine = value;
            }
        }
    }
}
