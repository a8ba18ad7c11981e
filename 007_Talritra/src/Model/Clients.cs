/*
 * Indexes clients by their Path, keeping the first client for each path and ignoring later
 * duplicates. Lookups by a null, empty or unknown path return null.
 */
using System;
using System.Collections.Generic;

namespace Talritra.Model
{
    public class Clients
    {
        private Dictionary<string, Client> clients = new Dictionary<string, Client>();
        public Clients(IEnumerable<Client> values)
        {
            #region Debug
            try
            {
                #endregion Debug
                // A failure partway, such as a null client or a null path, is logged and keeps the
                // clients added so far; the constructor does not throw.
                foreach (var value in values)
                {
                    if (!clients.ContainsKey(value.Path))
                        clients.Add(value.Path, value);
                }
                #region Debug
            }
            catch (Exception exception)
            {
                Logger.Log(exception);
            }
            #endregion Debug
        }

        #region Methods
        public Client this[string path]
        {
            get
            {
                if (string.IsNullOrEmpty(path))
                    return null;

                return clients.TryGetValue(path, out Client client) ? client : null;
            }
        }
        #endregion Methods

        #region Properties
        public IEnumerable<string> Keys => clients.Keys;
        public IEnumerable<Client> Values => clients.Values;
        public Client FirstOrDefault
        {
            get
            {
                // Returns the first value in the dictionary's enumeration order. With no clients,
                // MoveNext returns false and Current stays default, so the result is null.
                var enumerator = Values.GetEnumerator();

                enumerator.MoveNext();

                return enumerator.Current;
            }
        }
        #endregion Properties
    }
}
