/*
 * Reads and writes the AI part of a map as IGraphSerializer nodes. Each player agent becomes a
 * player node carrying its team, and each of its squads becomes a squad node under it holding
 * name, state, combat radius, mission, optional float properties, an optional operation area
 * center and the ids of its units. LoadMap clears the AiManager and rebuilds agents, squads and
 * enlistments from the nodes, while SaveMap walks the manager's agents and squads to write the
 * same shape back.
 */
using System.Globalization;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Utils;

namespace GalsaNia.BW.Game.Core.AI
{
	public class AiLoader: IMapLoader
	{
        #region private members
        private AiManager _ai;

        /// <summary>
        /// Names shared by LoadMap and SaveMap; renaming one stops maps saved under the old name
        /// from loading that value.
        /// </summary>
        private string PLAYER_NODE = "player";
        private string PLAYER_TEAM_ATTRIBUTE = "team";

        private string SQUAD_NODE = "squad";
        private string SQUAD_NAME_ATTRIBUTE = "name";
        private string SQUAD_STATE_ATTRIBUTE = "state";
        private string SQUAD_OPERATION_AREA_NODE = "operation_area";
        private string SQUAD_MISSION_ATTRIBUTE = "mission";
        private string SQUAD_COMBAT_RADIUS_ATTRIBUTE = "combat_radius";

        private string UNIT_NODE = "unit";
        private string PROPERTIES_NODE = "properties";
        private string UNIT_ID_ATTRIBUTE = "id";

        #endregion // private members

        #region constructor /////////////////////////////////////////////////////

        public AiLoader( AiManager ai )
		{
            _ai = ai;
        }
        #endregion // constructor

        #region IMapLoader implementation ///////////////////////////////////////

        public void LoadMap( IGraphSerializer rootNode ) {
            // Clearing first makes a load replace any agents and squads already held rather than
            // add to them; a missing team attribute yields team 0.
            _ai.Clear();

            foreach( var playerNode in rootNode.GetChildNodes(PLAYER_NODE) ) {
                int team = playerNode.GetAttribute<int>(PLAYER_TEAM_ATTRIBUTE, 0);

                PlayerAgent player = _ai.CreatePlayerAgent( team );

                foreach( var squadNode in playerNode.GetChildNodes(SQUAD_NODE) ) {
                    LoadSquad( player, squadNode );
                }
            }
        }

        public void SaveMap( IGraphSerializer rootNode ) {
            foreach( var player in _ai.PlayerAgents ) {
                var playerNode = rootNode.CreateChildNode(PLAYER_NODE);
                playerNode.SetAttribute( PLAYER_TEAM_ATTRIBUTE, player.Perspective.Team );

                foreach( var squad in player.Squads ) {
                    var squadNode = playerNode.CreateChildNode( SQUAD_NODE );
                    SaveSquad( squad, squadNode );
                }
            }
        }
        #endregion // IMapLoader implementation

        #region private helper methods //////////////////////////////////////////

        private void LoadSquad( PlayerAgent player, IGraphSerializer squadNode ) {
            var squadName = squadNode.GetAttribute( SQUAD_NAME_ATTRIBUTE, "" );

            Squad squad = player.CreateSquad( squadName );

            var propertiesNode = squadNode.GetChildNode( PROPERTIES_NODE );
            // Without a properties node the squad keeps the properties CreateSquad gave it; with
            // one, those are replaced. Text that float.Parse cannot read throws and stops the
            // load.
            if( propertiesNode != null ) {
                squad.Properties.Clear();

                // Any child element counts: its element name is the key, and its text is parsed
                // with the invariant culture, matching float.ToString in SaveSquad.
                foreach( var property in propertiesNode.GetChildNodes("*") ) {
                    squad.Properties.Add( property.Name, float.Parse(property.Text, CultureInfo.InvariantCulture) );
                }
            }
            
            foreach( var unitNode in squadNode.GetChildNodes(UNIT_NODE) ) {
                // A unit node without an id attribute enlists unit id 0.
                int unitId = unitNode.GetAttribute<int>(UNIT_ID_ATTRIBUTE, 0);
                _ai.EnlistUnit( player, squad, unitId );
            }

            // State falls back to Passive, but combat radius and mission are only assigned when
            // their attributes are present, otherwise keeping the values CreateSquad gave the
            // squad.
            squad.State = squadNode.GetAttribute<Squad.SquadState>(SQUAD_STATE_ATTRIBUTE, Squad.SquadState.Passive);
            
            if (squadNode.HasAttribute(SQUAD_COMBAT_RADIUS_ATTRIBUTE))
                squad.CombatRadius = squadNode.GetAttribute<int>(SQUAD_COMBAT_RADIUS_ATTRIBUTE, 0);

            if (squadNode.HasAttribute(SQUAD_MISSION_ATTRIBUTE))
                squad.Mission = squadNode.GetAttribute<Squad.SquadMission>(SQUAD_MISSION_ATTRIBUTE, Squad.SquadMission.DefendSquadPosition);

            var operationAreaNode = squadNode.GetChildNode( SQUAD_OPERATION_AREA_NODE );
            if( operationAreaNode != null ) {
                // Missing x or y attributes read as 0.
                int x = operationAreaNode.GetAttribute<int>("x", 0);
                int y = operationAreaNode.GetAttribute<int>("y", 0);

                squad.OperationAreaCenter = new Hex(x, y);
            }
        }
        
        /// <summary>
        /// LoadSquad finds child nodes by name, so the order they are written in here does not
        /// matter when reading back.
        /// </summary>
        private void SaveSquad( Squad squad, IGraphSerializer squadNode ) {
            squadNode.SetAttribute( SQUAD_NAME_ATTRIBUTE, squad.Name );
            squadNode.SetAttribute( SQUAD_STATE_ATTRIBUTE, squad.State );

            // Always written, so a saved squad gets both values assigned when it is loaded back.
            squadNode.SetAttribute(SQUAD_COMBAT_RADIUS_ATTRIBUTE, squad.CombatRadius);
            squadNode.SetAttribute(SQUAD_MISSION_ATTRIBUTE, squad.Mission);
            
            // No properties node is written when the set is empty. Each key becomes an element
            // name with its value as invariant-culture text, so key k with value 0.5 gives element
            // k holding 0.5.
            if( squad.Properties.Count > 0 ) {
                var propertiesNode = squadNode.CreateChildNode( PROPERTIES_NODE );
                foreach( var property in squad.Properties ) {
                    var propertyNode = propertiesNode.CreateChildNode( property.Key );
                    propertyNode.Text = property.Value.ToString(CultureInfo.InvariantCulture);
                }
            }

            // A center equal to default(Hex) is omitted, so on load the squad keeps whatever
            // center CreateSquad gave it.
            if( squad.OperationAreaCenter != default(Hex) ) {
                var operationAreaNode = squadNode.CreateChildNode(SQUAD_OPERATION_AREA_NODE);
                var hex = squad.OperationAreaCenter;
                operationAreaNode.SetAttribute("x", hex.X);
                operationAreaNode.SetAttribute("y", hex.Y);
            }

            foreach( var member in squad.Members ) {
                var unitNode = squadNode.CreateChildNode( UNIT_NODE );
                unitNode.SetAttribute( UNIT_ID_ATTRIBUTE, member.Unit.Id );
            }
        }
        #endregion // private helper methods
    }
}
