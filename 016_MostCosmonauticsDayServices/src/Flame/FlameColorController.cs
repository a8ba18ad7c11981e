/*
 * Steps through a fixed palette of flame colours and turns the current colour into a centre/edge
 * gradient pair. A lock keeps the index and colour changing together, and GetGradientColors reads
 * them under the same lock.
 */
using System;
using SkiaSharp;
using Most.CosmonauticsDay.Services.Core.Interfaces;

namespace Most.CosmonauticsDay.Services.Flame
{
    public class FlameColorController : IFlameController
    {
        private readonly SKColor[] _colors;
        private int _currentIndex;
        private bool _isDisposed;

        public int ColorIndex => _currentIndex;
        public SKColor CurrentColor { get; private set; }

        private readonly object _lock = new object();

        public FlameColorController(SKColor[] colors)
        {
            _colors = colors ?? throw new ArgumentNullException(nameof(colors));
            // An empty palette is rejected because CurrentColor comes from index 0, and the modulo
            // in CycleColor would divide by zero.
            if (_colors.Length == 0)
                throw new ArgumentException("Цвета не могут быть пустыми", nameof(colors));

            _currentIndex = 0;
            CurrentColor = _colors[0];
        }

        public void CycleColor()
        {
            if (_isDisposed) return;
            
            lock (_lock)
            {
                // The index wraps around: with three colours, index 2 steps back to 0.
                _currentIndex = (_currentIndex + 1) % _colors.Length;
                CurrentColor = _colors[_currentIndex];
            }
        }

        public (SKColor Center, SKColor Edge) GetGradientColors(float intensity = 1f)
        {
            if (_isDisposed) return (SKColors.Transparent, SKColors.Transparent);
            
            lock (_lock)
            {
                var baseColor = CurrentColor;
                // Centre alpha is scaled by intensity, and edge alpha by 30% of that. Alpha 255 at
                // intensity 0.8 gives 204 and 61.
                return (
                    baseColor.WithAlpha((byte)(baseColor.Alpha * intensity)),
                    baseColor.WithAlpha((byte)(baseColor.Alpha * intensity * 0.3f))
                );
            }
        }

        public void Dispose()
        {
            if (_isDisposed) return;
            _isDisposed = true;
        }
    }
}
