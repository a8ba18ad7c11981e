/*
 * Holds a snapshot of garland status, which GarlandCoordinator.GetState fills in.
 */
using SkiaSharp;

namespace Most.NewYearAnimation.Services
{
    public class GarlandState
    {
        public bool IsRunning { get; set; }
        public bool IsVisible { get; set; }
        public int CurrentMode { get; set; }
    }
}
