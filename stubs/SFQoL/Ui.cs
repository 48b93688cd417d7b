// Stand-in for the SFQoL mod: its UI helpers (the players' colours).
using UnityEngine;

namespace SFQoL
{
    public static class Ui
    {
        // The four player colours in player order: yellow, blue, red, green.
        private static readonly Color[] palette =
        {
            new Color(1f, 0.82f, 0.2f),
            new Color(0.25f, 0.55f, 1f),
            new Color(0.95f, 0.25f, 0.2f),
            new Color(0.3f, 0.85f, 0.35f)
        };

        // The colour of a player by playerID (wrapping past four); white for no player.
        public static Color PlayerColor(Controller c)
        {
            if (c == null) return Color.white;
            int i = c.playerID % palette.Length;
            if (i < 0) i += palette.Length;
            return palette[i];
        }
    }
}
