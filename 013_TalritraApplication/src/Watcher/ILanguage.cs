/*
 * Contract for a disposable language source that exposes a name and a display name, each with a
 * change event.
 */
using System;

namespace Talritra.Application.Watcher
{
    public interface ILanguage : IDisposable
    {
        string Name { get; }
        string DisplayName { get; }

        event EventHandler<string> NameChanged;
        event EventHandler<string> DisplayNameChanged;
    };
}
