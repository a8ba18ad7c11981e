/*
 * Exposes a read-only title and an untyped result from a view model.
 */
namespace Talritra.Application.Interfaces
{
    public interface IViewModelBase
    {
        object Result { get; }
        string Title { get; }
    }
}
