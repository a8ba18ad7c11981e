/*
 * Exposes the background application model as a UI model type, adding no members.
 */
namespace Most.UI.Model
{
    public class ApplicationStatusModel : global::Most.Background.Application.Model
    {
    }
}
