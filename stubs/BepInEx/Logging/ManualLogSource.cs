// Stand-in for the mod loader's log source (BepInEx.Logging); written from the plug-in's calls.
using System;

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string sourceName;

        public ManualLogSource(string sourceName) => this.sourceName = sourceName;

        public void LogInfo(object data) => Write("Info", data);

        public void LogWarning(object data) => Write("Warning", data);

        private void Write(string level, object data) => Console.WriteLine("[" + level.PadRight(7) + ": " + sourceName + "] " + data);
    }
}
