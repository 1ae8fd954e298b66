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
		private object logText;

		private object logSeparator;

		private object captionText;

		private object fontName;

		private int pageIndex;

		private int rowIndex;

		private int totalRows;

		private object headerText;

		private object watermarkText;

		private object logoPath;

		private float pageWidth;

		private float pageHeight;

		private object baseFont;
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
			get { return (string)headerText; }
			set { headerText = value; }
		}

		public int PageIndex
		{
			get { return pageIndex; }
			set { pageIndex = value; }
		}

		public string CaptionText
		{
			get { return (string)captionText; }
			set { captionText = value; }
		}

		public string FontName
		{
			get { return (string)fontName; }
			set { fontName = value; }
		}

		public string WatermarkText
		{
			get { return (string)watermarkText; }
			set { watermarkText = value; }
		}

		public string LogoPath
		{
			get { return (string)logoPath; }
			set { logoPath = value; }
		}

		public string LogText
		{
			get { return (string)logText; }
			set { logText = value; }
		}

		#region --- Constructors ---
		/// <summary>
		/// Default Constructor
		/// </summary>
		public PdfTableRenderer()
		{
			InitializeRuntime();
			InitializeSettings();
			logText = "";
			logSeparator = ResourceLookup.WARQV3stC(ResourceLookup.U0fcoMNAS);
			captionText = "";
			fontName = LookupResource(4254);
			pageIndex = 0;
			rowIndex = 0;
			totalRows = 0;
			headerText = "";
			watermarkText = "";
			logoPath = "";
		}

		public PdfTableRenderer(int startRowIndex) : this()
		{
			rowIndex = startRowIndex;
		}
		#endregion

		/// <summary>
		/// Called by iTextSharp each time the table is laid out on a page. In that library
		/// widths[row] holds one more entry than there are cells and heights one more entry than
		/// there are rows, so lastColumn and lastRow are counts of cells and rows, not last
		/// indexes.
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
			pageWidth = Holder35.WARQV3stC(Holder24.WARQV3stC(cb, Holder24.Slot1), Holder35.Slot2) + Holder35.WARQV3stC(Holder24.WARQV3stC(cb, Holder24.Slot1), Holder35.Slot3);
			pageHeight = Holder35.WARQV3stC(Holder24.WARQV3stC(cb, Holder24.Slot1), Holder35.Slot4) + Holder35.WARQV3stC(Holder24.WARQV3stC(cb, Holder24.Slot1), Holder35.Slot5);
			// Counts layout calls, so the number shown in the header goes up by one per page. The
			// int constructor sets the starting value, and the first page then shows startRowIndex
			// + 1.
			rowIndex++;
			baseFont = Holder40.WARQV3stC((string)LookupResource(782), Localizer.Runtime2.EqAGSbLr7O(3818), false, Holder40.Slot1);

			// Caption and header text go on the text canvas, shading, watermark and logo on the
			// background canvas, and borders on the base canvas. Each canvas's drawing is
			// bracketed by the same pair of calls.
			cb = canvases[PdfPTable.TEXTCANVAS];
			Holder14.WARQV3stC(cb, Holder14.Slot08);
			DrawCaption(cb);
			DrawHeader(cb);
			Holder14.WARQV3stC(cb, Holder14.Slot10);

			cb = canvases[PdfPTable.BACKGROUNDCANVAS];
			Holder14.WARQV3stC(cb, Holder14.Slot08);
			DrawHeaderBackground(cb, rowWidths, heights, headerRows, rowStart);
			DrawWatermark(cb);
			DrawLogo(cb);
			Holder14.WARQV3stC(cb, Holder14.Slot10);

			cb = canvases[PdfPTable.BASECANVAS];
			Holder14.WARQV3stC(cb, Holder14.Slot08);
			Holder31.WARQV3stC(cb, 0.5f, Holder31.Slot12);

			// Only the top and left edge of each cell is stroked. The bottom and right edges of
			// the table are left undrawn.
			for (int row = firstRow; row < lastRow; row++)
			{
				rowWidths = widths[row];
				float red = 0.8f;
				float green = 0.8f;
				float blue = 0.8f;

				for (int column = firstColumn; column < lastColumn; column++)
				{
					string link = (string)LookupResource(4184);
					// Only the first cell of the first row gets the link. Its rectangle runs from
					// the cell's left to right edge and from the row's lower to upper height.
					if (row == firstRow && column == firstColumn)
					{
						Holder44.WARQV3stC(cb, new PdfAction(link), rowWidths[column], heights[row + 1], rowWidths[column + 1], heights[row], Holder44.Slot1);
					}

					// top border of the cell
					CellBorderPainter.WARQV3stC(cb, red, green, blue, CellBorderPainter.h3pFJuCGU4);
					LineDrawer.WARQV3stC(cb, rowWidths[column], heights[row], LineDrawer.c5SFhTgBco);
					LineDrawer.WARQV3stC(cb, rowWidths[column + 1], heights[row], LineDrawer.xvnFACEEoN);
					Holder14.WARQV3stC(cb, Holder14.Slot09);

					// left border of the cell
					CellBorderPainter.WARQV3stC(cb, red, green, blue, CellBorderPainter.h3pFJuCGU4);
					LineDrawer.WARQV3stC(cb, rowWidths[column], heights[row], LineDrawer.c5SFhTgBco);
					LineDrawer.WARQV3stC(cb, rowWidths[column], heights[row + 1], LineDrawer.xvnFACEEoN);
					Holder14.WARQV3stC(cb, Holder14.Slot09);
				}
			}

			Holder14.WARQV3stC(cb, Holder14.Slot10);
		}

		private bool DrawCaption(PdfContentByte _cb)
		{
			// Draws nothing when the caption is empty. It always returns false.
			if (Holder08.WARQV3stC(captionText, Holder08.Slot05) > 0)
			{
				try
				{
					Holder14.WARQV3stC(_cb, Holder14.Slot06);
					string caption = StringFormatter2.WARQV3stC((string)fontName, captionText, StringFormatter2.ABvFTw19Ld);
					float fontSize = 10f;
					Holder19.WARQV3stC(_cb, (BaseFont)baseFont, fontSize, Holder19.Slot1);
					float x = pageWidth / 2f;
					float y = pageHeight - (Holder35.WARQV3stC(Holder24.WARQV3stC(_cb, Holder24.Slot1), Holder35.Slot5) - 8f);
					Holder23.WARQV3stC(_cb, 1, caption, x, y, 0f, Holder23.Slot1);
					Holder14.WARQV3stC(_cb, Holder14.Slot07);
				}
				catch (DocumentException ex)
				{
					// A failure is appended to LogText after a separator, so earlier messages are
					// kept.
					LogText = Holder56.WARQV3stC(LogText, Holder62.WARQV3stC(ex, Holder62.Slot08), (string)logSeparator, Holder56.Slot1);
				}
			}

			return false;
		}

		private bool DrawHeader(PdfContentByte _cb)
		{
			try
			{
				// An empty header draws nothing. If the header contains the looked-up marker, it
				// is formatted with both rowIndex and totalRows, otherwise with rowIndex alone.
				if (Holder08.WARQV3stC(headerText, Holder08.Slot05) > 0)
				{
					Holder14.WARQV3stC(_cb, Holder14.Slot06);
					string text;
					if (Holder02.WARQV3stC(headerText, (string)LookupResource(4264), Holder02.Slot1) > 0)
					{
						text = Holder82.WARQV3stC((string)headerText, (object)rowIndex, (object)totalRows, Holder82.Slot1);
					}
					else
					{
						text = StringFormatter2.WARQV3stC((string)headerText, (object)rowIndex, StringFormatter2.ABvFTw19Ld);
					}

					// A pageIndex of 0 means no page suffix is added.
					if (pageIndex != 0)
					{
						text = Holder56.WARQV3stC(text, (string)LookupResource(4274), Holder36.WARQV3stC(ref pageIndex, Holder36.Slot1), Holder56.Slot1);
					}

					Holder19.WARQV3stC(_cb, (BaseFont)baseFont, 8f, Holder19.Slot1);
					float rotation = 0f;
					float x = pageWidth / 2f;
					// The header sits 20 points above the page bottom, horizontally centred.
					float y = 20f;
					Holder23.WARQV3stC(_cb, 1, text, x, y, rotation, Holder23.Slot1);
					Holder14.WARQV3stC(_cb, Holder14.Slot07);
				}
			}
			catch (DocumentException ex)
			{
				LogText = Holder56.WARQV3stC(LogText, Holder62.WARQV3stC(ex, Holder62.Slot08), (string)logSeparator, Holder56.Slot1);
			}

			return false;
		}

		private bool DrawWatermark(PdfContentByte _cb)
		{
			try
			{
				Holder14.WARQV3stC(_cb, Holder14.Slot06);
				// The watermark is 72 point text rotated 45 degrees around the page centre. It is
				// drawn even when watermarkText is empty.
				Holder19.WARQV3stC(_cb, (BaseFont)baseFont, 72f, Holder19.Slot1);
				float rotation = 45f;
				float x = pageWidth / 2f;
				float y = pageHeight / 2f;
				Holder23.WARQV3stC(_cb, 1, (string)watermarkText, x, y, rotation, Holder23.Slot1);
				Holder14.WARQV3stC(_cb, Holder14.Slot07);
			}
			catch (DocumentException ex)
			{
				LogText = Holder56.WARQV3stC(LogText, Holder62.WARQV3stC(ex, Holder62.Slot08), (string)logSeparator, Holder56.Slot1);
			}

			return false;
		}

		private void DrawGrayLine(PdfContentByte cb, float x1, float y1, float x2, float y2)
		{
			DrawLine(cb, x1, y1, x2, y2, 0.5f, 0.5f, 0.5f);
		}

		void DrawLine(PdfContentByte cb, float x1, float y1, float x2, float y2, float red, float green, float blue)
		{
			CellBorderPainter.WARQV3stC(cb, red, green, blue, CellBorderPainter.h3pFJuCGU4);
			LineDrawer.WARQV3stC(cb, x1, y1, LineDrawer.c5SFhTgBco);
			LineDrawer.WARQV3stC(cb, x2, y2, LineDrawer.xvnFACEEoN);
			Holder14.WARQV3stC(cb, Holder14.Slot09);
		}

		/// <summary>
		/// Shades every header row in one rectangle spanning the full table width. For example,
		/// with heights [700, 680, ...] and headerRows 1, the band is 20 points tall with its
		/// bottom at y = 680. With headerRows 0 the height is 0.
		/// </summary>
		private void DrawHeaderBackground(PdfContentByte cb, float[] widths, float[] heights, int headerRows, int rowStart)
		{
			int lastColumn = widths.Length - 1;
			float lX = widths[0];
			float lY = heights[headerRows];
			float lWidth = widths[lastColumn] - widths[0];
			float lHeight = heights[0] - heights[headerRows];
			// The rectangle is built first and then filled with the grey set on the next line,
			// which is the same 0.8 grey used for the borders.
			Holder25.WARQV3stC(cb, lX, lY, lWidth, lHeight, Holder25.Slot1);
			CellBorderPainter.WARQV3stC(cb, 0.8f, 0.8f, 0.8f, CellBorderPainter.SkBQIN7206);
			Holder14.WARQV3stC(cb, Holder14.Slot11);
		}

		/// <summary>
		/// Returns true whenever logoPath is non-empty, even if no image ends up loaded. An empty
		/// path returns false without drawing.
		/// </summary>
		private bool DrawLogo(PdfContentByte _cb)
		{
			bool drawn = false;

			try
			{
				if (Holder08.WARQV3stC(logoPath, Holder08.Slot05) > 0)
				{
					if (!IsEmptyValue(logoPath))
					{
						logoPath = PickFileToOpen(Ui.FileDialog.FileType.Image);
					}

					Image imgLogo = null;
					if (IsEmptyValue(logoPath))
					{
						imgLogo = ImageLoader.WARQV3stC((string)logoPath, ImageLoader.mf35VqdYa);
						if (imgLogo != null)
						{
							// Centres the image. For example, a 600 by 800 page and a 100 by 50
							// image give x = 250 and y = 375.
							float x = (pageWidth - Holder35.WARQV3stC(imgLogo, Holder35.Slot6)) / 2f;
							float y = (pageHeight - Holder35.WARQV3stC(imgLogo, Holder35.Slot7)) / 2f;
							LineDrawer.WARQV3stC(imgLogo, x, y, LineDrawer.hiq0mt2qo);
							Holder31.WARQV3stC(imgLogo, 0f, Holder31.Slot01);
							ImageDrawer.WARQV3stC(Holder24.WARQV3stC(_cb, Holder24.Slot1), imgLogo, ImageDrawer.SociahLU7);
						}
					}

					drawn = true;
				}
			}
			catch (DocumentException ex)
			{
				// Unlike the other draw methods, this replaces LogText rather than appending to
				// it, so earlier messages are lost.
				LogText = Holder62.WARQV3stC(ex, Holder62.Slot08);
			}
			catch (System.IO.IOException ex)
			{
				LogText = Holder62.WARQV3stC(ex, Holder62.Slot08);
			}

			return drawn;
		}

		/// <summary>
		/// Runs once before the first instance is created. The instance constructor repeats the
		/// runtime initialisation for each new renderer.
		/// </summary>
		static PdfTableRenderer()
		{
			RunLibraryStartup();
			Localizer.Runtime2.qgHG7phCYk();
			RunStaticSetup();
		}

		internal static void InitializeRuntime()
		{
			Localizer.Runtime2.qgHG7phCYk();
		}

		internal static void InitializeSettings()
		{
			ConfigurationHost.Installer.CCHfUMozCFYyy();
		}

		internal static object LookupResource(int id)
		{
			return Localizer.Runtime2.EqAGSbLr7O(id);
		}

		internal static bool IsEmptyValue(object value)
		{
			return FileValidation.FileChecker.CheckFileExists(value);
		}

		internal static object PickFileToOpen(Ui.FileDialog.FileType enFileType)
		{
			return Ui.FileDialog.GetFilenameToOpen(enFileType);
		}

		internal static void RunLibraryStartup()
		{
			Localizer.Runtime2.IqgGNvos5V();
		}

		internal static void RunStaticSetup()
		{
			HandlerRegistry.StartupRunner.kLjw4iIsCLsZtxc4lksN0j();
		}
	}
}
