using System;

/// <summary>
/// Console entry: builds and wakes the scene, then runs one command per line from standard input
/// (click OBJECT, drag OBJECT DX DY, point MONITOR ROW, key KEY, wait N, show, quit), echoing each.
/// </summary>
public static class Program
{
	public static void Main(string[] args)
	{
		Host host = new Host();
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			Console.WriteLine("> " + line);
			if (!host.run(line, Console.Out))
				break;
			if (host.isQuitRequested())
			{
				Console.WriteLine("application quit");
				break;
			}
		}
	}
}
