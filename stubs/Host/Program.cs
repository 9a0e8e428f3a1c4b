// The start: plays the host's part for the plug-in. It is not the game: it holds a small scene
// (Stage), loads the stand-in mods and the plug-in as the mod loader does, then runs frames at
// about 60 a second in real time until it is stopped. No match is scripted.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        /// <summary>The config folder is the first argument, else ./host-config.</summary>
        public static void Main(string[] args)
        {
            string config = Path.GetFullPath(args.Length > 0 ? args[0] : "host-config");
            Stage.Start(config);
            Console.WriteLine("[host] running, config folder " + config + "; Ctrl+C stops");
            var clock = Stopwatch.StartNew();
            for (long frame = 1; ; frame++)
            {
                Frames.Step(1f / 60f);
                long wait = frame * 1000 / 60 - clock.ElapsedMilliseconds;
                if (wait > 0) Thread.Sleep((int)wait);
            }
        }
    }
}
