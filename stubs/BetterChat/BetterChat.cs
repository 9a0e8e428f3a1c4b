// Stand-in for the optional chat mod (BetterChat); written from the plug-in's calls.
using BepInEx;

namespace BetterChat
{
    [BepInPlugin("com.bosssloth.rounds.BetterChat", "BetterChat", "1.0.0")]
    public class BetterChat : BaseUnityPlugin
    {
        public static bool isLockingInput;
    }
}
