using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

// The start: does Unity's part for the game. Builds the scenes, runs the frames and reads the
// player's commands from standard input (see README).
public static class Program
{
    public static void Main(string[] args)
    {
        string prefs = null;
        for (int i = 0; i < args.Length - 1; i++)
        {
            if (args[i] == "--prefs")
            {
                prefs = args[i + 1];
            }
        }

        Game.Boot(prefs);

        BlockingCollection<string> commands = new BlockingCollection<string>();
        Thread reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                commands.Add(line);
            }
            commands.Add("quit");
        });
        reader.IsBackground = true;
        reader.Start();

        while (!EngineRunner.quitRequested)
        {
            // One command a frame, so that the game sees each before the next.
            string command;
            if (commands.TryTake(out command))
            {
                Game.Run(command);
            }
            Game.Frame();
        }
    }
}
