/*
 * Reads a script's text either from an application resource addressed by a URI string or from a
 * caller-supplied byte array, decodes it as UTF-8 and keeps it in a per-instance dictionary keyed
 * by script name. Both read paths check that dictionary first and store into it only after a full
 * successful read. The parameter overloads call the matching read path and then replace each
 * "${$key}" placeholder with the parameter's text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Most.UI.Services.Scripts;

namespace Most.UI.Services.Scripts
{
    /// <summary>
    /// Загрузчик скриптов из ресурсов--
    /// </summary>
    public class ResourceScriptLoader : IScriptLoader
    {
        /// <summary>
        /// Maps script name to decoded text for the lifetime of this loader; both overloads share
        /// it, so a name first read from a resource and the same name later passed with bytes
        /// return the same cached text.
        /// </summary>
        private readonly Dictionary<string, string> _scriptCache;

        public ResourceScriptLoader()
        {
            _scriptCache = new Dictionary<string, string>();
        }

        /// <summary>
        /// Загрузить скрипт--
        /// </summary>
        public async Task<string> LoadScriptAsync(string scriptName, CancellationToken cancellationToken = default)
        {
            if (_scriptCache.TryGetValue(scriptName, out var cached))
            {
                return cached;
            }

            // new Uri(string) accepts only absolute URIs, so scriptName must be a full URI string
            // such as a pack URI; a relative name throws before any lookup.
            var s = System.Windows.Application.GetResourceStream(new Uri(scriptName));
            if (s == null)
            {
                // A missing resource gives the caller null and leaves nothing in the cache, so a
                // later call looks it up again.
                return null;
            }
            using (var stream = s.Stream)
            {
                if (stream == null)
                {
                    throw new FileNotFoundException($"Ресурс не найден: {scriptName}");
                }

                using (var reader = new StreamReader(stream, Encoding.UTF8))
                {
                    var content = await reader.ReadToEndAsync();
                    _scriptCache[scriptName] = content;
                    return content;
                }
            }
        }

        /// <summary>
        /// Загрузить скрипт--
        /// </summary>
        public async Task<string> LoadScriptAsync(byte[] scriptData, string scriptName, CancellationToken cancellationToken = default)
        {
            // The cache is keyed by scriptName alone, so scriptData is decoded only on the first
            // call for that name; later calls with that name return the earlier text whatever
            // bytes they pass.
            if (_scriptCache.TryGetValue(scriptName, out var cached))
            {
                return cached;
            }

            using (var stream = new MemoryStream(scriptData))
            {
                if (stream == null)
                {
                    throw new FileNotFoundException($"Ресурс не найден: {scriptName}");
                }

                using (var reader = new StreamReader(stream, Encoding.UTF8))
                {
                    var content = await reader.ReadToEndAsync();
                    _scriptCache[scriptName] = content;
                    return content;
                }
            }
        }

        /// <summary>
        /// Загрузить скрипт с подстановкой параметров--
        /// </summary>
        public async Task<string> LoadScriptWithParamsAsync(
            string scriptName,
            Dictionary<string, object> parameters,
            CancellationToken cancellationToken = default)
        {
            var script = await LoadScriptAsync(scriptName, cancellationToken);

            // Подставляем параметры вида ${$param:ProductName}--
            foreach (var param in parameters)
            {
                // The interpolated string yields a literal dollar, an opening brace, a dollar, the
                // key and a closing brace: for key "param:ProductName" the pattern is
                // "${$param:ProductName}". A null value is replaced with the empty string.
                // Replacements run in the dictionary's enumeration order on the already updated
                // text, so a value that itself contains another placeholder can be substituted by
                // a later pass.
                var pattern = $"${{${param.Key}}}";
                script = script.Replace(pattern, param.Value?.ToString() ?? string.Empty);
            }

            return script;
        }

        /// <summary>
        /// Загрузить скрипт с подстановкой параметров--
        /// </summary>
        public async Task<string> LoadScriptWithParamsAsync(
            byte[] scriptData,
            string scriptName,
            Dictionary<string, object> parameters,
            CancellationToken cancellationToken = default)
        {
            var script = await LoadScriptAsync(scriptData, scriptName, cancellationToken);

            // Подставляем параметры вида ${$param:ProductName}--
            foreach (var param in parameters)
            {
                var pattern = $"${{${param.Key}}}";
                // Same substitution as the resource overload; the cached text is left unchanged
                // because Replace returns new strings.
                script = script.Replace(pattern, param.Value?.ToString() ?? string.Empty);
            }

            return script;
        }
    }
}
