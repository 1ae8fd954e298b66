/*
 * Draws decorative borders for a PDF table after layout, as an iTextSharp table event. TableLayout
 * reads column edge x positions from widths and row edge y positions from heights. On the line
 * canvas it strokes a red outline around the whole table and, when header rows exist, a blue
 * header box with a grey diagonal. On the base canvas it strokes thin light-grey top and left
 * edges for each cell and attaches an action to the first cell. Each canvas is wrapped in a
 * save/restore pair so stroke settings do not leak into other content.
 */
namespace TableBorders {
    using iTextSharp.text.pdf;
    internal class TableBorderPainter : IPdfPTableEvent {
        public void TableLayout(PdfPTable table, float[][] widths, float[] heights, int headerRows, int rowStart, PdfContentByte[] canvases) {
            // widths[0] holds the x positions of the first row's column edges, one more than its
            // cell count; heights holds row edge y positions from the top down, one more than the
            // row count.
            float[] rowWidths = widths[0];
            int lastColumn = rowWidths.Length - 1;
            int lastRow = heights.Length - 1;
            // The line canvas is drawn above cell text; the base canvas below is drawn beneath the
            // cell backgrounds.
            var canvas = canvases[PdfPTable.LINECANVAS];
            ObjectAction.Invoke(canvas, ObjectAction.SaveState);
            FloatSetter.Invoke(canvas, 2f, FloatSetter.SetLineWidth);
            ColorSetter.Invoke(canvas, 255, 0, 0, ColorSetter.SetRgbColorStroke);
            // Example: edges {36, 136, 236} and heights {700, 680, 660} give left 36, bottom 660,
            // width 200 and height 40.
            float left = rowWidths[0];
            float bottom = heights[lastRow];
            float width = rowWidths[lastColumn] - rowWidths[0];
            float height = heights[0] - heights[lastRow];
            RectangleDrawer.Invoke(canvas, left, bottom, width, height, RectangleDrawer.Rectangle);
            ObjectAction.Invoke(canvas, ObjectAction.Stroke);
            if (headerRows > 0) {
                ColorSetter.Invoke(canvas, 0, 0, 255, ColorSetter.SetRgbColorStroke);
                left = rowWidths[0];
                // heights[headerRows] is the lower edge of the last header row; with one header
                // row and the heights above, the box spans y 680 to 700.
                bottom = heights[headerRows];
                width = rowWidths[lastColumn] - rowWidths[0];
                height = heights[0] - heights[headerRows];
                RectangleDrawer.Invoke(canvas, left, bottom, width, height, RectangleDrawer.Rectangle);
                ObjectAction.Invoke(canvas, ObjectAction.Stroke);
                FloatColorSetter.Invoke(canvas, 0.5f, 0.5f, 0.5f, FloatColorSetter.SetRgbColorStrokeF);
                // The diagonal runs from the header box's lower-left corner to its upper-right
                // corner.
                PointSetter.Invoke(canvas, left, bottom, PointSetter.MoveTo);
                PointSetter.Invoke(canvas, left + width, bottom + height, PointSetter.LineTo);
                ObjectAction.Invoke(canvas, ObjectAction.Stroke);
            }
            ObjectAction.Invoke(canvas, ObjectAction.RestoreState);
            canvas = canvases[PdfPTable.BASECANVAS];
            ObjectAction.Invoke(canvas, ObjectAction.SaveState);
            FloatSetter.Invoke(canvas, 0.5f, FloatSetter.SetLineWidth);
            // Stopping before the last row edge and the last column edge draws only each cell's
            // top and left edges; the table's bottom and right edges come only from the red
            // outline.
            for (int row = 0; row < lastRow; ++row) {
                // Each row reads its own edge array, since rows may lay out their cells
                // differently.
                rowWidths = widths[row];
                float red = 0.8f, green = 0.8f, blue = 0.8f;
                for (int column = 0; column < rowWidths.Length - 1; ++column) {
                    string link = LookupString(4184);
                    if (row == 0 && column == 0) {
                        // The action rectangle covers the first cell, from its lower-left (x0, y1)
                        // to its upper-right (x1, y0).
                        ActionSetter.Invoke(canvas, new PdfAction(link), rowWidths[column], heights[row + 1], rowWidths[column + 1], heights[row], ActionSetter.SetAction);
                    }
                    FloatColorSetter.Invoke(canvas, red, green, blue, FloatColorSetter.SetRgbColorStrokeF);
                    PointSetter.Invoke(canvas, rowWidths[column], heights[row], PointSetter.MoveTo);
                    PointSetter.Invoke(canvas, rowWidths[column + 1], heights[row], PointSetter.LineTo);
                    ObjectAction.Invoke(canvas, ObjectAction.Stroke);
                    FloatColorSetter.Invoke(canvas, red, green, blue, FloatColorSetter.SetRgbColorStrokeF);
                    PointSetter.Invoke(canvas, rowWidths[column], heights[row], PointSetter.MoveTo);
                    PointSetter.Invoke(canvas, rowWidths[column], heights[row + 1], PointSetter.LineTo);
                    ObjectAction.Invoke(canvas, ObjectAction.Stroke);
                }
            }
            ObjectAction.Invoke(canvas, ObjectAction.RestoreState);
        }
        public TableBorderPainter() { PrepareLocalizer(); InstallConfiguration(); }
        /// <summary>
        /// The static constructor runs once, before the first instance is built, so its calls come
        /// before the instance constructor's.
        /// </summary>
        static TableBorderPainter() { InitializeLocalizer(); PrepareLocalizer(); RunStartup(); }
        internal static string LookupString(int id) { return Localizer.Runtime2.GetString(id); }
        internal static void PrepareLocalizer() { Localizer.Runtime2.Prepare(); }
        internal static void InstallConfiguration() { ConfigurationHost.Installer.Install(); }
        internal static void InitializeLocalizer() { Localizer.Runtime2.Initialize(); }
        internal static void RunStartup() { HandlerRegistry.StartupRunner.Run(); }
    }
}
