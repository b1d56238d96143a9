using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using MelonLoader.Utils;

namespace CyrillicFonts;

/// <summary>
/// The fonts are embedded in the dll (<c>ttf/*.ttf</c>) and copied next to it in
/// <c>UserData\CyrillicFonts</c> — TextMeshPro can only take a <b>file path</b>, so they need to be on disk.
/// Names:
///  * <c>TitilliumWeb-&lt;Weight&gt;[Italic].ttf</c> — the game's body font<br/>
///  * <c>IrishGrover-&lt;Style&gt;.ttf</c> — the font from the game's logo.
/// The weight/italic are read from the font file itself, so all this naming is only there to pick the
/// <b>role</b>: headings use Irish Grover, everything else Titillium Web.
///
/// Add a font → add its file inside the dll and nothing else changes.
/// </summary>
internal static class FontFiles
{
    /// <summary>
    /// Fonts are extracted here on every start; files in this folder that no resource names are
    /// deleted in Extract, so nothing else should be kept in it.
    /// </summary>
    public static string Folder => Path.Combine(MelonEnvironment.UserDataDirectory, "CyrillicFonts");

    public enum Role
    {
        Heading,
        Text
    }

    public sealed class Face
    {
        public string Path;
        public Role Role;
        public int Weight;
        public bool Italic;
        public string Style;
    }

    public static readonly List<Face> Faces = new();

    /// <summary>
    /// Returns how many faces were registered, not how many files were written. Faces is never
    /// cleared, so calling this twice would list every face twice.
    /// </summary>
    public static int Extract()
    {
        Directory.CreateDirectory(Folder);

        var asm = typeof(FontFiles).Assembly;
        var names = asm.GetManifestResourceNames();

        // clean up files we extracted before but no longer ship, so the HeadingStyle entry doesn't offer
        // dead options
        foreach (var old in Directory.GetFiles(Folder))
            if (Array.IndexOf(names, Path.GetFileName(old)) < 0)
                try { File.Delete(old); } catch { }

        // The resource name is used as-is for the file name, so it has to be a valid file name and
        // match what the cleanup loop compares against.
        foreach (var name in names)
        {
            if (!name.EndsWith(".ttf", StringComparison.OrdinalIgnoreCase) &&
                !name.EndsWith(".otf", StringComparison.OrdinalIgnoreCase))
                continue;

            using var stream = asm.GetManifestResourceStream(name)!;
            using var ms = new MemoryStream();
            stream.CopyTo(ms);
            var bytes = ms.ToArray();

            var path = Path.Combine(Folder, name);
            // A file is rewritten only when it is missing or its length differs; a same-length
            // change on disk is kept.
            if (!File.Exists(path) || new FileInfo(path).Length != bytes.Length)
                File.WriteAllBytes(path, bytes);

            // the role comes from the resource name in the dll
            Role? role = name.Contains("irishgrover", StringComparison.OrdinalIgnoreCase) ? Role.Heading
                       : name.Contains("titillium", StringComparison.OrdinalIgnoreCase) ? Role.Text : null;
            if (role == null)
            {
                CyrillicFontsMod.Log.Warning(name + ": unknown font, skipped");
                continue;
            }

            var (weight, italic) = ReadStyle(bytes);
            var style = Path.GetFileNameWithoutExtension(name);
            // The text after the last '-' becomes the style: "IrishGrover-Classic.ttf" gives
            // "Classic". With no '-', LastIndexOf gives -1 and the whole name is kept.
            style = style[(style.LastIndexOf('-') + 1)..];

            Faces.Add(new Face { Path = path, Role = role.Value, Weight = weight, Italic = italic, Style = style });
            CyrillicFontsMod.Log.Msg($"font {name}: {role}, weight {weight}{(italic ? ", italic" : "")}");
        }
        return Faces.Count;
    }

    /// <summary>Weight and italicness from the font file's OS/2 table.</summary>
    private static (int weight, bool italic) ReadStyle(byte[] font)
    {
        try
        {
            // Table count sits at offset 4 of the font header; table records start at 12 and are
            // 16 bytes each (tag, checksum, offset, length).
            int tables = ReadU16(font, 4);
            for (int i = 0; i < tables; i++)
            {
                int rec = 12 + i * 16;
                if (font[rec] == 'O' && font[rec + 1] == 'S' && font[rec + 2] == '/' && font[rec + 3] == '2')
                {
                    int os2 = (int)ReadU32(font, rec + 8);
                    // usWeightClass is at offset 4 of OS/2, fsSelection at 62; bit 0 of
                    // fsSelection marks italic.
                    return (ReadU16(font, os2 + 4), (ReadU16(font, os2 + 62) & 0x01) != 0);
                }
            }
        }
        catch { }
        // Any truncated or odd file lands here through the catch and is treated as regular 400,
        // upright.
        return (400, false);
    }

    private static int ReadU16(byte[] b, int at) => (b[at] << 8) | b[at + 1];
    private static uint ReadU32(byte[] b, int at) => (uint)((b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3]);

    /// <summary>The font of the given role closest in weight (italic only as a tie-break).</summary>
    public static Face? Pick(Role role, int weight, bool italic)
    {
        Face? best = null;
        int bestScore = int.MaxValue;
        foreach (var f in Faces)
        {
            if (f.Role != role) continue;
            // A 50-point penalty for the wrong slant means weight wins: bold (700) upright asked
            // for picks bold italic (score 50) over semibold upright (score 100).
            int score = Math.Abs(f.Weight - weight) + (f.Italic == italic ? 0 : 50);
            // For headings the style comes from the mod's settings: a heading font whose style isn't the
            // chosen one is only used when nothing else is there.
            if (role == Role.Heading &&
                !string.Equals(f.Style, CyrillicFontsMod.HeadingStyleEntry.Value.ToString(), StringComparison.OrdinalIgnoreCase))
                score += 1000;
            // Strict less-than keeps the earliest face on ties, so the order of resources decides.
            if (score < bestScore) { best = f; bestScore = score; }
        }
        return best;
    }
}
