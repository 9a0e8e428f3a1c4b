// Stand-in for the modding library's card registry entry (UnboundLib.Utils); written from the plug-in's calls.
namespace UnboundLib.Utils
{
    public class Card
    {
        public string category;
    }
}
