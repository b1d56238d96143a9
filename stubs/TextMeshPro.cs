// Stand-in for the game's TextMeshPro (Il2CppTMPro): font assets with their metrics and fallbacks,
// made from font files through SkiaSharp, and texts that count their rebuilds. No atlas, no rendering.
using SkiaSharp;
using UnityEngine;
using UnityEngine.TextCore;
using UnityEngine.TextCore.LowLevel;

namespace Il2CppTMPro
{
    public class TMP_FontAsset : UnityEngine.Object
    {
        public Material? material { get; set; }
        public FaceInfo faceInfo { get; set; }
        public Il2CppSystem.Collections.Generic.List<TMP_FontAsset>? fallbackFontAssetTable { get; set; }

        /// <summary>Null when the file is no font; the cap line is the font's cap height at the sampling size.</summary>
        public static TMP_FontAsset? CreateFontAsset(string fontFilePath, int faceIndex, int samplingPointSize,
            int atlasPadding, GlyphRenderMode renderMode, int atlasWidth, int atlasHeight)
        {
            using var typeface = SKTypeface.FromFile(fontFilePath, faceIndex);
            if (typeface == null) return null;
            using var font = new SKFont(typeface, samplingPointSize);
            return new TMP_FontAsset
            {
                material = new Material(),
                faceInfo = new FaceInfo { pointSize = samplingPointSize, capLine = font.Metrics.CapHeight, scale = 1f }
            };
        }
    }

    public class TMP_Text : UnityEngine.Object
    {
        public TMP_FontAsset? font { get; set; }
        /// <summary>How often the text was rebuilt.</summary>
        public int Rebuilds { get; private set; }

        public void SetAllDirty() => Rebuilds++;
    }
}
