// The host: plays the loader, the game and Mod Menu for the mod. Run it in the folder that stands
// for the game folder (UserData/ is made there). Arguments: the game's font names. Input: lines
// "<item number> <value>" that set an item of the Mod Menu page.
using System.Globalization;
using System.Reflection;
using Il2CppTMPro;
using MelonLoader;
using SpellBrigade.ModMenu;
using UnityEngine;
using UnityEngine.TextCore;

var names = args.Length > 0 ? args
    : ["TitilliumWeb-Regular SDF", "TitilliumWeb-BoldItalic SDF", "TitilliumWeb-Bold", "IrishGrover SDF", "LiberationSans SDF"];
var shader = new Shader { name = "TextMeshPro/Mobile/Distance Field" };
var fonts = names.Select(name => new TMP_FontAsset
{
    name = name,
    material = new Material { shader = shader },
    faceInfo = new FaceInfo { pointSize = 90, capLine = 62, scale = 1f },
    fallbackFontAssetTable = []
}).ToArray();
// the first font has a fallback of its own, the second no list at all
fonts[0].fallbackFontAssetTable!.Add(new TMP_FontAsset { name = "NotoSans SDF", faceInfo = new FaceInfo { scale = 1f } });
if (fonts.Length > 1) fonts[1].fallbackFontAssetTable = null;
var texts = fonts.Select(font => new TMP_Text { name = font.name + " text", font = font }).ToArray();

new MelonMod().Register(new MelonInfoAttribute(typeof(MelonMod), "Mod Menu", "1.0.0", "Briledex"));
var mod = MelonBase.Load(Assembly.Load("CyrillicFonts"));
mod.OnInitializeMelon();
mod.OnSceneWasLoaded(1, "Main Menu");
Frames();
Print();

while (Console.ReadLine() is { } line)
{
    var items = Menu.Pages.SelectMany(page => page.Items).ToList();
    var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (parts.Length != 2 || !int.TryParse(parts[0], out var n) || n < 0 || n >= items.Count || items[n].Set is not { } set
        || !float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
    {
        Console.WriteLine($"cannot read \"{line}\", skipped");
        continue;
    }
    set(value);
    Frames();
    Print();
}

// three frames, a second apart
void Frames()
{
    for (int i = 0; i < 3; i++)
    {
        Time.unscaledTime += 1f;
        mod.OnUpdate();
    }
}

void Print()
{
    foreach (var font in fonts)
        Console.WriteLine($"{font.name}: fallbacks " + (font.fallbackFontAssetTable == null ? "none" : "[" + string.Join(", ",
            font.fallbackFontAssetTable.Select(f => $"{f.name} ×{f.faceInfo.scale.ToString("0.00", CultureInfo.InvariantCulture)}")) + "]"));
    foreach (var text in texts)
        Console.WriteLine($"{text.name}: rebuilt {text.Rebuilds} time(s)");
    int number = 0;
    foreach (var page in Menu.Pages)
    {
        Console.WriteLine($"Mod Menu page \"{page.Title}\":");
        foreach (var item in page.Items)
            Console.WriteLine($"  {number++} {item.Label}" + (item.Shown != null ? ": " + item.Shown() : ""));
    }
}
