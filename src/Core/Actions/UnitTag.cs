/*
 * Trigger action that adds a tag to, or removes a tag from, the unit stored under "unit" in the
 * event context. Its loader maps the "action" and "tag" attributes to Action and TagName and
 * writes them back on save.
 */
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using GalsaNia.BW.Game.Core.Triggers;
using GalsaNia.BW.Game.Core.Units;

namespace GalsaNia.BW.Game.Core.Actions
{
    public class UnitTag : Triggers.Action
    {
        public string TagName { get; set; }

        public UnitTag()
        {

        }

        public override void Execute(IEventContext context)
        {
            // The unit is read from the context on every run, so one action works on whichever
            // unit the event carries.
            var u = context.GetValue<Unit>("unit");
            // An enum value other than Add or Remove does nothing.
            switch(Action)
            {
                case UnitTagAction.Add:
                    u.Tags.Add(TagName);
                break;

                case UnitTagAction.Remove:
                    u.Tags.Remove(TagName);
                break;

            }
        }

        public override string ToString()
        {
            // Example: Add with tag "Blubb" gives "Add Tag Blubb at unit".
            return string.Format("{0} Tag {1} at unit", Action, TagName);
        }

        public UnitTagAction Action { get; set; }

        public enum UnitTagAction
        {
            Add,
            Remove
        }
    }

    public class UnitTagActionLoader : ILoader<Triggers.Action>
    {
        //<Action type="UnitTag" action="Add" tag="Blubb" />
        #region ILoader<Action> Members

        public Triggers.Action Load(IGraphSerializer serializer)
        {
            if (serializer.GetAttribute("type", "") == "UnitTag")
            {
                // A missing "action" attribute defaults to Add, and a missing "tag" attribute
                // leaves TagName null.
                return new UnitTag()
                       {
                           Action = serializer.GetAttribute("action", UnitTag.UnitTagAction.Add),
                           TagName = serializer.GetAttribute<string>("tag", null),
                       };
            }
            return null;
        }
        #endregion

        #region ILoader<Action> Members

        public bool Save(Triggers.Action item, IGraphSerializer serializer)
        {
            var tag = item as UnitTag;
            if( tag != null )
            {
                serializer.SetAttribute("type", "UnitTag");
                serializer.SetAttribute("action", tag.Action);
                serializer.SetAttribute("tag", tag.TagName);
                return true;
            }
            return false;
        }

        #endregion

        #region ILoader<Action> Members


        public Triggers.Action CreateNew()
        {
            return new UnitTag();
        }

        public string Name
        {
            get { return "UnitTag"; }
        }

        #endregion
    }
}
