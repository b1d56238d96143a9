// Stand-in for the MelonLoader mod loader's API: only the members the mod calls, plus Load and
// Register, through which the example plays the loader. Preferences are TOML, read and written
// with Tomlet in UserData/MelonPreferences.cfg.
using System.Reflection;
using MelonLoader.Preferences;
using MelonLoader.Utils;
using Tomlet;
using Tomlet.Models;

namespace MelonLoader
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class MelonInfoAttribute(Type type, string name, string version, string author) : Attribute
    {
        public Type SystemType { get; } = type;
        public string Name { get; } = name;
        public string Version { get; } = version;
        public string Author { get; } = author;
    }

    public abstract class MelonBase
    {
        private static readonly List<MelonBase> Registered = new();

        public MelonInfoAttribute Info { get; private set; } = null!;
        public MelonLogger.Instance LoggerInstance { get; private set; } = null!;

        public static MelonBase? FindMelon(string name, string author) =>
            Registered.Find(m => m.Info.Name == name && m.Info.Author == author);

        public void Register(MelonInfoAttribute info)
        {
            Info = info;
            LoggerInstance = new MelonLogger.Instance(info.Name);
            Registered.Add(this);
        }

        /// <summary>Finds the mod of an assembly through its MelonInfo, creates and registers it.</summary>
        public static MelonMod Load(Assembly assembly)
        {
            var info = assembly.GetCustomAttribute<MelonInfoAttribute>()
                       ?? throw new InvalidOperationException(assembly.GetName().Name + " has no MelonInfo");
            var mod = (MelonMod)Activator.CreateInstance(info.SystemType)!;
            mod.Register(info);
            return mod;
        }
    }

    public class MelonMod : MelonBase
    {
        public virtual void OnInitializeMelon() { }
        public virtual void OnSceneWasLoaded(int buildIndex, string sceneName) { }
        public virtual void OnUpdate() { }
    }

    public static class MelonLogger
    {
        public sealed class Instance(string name)
        {
            /// <summary>
            /// These print only the melon's name and the text to the console, while MelonLoader's
            /// logger also adds a timestamp and writes to its log file.
            /// </summary>
            public void Msg(string text) => Console.WriteLine($"[{name}] {text}");
            public void Warning(string text) => Console.WriteLine($"[{name}] [Warning] {text}");
            public void Error(object error) => Console.WriteLine($"[{name}] [Error] {error}");
        }
    }

    public static class MelonPreferences
    {
        public static string FilePath => Path.Combine(MelonEnvironment.UserDataDirectory, "MelonPreferences.cfg");

        /// <summary>
        /// This stub always makes a new category, while MelonLoader hands back the category already
        /// created under the same identifier.
        /// </summary>
        public static MelonPreferences_Category CreateCategory(string identifier, string displayName) =>
            new(identifier, displayName);

        internal static TomlDocument Read() =>
            File.Exists(FilePath) ? TomlParser.ParseFile(FilePath) : TomlDocument.CreateEmpty();
    }

    public sealed class MelonPreferences_Category(string identifier, string displayName)
    {
        public string Identifier { get; } = identifier;
        public string DisplayName { get; } = displayName;
        private readonly List<(string id, Func<TomlValue> value)> _entries = new();
        /// <summary>The category's table in the file when it was created, read once for all its entries.</summary>
        private readonly TomlTable? _saved = MelonPreferences.Read() is var doc && doc.ContainsKey(identifier)
            ? doc.GetSubTable(identifier) : null;

        /// <summary>The entry starts with the value the file holds, if it holds one, kept valid.</summary>
        public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T default_value, string? display_name = null,
            string? description = null, ValueRange<T>? validator = null) where T : IComparable
        {
            var entry = new MelonPreferences_Entry<T>(this, default_value, validator != null ? validator.EnsureValid : null);
            if (_saved != null && _saved.ContainsKey(identifier))
                try { entry.Value = TomletMain.To<T>(_saved.GetValue(identifier)); }
                catch (Exception ex) { Console.WriteLine($"[MelonLoader] {Identifier}.{identifier}: {ex.Message}"); }
            _entries.Add((identifier, () => TomletMain.ValueFrom(entry.Value!)));
            return entry;
        }

        /// <summary>Writes this category as a table of the preferences file; other tables stay.</summary>
        public void SaveToFile(bool printmsg = true)
        {
            var doc = MelonPreferences.Read();
            var table = new TomlTable { ForceNoInline = true };
            foreach (var (id, value) in _entries) table.PutValue(id, value());
            doc.Entries[Identifier] = table;
            Directory.CreateDirectory(MelonEnvironment.UserDataDirectory);
            File.WriteAllText(MelonPreferences.FilePath, doc.SerializedValue);
            if (printmsg) Console.WriteLine($"[MelonLoader] saved {DisplayName}");
        }
    }

    public sealed class MelonPreferences_Entry<T>(MelonPreferences_Category category, T defaultValue, Func<T, T>? validate)
    {
        private T _value = defaultValue;

        public MelonPreferences_Category Category { get; } = category;
        public T DefaultValue { get; } = defaultValue;
        public MelonEvent<T, T> OnEntryValueChanged { get; } = new();

        /// <summary>Kept valid by the validator; a change raises OnEntryValueChanged.</summary>
        public T Value
        {
            get => _value;
            set
            {
                if (validate != null) value = validate(value);
                if (Equals(_value, value)) return;
                var old = _value;
                _value = value;
                OnEntryValueChanged.Invoke(old, value);
            }
        }
    }

    public sealed class MelonEvent<T1, T2>
    {
        private readonly List<Action<T1, T2>> _subscribers = new();
        public void Subscribe(Action<T1, T2> action) => _subscribers.Add(action);
        public void Invoke(T1 a, T2 b) { foreach (var s in _subscribers.ToArray()) s(a, b); }
    }
}

namespace MelonLoader.Preferences
{
    public sealed class ValueRange<T>(T min, T max) where T : IComparable
    {
        public T EnsureValid(T value) => value.CompareTo(min) < 0 ? min : value.CompareTo(max) > 0 ? max : value;
    }
}

namespace MelonLoader.Utils
{
    public static class MelonEnvironment
    {
        /// <summary>UserData in the game folder, which is the current directory.</summary>
        public static string UserDataDirectory => Path.Combine(Directory.GetCurrentDirectory(), "UserData");
    }
}
