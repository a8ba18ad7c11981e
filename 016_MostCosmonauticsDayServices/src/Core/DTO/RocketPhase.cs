/*
 * Launch stages; Idle is the default value, so fresh RocketData reads Idle.
 */
using System.Windows;

namespace Most.CosmonauticsDay.Services.Core.DTO
{
    public enum RocketPhase
    {
        Idle,
        PreSmoke,
        Vibration,
        Ascent
    }
}
