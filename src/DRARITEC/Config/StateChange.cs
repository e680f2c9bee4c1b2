/*
 * Describes one state transition of an item, with Sound defaulting to Interaction.
 */
using System;
using DRARITEC.Audio;

namespace DRARITEC.Config
{
  public class StateChange
  {
    public String From;
    public String To;
    public StateChangeKeepStatus KeepStatus;
    public Sound Sound;
    public StateChangeSide ChangeSide;

    public StateChange()
    {
      this.Sound = Sound.Interaction;
    }
  }
}
