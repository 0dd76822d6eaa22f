// Stand-in for the setup program PDFCreator-1_1_0_setup.exe, which is another program.
// It does only what pdf-install can see of an install: it copies itself to
// <Program Files>\pdfcreator\pdfcreator.exe and writes its arguments to setup-args.txt beside it.
using System;

namespace setup
{
    class Program
    {
        static void Main(string[] args)
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\pdfcreator\\";
            System.IO.Directory.CreateDirectory(folder);
            System.IO.File.Copy(System.Reflection.Assembly.GetExecutingAssembly().Location, folder + "pdfcreator.exe", true);
            System.IO.File.WriteAllText(folder + "setup-args.txt", String.Join(" ", args));
        }
    }
}
