/*
 * Tracks a unit's experience, the rank it earns and the upgrade picks each rank-up grants.
 * GrantExperience raises experience, fires change events, climbs ranks against _neededExp and
 * notifies the unit manager. SetExperienceValue sets the count directly and fires no events.
 * Upgrade orders registered in Init spend open upgrades, either on a heal or on an UpgradeScheme
 * entry whose prerequisite is active. Experience, open upgrades, rank and scheme state persist in
 * an "experience" child node.
 */
using System;
using GalsaNia.BW.Game.Core.Actions;
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Units.Modules;
using GalsaNia.BW.Game.Core.Units.Modules.Interfaces;
using System.Collections.Generic;

namespace GalsaNia.BW.Game.Core.Units.Modules
{
    public class ExperienceModule : Module, IUnitSkillProvider, IGamestateListener
    {
        public int Experience { get; private set; }
        public int OpenUpgradesCounter { get; private set; }
        public int Rank { get; private set; }

        /// <summary>
        /// Cumulative experience needed for ranks 0, 1 and 2, indexed by rank; rank 2 is the
        /// highest the loops reach.
        /// </summary>
        int[] _neededExp = new int[] { 0, 5, 10 };

        /// <summary>
        /// At rank 0 this reads index 1, so 5; at rank 1 it is 10; at rank 2 there is no further
        /// entry and it returns 0.
        /// </summary>
        public int NeededExperience
        {
            get
            {
                if (_neededExp.Length > (this.Rank + 1))
                    return _neededExp[this.Rank + 1];
                else
                    return 0;
            }
        }

        /// <summary>
        /// Progress measured from the current rank's threshold: 7 experience at rank 1 gives 7 - 5
        /// = 2.
        /// </summary>
        public int ExpSinceLastLevelUp
        {
            get
            {
                if (_neededExp.Length > this.Rank)
                    return this.Experience - _neededExp[this.Rank];
                else
                    return 0;
            }
        }

        public UpgradeScheme UpgradeScheme { get; private set; }

        public ExperienceModule(UpgradeScheme upgrades)
        {
            this.UpgradeScheme = upgrades;
            this.Experience = 0;
            this.Rank = 0;
        }

        public override void Init(IModuleContainer moduleContainer)
        {
            base.Init(moduleContainer);
            // Upgrade orders sent to the container are routed to ExecuteUpgradeOrder.
            this.Container.RegisterCallback<UpgradeOrder>(this.ExecuteUpgradeOrder);
        }

        /// <summary>
        /// Modifies the experience in the container by amount.
        /// </summary>
        /// <param name="amount">Value the container experience is to be modified by. Can be negative or positive.</param>
        public void GrantExperience(int amount)
        {
            if( Container != null )
                GrantExperienceUnchecked(amount);
        }

        /// <summary>
        /// Modifies the experience in the container by amount.
        /// </summary>
        /// <param name="amount">Value the container experience is to be modified by. Can be negative or positive.
        /// For performance reasons the null check is skipped.</param>
        private void GrantExperienceUnchecked(int amount)
        {
            this.Experience += amount;
            this.FireExperienceChanged();

            // check for rank up
            while (this.Experience >= this.NeededExperience && this.Rank < 2)
            {
                this.Rank++;
                if (this.Rank == 2)
                    GameApplication.Instance.HelpManager.UnlockTutorialEntry(46);

                this.OpenUpgradesCounter++;

                // Runs once per rank gained, before the UpgradeChanged and LevelUp events.
                this.Container.Unit.Manager.UnitLevelUp(this.Container.Unit);

                this.FireUpgradesChanged();
                
                this.FireLevelUp();
            }
        }

        /// <summary>
        /// Sets the unit´s XP to the given value.
        /// </summary>
        /// <param name="value"></param>
        public void SetExperienceValue(int value)
        {
            // Raising climbs ranks and adds open upgrades like a grant, but fires no events and
            // does not notify the unit manager.
            if (value >= this.Experience)
            {
                this.Experience = value;
                while (this.Rank < 2)
                {
                    if (this.Experience >= this.NeededExperience)
                    {
                        this.Rank++;
                        this.OpenUpgradesCounter++;
                    }
                    else
                        break;
                }
            }
            else if (this.OpenUpgradesCounter == this.Rank)
            {
                // Lowering is allowed only while no upgrade has been spent, since each rank
                // dropped also removes an open upgrade; otherwise InvalidOperationException is
                // thrown.
                this.Experience = value;               

                // Drops ranks while experience is below the current rank's own threshold: setting
                // 7 at rank 2 drops to rank 1, since 7 < 10 but 7 >= 5.
                while (this.Rank > -1)
                {
                    if (this.Experience < _neededExp[this.Rank])
                    {
                        this.Rank--;
                        this.OpenUpgradesCounter--;
                    }
                    else
                        break;
                }
            }
            else
                throw (new InvalidOperationException());
        }

        private void FireLevelUp()
        {
            if (this.LevelUp != null)
                this.LevelUp(this, System.EventArgs.Empty);
        }

        public event EventHandler<EventArgs> LevelUp;

        private void FireExperienceChanged()
        {
            if (this.ExperienceChanged != null)
                this.ExperienceChanged(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// With no HealthModule in the container nothing is healed, yet ActivateUpgrade still
        /// spends the upgrade.
        /// </summary>
        private void LevelUpHeal()
        {
            // Try to heal the container containing this Module.
            HealthModule module = this.Container.FindFirst<HealthModule>();
            if (module != null)
                module.ApplyHeal(40);
        }

        private bool ExecuteUpgradeOrder(UpgradeOrder order)
        {
            return ActivateUpgrade(order.UpgradeKey);
        }

        /// <summary>
        /// Returns false without spending anything when no upgrade is open, the key is unknown, or
        /// its prerequisite is inactive; "heal" bypasses the scheme.
        /// </summary>
        private bool ActivateUpgrade(string key)
        {
            if (this.OpenUpgradesCounter <= 0)
                return false;

            if (key == "heal")
                LevelUpHeal();
            else
            {
                UnitUpgrade upgrade = this.UpgradeScheme.Get(key);
                if (upgrade == null)
                    return false;
                string prerequisite = upgrade.Prerequisite;
                if (string.IsNullOrEmpty(prerequisite) == false)
                {
                    UnitUpgrade tempUpgrade = this.UpgradeScheme.Get(prerequisite);
                    if (!tempUpgrade.Active)
                        return false;
                }

                // Marking it active lets upgrades that name it as prerequisite be chosen later.
                upgrade.Active = true;
                if (upgrade.Actions != null)
                    upgrade.Actions.ExecuteAll(new UnitActionContext(this.Container.Unit));
            }

            // Reached only on success, so each accepted order consumes exactly one open upgrade.
            this.OpenUpgradesCounter--;
            this.FireUpgradesChanged();
            return true;
        }

        protected void FireUpgradesChanged()
        {
            if (this.UpgradeChanged != null)
                this.UpgradeChanged(this, System.EventArgs.Empty);
        }

        public event EventHandler<EventArgs> UpgradeChanged;

        public event EventHandler<EventArgs> ExperienceChanged;

        public void CollectSkills(List<IUnitSkill> result)
        {
            this.UpgradeScheme.CollectSkills(result);
        }

        public void LoadGameState(IGraphSerializer unitNode)
        {                       
            // Without the node the current values stay; missing attributes default to 0.
            IGraphSerializer experienceNode = unitNode.GetChildNode("experience");
            if (experienceNode != null)
            {
                this.Experience = experienceNode.GetAttribute("xp", 0);
                this.OpenUpgradesCounter = experienceNode.GetAttribute("openUpgrades", 0);
                this.Rank = experienceNode.GetAttribute("rank", 0);

                this.UpgradeScheme.Deserialize(experienceNode);
            }
        }

        public void SaveGameState(IGraphSerializer unitNode)
        {
            IGraphSerializer experienceNode = unitNode.CreateChildNode("experience");
            // The node is always created but filled only once the unit has experience, so an empty
            // node loads back with experience, open upgrades and rank all 0.
            if (Experience > 0)
            {
                experienceNode.SetAttribute("xp", this.Experience);
                experienceNode.SetAttribute("openUpgrades", this.OpenUpgradesCounter);
                experienceNode.SetAttribute("rank", this.Rank);

                this.UpgradeScheme.Serialize(experienceNode);
            }
        }
    }


}
