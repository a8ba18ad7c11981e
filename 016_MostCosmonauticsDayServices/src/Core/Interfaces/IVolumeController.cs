/*
 * Takes a base volume and window visibility, reports an effective volume, and raises an event when
 * it changes.
 */
using System;

namespace Most.CosmonauticsDay.Services.Core.Interfaces
{
    public interface IVolumeController
    {
        double GetEffectiveVolume();
        void SetWindowVisibility(bool isVisible);
        void SetBaseVolume(double baseVolume);
        event Action<double> EffectiveVolumeChanged;
    }
}
