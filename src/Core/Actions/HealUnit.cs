/*
 * Defines a trigger action that heals the unit stored under "unit" in the event context by a
 * fraction of its maximum hit points, and can then remove the map object. A loader maps the action
 * to and from serializer attributes whose "type" is "HealUnit".
 */
using System;
using GalsaNia.BW.Game.Core.Triggers;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Units.Modules;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using Action = GalsaNia.BW.Game.Core.Triggers.Action;

namespace GalsaNia.BW.Game.Core.Actions
{
    public class HealUnit : Action
    {
        /// <summary>
        /// A fraction of maximum hit points, not an absolute amount; Execute multiplies it by
        /// MaxHitpoints and rounds up.
        /// </summary>
        public float Amount { get; set; }

        public TagCollection IncludeTags { get; set; }
        public TagCollection ExcludeTags { get; set; }

        public bool RemoveOnExecute { get; set; }

        public HealUnit() : base() { }

        public override void Execute(IEventContext context)
        {
            Unit u = context.GetValue<Unit>("unit");
            // Units that fail the include/exclude tag filter are left untouched.
            if (!u.Tags.AreMatching(this.IncludeTags, this.ExcludeTags))
                return;

            HealthModule module = u.Modules.FindFirst<HealthModule>();
            if (module != null)
            {
                // Example: Amount 0.25 with MaxHitpoints 10 gives Math.Ceiling(2.5) = 3 points.
                // Removal runs only when ApplyHeal returns a positive value and RemoveOnExecute is
                // set, so a heal that returns zero leaves the object in place.
                if(module.ApplyHeal((int)Math.Ceiling(this.Amount * module.MaxHitpoints)) > 0 && this.RemoveOnExecute)
                {
                    RemoveMapObject action = new RemoveMapObject();
                    action.Execute(context);
                }
            }
        }

        public override string ToString()
        {
            return String.Format("Heal Unit by + {0}", this.Amount);
        }
    }

    public class HealUnitActionLoader : ILoader<Action>
    {
        public Action Load(Resources.IGraphSerializer serializer)
        {
            // Any other type yields null and no action is built.
            if (serializer.GetAttribute("type", "") != "HealUnit")
                return null;

            // Missing attributes load as amount 0 and removeonexecute false; tags are read back
            // under the same include_for and exclude_for keys that Save writes.
            return new HealUnit()
            {
                Amount = serializer.GetAttribute<float>("amount", 0f),
                IncludeTags = TagCollection.LoadTags(serializer, "include_for", false),
                ExcludeTags = TagCollection.LoadTags(serializer, "exclude_for", false),
                RemoveOnExecute = serializer.GetAttribute<bool>("removeonexecute",false)
            };
        }

        public bool Save(Action item, Resources.IGraphSerializer serializer)
        {
            var action = item as HealUnit;
            if (action != null)
            {
                serializer.SetAttribute("type", "HealUnit");
                serializer.SetAttribute("amount", action.Amount);
                serializer.SetAttribute("removeonexecute", action.RemoveOnExecute);
                // Tag collections are written only when set, so a null collection leaves no
                // include_for or exclude_for entry.
                if (action.IncludeTags != null)
                    action.IncludeTags.SaveTags(serializer, "include_for", false);
                if (action.ExcludeTags != null)
                    action.ExcludeTags.SaveTags(serializer, "exclude_for", false);
                return true;
            }

            // Items of any other action type are not written and report false.
            return false;
        }

        public Action CreateNew()
        {
            return new HealUnit();
        }

        public string Name
        {
            get { return "HealUnit"; }
        }
    }
}
