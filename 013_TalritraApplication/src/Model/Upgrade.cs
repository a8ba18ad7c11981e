/*
 * Describes an available upgrade whose four properties each raise their own event, and only when
 * the value changes. Apply copies another instance in the order version, URL, size, path, so
 * handlers for the later events already see the earlier fields updated. IsRequired compares the
 * running executable's version with this one.
 */
using System;

namespace Talritra.Application.Model
{
  public class Upgrade
  {
    CurrentApplication _currentApp => ServiceLocator.GetService<CurrentApplication>();

    string version;
    public string Version 
    {
      get => version;
      set
      {
        if (version != value)
        {
          version = value;
          VersionChanged?.Invoke(this, value);
        }
      }
    }
    public event EventHandler<string> VersionChanged;

    long size;
    public long Size
    {
      get => size;
      set
      {
        if (size != value)
        {
          size = value;
          SizeChanged?.Invoke(this, value);
        }
      }
    }
    public event EventHandler<long> SizeChanged;

    string url;
    public string Url 
    {
      get => url;
      set
      {
        if (url != value)
        {
          url = value;
          UrlChanged?.Invoke(this, value);
        }
      }
    }
    public event EventHandler<string> UrlChanged;

    string path;
    public string Path 
    {
      get => path;
      set
      {
        if (path != value)
        {
          path = value;
          PathChanged?.Invoke(this, value);
        }
      }
    }
    public event EventHandler<string> PathChanged;

    public void Apply(Upgrade value)
    {
      Version = value.Version;
      Url = value.Url;
      Size = value.Size;
      Path = value.Path;
    }

    public bool IsRequired
    {
      get 
      {
        // A null or empty Version means no upgrade; otherwise one is required when Compare ranks
        // the running executable's version lower, which is a negative result.
        return !string.IsNullOrEmpty(Version)
          && Talritra.Version.Compare(_currentApp.Executable.Version, Version) < 0;
      }
    }
  }
}
