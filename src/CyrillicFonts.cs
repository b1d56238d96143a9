using System;
using MelonLoader;
using UnityEngine;

[assembly: MelonInfo(typeof(CyrillicFonts.CyrillicFontsMod), "Cyrillic Fonts", "1.0.0", "")]

namespace CyrillicFonts;

/// <summary>
/// How the Cyrillic letters of a heading are made up:
///  Hybrid   - letters that look Latin come from Irish Grover, the rest are drawn<br/>
///  Classic  - every Cyrillic letter is put together from Irish Grover letters<br/>
///  Drawn    - the whole alphabet is drawn
/// </summary>
public enum HeadingStyle
{
    /// <summary>
    /// The names are compared to the style part of heading font file names, so renaming a member
    /// stops its font from being preferred.
    /// </summary>
    Hybrid,
    Classic,
    Drawn
}

public class CyrillicFontsMod : MelonMod
{
    public static MelonLogger.Instance Log = null!;

    internal static MelonPreferences_Entry<bool> EnabledEntry = null!;
    internal static MelonPreferences_Entry<float> HeadingScaleEntry = null!;
    internal static MelonPreferences_Entry<float> TextScaleEntry = null!;
    internal static MelonPreferences_Entry<HeadingStyle> HeadingStyleEntry = null!;

    private float _nextScan;

    public override void OnInitializeMelon()
    {
        Log = LoggerInstance;

        var cfg = MelonPreferences.CreateCategory("CyrillicFonts", "Cyrillic Fonts");
        EnabledEntry = cfg.CreateEntry("Enabled", true, "Enabled",
            description: "Кириллица шрифтами в стиле игры");
        HeadingScaleEntry = cfg.CreateEntry("HeadingScale", 1f, "Heading Scale",
            description: "Размер кириллицы в заголовках и кнопках",
            validator: new MelonLoader.Preferences.ValueRange<float>(0.5f, 2f));
        TextScaleEntry = cfg.CreateEntry("TextScale", 1f, "Text Scale",
            description: "Размер кириллицы в остальном тексте",
            validator: new MelonLoader.Preferences.ValueRange<float>(0.5f, 2f));
        HeadingStyleEntry = cfg.CreateEntry("HeadingStyle", HeadingStyle.Hybrid, "Heading Style",
            description: "Кириллица в заголовках: Hybrid — гибрид, Classic — из букв Irish Grover, Drawn — рисованная");
        // Saving right after creating entries writes the defaults into the preferences file on
        // first run.
        cfg.SaveToFile(false);

        // a change in the style or the size means picking the fonts again and rebuilding the texts
        HeadingStyleEntry.OnEntryValueChanged.Subscribe((_, _) => FontPatcher.Reapply());
        // Reapply runs even when the mod is disabled; then Inserted is empty and it only rebuilds
        // texts.
        HeadingScaleEntry.OnEntryValueChanged.Subscribe((_, _) => FontPatcher.Reapply());
        TextScaleEntry.OnEntryValueChanged.Subscribe((_, _) => FontPatcher.Reapply());

        // When disabled, no fonts are extracted and OnUpdate never scans, but the entries above
        // still exist for the menu and file.
        if (!EnabledEntry.Value) { Log.Msg("disabled"); return; }

        int count = FontFiles.Extract();
        Log.Msg(count > 0 ? $"ready — {count} font file(s)" : "no font files inside the dll — nothing to do");

        // the menu page is optional: if Mod Menu isn't there, the dll doesn't even have to touch it
        if (MelonBase.FindMelon("Mod Menu", "Briledex") != null)
            try { MenuPage.Register(); }
            catch (Exception ex) { Log.Warning("Mod Menu page: " + ex.Message); }
    }

    public override void OnSceneWasLoaded(int buildIndex, string sceneName)
    {
        // fonts get instantiated with every scene — check right away, the rest is picked up by OnUpdate
        _nextScan = 0f;
    }

    /// <summary>
    /// Looks for new fonts every two seconds; an error stops the scanning for good.
    /// </summary>
    public override void OnUpdate()
    {
        // unscaledTime keeps scanning going while the game is paused with a zero time scale.
        if (!EnabledEntry.Value || Time.unscaledTime < _nextScan) return;
        _nextScan = Time.unscaledTime + 2f;

        try { FontPatcher.Scan(); }
        catch (Exception ex) { Log.Error(ex); _nextScan = float.MaxValue; }
    }
}
