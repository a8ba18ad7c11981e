namespace Talritra.Application
{
  /// <summary>
  /// Turns byte counts into megabytes, the unit sizes are shown in; callers format the number
  /// (for example ToString("0")).
  /// </summary>
  public static class VolumeConverter
  {
    const double KiloByte = 1024;

    public static double FromBytes(long bytes)
      => bytes / KiloByte / KiloByte;

    public static double FromKiloBytes(long kiloBytes)
      => kiloBytes / KiloByte;
  }
}
