// Stand-in for the game's player colours (Assembly-CSharp); written from the plug-in's calls.
using UnityEngine;

public static class PlayerSkinBank
{
    private static readonly Color[] palette =
    {
        new Color(1f, 0.55f, 0.1f),
        new Color(0.2f, 0.5f, 1f),
        new Color(0.9f, 0.2f, 0.2f),
        new Color(0.3f, 0.8f, 0.3f),
    };

    public static PlayerSkin GetPlayerSkinColors(int colorID) => new PlayerSkin { color = palette[colorID % palette.Length] };
}

public class PlayerSkin
{
    public Color color;
}
