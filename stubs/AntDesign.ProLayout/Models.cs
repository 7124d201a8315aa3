/*
 * Stand-in for the AntDesign.ProLayout package's data types, written from the app's calls: a menu
 * entry as data/menu.json holds it, a footer link, and the layout settings bound from the
 * ProSettings configuration section.
 */
namespace AntDesign.ProLayout
{
    public class MenuDataItem
    {
        public string Path { get; set; }
        public string Name { get; set; }
        public string Key { get; set; }
        public string Icon { get; set; }
        public MenuDataItem[] Children { get; set; }
    }

    public class LinkItem
    {
        public string Key { get; set; }
        public string Title { get; set; }
        public string Href { get; set; }
        public bool BlankTarget { get; set; }
    }

    public class ProSettings
    {
        public string Title { get; set; }
    }
}
