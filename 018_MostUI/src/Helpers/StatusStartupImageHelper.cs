/*
 * Picks one of five numbered welcome images at random on first access and keeps that path for the
 * rest of the process. It builds the path by filling the index into a resource format string and
 * logs the result.
 */
using System;
using Most.UI.Properties;

namespace Most.UI.Helpers
{
    public static class StatusStartupImageHelper
    {
        private static String path;

        public static String ImagePath
        {
            get
            {
                if(String.IsNullOrEmpty(path))
                {
                    Random random    = new Random();
                    // Random.Next's upper bound is exclusive, so the index is 1 to 5. It is chosen
                    // only while path is null or empty, so later reads return the same image.
                    int    indexImg  = random.Next(1, 6);
                    path             = String.Format(Resources.Korabli_WelcomeUri, indexImg);
                    Talritra.Logger.Log($"[Welcome]: {path}");
                }
                return path;
            }
        }
    }
}
