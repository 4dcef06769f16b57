using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.AI.Intel;
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Units.Modules;
using GalsaNia.BW.Game.Core.Units.Weapons;

namespace GalsaNia.BW.Game.Core.AI
{
	/// <summary>
	/// The computer player of one team: its squads, the threat its units face, and its turn, which
	/// it plays squad by squad and then ends.
	/// </summary>
	public class PlayerAgent
	{
		private readonly GameEventFeed _feed;
		private readonly List<Squad> _squads = new List<Squad>();
		private int _actingSquad;
		private bool _turnDone = true;

		public PlayerAgent(PlayerPerspective perspective, GameEventFeed feed)
		{
			Perspective = perspective;
			_feed = feed;
			ImmediateThreat = new ImmediateThreatIntel();
		}

		public PlayerPerspective Perspective { get; private set; }

		/// <summary>
		/// Per armour class, the damage the visible enemies can deal on each hex they reach.
		/// </summary>
		public ImmediateThreatIntel ImmediateThreat { get; private set; }

		public IEnumerable<Squad> Squads
		{
			get { return _squads; }
		}

		public int Team
		{
			get { return Perspective.Team; }
		}

		/// <summary>
		/// A new, empty squad; its members leave it when they are lost.
		/// </summary>
		public Squad CreateSquad(string name)
		{
			var squad = new Squad(Perspective) { Name = name };
			_squads.Add(squad);
			_feed.Add(new UnitLostSquadHandler(this, squad));
			return squad;
		}

		/// <summary>
		/// Null when there is no squad of that name.
		/// </summary>
		public Squad GetSquad(string name)
		{
			return _squads.FirstOrDefault(s => s.Name == name);
		}

		public UnitAgent GetUnitAgent(Unit unit)
		{
			return _squads.SelectMany(s => s.Members).FirstOrDefault(a => a.Unit == unit);
		}

		/// <summary>
		/// Moves the agent into the named squad, which is created when missing.
		/// </summary>
		public void ChangeSquad(UnitAgent agent, string squadName)
		{
			if (agent.Squad != null)
				agent.Squad.Remove(agent);
			(GetSquad(squadName) ?? CreateSquad(squadName)).Add(agent);
		}

		public void QueueOrder(Order order)
		{
			Perspective.QueueOrder(order);
		}

		public void StartTurn()
		{
			_actingSquad = 0;
			_turnDone = false;
			foreach (var squad in _squads)
				squad.Prepare();
			UpdateImmediateThreat();
		}

		/// <summary>
		/// Lets the squads act in turn, one step a call; once all are done the turn is ended, once.
		/// </summary>
		public void Act()
		{
			if (_turnDone)
				return;
			while (_actingSquad < _squads.Count)
			{
				if (!_squads[_actingSquad].Act())
					return;
				_actingSquad++;
			}
			_turnDone = true;
			Perspective.DoEndTurn();
		}

		private void UpdateImmediateThreat()
		{
			ImmediateThreat.Clear();
			var armorClasses = Perspective.Game.Units.GetUnitsOfTeam(Team).Select(u => u.ArmorClass).Where(ac => ac != null).Distinct().ToList();
			foreach (var enemy in Perspective.Enemies)
			{
				var interact = enemy.Modules.FindFirst<InteractModule>();
				if (interact == null)
					continue;
				foreach (var weapon in interact.Tools.GetActiveToolOfType<Weapon>())
				{
					var fields = weapon.GetRange(enemy).RelativeTo(enemy.Placement.Position).ToList();
					foreach (var ac in armorClasses)
					{
						float damage = weapon.GetDamageRangeAgainstAC(ac, enemy).Avg;
						if (damage > 0)
							ImmediateThreat.IncreaseThreat(ac, fields, damage);
					}
				}
			}
		}
	}
}
