/*
 * Subclasses MissionTarget without adding or overriding any member.
 */
using GalsaNia.BW.Game.Core.Resources;

namespace GalsaNia.BW.Game.Core.Missions
{
    public class SimpleMissionTarget : MissionTarget
    {
    }
}
