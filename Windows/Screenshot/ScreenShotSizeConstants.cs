/*
 * Preset screenshot sizes in pixels, each a multiple of 1000x565, e.g. Large is 5 times and Extra
 * 9 times.
 */
using UnityEngine;

namespace Windows.Screenshot
{
    public static class ScreenShotSizeConstants
    {
        public static readonly Vector2Int Mini = new Vector2Int(1000, 565);
        public static readonly Vector2Int Medium = new Vector2Int(2000, 1130);
        public static readonly Vector2Int Large = new Vector2Int(5000, 2825);
        public static readonly Vector2Int Extra = new Vector2Int(9000, 5085);
    }
}
