/*
 * Draws page decorations for an iTextSharp table as a table event: each time iText lays out the
 * table, TableLayout reads the page size from the canvas document, increments rowIndex and builds
 * the font. It then draws the caption and the numbered header text on the text canvas, the header
 * shading, watermark and logo on the background canvas, and grey cell borders on the base canvas.
 * The properties are set beforehand and read by the private draw helpers. DocumentExceptions from
 * the text helpers are appended to LogText instead of propagating, while DrawLogo replaces LogText
 * with its single message.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace PdfTableRendering
{
	/// <summary>
	/// Table event that draws cell borders, header shading, caption, header text, watermark and logo.
	/// </summary>
	class PdfTableRenderer : IPdfPTableEvent
	{
		#region --- variable declarations ---
		/// <summary>
		/// Messages from DrawCaption, DrawHeader and DrawWatermark are appended here, each followed
		/// by logSeparator.
		/// </summary>
		private string logText;

		private string logSeparator;

		private string captionText;

		private string fontName;

		/// <summary>
		/// When nonzero, DrawHeader appends a resource string and this number to the header text.
		/// Zero leaves the header without it.
		/// </summary>
		private int pageIndex;

		/// <summary>
		/// TableLayout increments this before drawing, so after the default constructor the first
		/// header shows 1.
		/// </summary>
		private int rowIndex;

		private int totalRows;

		private string headerText;

		private string watermarkText;

		private string logoPath;

		/// <summary>
		/// Recomputed at the start of every TableLayout call as the document's right edge plus its
		/// right margin; the helpers center text and the logo on it.
		/// </summary>
		private float pageWidth;

		/// <summary>
		/// Top edge plus top margin, for example 806 + 36 = 842.
		/// </summary>
		private float pageHeight;

		/// <summary>
		/// Rebuilt in every TableLayout call, before any helper sets it as the current font.
		/// </summary>
		private BaseFont baseFont;
		#endregion

		public int RowIndex
		{
			get { return rowIndex; }
			set { rowIndex = value; }
		}

		public int TotalRows
		{
			get { return totalRows; }
			set { totalRows = value; }
		}

		public string HeaderText
		{
			get { return headerText; }
			set { headerText = value; }
		}

		public int PageIndex
		{
			get { return pageIndex; }
			set { pageIndex = value; }
		}

		public string CaptionText
		{
			get { return captionText; }
			set { captionText = value; }
		}

		public string FontName
		{
			get { return fontName; }
			set { fontName = value; }
		}

		public string WatermarkText
		{
			get { return watermarkText; }
			set { watermarkText = value; }
		}

		public string LogoPath
		{
			get { return logoPath; }
			set { logoPath = value; }
		}

		public string LogText
		{
			get { return logText; }
			set { logText = value; }
		}

		#region --- Constructors ---
		/// <summary>
		/// Default Constructor
		/// </summary>
		public PdfTableRenderer()
		{
			PrepareLocalizer();
			InstallConfiguration();
			logText = "";
			logSeparator = NewLineProvider.Invoke(NewLineProvider.NewLine);
			captionText = "";
			fontName = LookupResource(4254);
			pageIndex = 0;
			rowIndex = 0;
			totalRows = 0;
			headerText = "";
			watermarkText = "";
			logoPath = "";
		}

		/// <summary>
		/// The count starts from startRowIndex. Because TableLayout increments first, the first
		/// header shows startRowIndex + 1.
		/// </summary>
		public PdfTableRenderer(int startRowIndex) : this()
		{
			rowIndex = startRowIndex;
		}
		#endregion

		/// <summary>
		/// widths holds each row's column edge x positions and heights the row edge y positions, so
		/// each array has one more entry than there are columns or rows. The order is geometry and
		/// font first, then the text, background and base canvases.
		/// </summary>
		public void TableLayout(PdfPTable table, float[][] widths, float[] heights, int headerRows, int rowStart, PdfContentByte[] canvases)
		{
			float[] rowWidths = widths[0];
			int columnCount = rowWidths.Length;
			int rowCount = heights.Length;
			int firstColumn = 0;
			int firstRow = 0;
			int lastColumn = columnCount - 1;
			int lastRow = rowCount - 1;

			PdfContentByte cb = canvases[PdfPTable.BACKGROUNDCANVAS];
			pageWidth = FloatGetter.Invoke(CanvasDocument.Invoke(cb, CanvasDocument.PdfDocument), FloatGetter.Right) + FloatGetter.Invoke(CanvasDocument.Invoke(cb, CanvasDocument.PdfDocument), FloatGetter.RightMargin);
			pageHeight = FloatGetter.Invoke(CanvasDocument.Invoke(cb, CanvasDocument.PdfDocument), FloatGetter.Top) + FloatGetter.Invoke(CanvasDocument.Invoke(cb, CanvasDocument.PdfDocument), FloatGetter.TopMargin);
			// Incremented before DrawHeader so that the header shows the count for this layout.
			rowIndex++;
			baseFont = FontCreator.Invoke(LookupResource(782), Localizer.Runtime2.GetString(3818), false, FontCreator.CreateFont);

			cb = canvases[PdfPTable.TEXTCANVAS];
			// Each canvas is wrapped in SaveState and RestoreState so font, color and line width
			// changes stay inside this event.
			ObjectAction.Invoke(cb, ObjectAction.SaveState);
			DrawCaption(cb);
			DrawHeader(cb);
			ObjectAction.Invoke(cb, ObjectAction.RestoreState);

			cb = canvases[PdfPTable.BACKGROUNDCANVAS];
			ObjectAction.Invoke(cb, ObjectAction.SaveState);
			// The shading is filled first, so the watermark and logo are painted over it.
			DrawHeaderBackground(cb, rowWidths, heights, headerRows, rowStart);
			DrawWatermark(cb);
			DrawLogo(cb);
			ObjectAction.Invoke(cb, ObjectAction.RestoreState);

			cb = canvases[PdfPTable.BASECANVAS];
			ObjectAction.Invoke(cb, ObjectAction.SaveState);
			// This half-point width applies to every border stroke in the loop.
			FloatSetter.Invoke(cb, 0.5f, FloatSetter.SetLineWidth);

			// Every row is visited because heights has one extra entry: 3 rows give 4 heights and
			// rows 0 to 2. Each cell gets only its top and left edges.
			for (int row = firstRow; row < lastRow; row++)
			{
				rowWidths = widths[row];
				float red = 0.8f;
				float green = 0.8f;
				float blue = 0.8f;

				for (int column = firstColumn; column < lastColumn; column++)
				{
					string link = LookupResource(4184);
					if (row == firstRow && column == firstColumn)
					{
						// Only the first cell gets a link action. Its rectangle runs from the
						// cell's bottom-left (column edge, heights[row + 1]) to its top-right.
						ActionSetter.Invoke(cb, new PdfAction(link), rowWidths[column], heights[row + 1], rowWidths[column + 1], heights[row], ActionSetter.SetAction);
					}

					// top border of the cell
					FloatColorSetter.Invoke(cb, red, green, blue, FloatColorSetter.SetRgbColorStrokeF);
					// The top edge runs at y = heights[row] from this column's edge to the next
					// one.
					PointSetter.Invoke(cb, rowWidths[column], heights[row], PointSetter.MoveTo);
					PointSetter.Invoke(cb, rowWidths[column + 1], heights[row], PointSetter.LineTo);
					ObjectAction.Invoke(cb, ObjectAction.Stroke);

					// left border of the cell
					FloatColorSetter.Invoke(cb, red, green, blue, FloatColorSetter.SetRgbColorStrokeF);
					// PDF y grows upward, so the line runs down from heights[row] to the lower
					// heights[row + 1].
					PointSetter.Invoke(cb, rowWidths[column], heights[row], PointSetter.MoveTo);
					PointSetter.Invoke(cb, rowWidths[column], heights[row + 1], PointSetter.LineTo);
					ObjectAction.Invoke(cb, ObjectAction.Stroke);
				}
			}

			ObjectAction.Invoke(cb, ObjectAction.RestoreState);
		}

		/// <summary>
		/// Draws nothing when captionText is empty. Otherwise fontName is used as the format
		/// pattern with captionText as its argument. The method always returns false.
		/// </summary>
		private bool DrawCaption(PdfContentByte _cb)
		{
			if (TextLength.Invoke(captionText, TextLength.Length) > 0)
			{
				try
				{
					ObjectAction.Invoke(_cb, ObjectAction.BeginText);
					string caption = StringFormatter.Invoke(fontName, captionText, StringFormatter.Format);
					float fontSize = 10f;
					FontSetter.Invoke(_cb, baseFont, fontSize, FontSetter.SetFontAndSize);
					float x = pageWidth / 2f;
					// This sets y 8 points above the top content edge. For example, pageHeight 842
					// and TopMargin 36 give 842 - 28 = 814, while the content top is at 806.
					float y = pageHeight - (FloatGetter.Invoke(CanvasDocument.Invoke(_cb, CanvasDocument.PdfDocument), FloatGetter.TopMargin) - 8f);
					AlignedTextWriter.Invoke(_cb, Element.ALIGN_CENTER, caption, x, y, 0f, AlignedTextWriter.ShowTextAligned);
					ObjectAction.Invoke(_cb, ObjectAction.EndText);
				}
				catch (DocumentException ex)
				{
					// The message and separator are appended, so earlier messages are kept.
					LogText = ThreeStringConcat.Invoke(LogText, TextGetter.Invoke(ex, TextGetter.Message), logSeparator, ThreeStringConcat.Concat);
				}
			}

			return false;
		}

		/// <summary>
		/// headerText is a format pattern. A resource marker found at index 0 takes the
		/// one-argument branch, because the test is IndexOf &gt; 0. The method always returns
		/// false.
		/// </summary>
		private bool DrawHeader(PdfContentByte _cb)
		{
			try
			{
				if (TextLength.Invoke(headerText, TextLength.Length) > 0)
				{
					ObjectAction.Invoke(_cb, ObjectAction.BeginText);
					string text;
					if (TextIndexFinder.Invoke(headerText, LookupResource(4264), TextIndexFinder.IndexOf) > 0)
					{
						// This branch formats with both rowIndex and totalRows, for example the
						// current and total counts.
						text = TwoArgFormatter.Invoke(headerText, rowIndex, totalRows, TwoArgFormatter.Format);
					}
					else
					{
						text = StringFormatter.Invoke(headerText, rowIndex, StringFormatter.Format);
					}

					if (pageIndex != 0)
					{
						// Appends a resource string followed by pageIndex, formatted through the
						// ref parameter.
						text = ThreeStringConcat.Invoke(text, LookupResource(4274), IntFormatter.Invoke(ref pageIndex, IntFormatter.Format), ThreeStringConcat.Concat);
					}

					FontSetter.Invoke(_cb, baseFont, 8f, FontSetter.SetFontAndSize);
					float rotation = 0f;
					float x = pageWidth / 2f;
					// A fixed 20 points above the page bottom, independent of the margins.
					float y = 20f;
					AlignedTextWriter.Invoke(_cb, Element.ALIGN_CENTER, text, x, y, rotation, AlignedTextWriter.ShowTextAligned);
					ObjectAction.Invoke(_cb, ObjectAction.EndText);
				}
			}
			catch (DocumentException ex)
			{
				LogText = ThreeStringConcat.Invoke(LogText, TextGetter.Invoke(ex, TextGetter.Message), logSeparator, ThreeStringConcat.Concat);
			}

			return false;
		}

		/// <summary>
		/// Draws watermarkText in 72-point type, rotated 45 degrees about the page center. There is
		/// no length check, so this runs for empty text too.
		/// </summary>
		private bool DrawWatermark(PdfContentByte _cb)
		{
			try
			{
				ObjectAction.Invoke(_cb, ObjectAction.BeginText);
				FontSetter.Invoke(_cb, baseFont, 72f, FontSetter.SetFontAndSize);
				float rotation = 45f;
				float x = pageWidth / 2f;
				float y = pageHeight / 2f;
				AlignedTextWriter.Invoke(_cb, Element.ALIGN_CENTER, watermarkText, x, y, rotation, AlignedTextWriter.ShowTextAligned);
				ObjectAction.Invoke(_cb, ObjectAction.EndText);
			}
			catch (DocumentException ex)
			{
				LogText = ThreeStringConcat.Invoke(LogText, TextGetter.Invoke(ex, TextGetter.Message), logSeparator, ThreeStringConcat.Concat);
			}

			return false;
		}

		private void DrawGrayLine(PdfContentByte cb, float x1, float y1, float x2, float y2)
		{
			// Mid grey, 0.5 on each channel.
			DrawLine(cb, x1, y1, x2, y2, 0.5f, 0.5f, 0.5f);
		}

		/// <summary>
		/// Sets the stroke color, then strokes a single segment.
		/// </summary>
		void DrawLine(PdfContentByte cb, float x1, float y1, float x2, float y2, float red, float green, float blue)
		{
			FloatColorSetter.Invoke(cb, red, green, blue, FloatColorSetter.SetRgbColorStrokeF);
			PointSetter.Invoke(cb, x1, y1, PointSetter.MoveTo);
			PointSetter.Invoke(cb, x2, y2, PointSetter.LineTo);
			ObjectAction.Invoke(cb, ObjectAction.Stroke);
		}

		/// <summary>
		/// Fills the band from heights[headerRows] up to heights[0] across the full row width. For
		/// example, heights[0] 800 and heights[1] 780 with one header row give a rectangle at y 780
		/// with height 20. With zero header rows the height is 0.
		/// </summary>
		private void DrawHeaderBackground(PdfContentByte cb, float[] widths, float[] heights, int headerRows, int rowStart)
		{
			int lastColumn = widths.Length - 1;
			float lX = widths[0];
			float lY = heights[headerRows];
			float lWidth = widths[lastColumn] - widths[0];
			float lHeight = heights[0] - heights[headerRows];
			RectangleDrawer.Invoke(cb, lX, lY, lWidth, lHeight, RectangleDrawer.Rectangle);
			FloatColorSetter.Invoke(cb, 0.8f, 0.8f, 0.8f, FloatColorSetter.SetRgbColorFillF);
			ObjectAction.Invoke(cb, ObjectAction.Fill);
		}

		/// <summary>
		/// When logoPath names a missing file, a file dialog asks for an image and its result
		/// replaces logoPath, so later layouts reuse that choice. The method returns true whenever
		/// logoPath was non-empty and no exception was caught, whether or not an image was found.
		/// </summary>
		private bool DrawLogo(PdfContentByte _cb)
		{
			bool drawn = false;

			try
			{
				if (TextLength.Invoke(logoPath, TextLength.Length) > 0)
				{
					if (!FileExists(logoPath))
					{
						logoPath = PickFileToOpen(Ui.FileDialog.FileType.Image);
					}

					Image imgLogo = null;
					if (FileExists(logoPath))
					{
						imgLogo = ImageLoader.Invoke(logoPath, ImageLoader.GetInstance);
						if (imgLogo != null)
						{
							// Centers the image; for example, pageWidth 595 and image width 195
							// give x = 200.
							float x = (pageWidth - FloatGetter.Invoke(imgLogo, FloatGetter.Width)) / 2f;
							float y = (pageHeight - FloatGetter.Invoke(imgLogo, FloatGetter.Height)) / 2f;
							PointSetter.Invoke(imgLogo, x, y, PointSetter.SetAbsolutePosition);
							FloatSetter.Invoke(imgLogo, 0f, FloatSetter.RotationDegrees);
							// The image is added to the document behind the canvas, not drawn on
							// the canvas itself.
							ElementAdder.Invoke(CanvasDocument.Invoke(_cb, CanvasDocument.PdfDocument), imgLogo, ElementAdder.Add);
						}
					}

					drawn = true;
				}
			}
			catch (DocumentException ex)
			{
				// Here LogText is replaced, which discards earlier messages.
				LogText = TextGetter.Invoke(ex, TextGetter.Message);
			}
			catch (System.IO.IOException ex)
			{
				LogText = TextGetter.Invoke(ex, TextGetter.Message);
			}

			return drawn;
		}

		/// <summary>
		/// Runs localizer initialization, preparation and the startup handlers once, before the
		/// first instance is created.
		/// </summary>
		static PdfTableRenderer()
		{
			InitializeLocalizer();
			Localizer.Runtime2.Prepare();
			RunStartup();
		}

		internal static void PrepareLocalizer()
		{
			Localizer.Runtime2.Prepare();
		}

		internal static void InstallConfiguration()
		{
			ConfigurationHost.Installer.Install();
		}

		/// <summary>
		/// Returns the localized string stored under the numeric id.
		/// </summary>
		internal static string LookupResource(int id)
		{
			return Localizer.Runtime2.GetString(id);
		}

		internal static bool FileExists(object value)
		{
			return FileValidation.FileChecker.CheckFileExists(value);
		}

		internal static string PickFileToOpen(Ui.FileDialog.FileType enFileType)
		{
			return Ui.FileDialog.GetFilenameToOpen(enFileType);
		}

		internal static void InitializeLocalizer()
		{
			Localizer.Runtime2.Initialize();
		}

		internal static void RunStartup()
		{
			HandlerRegistry.StartupRunner.Run();
		}
	}
}
