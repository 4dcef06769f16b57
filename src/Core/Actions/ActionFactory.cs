/*
 * Keeps one static collection of action loaders, taken from the game and filled when
 * RegisterWithGame runs. It uses that collection to turn serialized action nodes into trigger
 * actions and back. Each loader shown checks its own type attribute and returns null for any
 * other. Loading can also register the new actions with the stored game instance. RegisterWithGame
 * therefore has to run before any load or save.
 */
using System;
using System.Collections.Generic;
using GalsaNia.BW.Game.Core.Actions;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using GalsaNia.BW.Game.Core.Triggers;
using GalsaNia.BW.Game.Core.Units.Filter;
using Action = GalsaNia.BW.Game.Core.Triggers.Action;

namespace GalsaNia.BW.Game.Core.Actions
{
	public class ActionFactory
	{
		private static LoaderCollection<Action> loaders;
		private static GameInstance _gameInstance;

		/// <summary>
		/// Stores the game and uses its ActionLoaders collection as the shared static one, then
		/// adds one loader per supported action type.
		/// </summary>
		internal static void RegisterWithGame( GameInstance gameInstance )
		{
			_gameInstance = gameInstance;

			loaders = gameInstance.ActionLoaders;
			loaders.AddLoader( new PlaceInventoryUnitActionLoader() );
			loaders.AddLoader( new HealUnitActionLoader() );
			loaders.AddLoader( new UnitResourceActionLoader() );
			loaders.AddLoader( new RemoveMapObjectActionLoader() );
			loaders.AddLoader( new UnitAuraActionLoader() );
			loaders.AddLoader( new UnitTagActionLoader() );
			loaders.AddLoader( new ChangeUnitActionActionLoader() );
			loaders.AddLoader( new UnlockTutorialActionLoader() );
			loaders.AddLoader( new ActivateSquadActionLoader() );
			loaders.AddLoader( new ChangeTeamActionLoader() );
			loaders.AddLoader( new ActivateUnitToolActionLoader() );
			loaders.AddLoader( new ActivateDialogTransitionActionLoader() );
			loaders.AddLoader( new SetSquadOperationAreaActionLoader() );
			loaders.AddLoader( new SetSquadMissionActionLoader() );
			loaders.AddLoader( new StartDialogActionLoader() );
			loaders.AddLoader( new StopDialogActionLoader() );
			loaders.AddLoader( new SetMissionTargetStateActionLoader() );
			loaders.AddLoader( new PlaceUnitActionLoader() );
			loaders.AddLoader( new FocusFieldActionLoader() );
			loaders.AddLoader( new SpawnUnitActionLoader() );
			loaders.AddLoader( new AddVariableActionLoader() );
			loaders.AddLoader( new PlaceBeaconActionLoader() );
			loaders.AddLoader( new DialogCharacterActionLoader() );
			loaders.AddLoader( new RemoveUnitFromMapActionLoader() );
			loaders.AddLoader( new EndMissionActionLoader() );
			loaders.AddLoader( new SetVariableActionLoader() );
			loaders.AddLoader( new EndBasicTutorialActionLoader() );
			loaders.AddLoader( new NamedEventActionLoader() );
			loaders.AddLoader( new ChangeSquadActionLoader() );
			loaders.AddLoader( new OrbitalDropUnitsActionLoader() );
			loaders.AddLoader( new OrbitalExtractUnitsActionLoader() );
			loaders.AddLoader( new ChangeGroundActionLoader() );
			loaders.AddLoader( new ResetDialogActionLoader() );
			loaders.AddLoader( new ChangeResourceIncomeActionLoader() );
			loaders.AddLoader( new SpawnMapObjectLoader() );
			loaders.AddLoader( new ShowTextMessageActionLoader() );
			loaders.AddLoader( new SetStreetLoader() );
		}

		private static Action FromXml( IGraphSerializer actionNode )
		{
			return loaders.Load( actionNode );
		}

		/// <summary>
		/// Returns null, not an empty collection, when actionNodes yields nothing. Nodes for which
		/// no action is produced are skipped. With registerWithGame set, each loaded action is
		/// hooked to the game stored by RegisterWithGame.
		/// </summary>
		public static ActionCollection FromXml( IEnumerable<IGraphSerializer> actionNodes, bool registerWithGame )
		{
			ActionCollection actions = null;
			foreach( var actionNode in actionNodes ) {

				if( actions == null ) {
					actions = new ActionCollection();
				}

				Action a = FromXml( actionNode );
				if( a != null ) {
					actions.Add( a );
				}
			}

			if( actions != null ) {
				if( registerWithGame ) {
					foreach( var each in actions ) {
						each.RegisterWithGame( _gameInstance );
					}
				}
			}

			return actions;
		}

		/// <summary>
		/// A null collection writes nothing. Otherwise each action gets its own "action" child node
		/// under parentNode, which Save(Action, ...) then fills.
		/// </summary>
		public static void Save( ActionCollection collection, IGraphSerializer parentNode )
		{
			if( collection == null ) {
				return;
			}

			foreach( var each in collection ) {
				IGraphSerializer actionNode = parentNode.CreateChildNode( "action" );
				Save( each, actionNode );
			}
		}

		/// <summary>
		/// Writing is left to the shared loader collection set up in RegisterWithGame.
		/// </summary>
		public static void Save( Action action, IGraphSerializer actionNode )
		{
			loaders.Save( action, actionNode );
		}

		public static LoaderCollection<Action> Loaders { get { return loaders; } }
	}
}
