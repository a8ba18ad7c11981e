/*
 * Routes install requests to one shared Installer, so every caller reuses the same worker and its
 * state.
 */
using Most.Engine.Model;

namespace Most.Background.Modifications
{
    public static class Storage
    {
        private static Installer installer = new Installer();

        public static void Install(Client client, ModificationsStateModel status, Model downloadProgress)
        {
            installer.Run(client, status, downloadProgress);
        }
    }
}
