/*
 * Paints a list of smoke particles onto a canvas at a single DPI scale.
 */
using SkiaSharp;
using System.Collections.Generic;
using Most.CosmonauticsDay.Services.Core.DTO;

namespace Most.CosmonauticsDay.Services.Core.Interfaces
{
    public interface ISmokeRenderer : System.IDisposable
    {
        void Render(SKCanvas canvas, IReadOnlyList<SmokeParticleData> particles, float dpiScale);
    }
}
