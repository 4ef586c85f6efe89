using System;

namespace LANNEVEL.BrariZo.Common
{
    public class UnexpectedResponseException : ApplicationException
	{
        private ResponseData _oData;

        /// <summary>
        /// Uses the response line as the exception message so the server's reply appears in logs.
        /// </summary>
        public UnexpectedResponseException(ResponseData response) : base(response.ResponseLine)
        {
            _oData = response;
        }

        /// <summary>
        /// For a reply that could not be read as a response; Response is then null.
        /// </summary>
        public UnexpectedResponseException(string message) : base(message)
        {
        }

        public ResponseData Response
        {
            get
            {
                return _oData;
            }
        }
    }
}
