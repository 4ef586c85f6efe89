/*
 * Defines an exception raised for an unsupported password format, with the usual message,
 * inner-exception and serialization constructors.
 */
using System;
using System.Runtime.Serialization;

namespace LANNEVEL.Common.WebAuthentication
{
	[Serializable]
	public class PasswordFormatNotSupportedException : ApplicationException
	{
		/// <summary>
		/// Chains to the message constructor with a fixed default text.
		/// </summary>
		public PasswordFormatNotSupportedException() : this("The requested password format is not supported.")
		{
		}
		
		public PasswordFormatNotSupportedException( string message ) : base( message )
		{
		}
		
		public PasswordFormatNotSupportedException( string message, System.Exception innerException ) : base( message, innerException )
		{
		}

		/// <summary>
		/// Lets the runtime rebuild the exception from serialized data, which goes with the
		/// Serializable attribute.
		/// </summary>
		protected PasswordFormatNotSupportedException( SerializationInfo info, StreamingContext context ) : base( info, context )
		{
		}
	}
}
