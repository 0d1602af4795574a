namespace DistillFile
{
	/// <summary>
	/// Example of Acrobat7Library. Usage: DistillFile.exe in.ps out.pdf
	/// </summary>
	class Program
	{
		static void Main(string[] args)
		{
			new Acrobat7Library.Distill().startDistill(args[0], args[1]);
			System.Console.WriteLine("written " + args[1]);
		}
	}
}
