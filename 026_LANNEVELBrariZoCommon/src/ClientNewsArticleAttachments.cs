/*
 * Wraps one attachment taken from either a uuencoded block or a MIME part and exposes a common
 * name, content type, identifier and payload; a typed remote collection holds these wrappers.
 */
using System;

using LANNEVEL.Common;
using LANNEVEL.Common.Collections;
using LANNEVEL.Common.Encoding;
using LANNEVEL.Common.MIME;

namespace LANNEVEL.BrariZo.Common
{
	public class ClientNewsArticleAttachment : MarshalByRefObject
	{
		private UueFile _oUueFile;
		private Part _oMimeFile;

		internal ClientNewsArticleAttachment(UueFile file)
		{
			_oUueFile = file;
		}

		internal ClientNewsArticleAttachment(Part file)
		{
			_oMimeFile = file;
		}

		/// <summary>
		/// An empty file name on either source yields null rather than an empty string.
		/// </summary>
		public string FileName
		{
			get
			{
				if(_oUueFile != null && _oUueFile.FileName != string.Empty)
				{
					return _oUueFile.FileName;
				}
				else if(_oMimeFile != null && _oMimeFile.FileName != string.Empty)
				{
					return _oMimeFile.FileName;
				}
				return null;
			}
		}

		public string MimeType
		{
			get
			{
				// A uuencoded file carries no content type of its own, so one is looked up from
				// the file name.
				if(_oUueFile != null)
				{
					return MimeTypes.GetMimeType(this.FileName);
				}
				return _oMimeFile.ContentType;
			}
		}

		public string Identifier
		{
			get
			{
				// Only MIME parts carry a content ID, so uuencoded attachments never have an
				// identifier.
				if(_oUueFile != null)
				{
					return null;
				}
				if(_oMimeFile != null && _oMimeFile.ContentID != string.Empty)
				{
					return _oMimeFile.ContentID;
				}
				return null;
			}
		}

		public byte[] Data
		{
			get
			{
				if(_oUueFile != null)
				{
					return _oUueFile.Data;
				}
				return _oMimeFile.Data;
			}
		}
	}

	public class ClientNewsArticleAttachments : RemoteCollection
	{
		internal ClientNewsArticleAttachments() : base()
		{}

		public new ClientNewsArticleAttachment this[int index]
		{
			get
			{
				return (ClientNewsArticleAttachment)base[index];
			}
			set
			{
				base[index] = value;
			}
		}
	}
}
