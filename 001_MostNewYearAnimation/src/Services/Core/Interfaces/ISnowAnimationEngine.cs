using System;
using System.Collections.Generic;
using Most.NewYearAnimation.Config;
using Most.NewYearAnimation.Services.Core.DTO;
using SkiaSharp;

namespace Most.NewYearAnimation.Services.Core.Interfaces;

/// <summary>
///     雪花动画引擎接口 - 规则17: 组合所有服务组件
/// </summary>
public partial interface ISnowAnimationEngine 
{
    /// <summary>获取铲雪机是否正在运行</summary>
    bool IsSnowplowRunning { get; }
    
    /// <summary>积雪总量变化事件</summary>
    event Action<int> TotalSnowCountChanged;
    
    /// <summary>铲雪机状态变化事件</summary>
    event Action<bool> SnowplowStateChanged;
    
    /// <summary>
    /// 初始化引擎
    /// </summary>
    void Initialize(SnowAnimationConfig config, SKBitmap machineBitmap);

    /// <summary>
    /// 启动动画
    /// </summary>
    void Start();

    /// <summary>
    /// 停止动画
    /// </summary>
    void Stop();

    /// <summary>
    /// 暂停动画（不重置状态）
    /// </summary>
    void Pause();

    /// <summary>
    /// 恢复动画
    /// </summary>
    void Resume();

    /// <summary>
    /// 更新动画帧
    /// </summary>
    /// <param name="deltaTime">时间差（秒）</param>
    /// <param name="canvasWidth">画布宽度</param>
    /// <param name="canvasHeight">画布高度</param>
    void Update(double deltaTime, double canvasWidth, double canvasHeight);

    /// <summary>
    /// 設置是否启用雪花
    /// </summary>
    void SetSnowEnabled(bool enabled);

    /// <summary>
    /// 设置雪花密度
    /// </summary>
    void SetSnowIntensity(float intensity);

    /// <summary>
    /// 添加雪花
    /// </summary>
    void AddSnowflakes(int count);

    /// <summary>
    /// 请求铲雪机
    /// </summary>
    void RequestSnowplow();

    /// <summary>
    /// 设置铲雪机音量提供器
    /// </summary>
    void SetSnowplowVolumeProvider(Func<double> provider);

    /// <summary>
    /// 获取当前动画状态
    /// </summary>
    AnimationState GetAnimationState();

    /// <summary>
    /// 释放资源
    /// </summary>
    void Dispose();
}

/// <summary>
/// 动画状态数据
/// </summary>
public class AnimationState
{
    /// <summary>
    /// From a disposed engine, the three lists are empty, never null.
    /// </summary>
    public IReadOnlyList<SnowflakeData> Snowflakes { get; set; }
    public IReadOnlyList<SnowPileData> SnowPiles { get; set; }
    /// <summary>
    /// Snowplow and SnowBall are null in the state returned by a disposed engine.
    /// </summary>
    public SnowplowData Snowplow { get; set; }
    public SnowBallData SnowBall { get; set; }
    public IReadOnlyList<SnowplowSmokeParticleData> SmokeParticles { get; set; }
    /// <summary>
    /// Counts falling flakes only. Snow already in piles is reported separately below.
    /// </summary>
    public int TotalSnowflakes { get; set; }
    public int TotalSnowInPiles { get; set; }
    public bool IsSnowEnabled { get; set; }
    public bool IsSnowplowRunning { get; set; }
    /// <summary>
    /// Always within 0..1 when produced by SnowAnimationEngine, which clamps it.
    /// </summary>
    public float SnowIntensity { get; set; }
}
