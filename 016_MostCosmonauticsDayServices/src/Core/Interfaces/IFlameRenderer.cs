/*
 * Draws one FlameData onto a Skia canvas using the shared animation settings.
 */
using SkiaSharp;
using Most.CosmonauticsDay.Services.Core.DTO;
using Most.CosmonauticsDay.Config;

namespace Most.CosmonauticsDay.Services.Core.Interfaces
{
    public interface IFlameRenderer : System.IDisposable
    {
        void Render(SKCanvas canvas, FlameData flame, AnimationConfig config);
    }
}
