/*
 * Holds the running application's identity, configuration and shared models, and routes shutdown
 * through the WPF Application. Initialize must run first: it marks the instance available and
 * creates the executable description, the configuration, the main window, the message box, the
 * upgrade and the handler models. Uninitialize raises Exit, and RunAndClose records a process
 * description before it shuts down.
 */
using System;
using System.Diagnostics;
using System.Windows;
using Talritra.Application.Handler;
using Talritra.Application.Model;

using MessageBox = Talritra.Application.Model.MessageBox;

namespace Talritra.Application
{
  public class CurrentApplication
  {
    public bool Available { get; set; }

    public Guid Id { get; set; }
    public AssemblyInfo AssemblyInfo { get; set; }
    public Configuration Configuration { get; set; }

    #region bug for #WpfBug01
    public event ExitEventHandler Exit;
    #endregion
    public ProcessStartInfo RunOnClose { get; set; }

    public void Initialize(Guid id, AssemblyInfo assemblyInfo, string dataPath)
    {
      Available = true;
      Id = id;
      AssemblyInfo = assemblyInfo;
      Executable = Talritra.Factory.Executable.Generate(assemblyInfo.Assembly);
      Configuration = new Configuration(dataPath);
      MainWindow = new MainWindow();
      MessageBox = new MessageBox();
      Upgrade = new Upgrade();
      Handlers = new Handlers();
    }
    public void Uninitialize()
    {
      #region bug for #WpfBug01
      // Exit is raised with null event args and then cleared, so a second Uninitialize call raises
      // nothing.
      Exit?.Invoke(System.Windows.Application.Current, null);
      Exit = null;
      #endregion
    }

    public Talritra.Model.Executable Executable { get; private set; }
    public MainWindow MainWindow { get; set; }
    public MessageBox MessageBox { get; set; }
    public Upgrade Upgrade { get; set; }
    public Handlers Handlers { get; set; }

    /// <summary>
    /// Change the shutdown behavior to run a new process on close.
    /// </summary>
    public void RunAndClose(ProcessStartInfo runOnClose)
    {
      // A null argument keeps any RunOnClose set earlier instead of clearing it.
      if (runOnClose != null)
      {
        RunOnClose = runOnClose;
      }

      Shutdown();
    }
    public void Shutdown()
    {
      System.Windows.Application.Current?.Shutdown();
    }
  }
}
