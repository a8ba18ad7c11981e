// Stand-in for the game client's executable: it only carries the version attributes set in
// GameClient.csproj (ProductName, FileDescription, FileVersion, ProductVersion "a, b, c, build").
namespace GameClient
{
    internal static class Marker
    {
    }
}
