/*
 * Snapshot of the running flag, visibility and mode that GetState returns.
 */
namespace Most.CosmonauticsDay.Services.Animation
{
    public class AnimationState
    {
        public bool IsRunning { get; set; }
        public bool IsVisible { get; set; }
        public int CurrentMode { get; set; }
    }
}
