// Stand-in for the Acrobat Distiller COM library (ACRODISTXLib): the distiller itself is not
// available here, so FileToPDF hands the PostScript file to Ghostscript's ps2pdf.
using System;
using System.Diagnostics;

namespace ACRODISTXLib
{
	public class PdfDistillerClass
	{
		/// <summary>
		/// Distils infile into outfile with ps2pdf's defaults (Distiller job options do not apply
		/// to Ghostscript, so options is not used). Throws when ps2pdf fails.
		/// </summary>
		public void FileToPDF(string infile, string outfile, string options)
		{
			ProcessStartInfo psi = new ProcessStartInfo("ps2pdf");
			psi.Arguments = "\"" + infile + "\" \"" + outfile + "\"";
			psi.UseShellExecute = false;
			psi.RedirectStandardError = true;
			Process p = Process.Start(psi);
			string err = p.StandardError.ReadToEnd();
			p.WaitForExit();
			if (p.ExitCode != 0)
			{
				throw new Exception("ps2pdf failed: " + err);
			}
		}
	}
}
