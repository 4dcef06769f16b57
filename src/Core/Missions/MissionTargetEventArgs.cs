/*
 * Event data naming a mission target, flagging whether its state changed and whether the target
 * itself changed.
 */
using System;

namespace GalsaNia.BW.Game.Core.Missions {
  public class MissionTargetEventArgs : EventArgs {
    /// <summary>
    /// stateChanged comes before changed, the reverse of the field order.
    /// </summary>
    public MissionTargetEventArgs(MissionTarget target, bool stateChanged, bool changed) {
      MissionTarget = target;
      MissionTargetChanged = changed;
      MissionTargetStateChanged = stateChanged;
    }

    public MissionTarget MissionTarget;

    public bool MissionTargetStateChanged;
    public bool MissionTargetChanged;
  }
}
