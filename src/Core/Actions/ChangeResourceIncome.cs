/*
 * Trigger action that sets the change value of one named resource on one unit, found by id in the
 * game's units. It either replaces the value or adds to it. Its loader maps the four settings to
 * attributes of an action node and back.
 */
using System;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using GalsaNia.BW.Game.Core.Triggers;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Orders;
using Action = GalsaNia.BW.Game.Core.Triggers.Action;

namespace GalsaNia.BW.Game.Core.Actions
{
	public class ChangeResourceIncome : Action
	{
		private int _amount;
		private bool _relative;
		private int _unitId;
		private string _resourceName;
		private GameInstance _game;

		public ChangeResourceIncome()
		{
			_resourceName = string.Empty;
		}

		public override void RegisterWithGame( GameInstance game )
		{
			base.RegisterWithGame( game );
			_game = game;
		}

		public int Amount {
			get { return _amount; }
			set { _amount = value; }
		}

		public bool Relative {
			get { return _relative; }
			set { _relative = value; }
		}

		public int UnitId {
			get { return _unitId; }
			set { _unitId = value; }
		}

		public string ResourceName {
			get { return _resourceName; }
			set { _resourceName = value; }
		}

		/// <summary>
		/// Does nothing when no unit has the id or the unit has no resources. RegisterWithGame must
		/// have run first to supply the game.
		/// </summary>
		public override void Execute( IEventContext e )
		{
			Unit unit = _game.Units.GetUnit( _unitId );
			if( unit == null ) {
				return;
			}

			if( unit.Resources == null ) {
				return;
			}

			int old = unit.Resources.GetChange( _resourceName );
			// Relative mode adds to the current value, and absolute mode replaces it. With a
			// current change of 5 and Amount -3, relative gives 2 and absolute gives -3.
			int amount = _relative ? ( old + _amount ) : _amount;
			unit.Resources.SetChange( _resourceName, amount );
		}
	}

	/// <summary>
	/// Declared without an access modifier, so it is internal to its assembly. ActionFactory
	/// registers it alongside the public loaders.
	/// </summary>
	class ChangeResourceIncomeActionLoader : ILoader<Action>
	{
		#region keys

		private const string KeyUnitId = "unitid";
		private const string KeyAmount = "amount";
		private const string KeyRelative = "relative";
		private const string KeyResourceName = "resourcename";
		private const string ValueType = "ChangeResourceIncome";
		private const string KeyType = "type";

		#endregion

		public Action Load( IGraphSerializer serializer )
		{
			var type = serializer.GetAttribute( KeyType, "" );
			if( type != ValueType ) {
				return null;
			}

			// Missing attributes fall back to amount 0, absolute mode, an empty resource name and
			// unit id 0.
			return new ChangeResourceIncome() {
				Amount = serializer.GetAttribute( KeyAmount, 0 ),
				Relative = serializer.GetAttribute( KeyRelative, false ),
				ResourceName = serializer.GetAttribute( KeyResourceName, string.Empty ),
				UnitId = serializer.GetAttribute( KeyUnitId, 0 )
			};
		}

		public bool Save( Action item, IGraphSerializer serializer )
		{
			var change = item as ChangeResourceIncome;
			if( change == null ) {
				return false;
			}

			serializer.SetAttribute( KeyType, ValueType );
			serializer.SetAttribute( KeyUnitId, change.UnitId );
			serializer.SetAttribute( KeyAmount, change.Amount );
			serializer.SetAttribute( KeyRelative, change.Relative );
			serializer.SetAttribute( KeyResourceName, change.ResourceName );

			return true;
		}

		public Action CreateNew()
		{
			return new ChangeResourceIncome();
		}

		public string Name { get { return "Change resource income"; } }
	}
}
