using System.Globalization;
using MelonLoader;
using SpellBrigade.ModMenu;

namespace CyrillicFonts;

/// <summary>
/// The page in Mod Menu — the mod loads fine without it; this is just where the
/// settings can be changed without editing <c>UserData\MelonPreferences.cfg</c> by hand.
///
/// Loaded only when the Mod Menu mod is present, so <see cref="Register"/> is never reached otherwise — the type
/// resolution inside is deferred, and NoInlining keeps it that way.
/// </summary>
internal static class MenuPage
{
    /// <summary>
    /// Keeps the Mod Menu types from being resolved in a caller when Mod Menu isn't loaded.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static void Register()
    {
        // Choice indices map straight onto HeadingStyle values, so Styles must list names in the
        // enum's order.
        Menu.AddPage("CyrillicFonts", "Cyrillic Fonts")
            .Choice("Шрифт заголовков", Styles,
                () => (int)CyrillicFontsMod.HeadingStyleEntry.Value,
                i => Set(CyrillicFontsMod.HeadingStyleEntry, (HeadingStyle)i),
                (int)CyrillicFontsMod.HeadingStyleEntry.DefaultValue)
            .Number("Размер кириллицы в заголовках", 0.5f, 2f, 0.05f,
                () => CyrillicFontsMod.HeadingScaleEntry.Value,
                v => Set(CyrillicFontsMod.HeadingScaleEntry, v),
                Percent, CyrillicFontsMod.HeadingScaleEntry.DefaultValue)
            .Number("Размер кириллицы в тексте", 0.5f, 2f, 0.05f,
                () => CyrillicFontsMod.TextScaleEntry.Value,
                v => Set(CyrillicFontsMod.TextScaleEntry, v),
                Percent, CyrillicFontsMod.TextScaleEntry.DefaultValue)
            .Note("Гибрид — латинские по форме буквы от Irish Grover, остальные рисованные.\n" +
                  "Классика — вся кириллица собрана из букв Irish Grover. " +
                  "Рисованный — весь алфавит рисованный.");
    }

    /// <summary>
    /// 1.25 shows as "125%"; invariant culture keeps the number format the same in every locale.
    /// </summary>
    private static string Percent(float v) => (v * 100f).ToString("0", CultureInfo.InvariantCulture) + "%";

    /// <summary>
    /// Writes to the preferences file right away — a page in Mod Menu has no Save button.
    /// </summary>
    private static void Set<T>(MelonPreferences_Entry<T> entry, T value)
    {
        // Skipping equal values avoids a pointless save and a Reapply through the change event.
        if (Equals(entry.Value, value)) return;
        entry.Value = value;
        // Setting Value fires OnEntryValueChanged, which already re-applies the fonts; saving only
        // persists it.
        entry.Category.SaveToFile(false);
    }

    /// <summary>
    /// Must stay in the same order as HeadingStyle: Hybrid, Classic, Drawn.
    /// </summary>
    private static readonly string[] Styles = { "Гибрид", "Классика (Irish Grover)", "Рисованный" };
}
