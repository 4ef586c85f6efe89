/*
 * Downloads an avatar image from a URL and turns it into an X-Face value, keeping the result for
 * one hour. The XFace getter locks the instance while it checks the cache age, fetches the image
 * through the configured proxy and encodes the bitmap. A failed download, or a 1x1 fully
 * transparent image, gives null, which is cached just like a real value.
 */
namespace LANNEVEL.BrariZo.AccessControl
{
    using System;
    using System.Text;
    using System.Drawing;

    /// <summary>
    /// Converts an avatar image to an X-Face value.
    /// </summary>
    class AvatarToXFace
    {
        private string _strUrl;
        private string _strXFace;
        /// <summary>
        /// Stays at MinValue until the first attempt, so the first read always fetches; it is
        /// stored in UTC to match the check against UtcNow.
        /// </summary>
        private DateTime _dtConversionTime;

        /// <summary>
        /// Initializes a new instance of the <see cref="AvatarToXFace"/> class.
        /// </summary>
        /// <param name="url">URL to an avatar.</param>
        public AvatarToXFace (string url)
        {
            _strUrl = url;
            _strXFace = null;
            _dtConversionTime = DateTime.MinValue;
        }

        /// <summary>
        /// Gets X-Face value.
        /// </summary>
        /// <value>The X-Face value.</value>
        public string XFace
        {
            get
            {
                lock (this)
                {
                    // Example: if the last conversion was at 10:00 UTC, a read at 10:59 returns
                    // the cached value and a read at 11:01 fetches again.
                    if (_dtConversionTime > (DateTime.UtcNow - TimeSpan.FromHours (1)))
                        return _strXFace;

                    try
                    {
                        System.Net.WebRequest oWebRequest;
                        oWebRequest = System.Net.WebRequest.Create(_strUrl);
                        oWebRequest.Proxy = LANNEVEL.BrariZo.Common.CommonSettings.Current.Proxy;
                        using (System.Net.WebResponse oResponse = oWebRequest.GetResponse())
                        using (System.IO.Stream oStream = oResponse.GetResponseStream())
                        using (Bitmap oBitmap = new Bitmap(oStream))
                        {
                            // A single fully transparent pixel is treated as no avatar, so it
                            // gives null instead of being encoded.
                            if (oBitmap.Width == 1  &&  oBitmap.Height == 1  &&  oBitmap.GetPixel (0, 0).A == Color.Transparent.A)
                                _strXFace = null;
                            else
                                _strXFace = LANNEVEL.Common.Encoding.XFaceEncoder.EncodeXFace(oBitmap);

                        }
                    }
                    catch (Exception)
                    {
                        _strXFace = null;
                    }
                    // Set after failures too, so a broken URL is tried at most once an hour.
                    _dtConversionTime = DateTime.UtcNow;
                    return _strXFace;
                }
            }
        }
    }
}
