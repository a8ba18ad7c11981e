/*
 * Builds an executable model by loading the file at the given assembly's location.
 */
using System.Reflection;

namespace Talritra.Factory
{
    public static class Executable
    {
        public static Model.Executable Generate(Assembly assembly) => Storage.Executable.Load(assembly.Location);
    }
}
