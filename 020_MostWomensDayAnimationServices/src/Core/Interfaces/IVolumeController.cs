namespace Most.WomensDayAnimation.Services.Core.Interfaces
{
	/// <summary>
	/// 音量控制器接口
	/// </summary>
	public interface IVolumeController
	{
		/// <summary>
		/// 获取当前应有的音量
		/// </summary>
		double GetEffectiveVolume();

		/// <summary>
		/// 设置窗口可视状态
		/// </summary>
		void SetWindowVisibility(bool isVisible);

		/// <summary>
		/// 设置基础音量
		/// </summary>
		void SetBaseVolume(double baseVolume);

		/// <summary>
		/// 当前生效音量
		/// </summary>
		event System.Action<double> EffectiveVolumeChanged;
	}
}
