/*
 * Holds each page's character range and vertical metrics, and ties a sprite to its character and
 * vertex indices.
 */
using UnityEngine;

namespace TMPro
{
    public struct TMP_PageInfo
    {
        public int firstCharacterIndex;
        public int lastCharacterIndex;
        public float ascender;
        public float baseLine;
        public float descender;
    }


    public struct TMP_SpriteInfo
    {
        public int spriteIndex;
        public int characterIndex;
        public int vertexIndex;
    }
}
