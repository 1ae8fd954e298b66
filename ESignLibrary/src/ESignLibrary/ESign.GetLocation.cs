/*
 * Returns the position of the first match of a text on a 1-based page of a Spire PDF document, or
 * an empty point if there is no match.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Security.Cryptography.X509Certificates;

using Spire.Pdf;
using Spire.Pdf.General.Find;
using Spire.Pdf.Widget;

namespace ESignLibrary
{
    public abstract partial class ESign
    {
        public static PointF GetLocation(PdfDocument doc, Int32 pageNumber, String text)
        {
            PdfPageBase page = null;

            try
            {
                // Page 1 maps to index 0, so an out-of-range page number throws and ends at the
                // empty point below.
                page = doc.Pages[pageNumber - 1];
                PdfTextFind[] finds;
                PointF loc;

                if ((finds = page.FindText(text).Finds).Length >= 1)
                {
                    loc = finds[0].Position;
                }

                else
                {
                    loc = new PointF();
                }

                return loc;
            }
            catch (Exception exc)
            {
            }

            // A failure and a missing match both give (0,0), so callers cannot tell them apart.
            return new PointF();
        }
    }
}
