using System;

namespace Talritra.Common
{
    public static class Computer
    {
        public static class Memory
        {
            /// <summary>
            /// Physical memory the process can see, in kilobytes.
            /// </summary>
            public static long Total => GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / 1024;
        }
    }
}
