using System;
using System.Security.Cryptography.X509Certificates;
using ESignLibrary;

namespace SignPdf
{
    /// <summary>Signs a PDF with a PFX: SignPdf input.pdf cert.pfx password font.ttf output.pdf</summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 5)
            {
                Console.Error.WriteLine("usage: SignPdf input.pdf cert.pfx password font.ttf output.pdf");
                return 2;
            }
            X509Certificate2 certificate = ESign.GetCertificate(args[1], args[2]);
            ESign.PathOfFont = args[3];
            bool signed = ESign.ETAXSign(certificate, args[0], args[4]);
            Console.WriteLine(signed ? "signed: " + args[4] : "not signed");
            return signed ? 0 : 1;
        }
    }
}
