// Stand-in for the modding library's card registry (UnboundLib.Utils); written from the plug-in's calls.
using System.Collections.Generic;

namespace UnboundLib.Utils
{
    public static class CardManager
    {
        public static Dictionary<string, Card> cards = new Dictionary<string, Card>();
    }
}
