using System;
using SkiaSharp;
using Most.VictoryDayAnimation.Config;
using Most.VictoryDayAnimation.Services.Core.DTO;
using Most.VictoryDayAnimation.Services.Core.Interfaces;
using Most.VictoryDayAnimation.Services.Rendering.Flag;

namespace Most.VictoryDayAnimation.Services.Rendering
{
	/// <summary>
	/// SkiaSharp рендерер для боевой техники с флагом и выхлопом.
	/// </summary>
	public class SkRenderer : ISkRenderer, IDisposable
	{
		private bool _isDisposed;
		
		// Изображения
		private SKBitmap _machineBitmap;
		private SKBitmap _flagBitmap;
		private Flag.FlagRenderer _flagRenderer;
		private SKBitmap _leaderBitmap;
		private SKBitmap _followerBitmap;
		
		/// <summary>
		/// Bitmaps passed in here are not disposed by this class. Dispose releases only
		/// _machineBitmap and the flag renderer.
		/// </summary>
		public void SetLeaderBitmap(SKBitmap bitmap) => _leaderBitmap = bitmap;
		public void SetFollowerBitmap(SKBitmap bitmap) => _followerBitmap = bitmap;
		public void SetFlagBitmap(SKBitmap bitmap) => _flagBitmap = bitmap;
		public void SetMachineBitmap(SKBitmap bitmap) => _machineBitmap = bitmap;

		/// <summary>
		/// Инициализирует рендерер с конфигурацией
		/// </summary>
		public void Initialize(AnimationConfig config)
		{
			// Создаем параметры рендерера флага
			var flagRenderOptions = new FlagRenderOptions
			{
				SegmentsCount = 12,
				WaveAmplitude = 4f,
				MaxVerticalBend = 12f,
				MaxRotationDegrees = 15f,
				SegmentOverlap = 2f,
				EnableAntiAlias = true
			};

			// Создаем рендерер флага
			_flagRenderer = new Flag.FlagRenderer(
				new WaveFlagSegmentStrategy(),
				flagRenderOptions);
		}

	/// <summary>
	/// Рендерит кадр с колонной техники и дымом
	/// </summary>
	public void Render(SKCanvas canvas, double dpiScaleX, double dpiScaleY, 
		System.Collections.Generic.IReadOnlyList<VehicleData> vehicles, 
		System.Collections.Generic.IReadOnlyList<SmokeParticleData> smokeParticles)
	{
		if (_isDisposed)
			return;

		// Vehicle and smoke coordinates are in device-independent units. This scale maps them to
		// device pixels for every draw below.
		canvas.Scale((float)dpiScaleX, (float)dpiScaleY);

		if (vehicles == null)
			return;

		// Затем рисуем всю колонну
		foreach (var vehicle in vehicles)
		{
			// Each vehicle is followed by its own flag, so the flag lies on top of it. Smoke is
			// drawn after all vehicles and covers them.
			RenderVehicle(canvas, vehicle);
			if (vehicle.HasFlag && _flagBitmap != null)
			{
				// _flagRenderer is created in Initialize, which must run before any vehicle with a
				// flag is rendered.
				_flagRenderer.Render(canvas, _flagBitmap, vehicle);
			}
		}
		
		// Наконец рисуем частицы дыма (на переднем плане для лучшей видимости)
		if (smokeParticles != null && smokeParticles.Count > 0)
		{
			RenderSmokeParticles(canvas, smokeParticles);
		}
	}

	/// <summary>
	/// Рендерит одну машину (ведущую или ведомую)
	/// </summary>
	private void RenderVehicle(SKCanvas canvas, VehicleData vehicle)
	{
		SKBitmap bitmap = vehicle.IsLeader ? _leaderBitmap : _followerBitmap;
		
		if (bitmap == null)
			return;
		
		// Рендерим изображение машины готовые размеры уже правильные при создании
		var destRect = new SKRect(
			vehicle.X,
			vehicle.Y,
			vehicle.X + vehicle.Width,
			vehicle.Y + vehicle.Height
		);

		canvas.DrawBitmap(bitmap, destRect);

	}

		/// <summary>
		/// Рендерит частицы дыма
		/// </summary>
		private void RenderSmokeParticles(SKCanvas canvas, System.Collections.Generic.IReadOnlyList<SmokeParticleData> smokeParticles)
		{
			if (smokeParticles == null || smokeParticles.Count == 0)
				return;

			foreach (var smoke in smokeParticles)
			{
				RenderSingleSmokeParticle(canvas, smoke);
			}
		}

		/// <summary>
		/// Рендерит одну частицу дыма с эффектом вращения и градиентом
		/// </summary>
		private void RenderSingleSmokeParticle(SKCanvas canvas, SmokeParticleData smoke)
		{
			// Создаем градиент для дыма (из центра к краям прозрачнее)
			SKColor centerColor = SKColors.Black.WithAlpha((byte)(smoke.Life * 180));
			// Alpha scales with Life: at Life 1.0 the centre alpha is 180 and the rim colour alpha
			// is 50.
			SKColor edgeColor = SKColors.Black.WithAlpha((byte)(smoke.Life * 50));
			
			// The gradient radius is 0.8 x Size while the oval's radius is 0.5 x Size, so the oval
			// ends at 62.5% of the gradient. At Life 1.0 its edge alpha is about 180 - 0.625 x 130
			// ≈ 99.
			using (var gradient = SKShader.CreateRadialGradient(
					   new SKPoint(smoke.X, smoke.Y),
					   smoke.Size * 0.8f,
					   new[] { centerColor, edgeColor },
					   new[] { 0.0f, 1.0f },
					   SKShaderTileMode.Clamp))
			using (var paint = new SKPaint
			{
				IsAntialias = true,
				Style = SKPaintStyle.Fill,
				Shader = gradient
			})
			{
				// Рисуем овальные частицы вдоль основного направления движения
				var rect = new SKRect(
					smoke.X - smoke.Size * 0.5f,
					smoke.Y - smoke.Size * 0.5f,
					smoke.X + smoke.Size * 0.5f,
					smoke.Y + smoke.Size * 0.5f
				);
				
				// Сохраняем состояние canvas для вращения
				canvas.Save();
				// Rotation is about the particle centre. Restore undoes it so it does not carry
				// over to the next particle.
				canvas.RotateDegrees(smoke.Rotation, smoke.X, smoke.Y);
				
				canvas.DrawOval(rect, paint);
				
				// Восстанавливаем состояние canvas
				canvas.Restore();
			}
		}
		/// <summary>
		/// Освобождает ресурсы
		/// </summary>
		public void Dispose()
		{
			if (_isDisposed)
				return;

			_isDisposed = true;
			_machineBitmap?.Dispose();
			_flagRenderer?.Dispose();
		}
	}
}
