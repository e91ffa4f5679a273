// The start: plays the engine's part for Driver and nothing more. It sets the Application paths,
// creates the "Driver" object, runs frames until Application.Quit() or the frame count, then sends
// OnApplicationQuit. Everything else is the project's own code running.
using System;
using System.IO;
using System.Threading;
using UnityEngine;

namespace Player
{
    public static class Program
    {
        /// <summary>
        /// Returns 2 after the usage line for any argument it does not know, and 0 once the frames
        /// end; --frames and --data each take the next argument as their value.
        /// </summary>
        public static int Main(string[] args)
        {
            // With the defaults the loop sleeps 150 × 33 ms = 4950 ms, which is about five seconds
            // plus the time the steps themselves take.
            int frames = 150;
            string persistentDataPath = Path.Combine(Directory.GetCurrentDirectory(), "PlayerData");
            bool editor = false;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--frames":
                        frames = int.Parse(args[++i]);
                        break;
                    case "--data":
                        persistentDataPath = Path.GetFullPath(args[++i]);
                        break;
                    case "--editor":
                        editor = true;
                        break;
                    default:
                        Console.Error.WriteLine("usage: Player [--frames N] [--data DIR] [--editor]");
                        return 2;
                }
            }
            // Assets are read from the GameClient/Assets folder of the repository found above, not
            // from the data folder given with --data.
            Application.dataPath = FindRepositoryRoot() + "/GameClient/Assets";
            Application.streamingAssetsPath = Application.dataPath + "/StreamingAssets";
            // Backslashes become '/' so that this path uses the same separator as dataPath, which
            // FindRepositoryRoot also builds with '/'.
            Application.persistentDataPath = persistentDataPath.Replace('\\', '/');
            Application.isEditor = editor;
            Application.platform = editor ? RuntimePlatform.LinuxEditor : RuntimePlatform.LinuxPlayer;
            Directory.CreateDirectory(persistentDataPath);

            // A new object is active, so adding the component sends its Awake at once, before the
            // first frame runs.
            new GameObject("Driver").AddComponent<Driver>();
            // Quit is checked before each step, so the frame that asks for it is the last one run.
            for (int frame = 0; frame < frames && !Application.isQuitRequested; frame++)
            {
                PlayerLoop.Step();
                Thread.Sleep(33);
            }
            // This is sent whether the frame count ran out or Quit ended the loop.
            PlayerLoop.Broadcast("OnApplicationQuit");
            return 0;
        }

        /// <summary>The folder holding Game.slnx, above the working folder or this program.</summary>
        private static string FindRepositoryRoot()
        {
            // The working folder is searched first. From each start, the nearest folder upward
            // that holds Game.slnx wins.
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            {
                for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    if (File.Exists(Path.Combine(dir.FullName, "Game.slnx")))
                    {
                        return dir.FullName.Replace('\\', '/');
                    }
                }
            }
            throw new DirectoryNotFoundException("Game.slnx not found above " + Directory.GetCurrentDirectory());
        }
    }
}
