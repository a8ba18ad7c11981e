/*
 * Exposes the current flame colour, steps to the next one, and derives a centre/edge pair scaled
 * by intensity.
 */
using SkiaSharp;
using System;

namespace Most.CosmonauticsDay.Services.Core.Interfaces
{
    public interface IFlameController : IDisposable
    {
        int ColorIndex { get; }
        SKColor CurrentColor { get; }
        void CycleColor();
        (SKColor Center, SKColor Edge) GetGradientColors(float intensity);
    }
}
