/*
 * Event data carrying the name of one cutscene.
 */
using System;

namespace GalsaNia.BW.Game.Core.Maps {
  public class CutsceneEventArgs : EventArgs {
    public CutsceneEventArgs(string name) {
      CutsceneName = name;
    }

    public string CutsceneName;
  }
}
