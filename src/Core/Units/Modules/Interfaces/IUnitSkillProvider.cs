using System.Collections.Generic;

namespace GalsaNia.BW.Game.Core.Units.Modules.Interfaces
{
    /// <summary>
    /// A part of a unit that offers skills.
    /// </summary>
    public interface IUnitSkillProvider
    {
        void CollectSkills(List<IUnitSkill> result);
    }
}
