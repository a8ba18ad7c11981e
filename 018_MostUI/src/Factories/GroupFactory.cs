/*
 * Wraps a modification Group in a new GroupViewModel and does nothing else.
 */
using Talritra;
using Talritra.Extensions;

using Most.Modification.Model;

using Most.UI.ViewModel;

namespace Most.UI.Factories
{

    public static class GroupFactory
    {

        public static GroupViewModel ViewModel(Group model) => new GroupViewModel(model);

    }

}
