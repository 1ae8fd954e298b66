using System.Security.Cryptography.X509Certificates;

namespace com.evtaro.einvoice.core.Utilities
{
    public abstract class PdfSigner
    {
        public static byte[] Sign(byte[] sByteData, X509Certificate2 cert)
        {
            ESignLibrary.ESign.PathOfFont = PdfGenerator.MHWRSvZ2n(
                OrderCatalog.MHWRSvZ2n(YieldTable.MHWRSvZ2n(YieldTable.Instance), OrderCatalog.Slot5),
                Messages.Bootstrapper.uhOXR4XcUO(2226),
                PdfGenerator.Primary);
            Logger.Infor(ESignLibrary.ESign.PathOfFont);

            // These settings are static on ESign, so they are shared process-wide; concurrent Sign
            // calls overwrite each other's values before signing.
            ESignLibrary.ESign.signRender = 3;
            ESignLibrary.ESign.signHeight = 40;
            ESignLibrary.ESign.signWidth = 200;
            ESignLibrary.ESign.trang = 1;
            ESignLibrary.ESign.LeDoc = 1;
            ESignLibrary.ESign.LeNgang = 0;

            // sByteData is passed both as input and by ref, so the signed bytes replace the
            // caller's array reference and are returned.
            JsonEncoder.MHWRSvZ2n(cert, EmailNotifier.MHWRSvZ2n(EmailNotifier.Instance), sByteData, ref sByteData, JsonEncoder.Instance);
            return sByteData;
        }
    }
}
