/*
 * Holds one static repairer, checker and downloader and forwards each call to that worker's Run.
 * Every call therefore reuses the same worker object, and the status model passed in decides where
 * that worker reports.
 */
namespace Most.Background.Application
{
  public static class Storage
  {
    public static void Repair(Model status, Most.Engine.Model.Clients clients)
    {
      repairer.Run(status, clients);
    }
    public static void Check(Model status)
    {
      checker.Run(status);
    }
    public static void Download(Model status, Background.Model downloadProgress)
    {
      downloader.Run(status, downloadProgress);
    }
    private static Application.Repairer repairer = new Application.Repairer();
    private static Application.Checker checker = new Application.Checker();
    private static Application.Downloader downloader = new Application.Downloader();
  }
}
