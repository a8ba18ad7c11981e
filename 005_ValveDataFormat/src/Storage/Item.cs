/*
 * Reads a quoted key/value text format into a tree of Model.Item. Split keeps the trimmed
 * non-empty pieces between double quotes, Parse drops lines without a key, and Load adds each pair
 * to the current parent, using a stack to go one level deeper on an opening brace and back out on
 * a closing one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ValveDataFormat.Storage
{
    public static class Item
    {
        private const string OpeningBrace = "{";
        private const string ClosingBrace = "}";

        public static List<Model.Item> Load(string path)
        {
            List<Model.Item> items = null;

            try
            {
                if (File.Exists(path))
                {
                    items = Load(File.ReadAllLines(path));
                }
            }
            catch
            {
            }

            // A missing file or any exception while reading or parsing yields an empty list.
            return items ?? new List<Model.Item>();
        }

        public static List<Model.Item> Load(string[] lines)
        {
            Stack<Model.Item> stack = new Stack<Model.Item>();
            // A keyless root whose Children become the result.
            Model.Item parent = new Model.Item();

            foreach (KeyValuePair<string, string> pair in Parse(lines))
            {
                switch (pair.Key)
                {
                    case OpeningBrace:
                        stack.Push(parent);
                        // A brace opens the entry added just before it, so "a" followed by { makes
                        // the later pairs children of a.
                        parent = parent.Children.Last();
                        break;

                    case ClosingBrace:
                        parent = stack.Pop();
                        break;

                    default:
                        parent.Children.Add(new Model.Item(pair));
                        break;
                }
            }

            return parent.Children;
        }

        static readonly char[] Separators = new char[] { '"' };
        static readonly char[] Trimers = new char[] { ' ', '\t' };

        private static IEnumerable<KeyValuePair<string, string>> Parse(string[] lines)
        {
            foreach (string uncleanLine in lines)
            {
                KeyValuePair<string, string> pair = Split(uncleanLine);
                // Blank lines split into no pieces and give a null key.
                if (!string.IsNullOrEmpty(pair.Key))
                {
                    yield return pair;
                }
            }
        }

        private static KeyValuePair<string, string> Split(string line)
        {
            int counter = 0;
            string[] parts = new string[2];

            foreach (string part in line.Split(Separators))
            {
                string trim = part.Trim(Trimers);
                if (!string.IsNullOrEmpty(trim))
                {
                    parts[counter++] = trim;
                }
            }

            // A bare brace line gives the brace as key and a null value.
            return new KeyValuePair<string, string>(parts[0], parts[1]);
        }
    }
}
