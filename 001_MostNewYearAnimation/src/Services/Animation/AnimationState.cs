namespace Most.NewYearAnimation.Services.Animation
{
    /// <summary>
    /// Состояние анимации гирлянды, возвращаемое IAnimationService.GetState
    /// </summary>
    public class AnimationState
    {
        public bool IsRunning { get; set; }
        public bool IsVisible { get; set; }
        public int CurrentMode { get; set; }
    }
}
