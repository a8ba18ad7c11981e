/*
 * Holds one key/value entry; Children starts empty rather than null and holds the entries nested
 * in the block that follows it.
 */
using System.Collections.Generic;

namespace ValveDataFormat.Model
{
    public class Item
    {
        public string Key;
        public string Value;
        public List<Item> Children = new List<Item>();

        public Item() : this(null, null)
        {
        }

        public Item(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public Item(KeyValuePair<string, string> keyValue) : this(keyValue.Key, keyValue.Value)
        {
        }
    }
}
