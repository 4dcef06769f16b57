/*
 * Sets the ground value of a list of hex fields on the game map to one ground ID when the action
 * is executed, then broadcasts the map changes. The loader reads and writes this action as a
 * serializer node with a "type" attribute that identifies it, a "ground" attribute, and one
 * "field" child holding x and y per hex. RegisterWithGame must run before Execute, since it
 * supplies the map.
 */
using System.Collections.Generic;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using GalsaNia.BW.Game.Core.Triggers;
using GalsaNia.BW.Game.Core.Utils;

namespace GalsaNia.BW.Game.Core.Actions
{
	public class ChangeGround : Action
	{
		private List<Hex> _fields = new List<Hex>();
		private Map _map;
		private int _groundID;

		public List<Hex> Fields
		{
			get { return _fields; }
			set { _fields = value; }
		}

		public int GroundID
		{
			get { return _groundID; }
			set { _groundID = value; }
		}

		public override void RegisterWithGame( GameInstance game )
		{
			base.RegisterWithGame(game);

			_map = game.Map;
		}

		public override void Execute( IEventContext e )
		{
			Logger.Log("Change Grounds", LogLevel.Log);
			foreach (Hex field in _fields)
			{
				_map.Grounds[field] = _groundID;
			}
			// Called once, after every listed field has been assigned.
			_map.BroadcastChanges();
		}

		public override string ToString()
		{
			return string.Format("Change Grounds");
		}
	}

	public class ChangeGroundActionLoader : ILoader<Action>
	{
		public Action Load( IGraphSerializer serializer )
		{
			// Nodes without this type value, including those with no type attribute, yield null.
			if (serializer.GetAttribute("type", "") == "ChangeGroundAction")
			{
				ChangeGround action = new ChangeGround();
				// A missing ground attribute gives ID 0, and a field child missing x or y gets
				// coordinate 0.
				action.GroundID = serializer.GetAttribute("ground", 0);
				foreach (IGraphSerializer field in serializer.GetChildNodes("field"))
				{
					action.Fields.Add(new Hex(field.GetAttribute("x", 0), field.GetAttribute("y", 0)));
				}
				return action;
			}
			return null;
		}

		public bool Save( Action item, IGraphSerializer serializer )
		{
			// Any action that is not a ChangeGround returns false and nothing is written.
			ChangeGround action = item as ChangeGround;
			if (action != null)
			{
				serializer.SetAttribute("type", "ChangeGroundAction");
				serializer.SetAttribute("ground", action.GroundID);
				foreach (Hex field in action.Fields)
				{
					IGraphSerializer child = serializer.CreateChildNode("field");
					child.SetAttribute("x", field.X);
					child.SetAttribute("y", field.Y);
				}
				return true;
			}
			return false;
		}

		public Action CreateNew()
		{
			return new ChangeGround();
		}

		public string Name
		{
			// Same string that Save writes and Load checks as the type attribute.
			get { return "ChangeGroundAction"; }
		}
	}
}
