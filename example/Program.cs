using System;
using UnityEngine;

/// <summary>
/// The start: dotnet run --project example -- SCENE &lt; input. Builds the scene, runs each input
/// line and prints the frame number and the scene's state after it.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length != 1 || !Scenes.Build(args[0]))
        {
            Console.Error.WriteLine("usage: dotnet run --project example -- " + string.Join("|", Scenes.Names) + " < input");
            return 2;
        }
        string line;
        while (!PlayerLoop.quit && (line = Console.ReadLine()) != null)
        {
            if (!int.TryParse(line.Split(' ')[0], out _))
            {
                Console.Error.WriteLine("skipped: " + line + " (a line is FRAMES [Name=value]... [Name]...)");
                continue;
            }
            Scenes.Run(line);
            Console.WriteLine("frame " + Time.frameCount);
            foreach (var text in Scenes.Describe())
            {
                Console.WriteLine(text);
            }
        }
        if (PlayerLoop.quit)
        {
            Console.WriteLine("quit");
        }
        return 0;
    }
}
