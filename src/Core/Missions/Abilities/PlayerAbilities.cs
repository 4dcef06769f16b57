/*
 * Tracks orbital support: how many drops have been deployed and a round cooldown before the next
 * one. A completed deployment sets the cooldown to 10, each RoundStarted lowers it by one, and
 * GameStopped resets both counters. The same two values are saved and loaded as the "cooldown" and
 * "count" map attributes.
 */
using System;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Triggers;

namespace GalsaNia.BW.Game.Core.Missions.Abilities
{
	public class PlayerAbilities : IMapLoader
	{
		private int _nextOribtalCountDown;
		private readonly GameInstance _game;
		private int _orbitalSupportCount;

		public int OrbitalSupportCount
		{
			get { return _orbitalSupportCount; }
		}

		public PlayerAbilities(GameInstance game)
		{
			_game = game;
			_game.Processor.RoundStarted += Processor_RoundStarted;
			_game.Processor.GameStopped += Processor_GameStopped;
		}

		private void OnOrbitalSupportComplete(object sender, EventArgs e)
		{
			_orbitalSupportCount++;
			// For example, right after a deployment the countdown reads 10 and returns to 0 after
			// ten RoundStarted events.
			_nextOribtalCountDown = 10;
		}

		void Processor_GameStopped(object sender, EventArgs e)
		{
			_nextOribtalCountDown=0;
			_orbitalSupportCount = 0;
		}

		void Processor_RoundStarted(object sender, EventArgs e)
		{
			if( _nextOribtalCountDown > 0 )
				_nextOribtalCountDown--;
		}

		public int RoundsUntilNextOrbitalSupport
		{
			get
			{
				// Clamped so that a negative cooldown loaded from a map is reported as 0.
				return Math.Max( 0, _nextOribtalCountDown );
			}
		}

		public bool IsOrbitalSupportAvailable
		{
			get
			{
				if(RoundsUntilNextOrbitalSupport>0)
					return false;
				if( !OrbitalSupport.IsReady )
					return false;
				// Available only on a local human player's turn, and only once both the cooldown
				// and OrbitalSupport's own readiness allow it.
				if( _game.Processor.CurrentPlayer.PlayerType == PlayerType.LocalHuman )
					return true;
				return false;
			}
		}

		public void RequestOrbitalSupport( System.Collections.Generic.IEnumerable<OrbitalSupportUnit> supportSquad )
		{
			OrbitalDropSquad squad = new OrbitalDropSquad( _game.Map, supportSquad );
			// Count and cooldown change only when the squad raises SquadDeployed, not when the
			// request is made.
			squad.SquadDeployed += OnOrbitalSupportComplete;
			OrbitalSupport.RequestOrbitalSupport( squad );
		}

		public void LoadMap(IGraphSerializer element)
		{
			_nextOribtalCountDown=element.GetAttribute<int>("cooldown", 0);
			_orbitalSupportCount=element.GetAttribute<int>("count", 0);
		}

		public void SaveMap(IGraphSerializer element)
		{
			element.SetAttribute("cooldown", _nextOribtalCountDown);
			element.SetAttribute("count", _orbitalSupportCount);
		}
	}
}
