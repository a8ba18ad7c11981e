using System.Reflection;

namespace Talritra
{
    /// <summary>
    /// A file in the given folder named after the application's executable with another
    /// extension, e.g. "&lt;data&gt;/Most.config" for Most.exe and ".config".
    /// </summary>
    public class AssemblyFileNameWithOtherExtension
    {
        public AssemblyFileNameWithOtherExtension(string path, string extension)
        {
            string fileName = System.IO.Path.GetFileName((Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location);
            Path = System.IO.Path.Combine(path, System.IO.Path.ChangeExtension(fileName, extension));
        }

        public string Path { get; }
    }
}
