/*
 * Holds one instance each of the closing and language-change window handlers.
 */
namespace Talritra.Application.Handler
{
    public class Handlers
    {
        public ApplicationClosing ApplicationClosing { get; } = new ApplicationClosing();
        public LanguageChanged LanguageChanged { get; } = new LanguageChanged();
    }
}
