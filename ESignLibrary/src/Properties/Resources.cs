using System.Drawing;

namespace ESignLibrary.Properties
{
    /// <summary>
    /// The library's resources: the background of a visible signature and the template of the data
    /// object that an Office signature carries.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// A blank placeholder image.
        /// </summary>
        internal static Bitmap background_sign
        {
            get
            {
                Bitmap bitmap = new Bitmap(1, 1);
                bitmap.SetPixel(0, 0, Color.White);
                return bitmap;
            }
        }

        /// <summary>
        /// One dsig Object, filled by string.Format with the signature id, the content type, the text
        /// already in the start part and the signing date.
        /// </summary>
        internal const string OfficeObject =
            "<Object xmlns=\"http://www.w3.org/2000/09/xmldsig#\"><SignatureProperties>" +
            "<SignatureProperty Id=\"{0}\" Target=\"#{1}\"><SignatureInfo><Text>{2}</Text><Date>{3}</Date>" +
            "</SignatureInfo></SignatureProperty></SignatureProperties></Object>";
    }
}
