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

        public ResponseData Response
        {
            get
            {
                return _oData;
            }
        }
    }
}
