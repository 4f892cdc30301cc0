using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

namespace WizardsClimberDecrypt
{
    static class Program
    {
        /// <summary>
        /// Registers the code-page encodings before any type of this assembly is used, so that
        /// Shift-JIS can be had on .NET.
        /// </summary>
        [ModuleInitializer]
        internal static void RegisterEncodings()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public static int Main(string[] args)
        {
            TextConverter3 converter = new TextConverter3();

            if (args.Length == 3 && args[0] == "totext")
            {
                File.WriteAllText(args[2], converter.ConvertToText(File.ReadAllBytes(args[1])));
                return 0;
            }
            if (args.Length == 3 && args[0] == "tobytes")
            {
                File.WriteAllBytes(args[2], converter.ConvertToBytes(File.ReadAllText(args[1])));
                return 0;
            }

            Console.Error.WriteLine("usage: totext <script> <text> | tobytes <text> <script>");
            return 1;
        }
    }
}
