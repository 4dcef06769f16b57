/*
 * A trigger action that logs and then asks the map to focus one fixed hex field. Its loader stores
 * that field as x and y attributes on a node whose type is FocusField. RegisterWithGame must run
 * before Execute, since it supplies the map.
 */
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using GalsaNia.BW.Game.Core.Triggers;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Units.Filter;
using GalsaNia.BW.Game.Core.Utils;
using Action = GalsaNia.BW.Game.Core.Triggers.Action;

namespace GalsaNia.BW.Game.Core.Actions
{
    public class FocusField : Action
    {
        /// <summary>
        /// Set by RegisterWithGame; Execute uses it to focus Field.
        /// </summary>
        Map _map;

        public Hex Field
        {
            get;
            set;
        }
        public override void RegisterWithGame( GameInstance game )
        {
            base.RegisterWithGame( game );
            _map = game.Map;
        }


        #region IAction

        public override void Execute( IEventContext e )
        {
            Logger.Log( "Focus Field", LogLevel.Log );

            _map.FocusField( Field );
        }

        #endregion

        public override string ToString()
        {
            return string.Format( "Focus Hexfield {0}", Field );
        }
    }

    public class FocusFieldActionLoader : ILoader< Action >
    {

        #region ILoader<Action> Members

        public Action Load( IGraphSerializer serializer )
        {
            // Missing x or y attributes read as 0; any other type value returns null.
            if ( serializer.GetAttribute( "type", "" ) == "FocusField" )
            {
                return new FocusField()
                {
                    Field = new Hex(serializer.GetAttribute<int>("x", 0), serializer.GetAttribute<int>("y", 0))
                };
            }
            return null;
        }

        public bool Save( Action item, IGraphSerializer serializer )
        {
            // Returns false and writes nothing for actions that are not FocusField.
            if ( item is FocusField )
            {
                var focusFieldAction = item as FocusField;
                serializer.SetAttribute( "type", "FocusField" );
                serializer.SetAttribute("x", focusFieldAction.Field.X);
                serializer.SetAttribute("y", focusFieldAction.Field.Y);

                return true;
            }

            return false;
        }

        public Action CreateNew()
        {
            return new FocusField();
        }
        public string Name
        {
            get { return "Focus Field"; }
        }

        #endregion
    }
}
