using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using ESignLibrary;

namespace SignPdf
{
    /// <summary>
    /// Signs a PDF with a PFX: SignPdf input.pdf cert.pfx password font.ttf output.pdf [x y page].
    /// With x y page it signs at that position through EinvoiceSignLib.PdfSigner, which reads its font
    /// at Resource\times.ttf under the working folder.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 5)
            {
                Console.Error.WriteLine("usage: SignPdf input.pdf cert.pfx password font.ttf output.pdf [x y page]");
                return 2;
            }
            X509Certificate2 certificate = ESign.GetCertificate(args[1], args[2]);
            if (args.Length >= 8)
            {
                byte[] signedPdf = EinvoiceSignLib.PdfSigner.Sign(File.ReadAllBytes(args[0]), certificate,
                    int.Parse(args[5]), int.Parse(args[6]), int.Parse(args[7]));
                File.WriteAllBytes(args[4], signedPdf);
                Console.WriteLine("signed: " + args[4]);
                return 0;
            }
            ESign.PathOfFont = args[3];
            bool signed = ESign.ETAXSign(certificate, args[0], args[4]);
            Console.WriteLine(signed ? "signed: " + args[4] : "not signed");
            return signed ? 0 : 1;
        }
    }
}
