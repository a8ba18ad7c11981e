/*
 * Forwards load, download, update and share requests to one static worker each, so repeated calls
 * reuse the same instance. Model reads Data from the same loader that Load runs.
 */
namespace Most.Background.Configurations
{
  public static class Storage
  {
    public static Most.Configuration.Model.Configurations Model
    {
      get
      {
        return loader.Data;
      }
    }
    public static void Load(Model status)
    {
      loader.Run(status);
    }
    public static void Download(Model status, Background.Model downloadProgress)
    {
      downloader.Run(status, downloadProgress);
    }
    public static void Update(Configuration.Model.Configurations configurations, Model status, Background.Model downloadProgress)
    {
      updater.Run(configurations, status, downloadProgress);
    }
    public static void Share(Model status, Background.Model downloadProgress)
    {
      shared.Run(status, downloadProgress);
    }

    private static Loader loader = new Loader();
    private static Downloader downloader = new Downloader();
    private static Updater updater = new Updater();
    private static Shared shared = new Shared();
  }
}
