/*
 * A straight run from Start to End whose bulb list is created once and filled in place, never
 * replaced.
 */
using System.Collections.Generic;
using SkiaSharp;

namespace Most.CosmonauticsDay.Services.Animation{
    public class AnimationSegment
    {
        public SKPoint Start { get; set; }
        public SKPoint End { get; set; }
        public List<AnimatedBulb> Bulbs { get; } = new List<AnimatedBulb>();
        public bool IsVertical { get; set; }
    }
}
