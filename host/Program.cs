// The start: does what the Unity player does (data folder, page URL, Resources, [RuntimeInitializeOnLoadMethod]s,
// the scene, frames at real-time pace) and reads typed commands from standard input (see Commands).
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using Assets.Scripts.Scenes.SelleRix;
using UnityEngine.StandIn;

namespace SelleRix.Host
{
    /// <summary>
    /// Runs the game scene and feeds it commands. Stdin lines are queued by a reader thread, while
    /// the main thread alternates between running one queued command and stepping one paced frame.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The environment variable supplies the default data folder and --data overrides it.
            // If neither is given, "data" under the working directory is used.
            string data = Environment.GetEnvironmentVariable("SELLERIX_DATA");
            string url = "";
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
                else if (args[i] == "--url" && i + 1 < args.Length) url = args[++i];
                else
                {
                    // Any other argument, or a flag with no value after it, prints the usage and
                    // exits with code 2.
                    Console.Error.WriteLine("usage: SelleRix.Host [--data DIR] [--url URL]  (commands on standard input)");
                    return 2;
                }
            }
            data = Path.GetFullPath(string.IsNullOrEmpty(data) ? "data" : data);
            // The data folder is created and registered before the initialize-on-load methods and
            // the scene run.
            Directory.CreateDirectory(data);
            Player.SetPersistentDataPath(data);
            Player.SetAbsoluteUrl(url);
            Player.ResourcesRoot = ResourcesFolder();
            Player.RunInitializeOnLoadMethods(typeof(DispatcherScript).Assembly);
            SceneBuilder.Build();

            BlockingCollection<string> lines = new BlockingCollection<string>();
            // Input is read on its own thread so frames keep running while no line arrives.
            // Marking it as a background thread keeps a blocked ReadLine from holding the process
            // open after Main returns.
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            });
            reader.IsBackground = true;
            reader.Start();

            // Each pass either runs one queued command or steps one frame. The loop ends on a quit
            // request from the game, on "quit", or once input has ended and the queue is drained.
            while (!Player.QuitRequested)
            {
                string line;
                if (lines.TryTake(out line))
                {
                    if (!Commands.Run(line, Console.Out)) break;
                }
                else if (lines.IsCompleted)
                {
                    break;
                }
                else
                {
                    Commands.RunFrames(1);
                }
            }
            // This line is printed only when the game itself asked to quit, not on "quit" or end
            // of input.
            if (Player.QuitRequested) Console.WriteLine("(the game has quit)");
            return 0;
        }

        /// <summary>The repository's src/Assets/Resources, found upwards from the program's folder.</summary>
        private static string ResourcesFolder()
        {
            // The search climbs from the program's folder to the file-system root and the first
            // match wins. With no match, Player.ResourcesRoot keeps its current value.
            for (DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
            {
                string candidate = Path.Combine(d.FullName, "src", "Assets", "Resources");
                if (Directory.Exists(candidate)) return candidate;
            }
            return Player.ResourcesRoot;
        }
    }
}
