namespace Acrobat7Library
{
	/// <summary>
	/// Summary description for Distill.
	/// </summary>
	public class Distill
	{
		public Distill()
		{
		}
		public void startDistill(string infile, string outfile)
		{
			// Each call creates its own distiller COM object, so no instance is shared between
			// calls.
			ACRODISTXLib.PdfDistillerClass distill = new ACRODISTXLib.PdfDistillerClass();
         // Converts infile to a PDF written at outfile.
         distill.FileToPDF(infile, outfile, "");
		}
	}
}
