/*
 * Lets an object report whether it needs authentication.
 */
namespace Most.UI.Helpers
{
    public interface IsAuthenticationable
    {
        bool IsAuthenticateNeeded { get; }
    }
}
