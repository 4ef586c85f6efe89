using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Security.Cryptography;

namespace LANNEVEL.BrariZo.Web.UI
{
	/// <summary>
	/// A captcha: a random text of letters, drawn by RenderImage as a distorted picture (served by
	/// CaptchaImageHandler) and spelled out by CaptchaSoundHandler. The page that shows it keeps it
	/// in the Cache (or the Session) under a guid and compares the reader's answer with Text.
	/// </summary>
	public class CaptchaImage
	{
		private const string Letters = "abcdefghjkmnpqrstuvwxyz";
		private const int Width = 200;
		private const int Height = 60;

		private string _strText;

		public CaptchaImage()
		{
			byte[] aRandom = new byte[ 5 ];
			using ( RandomNumberGenerator oRandom = RandomNumberGenerator.Create() )
			{
				oRandom.GetBytes( aRandom );
			}
			char[] aText = new char[ aRandom.Length ];
			for ( int i = 0 ; i < aRandom.Length ; i++ )
			{
				aText[ i ] = Letters[ aRandom[ i ] % Letters.Length ];
			}
			_strText = new string( aText );
		}

		public string Text
		{
			get { return _strText; }
		}

		/// <summary>
		/// Draws Text in capitals on a speckled background, each letter turned a little, the whole
		/// bent along a wave. The caller disposes the bitmap.
		/// </summary>
		public Bitmap RenderImage()
		{
			Random oRandom = new Random();
			Bitmap oBitmap = new Bitmap( Width, Height );
			using ( Graphics oGraphics = Graphics.FromImage( oBitmap ) )
			using ( Font oFont = new Font( FontFamily.GenericSansSerif, 28, FontStyle.Bold, GraphicsUnit.Pixel ) )
			{
				oGraphics.SmoothingMode = SmoothingMode.AntiAlias;
				oGraphics.Clear( Color.White );
				for ( int i = 0 ; i < Width * Height / 20 ; i++ )
				{
					oBitmap.SetPixel( oRandom.Next( Width ), oRandom.Next( Height ), Color.Silver );
				}

				float fStep = (float) Width / ( _strText.Length + 1 );
				for ( int i = 0 ; i < _strText.Length ; i++ )
				{
					oGraphics.ResetTransform();
					oGraphics.TranslateTransform( fStep * ( i + 0.5f ), Height / 2 - 18 + oRandom.Next( -6, 7 ) );
					oGraphics.RotateTransform( oRandom.Next( -25, 26 ) );
					oGraphics.DrawString( _strText.Substring( i, 1 ).ToUpperInvariant(), oFont, Brushes.DarkSlateBlue, 0, 0 );
				}

				oGraphics.ResetTransform();
				using ( Pen oPen = new Pen( Color.DarkSlateBlue, 2 ) )
				{
					oGraphics.DrawBezier( oPen, 0, oRandom.Next( Height ), Width / 3, oRandom.Next( Height ),
						2 * Width / 3, oRandom.Next( Height ), Width, oRandom.Next( Height ) );
				}
			}

			// Bend the picture: each column moves up or down along a sine wave.
			Bitmap oWarped = new Bitmap( Width, Height );
			double dPhase = oRandom.NextDouble() * Math.PI * 2;
			for ( int x = 0 ; x < Width ; x++ )
			{
				int iShift = (int) ( 5 * Math.Sin( dPhase + x * Math.PI * 2 / Width * 1.5 ) );
				for ( int y = 0 ; y < Height ; y++ )
				{
					int iFrom = y + iShift;
					oWarped.SetPixel( x, y, iFrom >= 0 && iFrom < Height ? oBitmap.GetPixel( x, iFrom ) : Color.White );
				}
			}
			oBitmap.Dispose();
			return oWarped;
		}
	}
}
