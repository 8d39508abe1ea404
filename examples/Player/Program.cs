using System;

// Filled in by issue 3: the player loop and the scenes.
public static class Program
{
	public static int Main(string[] args)
	{
		Console.WriteLine("usage: Player SCENE [SECONDS]");
		return 0;
	}
}
