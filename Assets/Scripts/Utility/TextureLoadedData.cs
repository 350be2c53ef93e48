/*
 * Pairs a loaded texture with the raw file bytes it was decoded from.
 */
using UnityEngine;

namespace Assets.Scripts.Utility
{
    public class TextureLoadedData
    {
        public Texture2D Texture;
        public byte[] Data;
    }
}
