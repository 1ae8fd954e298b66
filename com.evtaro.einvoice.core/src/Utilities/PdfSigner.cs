/*
 * Signs PDF bytes with a certificate by first writing the font path, render mode, size and page
 * settings into static ESignLibrary.ESign fields, then passing the bytes and current time to
 * DatedPdfSigner. Those fields are process-wide, so each call overwrites them.
 */
using System.Security.Cryptography.X509Certificates;

namespace com.evtaro.einvoice.core.Utilities
{
    public abstract class PdfSigner
    {
        public static byte[] Sign(byte[] sByteData, X509Certificate2 cert)
        {
            ESignLibrary.ESign.PathOfFont = PathCombiner.Invoke(
                BaseDirectoryProvider.Invoke(CurrentDomainProvider.Invoke(CurrentDomainProvider.Get), BaseDirectoryProvider.GetBaseDirectory),
                Messages.Bootstrapper.GetString(2226),
                PathCombiner.Combine);
            Logger.Infor(ESignLibrary.ESign.PathOfFont);

            ESignLibrary.ESign.signRender = 3;
            ESignLibrary.ESign.signHeight = 40;
            ESignLibrary.ESign.signWidth = 200;
            ESignLibrary.ESign.trang = 1;
            ESignLibrary.ESign.LeDoc = 1;
            ESignLibrary.ESign.LeNgang = 0;

            // The bytes go in both by value and by ref, so the signed output replaces sByteData
            // and is what gets returned.
            DatedPdfSigner.Invoke(cert, Clock.Invoke(Clock.Now), sByteData, ref sByteData, DatedPdfSigner.Sign);
            return sByteData;
        }
    }
}
