// Stand-in for the mod loader's folder paths (BepInEx); written from the plug-in's calls.
namespace BepInEx
{
    public static class Paths
    {
        public static string ConfigPath { get; set; }
    }
}
