/*
 * Collection of Group items, adding nothing to the library image item collection.
 */
namespace Most.Modification.Model
{
    using Talritra.Control.Model;

    public class Groups : ImageItems<Group>
    {
    }
}
