/*
 * Tests the Cyrillic Fonts mod in two ways. Start runs the example host as a separate process in a
 * fresh folder, to check how startup reads, clamps and writes the preferences file. The other
 * tests drive the mod that the shared Game fixture started once. The fixture, the mod's statics
 * and every font and text made so far outlive each test, so later scans still find earlier tests'
 * fonts. For that reason a test that depends on a setting sets that entry first. Changing an
 * entry's Value takes effect at once, without a scan, and several tests check right after the
 * assignment.
 */
using System.Diagnostics;
using CyrillicFonts;
using Il2CppTMPro;
using MelonLoader;
using SpellBrigade.ModMenu;
using UnityEngine;
using Xunit;
using static Tests.Game;

namespace Tests;

/// <summary>
/// Every test in the Game collection gets the same Game instance, and the assembly turns off
/// parallel runs, so these tests run one after another on one started mod.
/// </summary>
[Collection("Game")]
public sealed class ModTests(Game game)
{
    /// <summary>
    /// The mod names each asset it makes after the chosen font file's stem followed by this suffix,
    /// for example "TitilliumWeb-Light" plus the suffix.
    /// </summary>
    private const string Cyrillic = " SDF (Cyrillic Fonts)";

    /// <summary>Runs the example, the host, in a game folder of its own holding the given preferences file.</summary>
    private static (string output, string folder) Start(string? preferences)
    {
        var folder = Directory.CreateTempSubdirectory("cyrillic-fonts-start-").FullName;
        // With null, no UserData folder is made, so the host starts with no preferences file at
        // all.
        if (preferences != null)
        {
            Directory.CreateDirectory(Path.Combine(folder, "UserData"));
            File.WriteAllText(Path.Combine(folder, "UserData", "MelonPreferences.cfg"), preferences);
        }
        var start = new ProcessStartInfo("dotnet", [Path.Combine(AppContext.BaseDirectory, "Example.dll")])
        {
            WorkingDirectory = folder, RedirectStandardInput = true, RedirectStandardOutput = true
        };
        using var host = Process.Start(start)!;
        // Closing standard input at once makes the host's first ReadLine return null, so it runs
        // its startup frames, prints once and exits.
        host.StandardInput.Close();
        // All output is read before WaitForExit so that the host never blocks on a full output
        // pipe.
        var output = host.StandardOutput.ReadToEnd();
        host.WaitForExit();
        return (output, folder);
    }

    private static string Preferences(string folder) => File.ReadAllText(Path.Combine(folder, "UserData", "MelonPreferences.cfg"));

    [Fact]
    public void Start_SavesTheEntries_TakesTheFileValues_AndStopsWhenDisabled()
    {
        var (output, folder) = Start(null);
        Assert.Contains("ready — 14 font file(s)", output);
        // With no file, startup writes all four entries with their defaults as the CyrillicFonts
        // table.
        Assert.Equal("[CyrillicFonts]\nEnabled = true\nHeadingScale = 1.0\nTextScale = 1.0\nHeadingStyle = \"Hybrid\"",
            Preferences(folder).Trim());

        (output, folder) = Start("[CyrillicFonts]\nHeadingStyle = \"Classic\"\nHeadingScale = 3.0\n");
        // The Classic style read from the file shows as the heading item's option text in the
        // host's printout of the menu page.
        Assert.Contains("Классика (Irish Grover)", output);
        // The file's 3.0 comes back as 2.0, because loading clamps the value to the entry's range
        // and the clamped value is written back.
        Assert.Contains("HeadingScale = 2.0", Preferences(folder));
        Assert.Contains("HeadingStyle = \"Classic\"", Preferences(folder));

        (output, folder) = Start("[CyrillicFonts]\nEnabled = false\n");
        Assert.Contains("[Cyrillic Fonts] disabled", output);
        // When disabled, the mod makes no asset carrying the suffix and extracts no font files.
        Assert.DoesNotContain("(Cyrillic Fonts)", output);
        Assert.False(Directory.Exists(Path.Combine(folder, "UserData", "CyrillicFonts")));
    }

    [Fact]
    public void Extract_WritesEveryFont_DropsStaleFiles_AndReadsTheirStyle()
    {
        // The fixture wrote the stale file into this folder before starting the mod, and its
        // absence shows that extraction removed it, leaving only the 14 font files.
        var files = Directory.GetFiles(FontFiles.Folder).Select(Path.GetFileName).ToArray();
        Assert.Equal(14, files.Length);
        Assert.DoesNotContain(StaleFile, files);

        var semiBoldItalic = FontFiles.Faces.Single(f => f.Path.EndsWith("TitilliumWeb-SemiBoldItalic.ttf"));
        // Weight and slant are read from the file: SemiBoldItalic gives weight 600, italic.
        Assert.Equal((FontFiles.Role.Text, 600, true), (semiBoldItalic.Role, semiBoldItalic.Weight, semiBoldItalic.Italic));
        var drawn = FontFiles.Faces.Single(f => f.Path.EndsWith("IrishGrover-Drawn.ttf"));
        // The Drawn heading file gets the heading role, weight 400, upright, and its own style
        // name.
        Assert.Equal((FontFiles.Role.Heading, 400, false, "Drawn"), (drawn.Role, drawn.Weight, drawn.Italic, drawn.Style));
    }

    [Fact]
    public void Pick_PrefersWeight_ThenSlant_AndTheChosenHeadingStyle()
    {
        string Picked(FontFiles.Role role, int weight, bool italic) => Path.GetFileName(FontFiles.Pick(role, weight, italic)!.Path);

        // A weight with no file of its own takes a nearby one, so a request for 550 gets SemiBold,
        // which is 600.
        Assert.Equal("TitilliumWeb-SemiBold.ttf", Picked(FontFiles.Role.Text, 550, false));
        Assert.Equal("TitilliumWeb-LightItalic.ttf", Picked(FontFiles.Role.Text, 300, true));
        // no black italic: the weight wins over the slant
        Assert.Equal("TitilliumWeb-Black.ttf", Picked(FontFiles.Role.Text, 900, true));

        CyrillicFontsMod.HeadingStyleEntry.Value = HeadingStyle.Drawn;
        // For headings only the chosen style decides: with Drawn set, a bold italic request still
        // gets the Drawn file.
        Assert.Equal("IrishGrover-Drawn.ttf", Picked(FontFiles.Role.Heading, 700, true));
        CyrillicFontsMod.HeadingStyleEntry.Value = HeadingStyle.Classic;
        Assert.Equal("IrishGrover-Classic.ttf", Picked(FontFiles.Role.Heading, 400, false));
    }

    [Fact]
    public void Scan_PutsTheClosestFaceFirst_AndRebuildsOnlyPatchedTexts()
    {
        var own = Font("NotoSans SDF");
        var semiBoldItalic = Font("TitilliumWeb-SemiBoldItalic SDF", 62f, own);
        var bare = Font("TitilliumWeb-Light SDF");
        // This font has no fallback list at all, like the host's second font.
        bare.fallbackFontAssetTable = null;
        var other = Font("LiberationSans SDF");
        var patchedText = new TMP_Text { font = semiBoldItalic };
        var otherText = new TMP_Text { font = other };

        game.Scan();

        // The picked face goes ahead of the fallbacks the font already had.
        Assert.Equal(["TitilliumWeb-SemiBoldItalic" + Cyrillic, "NotoSans SDF"], Fallbacks(semiBoldItalic));
        // The null list is replaced by a list that holds only the mod's asset.
        Assert.Equal(["TitilliumWeb-Light" + Cyrillic], Fallbacks(bare));
        // A font that the mod does not cover gets no asset.
        Assert.Empty(Fallbacks(other));
        // Only the text whose font was patched is marked dirty, once.
        Assert.Equal((1, 0), (patchedText.Rebuilds, otherText.Rebuilds));
    }

    [Fact]
    public void Update_ScansAgainOnlyTwoSecondsAfterAScan()
    {
        game.Scan();
        var late = Font("TitilliumWeb-Bold SDF");

        // Only 1.5 s after the scan, this update does not scan, so the new font stays bare.
        // Another 0.5 s makes 2 s, and the next update scans.
        Time.unscaledTime += 1.5f;
        game.Mod.OnUpdate();
        Assert.Empty(Fallbacks(late));

        Time.unscaledTime += 0.5f;
        game.Mod.OnUpdate();
        Assert.Equal(["TitilliumWeb-Bold" + Cyrillic], Fallbacks(late));
    }

    [Fact]
    public void Scan_NeverPatchesTheModsOwnAssets_SoTheHeadingScaleAppliesOnce()
    {
        CyrillicFontsMod.HeadingScaleEntry.Value = 1f;
        var heading = Font("IrishGrover SDF", 60f);
        // Later scans also find the mod's own assets. If these were patched or rescaled, the
        // heading scale would compound.
        for (int i = 0; i < 3; i++) game.Scan();

        Assert.All(Resources.FindObjectsOfTypeAll<TMP_FontAsset>().Where(f => f.name.EndsWith(Cyrillic)),
            f => Assert.Empty(f.fallbackFontAssetTable ?? []));

        CyrillicFontsMod.HeadingScaleEntry.Value = 1.5f;
        // Worked: the cap lines give 60/63 ≈ 0.952, and times 1.5 that is ≈ 1.429, applied once
        // and at the moment the entry changes.
        Assert.Equal(60f / 63f * 1.5f, heading.fallbackFontAssetTable![0].faceInfo.scale, 3);
    }

    [Fact]
    public void TextScale_ResizesByTheCapHeight_WithinHalfToDouble()
    {
        CyrillicFontsMod.TextScaleEntry.Value = 1f;
        var small = Font("TitilliumWeb-Black SDF", 56f);
        var big = Font("TitilliumWeb-ExtraLight SDF", 80f);
        game.Scan();
        float Scale(TMP_FontAsset font) => font.fallbackFontAssetTable![0].faceInfo.scale;
        // The scale follows the game font's cap line: at a setting of 1, 56/63 ≈ 0.889 and 80/63 ≈
        // 1.270.
        Assert.Equal(56f / 63f, Scale(small), 3);
        Assert.Equal(80f / 63f, Scale(big), 3);

        CyrillicFontsMod.TextScaleEntry.Value = 2f;
        Assert.Equal(2f * 56f / 63f, Scale(small), 3);
        // At 2 the small font gets ≈ 1.778, while the big one would reach ≈ 2.540 and is held at
        // 2.
        Assert.Equal(2f, Scale(big));

        CyrillicFontsMod.TextScaleEntry.Value = 0.5f;
        // At 0.5 the small font would get ≈ 0.444 and is held at 0.5.
        Assert.Equal(0.5f, Scale(small));
    }

    [Fact]
    public void HeadingStyle_SwapsTheCyrillicEntryInPlace_AndRebuildsTheTexts()
    {
        CyrillicFontsMod.HeadingStyleEntry.Value = HeadingStyle.Hybrid;
        var heading = Font("IrishGrover SDF", 62f, Font("NotoSans SDF"), Font("Arial SDF"));
        var text = new TMP_Text { font = heading };
        game.Scan();
        Assert.Equal(["IrishGrover-Hybrid" + Cyrillic, "NotoSans SDF", "Arial SDF"], Fallbacks(heading));

        CyrillicFontsMod.HeadingStyleEntry.Value = HeadingStyle.Classic;

        // The Hybrid asset is replaced at the same index, and the game's own fallbacks keep their
        // order.
        Assert.Equal(["IrishGrover-Classic" + Cyrillic, "NotoSans SDF", "Arial SDF"], Fallbacks(heading));
        // One rebuild comes from the scan and one from the style change.
        Assert.Equal(2, text.Rebuilds);
    }

    [Fact]
    public void MenuPage_SetsTheEntry_AndSavesOnlyAChange()
    {
        var page = Menu.Pages.Single(p => p.Title == "Cyrillic Fonts");
        // Item 0 is the heading style choice and item 2 is the text scale, shown as a percentage.
        Assert.Equal(4, page.Items.Count);
        CyrillicFontsMod.TextScaleEntry.Value = 1f;

        // The value goes through the page's clamp into the entry, and the change is saved to the
        // preferences file.
        page.Items[2].Set!(1.25f);
        Assert.Equal((1.25f, "125%"), (CyrillicFontsMod.TextScaleEntry.Value, page.Items[2].Shown!()));
        Assert.Contains("TextScale = 1.25", File.ReadAllText(MelonPreferences.FilePath));

        File.Delete(MelonPreferences.FilePath);
        // Setting an equal value is no change, because the entry's setter returns early, so
        // nothing is saved and the deleted file stays absent.
        page.Items[2].Set!(1.25f);
        Assert.False(File.Exists(MelonPreferences.FilePath));

        // A choice item passes its index as a float, which is cast to int, so the style's own
        // number selects that style.
        page.Items[0].Set!((float)HeadingStyle.Drawn);
        Assert.Equal(HeadingStyle.Drawn, CyrillicFontsMod.HeadingStyleEntry.Value);
        Assert.Contains("HeadingStyle = \"Drawn\"", File.ReadAllText(MelonPreferences.FilePath));
    }
}
