using System;
using System.IO;
using UnityEngine;

/// <summary>
/// The start: builds the scenes, loads Main_menu, then plays one typed command per line from
/// standard input until end of input or quit. Game debug output goes to standard output.
/// Arguments: --prefs FILE (default playerprefs.txt in the current folder), --all-plants (test mode).
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string prefs = Path.Combine(Directory.GetCurrentDirectory(), "playerprefs.txt");
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--prefs" && i + 1 < args.Length)
            {
                prefs = args[++i];
            }
            else if (args[i] == "--all-plants")
            {
                GameScenes.TestMode = true;
            }
        }
        Commands.Start(prefs);
        string line;
        while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
        {
            Console.WriteLine("> " + line.Trim());
            if (!Commands.Execute(line, Console.Out))
            {
                break;
            }
        }
        Console.Out.Flush();
        return 0;
    }
}
