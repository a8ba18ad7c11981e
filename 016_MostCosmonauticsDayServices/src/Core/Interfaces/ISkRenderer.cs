/*
 * Draws one RocketRenderData frame onto a canvas, using the rocket bitmap and separate horizontal
 * and vertical DPI scales.
 */
using SkiaSharp;
using Most.CosmonauticsDay.Services.Core.DTO;

namespace Most.CosmonauticsDay.Services.Core.Interfaces
{
    public interface ISkRenderer : System.IDisposable
    {
        void SetRocketBitmap(SKBitmap bitmap);
        void Render(SKCanvas canvas, double dpiScaleX, double dpiScaleY, RocketRenderData data);
    }
}
