using Most.Common.Enums.States;
using System;

namespace Most.Common.Services.StatesService
{
	/// <summary>
	/// Shares the client play status between views; StatusChanged is raised only on a change.
	/// </summary>
	public class StatesService : IStatesService
	{
		private ClientPlayStatus _playStatus = ClientPlayStatus.Unknown;

		public ClientPlayStatus PlayStatus
		{
			get => _playStatus;
			set
			{
				if (_playStatus == value)
				{
					return;
				}
				_playStatus = value;
				StatusChanged?.Invoke(this, value);
			}
		}

		public event EventHandler<ClientPlayStatus> StatusChanged;
	}
}
