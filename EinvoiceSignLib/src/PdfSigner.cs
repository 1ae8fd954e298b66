/*
 * Signs PDF bytes with a visible signature by setting static fields on ESignLibrary.ESign (font,
 * page, layout, size) and then calling FileHelper.ExportDataToPDF, which writes the signed
 * document back through the same array.
 */
namespace EinvoiceSignLib
{
    using System;
    using System.Security.Cryptography.X509Certificates;
    using ESignLibrary;

    public abstract class PdfSigner
    {
        public static byte[] Sign(byte[] sByteData, X509Certificate2 cert, int X = 0, int Y = 0, int pageIndex = 1)
        {
            byte[] buffer;
            try
            {
                // This relative path is resolved against the process working directory.
                ESignLibrary.ESign.PathOfFont = @"Resource\times.ttf";

                // pageIndex = 0 → hiển thị trang 1 trên PDF
                ESignLibrary.ESign.trang = (pageIndex == 0) ? 1 : pageIndex;

                ESignLibrary.ESign.LeNgang = 0;
                ESignLibrary.ESign.LeDoc = 1;

                ESignLibrary.ESign.signHeight = 37;
                ESignLibrary.ESign.signWidth = 210;
                ESignLibrary.ESign.signRender = 3;

                // sByteData is both the input and the by-ref output, so on success it holds the
                // signed PDF; a false result becomes an exception.
                if (!FileHelper.ExportDataToPDF(X, Y, cert, "Chữ ký số doanh nghiệp", sByteData, ref sByteData, VisibleSignatureAppearance.SignatureAndDescription))
                {
                    throw new Exception("Chữ ký ko thực hiện đc");
                }
                buffer = sByteData;
            }
            catch (Exception)
            {
                // A bare throw keeps the original stack trace.
                throw;
            }
            return buffer;
        }
    }
}
