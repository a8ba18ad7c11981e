/*
 * Flags for a modification's update state; New and Updated can be combined.
 */
using System;

namespace Most.Configuration.Model.UpdatedModifications
{
  [Flags]
  public enum UpdatedModificationState
  {
    None = 0,
    New = 0x01,
    Updated = 0x02,
  }
}
