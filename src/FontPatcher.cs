using System.Collections.Generic;
using Il2CppTMPro;
using Il2CppInterop.Runtime;
using UnityEngine;

namespace CyrillicFonts;

/// <summary>
/// Looks through the game's TMP fonts and puts a Cyrillic one in <b>first</b> that matches the game's,
/// by weight and italicness — TextMeshPro tries fallbacks in order and uses the first one that has the glyph.
/// </summary>
internal static class FontPatcher
{
    /// <summary>Fonts that have already been patched, and the mod's own assets (by instance ID).</summary>
    private static readonly HashSet<nint> Patched = new();
    /// <summary>What was added where — so it can be redone when the settings change.</summary>
    private static readonly List<(TMP_FontAsset owner, TMP_FontAsset cyrillic)> Inserted = new();
    /// <summary>Per-shader copies of the Cyrillic fonts (keyed by file + shader name).</summary>
    private static readonly Dictionary<string, TMP_FontAsset> Created = new();

    /// <summary>
    /// Reads the style out of the font name: either <c>TitilliumWeb-ExtraLight SDF</c> or the shortened
    /// <c>TitilliumWeb-Bold</c>/<c>BoldItalic</c>, plus Irish Grover for the headings. Other names
    /// don't fit and get skipped.
    /// </summary>
    private static bool Describe(string name, out FontFiles.Role role, out int weight, out bool italic)
    {
        role = FontFiles.Role.Text;
        weight = 400;
        italic = false;

        if (name.StartsWith("IrishGrover", System.StringComparison.OrdinalIgnoreCase))
        {
            role = FontFiles.Role.Heading;
            return true;
        }
        if (!name.StartsWith("TitilliumWeb-", System.StringComparison.OrdinalIgnoreCase))
            return false;

        // "TitilliumWeb-BoldItalic SDF" becomes "BoldItalic", then italic is split off, leaving
        // "Bold" → 700.
        var style = name["TitilliumWeb-".Length..].Replace(" SDF", "").Trim();
        italic = style.EndsWith("Italic", System.StringComparison.OrdinalIgnoreCase);
        if (italic) style = style[..^"Italic".Length];

        // Unknown weight names fall back to 400 rather than skipping the font.
        weight = style.ToLowerInvariant() switch
        {
            "extralight" => 200,
            "light" => 300,
            "regular" or "" => 400,
            "semibold" => 600,
            "bold" => 700,
            "black" => 900,
            _ => 400
        };
        return true;
    }

    public static void Scan()
    {
        if (FontFiles.Faces.Count == 0) return;

        bool any = false;
        foreach (var font in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
        {
            if (font == null || Patched.Contains(font.Pointer)) continue;
            if (!Describe(font.name, out var role, out var weight, out var italic)) continue;
            // Marked as patched before the face and asset are made, so a font whose Cyrillic asset
            // fails to load is not retried on later scans.
            Patched.Add(font.Pointer);

            var face = FontFiles.Pick(role, weight, italic);
            if (face == null) continue;
            var cyrillic = Create(face, font);
            if (cyrillic == null) continue;

            // Not every font has a fallback list: some come without fallbackFontAssetTable at all, so one is
            // created for them — an exception here would stop the scanning in OnUpdate for good.
            var list = font.fallbackFontAssetTable;
            if (list == null) { list = new Il2CppSystem.Collections.Generic.List<TMP_FontAsset>(); font.fallbackFontAssetTable = list; }
            // Index 0 so the Cyrillic font is tried before any fallback the game already had.
            list.Insert(0, cyrillic);
            Inserted.Add((font, cyrillic));
            any = true;
            CyrillicFontsMod.Log.Msg($"{font.name} ← {System.IO.Path.GetFileName(face.Path)}");
        }

        if (any) RefreshTexts();
    }

    /// <summary>
    /// Picks the fonts again and puts them in place — after the style/size settings change. A new
    /// font only takes effect after the text has been rebuilt.
    /// </summary>
    public static void Reapply()
    {
        for (int i = 0; i < Inserted.Count; i++)
        {
            var (owner, old) = Inserted[i];
            if (owner == null) continue;
            if (!Describe(owner.name, out var role, out var weight, out var italic)) continue;

            var face = FontFiles.Pick(role, weight, italic);
            var cyrillic = face != null ? Create(face, owner) : null;
            if (cyrillic == null) continue;

            var list = owner.fallbackFontAssetTable;
            // Only the previous Cyrillic asset is removed; the game's own fallbacks keep their
            // order behind the new one.
            list.Remove(old);
            list.Insert(0, cyrillic);
            Inserted[i] = (owner, cyrillic);
        }
        RefreshTexts();
    }

    /// <summary>
    /// Creates the Cyrillic font asset from its file, once per file and shader, and gives it the game's shader,
    /// so its outline/glow/shadow look matches the original.
    /// </summary>
    private static TMP_FontAsset? Create(FontFiles.Face face, TMP_FontAsset original)
    {
        var shader = original.material != null ? original.material.shader : null;
        // One asset per file and shader pair, so two game fonts sharing a shader share one
        // Cyrillic asset — and its scale is whatever the last WithScale call set.
        var key = face.Path + "|" + (shader != null ? shader.name : "");

        if (Created.TryGetValue(key, out var made) && made != null)
            return WithScale(made, original, face.Role);

        TMP_FontAsset? asset;
        // Sampling size 90, padding 9, a 1024×1024 atlas rendered as anti-aliased SDF.
        try { asset = TMP_FontAsset.CreateFontAsset(face.Path, 0, 90, 9, UnityEngine.TextCore.LowLevel.GlyphRenderMode.SDFAA, 1024, 1024); }
        catch (System.Exception ex) { CyrillicFontsMod.Log.Warning($"{face.Path}: {ex.Message}"); return null; }
        if (asset == null) { CyrillicFontsMod.Log.Warning($"{face.Path}: TextMeshPro couldn't load the font"); return null; }

        asset.name = System.IO.Path.GetFileNameWithoutExtension(face.Path) + " SDF (Cyrillic Fonts)";
        // Both flags keep the created asset alive across scene loads and unused-asset unloads;
        // otherwise the fallback entries would point at destroyed objects.
        asset.hideFlags = HideFlags.DontUnloadUnusedAsset;
        Object.DontDestroyOnLoad(asset);
        // the mod's own asset is never patched itself
        Patched.Add(asset.Pointer);
        if (shader != null && asset.material != null) asset.material.shader = shader;

        Created[key] = asset;
        return WithScale(asset, original, face.Role);
    }

    /// <summary>
    /// Sets how big the Cyrillic glyphs are relative to the game's: their cap height is matched to the game's
    /// font (times the game's own scale), then multiplied by the size setting for the role and kept between
    /// 0.5 and 2.
    /// </summary>
    private static TMP_FontAsset WithScale(TMP_FontAsset cyrillic, TMP_FontAsset original, FontFiles.Role role)
    {
        try {
            var src = original.faceInfo;
            var dst = cyrillic.faceInfo;

            float scale = 1f;
            // Any zero or negative metric skips matching and starts from 1, so only the size
            // setting applies.
            if (src.pointSize > 0 && dst.pointSize > 0 && src.capLine > 0 && dst.capLine > 0)
            {
                // E.g. game cap line 0.7 of point size, ours 0.6, game scale 1 → 0.7/0.6 ≈ 1.17;
                // with a size setting of 1.2 that is 1.4.
                scale = (src.capLine / src.pointSize) / (dst.capLine / dst.pointSize)   // cap height of the game's font relative to ours
                      * (src.scale > 0 ? src.scale : 1f);                               // the game's own adjustment is kept
            }
            scale *= role == FontFiles.Role.Heading ? CyrillicFontsMod.HeadingScaleEntry.Value
                                                    : CyrillicFontsMod.TextScaleEntry.Value;
            dst.scale = Mathf.Clamp(scale, 0.5f, 2f);

            // faceInfo is a struct copy here; without assigning it back the new scale would be
            // lost.
            cyrillic.faceInfo = dst;
        } catch (System.Exception ex) { CyrillicFontsMod.Log.Warning($"size match: {ex.Message}"); }

        return cyrillic;
    }

    /// <summary>Rebuilds every text that uses one of the patched fonts — otherwise they won't see the added fonts until they're retyped.</summary>
    private static void RefreshTexts()
    {
        foreach (var tmp in Resources.FindObjectsOfTypeAll<TMP_Text>())
        {
            // Only texts whose primary font was patched are rebuilt; texts on other fonts keep
            // their cached layout.
            if (tmp == null || tmp.font == null || !Patched.Contains(tmp.font.Pointer)) continue;
            try { tmp.SetAllDirty(); } catch { }
        }
    }
}
