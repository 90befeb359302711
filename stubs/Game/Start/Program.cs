// The start: stands in for launching the game with BepInEx; the game folder is the first argument or "game".
using System;

internal static class Program
{
    private static void Main(string[] args)
    {
        GameHost.Run(Console.In, Console.Out, args.Length > 0 ? args[0] : "game");
    }
}
