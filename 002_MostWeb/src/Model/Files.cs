/*
 * Maps each requested URL to the response headers it returned and formats them as 'name: values'
 * lines for the logger.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Talritra;

namespace Most.Web.Model
{
    public class Files : Dictionary<string, NameValueCollection>
    {
        public string[] ToStrings(string fileName)
        {
            var list = new List<string>();
            // An unknown file name gives an empty array.
            if (this.TryGetValue(fileName, out var collection))
            {
                for (var i = 0; i < collection.Count; i++)
                {
                    var values = collection.GetValues(i);
                    // Several values for one header are joined with ', '. A header with no values
                    // gives 'key: ' because the null interpolates as empty.
                    var value = values != null && values.Length > 0 ? string.Join(", ", values.Select(v => v)) : null;
                    var key = collection.GetKey(i);
                    list.Add($"{key}: {value}");
                }
            }

            return list.ToArray();
        }

        public void Log()
        {
            foreach (var pair in this)
            {
                var key = pair.Key;
                Logger.Log(key);
                Logger.Log(this.ToStrings(key));
            }
        }
    }
}
