// Stand-in for Spire.Pdf, which no registry serves: only the members that ESignLibrary calls.
// Loading and text search are handed on to PdfPig.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using Spire.Pdf.General.Find;
using Spire.Pdf.Widget;
using UglyToad.PdfPig.Content;

namespace Spire.Pdf
{
    public class PdfDocument
    {
        public PdfPageCollection Pages { get; private set; }

        public void LoadFromBytes(byte[] bytes)
        {
            var pages = new List<PdfPageBase>();
            using (var document = UglyToad.PdfPig.PdfDocument.Open(bytes))
            {
                foreach (Page page in document.GetPages())
                {
                    pages.Add(new PdfPageBase(page.Height, new List<Letter>(page.Letters)));
                }
            }
            Pages = new PdfPageCollection(pages);
        }
    }

    public class PdfPageBase
    {
        private readonly double height;
        private readonly List<Letter> letters;

        internal PdfPageBase(double height, List<Letter> letters)
        {
            this.height = height;
            this.letters = letters;
        }

        /// <summary>
        /// Finds every occurrence of text on the page, white space left out on both sides; each
        /// position is the top-left corner of its first letter, y measured from the top of the page.
        /// </summary>
        public PdfTextFindCollection FindText(string text)
        {
            var glyphs = new List<Letter>();
            var pageText = new StringBuilder();
            foreach (Letter letter in letters)
            {
                if (!string.IsNullOrWhiteSpace(letter.Value))
                {
                    glyphs.Add(letter);
                    pageText.Append(letter.Value[0]);
                }
            }
            string wanted = string.Concat((text ?? "").Where(c => !char.IsWhiteSpace(c)));
            var finds = new List<PdfTextFind>();
            string haystack = pageText.ToString();
            for (int at = wanted.Length == 0 ? -1 : haystack.IndexOf(wanted); at >= 0; at = haystack.IndexOf(wanted, at + 1))
            {
                var box = glyphs[at].BoundingBox;
                finds.Add(new PdfTextFind(new PointF((float)box.Left, (float)(height - box.Top))));
            }
            return new PdfTextFindCollection(finds.ToArray());
        }
    }
}

namespace Spire.Pdf.Widget
{
    public class PdfPageCollection
    {
        private readonly List<PdfPageBase> pages;

        internal PdfPageCollection(List<PdfPageBase> pages)
        {
            this.pages = pages;
        }

        public PdfPageBase this[int index] => pages[index];
    }
}

namespace Spire.Pdf.General.Find
{
    public class PdfTextFindCollection
    {
        internal PdfTextFindCollection(PdfTextFind[] finds)
        {
            Finds = finds;
        }

        public PdfTextFind[] Finds { get; }
    }

    public class PdfTextFind
    {
        internal PdfTextFind(PointF position)
        {
            Position = position;
        }

        public PointF Position { get; }
    }
}
