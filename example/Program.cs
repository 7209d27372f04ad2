using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using UnityEngine;

/// <summary>
/// Starts both screens and runs their frames; a user types one action a line on standard input
/// (see Workstation.Act). The end of input quits as the panel's quit button does.
/// Options: --compress sets the recorder's CompressStream; --no-camera starts with no depth
/// camera attached.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        var workstation = new Workstation(args.Contains("--compress"), !args.Contains("--no-camera"));
        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                lines.Add(line);
            }
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        bool quitClicked = false;
        while (!Player.quitRequested)
        {
            while (!Player.quitRequested && lines.TryTake(out string line))
            {
                Console.Write(workstation.Act(line));
            }
            if (lines.IsCompleted && !quitClicked)
            {
                quitClicked = true;
                workstation.Act("click Quit");
            }
            workstation.Frame();
        }
        Player.Shutdown();
    }
}
