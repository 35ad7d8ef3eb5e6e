/*
 * Holds one named data source entry with a display name, a key and a Use flag; UniqueName and
 * UniqueKey simply return Name and Key.
 */
namespace JalviRia
{
    public class DataSourceListNamed
    {
        public bool Use;
        public string Name;
        public string Key;
        public string UniqueName { get { return Name; } }
        public string UniqueKey { get { return Key; } }
        public DataSourceListNamed(string Name, string Key)
        {
            this.Use = true;
            this.Name = Name;
            this.Key = Key;
        }
        public DataSourceListNamed(string Name, string Key, bool Use)
        {
            this.Use = Use;
            this.Name = Name;
            this.Key = Key;
        }
        /// <summary>
        /// The Empty argument is never read: every call yields the fixed placeholder name, an empty
        /// Key and Use false.
        /// </summary>
        public DataSourceListNamed(bool Empty)
        {
            Name = "- Keine -";
            Use = false;
            Key = "";
        }
    }
}
