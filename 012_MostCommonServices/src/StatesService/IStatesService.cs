/*
 * Contract exposing a settable ClientPlayStatus and an event that carries a status value.
 */
using Most.Common.Enums.States;
using System;

namespace Most.Common.Services.StatesService
{
	public interface IStatesService
	{
		ClientPlayStatus PlayStatus { get; set; }
		event EventHandler<ClientPlayStatus> StatusChanged;
	}
}
