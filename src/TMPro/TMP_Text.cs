/*
 * Declares shared enums, interfaces and small data structs used for text rendering, alignment,
 * masking, texture mapping and rich-text tag parsing. The alignment enums use separate bit ranges:
 * horizontal values sit in the low byte and vertical ones start at 0x100, so one of each can be
 * combined with bitwise OR. Tag attributes record positions and lengths in the source text
 * together with hash codes, rather than holding strings.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using System;


namespace TMPro
{
    /// <summary>
    /// Render sets all eight low bits.
    /// </summary>
    public enum TextRenderFlags { DontRender = 0x0, Render = 0xFF }
    public enum VertexSortingOrder { Normal = 0, Reverse = 1 }
    public enum MaskingTypes { MaskOff = 0, MaskHard = 1, MaskSoft = 2 }
    public enum MaskingOffsetMode { Percentage = 0, Pixel = 1 }
    public enum _HorizontalAlignmentOptions { Left = 0x1, Center = 0x2, Right = 0x4, Justified = 0x8, Flush = 0x10, Geometry = 0x20 }
    public enum _VerticalAlignmentOptions { Top = 0x100, Middle = 0x200, Bottom = 0x400, Baseline = 0x800, Geometry = 0x1000, Capline = 0x2000 }
    public enum CaretPosition { None, Left, Right }
    public enum TextureMappingOptions { Character = 0, Line = 1, Paragraph = 2, MatchAspect = 3 }
    public enum Compute_DistanceTransform_EventTypes { Processing, Completed }
    public enum TMP_TextElementType { Character = 0, Sprite = 1 }
    /// <summary>
    /// Values are distinct bits, so they can be combined.
    /// </summary>
    public enum TagType { None = 0x0, NumericalValue = 0x1, StringValue = 0x2, ColorValue = 0x4 }
    public enum TagUnits { Pixels = 0, FontUnits = 1, Percentage = 2 }

    public interface ITextElement
    {
        Material sharedMaterial { get; }
        void Rebuild(CanvasUpdate update);
        int GetInstanceID();
    }

    internal interface ITweenValue
    {
        void TweenValue(float floatPercentage);
        bool ignoreTimeScale { get; }
        float duration { get; }
        bool ValidTarget();
    }

    /// <summary>
    /// Serializable lets Unity store this pair of typefaces in serialized fields.
    /// </summary>
    [Serializable]
    public struct TMP_FontWeights
    {
        public TMP_FontAsset regularTypeface;
        public TMP_FontAsset italicTypeface;
    }

    public struct TagAttribute
    {
        public int startIndex;
        public int length;
        public int hashCode;
    }

    public struct XML_TagAttribute
    {
        public int nameHashCode;
        public TagType valueType;
        public int valueStartIndex;
        public int valueLength;
        public int valueHashCode;
    }
}
