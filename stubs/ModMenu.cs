// Stand-in for the Mod Menu mod's API: pages of items that keep their label, getter, setter and
// formatter, so that the host can show a page and change an item. Nothing is drawn.
namespace SpellBrigade.ModMenu
{
    public static class Menu
    {
        public static readonly List<Page> Pages = new();

        public static Page AddPage(string id, string title)
        {
            var page = new Page(id, title);
            Pages.Add(page);
            return page;
        }
    }

    /// <summary>One line of a page: a note has neither value nor setter.</summary>
    public sealed record Item(string Label, Func<string>? Shown, Action<float>? Set);

    public sealed class Page(string id, string title)
    {
        public string Id { get; } = id;
        public string Title { get; } = title;
        public List<Item> Items { get; } = new();

        public Page Choice(string label, string[] options, Func<int> get, Action<int> set, int defaultIndex)
        {
            Items.Add(new Item(label, () => options[get()], v => set((int)v)));
            return this;
        }

        public Page Number(string label, float min, float max, float step, Func<float> get, Action<float> set,
            Func<float, string> format, float defaultValue)
        {
            Items.Add(new Item(label, () => format(get()), v => set(Math.Clamp(v, min, max))));
            return this;
        }

        public Page Note(string text)
        {
            Items.Add(new Item(text, null, null));
            return this;
        }
    }
}
