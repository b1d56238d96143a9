using CyrillicFonts;
using Il2CppTMPro;
using MelonLoader;
using UnityEngine;
using UnityEngine.TextCore;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

/// <summary>
/// The mod keeps its state in statics, so it is started once, as the example starts it: in a fresh
/// game folder, with the Mod Menu melon registered. Each test makes its own game fonts and texts.
/// </summary>
public sealed class Game
{
    public const string StaleFile = "Old-Font.ttf";
    private static int _shaders;

    public MelonMod Mod { get; }

    public Game()
    {
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory("cyrillic-fonts-").FullName);
        Directory.CreateDirectory(FontFiles.Folder);
        File.WriteAllText(Path.Combine(FontFiles.Folder, StaleFile), "");
        new MelonMod().Register(new MelonInfoAttribute(typeof(MelonMod), "Mod Menu", "1.0.0", "Briledex"));
        Mod = MelonBase.Load(typeof(CyrillicFontsMod).Assembly);
        Mod.OnInitializeMelon();
    }

    /// <summary>A scene loads and a frame runs.</summary>
    public void Scan()
    {
        Time.unscaledTime += 1f;
        Mod.OnSceneWasLoaded(1, "Test");
        Mod.OnUpdate();
    }

    /// <summary>A game font with a shader of its own, so its Cyrillic asset is its own too.</summary>
    public static TMP_FontAsset Font(string name, float capLine = 62f, params TMP_FontAsset[] fallbacks)
    {
        var list = new Il2CppSystem.Collections.Generic.List<TMP_FontAsset>();
        list.AddRange(fallbacks);
        return new TMP_FontAsset
        {
            name = name,
            material = new Material { shader = new Shader { name = "shader " + ++_shaders } },
            faceInfo = new FaceInfo { pointSize = 90, capLine = capLine, scale = 1f },
            fallbackFontAssetTable = list
        };
    }

    public static string[] Fallbacks(TMP_FontAsset font) => font.fallbackFontAssetTable!.Select(f => f.name).ToArray();
}

[CollectionDefinition("Game")]
public sealed class GameCollection : ICollectionFixture<Game> { }
