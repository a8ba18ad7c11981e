/*
 * Builds a physics service, a pile service and a snowplow service and routes events between them.
 * Flakes that land are passed to the pile service, pile count changes are re-raised, an automatic
 * call request from the piles starts the plow, and plow start and finish become
 * SnowplowStateChanged true or false. Callers run Initialize, then Start, then Update each frame
 * with elapsed time and canvas size. Update caches that size for the event handlers, AddSnowflakes
 * and RequestSnowplow. GetAnimationState builds a fresh snapshot for rendering.
 */
using System;
using System.Linq;
using Most.NewYearAnimation.Config;
using Most.NewYearAnimation.Services.Core;
using Most.NewYearAnimation.Services.Core.DTO;
using Most.NewYearAnimation.Services.Core.Interfaces;
using Most.NewYearAnimation.Services.Physics;
using Most.NewYearAnimation.Services.Snowplow;
using Most.NewYearAnimation.Services.SnowPiles;
using SkiaSharp;
using SnowPhysicsService = Most.NewYearAnimation.Services.Physics.SnowPhysicsService;

namespace Most.NewYearAnimation.Services.Engine;

/// <summary>
///     雪花动画引擎实现 - 核心引擎组装
///     规则1: 引擎只做组装，不写任何动画逻辑
/// </summary>
public class SnowAnimationEngine : ISnowAnimationEngine, IDisposable
{
    private readonly ISnowPhysicsService _physicsService;
    private readonly ISnowPileService _pileService;
    private readonly ISnowplowService _snowplowService;
    private readonly ISoundService _soundService;
    /// <summary>
    /// Set by Initialize and disposed by this engine, so the caller hands over ownership of the
    /// bitmap.
    /// </summary>
    private SKBitmap? _machineBitmap;
    /// <summary>
    /// Gates Update: while false every frame returns at once and no state advances.
    /// </summary>
    private bool _isRunning;
    private DateTime _lastUpdateTime;
    private bool _isDisposed;
    private SnowAnimationConfig _config;

    /// <summary>
    /// The one sound service goes to the snowplow service and is also disposed by this engine in
    /// Dispose.
    /// </summary>
    public SnowAnimationEngine(ISoundService soundService = null!)
    {
        _physicsService = new SnowPhysicsService();
        _pileService = new SnowPileService();
        // The snowplow service gets the same pile service instance the engine uses, so both share
        // one set of piles.
        _snowplowService = new SnowplowService(soundService, _pileService);
        _soundService = soundService;

        // 订阅事件
        _physicsService.SnowflakeAccumulated += OnSnowflakeAccumulated;
        _pileService.TotalSnowCountChanged += OnTotalSnowCountChanged;
        _pileService.AutoCallSnowplowRequested += OnAutoCallSnowplowRequested;
        // Plow start and finish are re-raised as SnowplowStateChanged(true) and
        // SnowplowStateChanged(false).
        _snowplowService.SnowplowStarted += OnSnowplowStarted;
        _snowplowService.SnowplowFinished += OnSnowplowFinished;
    }

    /// <summary>
    /// Reads false if the snowplow service reference is null, because null compared with true is
    /// false.
    /// </summary>
    public bool IsSnowplowRunning => _snowplowService?.IsRunning == true;

    public event Action<int>? TotalSnowCountChanged;
    public event Action<bool>? SnowplowStateChanged;

    public void SetSnowplowVolumeProvider(Func<double> provider)
    {
        // The volume provider reaches only the concrete SnowplowService; the instance built in the
        // constructor is one, so here it applies.
        if (_snowplowService is Snowplow.SnowplowService service)
        {
            service.SetVolumeProvider(provider);
        }
    }

    /// <summary>
    /// Raised by SetSnowIntensity with the clamped value.
    /// </summary>
    public event Action<float>? SnowIntensityChanged;

    // 窗口尺寸
    private double _canvasWidth = 800;
    /// <summary>
    /// An 800 by 600 size is used until the first Update supplies the real canvas size.
    /// </summary>
    private double _canvasHeight = 600;
    private bool _isSnowEnabled = true;
    private float _snowIntensity = 1.0f;

    #region 事件处理

    /// <summary>
    /// Uses the canvas size cached by the most recent Update, not the size at the moment the flake
    /// landed.
    /// </summary>
    private void OnSnowflakeAccumulated(SnowflakeData snowflake)
    {
        // 当雪花落地后，交给积雪服务
        _pileService.AccumulateSnowflake(snowflake, _canvasWidth, _canvasHeight);
    }

    #endregion

    /// <summary>
    /// Performs no disposed check and no running check; it needs to come before Start so each
    /// service has its config.
    /// </summary>
    public void Initialize(SnowAnimationConfig config, SKBitmap machineBitmap)
    {
        _config = config;
        _machineBitmap = machineBitmap;

        // 初始化各个服务
        _physicsService.Initialize(config);
        _pileService.Initialize(config);
        _snowplowService.Initialize(config, machineBitmap);
    }

    public void Start()
    {
        // Repeat calls while running and any call after Dispose are ignored.
        if (_isDisposed || _isRunning) return;

        _isRunning = true;
        _lastUpdateTime = DateTime.Now;

        if (_isSnowEnabled)
        {
            // Snowfall begins only if snow is enabled; otherwise the engine runs with no new
            // flakes.
            _physicsService.StartGradualSnow();
        }

        // 确保音频已加载
        if (_snowplowService is Snowplow.SnowplowService service)
        {
            service.EnsureSoundIsLoaded();
        }
    }

    public void Stop()
    {
        if (_isDisposed) return;

        // Unlike Pause, Stop also stops the snow, clears every pile and resets the plow.
        _isRunning = false;
        _physicsService.StopSnow();
        _pileService.ClearAll();
        _snowplowService.Reset();
    }

    public void Pause()
    {
        // Only the running flag changes, so flakes, piles and the plow keep their state for
        // Resume.
        _isRunning = false;
    }

    public void Resume()
    {
        // While snow is disabled, Resume leaves the engine paused; it does not check for disposal.
        if (!_isSnowEnabled) return;

        _isRunning = true;
        _lastUpdateTime = DateTime.Now;
    }

    public void Update(double deltaTime, double canvasWidth, double canvasHeight)
    {
        if (!_isRunning) return;

        // These values feed OnSnowflakeAccumulated, AddSnowflakes and RequestSnowplow between
        // frames.
        _canvasWidth = canvasWidth;
        _canvasHeight = canvasHeight;

        // 更新物理（传入宽高）
        _physicsService.Update(deltaTime, canvasWidth, canvasHeight, _isSnowEnabled);

        // 更新铲雪机
        if (_snowplowService.IsRunning)
        {
            // The plow and its cleanup steps run only while the plow is active.
            _snowplowService.Update(deltaTime, canvasWidth, canvasHeight);

            // 清理飘落雪花
            var snowflakes = _physicsService.GetSnowflakes().ToList();
            // ToList copies the flakes into a new list, and that same snapshot goes to both the
            // cleaning and collection calls.
            _snowplowService.CleanSnowflakesWithSnowBall(snowflakes);

            // 收集积雪
            _snowplowService.CollectSnowInBucket(snowflakes, canvasWidth, canvasHeight);
        }
    }

    public void SetSnowEnabled(bool enabled)
    {
        _isSnowEnabled = enabled;
        // Works whether or not the engine is running; turning snow off also clears the accumulated
        // piles.
        if (enabled)
        {
            _physicsService.StartGradualSnow();
        }
        else
        {
            _physicsService.StopSnow();
            _pileService.ClearAll();
        }
    }

    public void SetSnowIntensity(float intensity)
    {
        // Clamps to the range 0 to 1: 1.5 becomes 1, -0.2 becomes 0 and 0.4 stays 0.4.
        _snowIntensity = Math.Max(0, Math.Min(1, intensity));
        SnowIntensityChanged?.Invoke(_snowIntensity);
    }

    public void AddSnowflakes(int count)
    {
        // Ignored while snow is off; placement uses the cached canvas size.
        if (_isSnowEnabled)
        {
            _physicsService.AddSnowflakes(count, _canvasWidth, _canvasHeight);
        }
    }

    public void RequestSnowplow()
    {
        // A request while the plow is already running is dropped.
        if (!_snowplowService.IsRunning)
        {
            _snowplowService.StartSnowplow(_canvasWidth, _canvasHeight);
        }
    }

    public AnimationState GetAnimationState()
    {
        // After disposal the services are never queried: lists are empty, Snowplow and SnowBall
        // are null, counts are 0, flags are false and intensity is 0.
        if (_isDisposed)
        {
            return new AnimationState
            {
                Snowflakes = Array.Empty<SnowflakeData>(),
                SnowPiles = Array.Empty<SnowPileData>(),
                SmokeParticles = Array.Empty<SnowplowSmokeParticleData>()
            };
        }

        // TotalSnowflakes comes from a second GetSnowflakes call, separate from the list stored in
        // Snowflakes.
        return new AnimationState
        {
            Snowflakes = _physicsService.GetSnowflakes(),
            SnowPiles = _pileService.GetPiles(_canvasHeight),
            Snowplow = _snowplowService.GetSnowplowData(),
            SnowBall = _snowplowService.GetSnowBallData(),
            SmokeParticles = _snowplowService.GetSmokeParticles(),
            TotalSnowflakes = _physicsService.GetSnowflakes().Count,
            TotalSnowInPiles = _pileService.TotalSnowCount,
            IsSnowEnabled = _isSnowEnabled,
            IsSnowplowRunning = _snowplowService.IsRunning,
            SnowIntensity = _snowIntensity
        };
    }

    #region 事件处理

    private void OnTotalSnowCountChanged(int count)
    {
        TotalSnowCountChanged?.Invoke(count);
    }

    private void OnAutoCallSnowplowRequested(double threshold)
    {
        // The threshold value is not used; the plow is requested only if it is idle.
        if (!_snowplowService.IsRunning)
        {
            RequestSnowplow();
        }
    }

    private void OnSnowplowStarted()
    {
        SnowplowStateChanged?.Invoke(true);
    }

    private void OnSnowplowFinished()
    {
        SnowplowStateChanged?.Invoke(false);
    }

    #endregion

    public void Dispose()
    {
        if (_isDisposed) return;

        _isDisposed = true;

        // Disposes every service, the shared sound service and the bitmap passed to Initialize.
        _physicsService?.Dispose();
        _pileService?.Dispose();
        _snowplowService?.Dispose();
        _soundService?.Dispose();
        _machineBitmap?.Dispose();
    }
}
