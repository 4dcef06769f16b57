/*
 * Tests the scripting layer and the computer players on the running game. Trigger XML is loaded
 * into the game's triggers, saved back and fired by turns, deaths, variable changes, named events
 * and unit movement. Action lists built by ActionFactory are executed directly through Run with an
 * EventContext. AI agents are run through whole turns, and their squad state is saved and
 * reloaded. The Triggers constant is the script loaded by the first test, and its counts and
 * conditions decide which of that test's assertions hold.
 */
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core;
using GalsaNia.BW.Game.Core.Actions;
using GalsaNia.BW.Game.Core.AI;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Triggers;
using GalsaNia.BW.Game.Core.Triggers.Implementation;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Units.Modules;
using Xunit;

namespace GalsaNia.BW.Game.Tests
{
    /// <summary>
    /// Scripting and computer players: triggers, actions, the AI's turn and its state.
    /// </summary>
    public class TriggersTests
    {
        /// <summary>
        /// Resolved through the shared application on every access, so it follows whatever game is
        /// currently running.
        /// </summary>
        private static GameInstance Game
        {
            get { return RunningGame.App.Game; }
        }

        /// <summary>
        /// Builds an in-memory serializer over an XML string whose root element is named by root.
        /// </summary>
        private static IGraphSerializer Xml(string xml, string root)
        {
            return ResourceManager.CreateSerializer(xml, root);
        }

        /// <summary>
        /// Executes each action in order against the same context, with no trigger around them.
        /// </summary>
        private static void Run(ActionCollection actions, Core.Triggers.IEventContext context)
        {
            foreach (var action in actions)
                action.Execute(context);
        }

        /// <summary>
        /// There are six triggered actions. Team 2 turns fires at most twice and adds 1 to turns2.
        /// Enemy died sets kills once. Kills reaching 2 raises the named event victory, which ends
        /// the mission for team 1. Entered spawns a scout when a team 1 unit enters (5,3) while
        /// turns2 is 1. Left places a beacon when a team 1 unit leaves (3,3).
        /// </summary>
        private const string Triggers = @"<triggers>
  <triggeredAction name='team 2 turns' count='2'>
    <trigger type='TurnStarted' team='2' />
    <action type='AddVariable' variable='turns2' value='1' />
  </triggeredAction>
  <triggeredAction name='enemy died' count='1'>
    <trigger type='UnitDied'><filter><unit team='2' /></filter></trigger>
    <action type='SetVariable' variable='kills' value='1' />
  </triggeredAction>
  <triggeredAction name='kill counted'>
    <trigger type='VariableChanged' variable='kills' value='2' />
    <action type='NamedEvent' event='victory' />
  </triggeredAction>
  <triggeredAction name='victory'>
    <trigger type='NamedEvent' event='victory' />
    <action type='EndMission' team='1' success='true' />
  </triggeredAction>
  <triggeredAction name='entered' count='1'>
    <trigger type='UnitEntered'><filter><unit team='1' /></filter><hexes><hex x='5' y='3' /></hexes></trigger>
    <condition type='CompareVariable' variable='turns2' operator='Equal' value='1' />
    <action type='SpawnUnit' unittype='scout' team='1' x='6' y='6' direction='0' />
  </triggeredAction>
  <triggeredAction name='left'>
    <trigger type='one triggered'><subEvents><event type='UnitLeft'><filter><unit team='1' /></filter><hexes><hex x='3' y='3' /></hexes></event></subEvents></trigger>
    <action type='PlaceBeacon' id='b1' team='1' x='14' y='6' vision='10' />
  </triggeredAction>
</triggers>";

        [Fact]
        public void TriggersLoadSaveAndRunTheirActionsOnTheirEventsWithinTheirCounts()
        {
            RunningGame.StartMap("Hot Seat");
            // Both variables start at 0, so the triggers' comparisons work from known values.
            Game.Variables.SetValue("turns2", 0);
            Game.Variables.SetValue("kills", 0);
            Game.Triggers.LoadMap(Xml(Triggers, "triggers"));
            Assert.Equal(6, Game.Triggers.Triggers.Count());

            var saved = Xml("<triggers />", "triggers");
            Game.Triggers.SaveMap(saved);
            Assert.Equal(6, saved.GetChildNodes("triggeredAction").Count());
            // The saved VariableChanged trigger keeps its value of 2 as text.
            Assert.Equal("2", saved.GetChildNode("triggeredAction/trigger[@type='VariableChanged']").GetAttribute("value"));

            RunningGame.EndTurn();
            RunningGame.EndTurn();
            // After one round team 2 has had one turn, so turns2 is 1, the value the entered
            // trigger's condition needs.
            Assert.Equal(1, Game.Variables.GetValue<int>("turns2"));

            int before = Game.Units.GetUnitsOfTeam(1).Count();
            // The move fires entered, adding one team 1 unit, and the beacon placed at (14,6) is
            // expected to show for team 1.
            RunningGame.Move(Game.Units.GetUnit(1), new Hex(5, 3));
            Assert.Equal(before + 1, Game.Units.GetUnitsOfTeam(1).Count());
            Assert.True(Game.Map.Visibility.GetLayer(1).IsVisible(new Hex(14, 6)));

            // Four more end turns give team 2 further turns, but its count of 2 stops turns2 at 2.
            RunningGame.EndTurn();
            RunningGame.EndTurn();
            RunningGame.EndTurn();
            RunningGame.EndTurn();
            Assert.Equal(2, Game.Variables.GetValue<int>("turns2"));

            bool ended = false;
            Game.Mission.MissionEnded += (s, e) => ended = true;
            var enemy = Game.Units.GetUnit(4);
            // Damage of the unit's hitpoints minus one leaves it at 1 hitpoint; the killer's turn
            // is started so it can act at once.
            enemy.Modules.FindFirst<HealthModule>().ApplyDamage(null, enemy.Modules.FindFirst<HealthModule>().Hitpoints - 1);
            var killer = Game.Units.Spawn(Game.Units.GetFreeUnitId(), "tank", 1, new Hex(12, 6), SegmentDirection.North);
            killer.TurnStarted(Game.Processor.CurrentPlayer, false);
            RunningGame.Play(new UnitInteractOrder(killer, enemy));
            // The death sets kills to 1, not 2, so victory has not fired yet; setting 2 runs the
            // chain through to EndMission immediately.
            Assert.Equal(1, Game.Variables.GetValue<int>("kills"));
            Assert.False(ended);
            Game.Variables.SetValue("kills", 2);
            Assert.True(ended);

            // A sub-event removed from an all-triggered event takes its flag along, so the other one alone fires it.
            var all = Game.EventLoaders.Load(Xml("<trigger type='allTriggered'><subEvents><event type='NamedEvent' event='a' /><event type='NamedEvent' event='b' /></subEvents><triggerFlags /></trigger>", "trigger"));
            all.RegisterWithGame(Game);
            bool fired = false;
            all.Triggered += (s, e) => fired = true;
            // The first sub-event is removed, so raising only the other named event, b, is enough
            // to fire the trigger.
            all.RemoveSubEvent(all.SubEvents.First());
            Run(ActionFactory.FromXml(Xml("<a><action type='NamedEvent' event='b' /></a>", "a").GetChildNodes("action"), true), new EventContext());
            Assert.True(fired);
        }

        [Fact]
        public void ActionsChangeTheGameAsNamed()
        {
            RunningGame.StartMap("Hot Seat");
            var actions = ActionFactory.FromXml(Xml(@"<actions>
  <action type='SpawnUnit' unittype='tank' team='2' x='8' y='2' direction='3' />
  <action type='ChangeTeam' newteam='1'><filter><unit template='scout' team='2' /></filter></action>
  <action type='ChangeGroundAction' ground='3'><field x='2' y='2' /></action>
  <action type='SpawnStreet' streetId='1'><hexes><hex x='2' y='4' /></hexes></action>
  <action type='RemoveUnitFromMap' unitid='1' />
  <action type='SetMissionTargetState' target='win' state='Failure' />
  <action type='SpawnMapObject' templatename='repairstation' x='9' y='6' direction='South' />
  <action type='SetVariable' variable='done' value='5' />
  <action type='ShowTextMessage' textmessage='welcome' />
  <action type='FocusField' x='4' y='4' />
</actions>", "actions").GetChildNodes("action"), true);
            string message = null;
            Hex? focused = null;
            RunningGame.App.HelpManager.OnShowTextMessage += (s, e) => message = e.data.GetAttribute("name", "");
            Game.Map.HexFocused += (s, e) => focused = e.Hex;
            Run(actions, new EventContext());
            // Map changes are broadcast before the grounds and streets are read.
            Game.Map.BroadcastChanges();

            Assert.Equal("tank", Game.Map.Units[new Hex(8, 2)].Template.Name);
            // The ChangeTeam filter matched unit 4, the team 2 scout, which is now on team 1.
            Assert.Equal(1, Game.Units.GetUnit(4).Team);
            Assert.Equal(3, Game.Map.Grounds[2, 2]);
            Assert.Equal(1, Game.Map.Streets[2, 4]);
            Assert.False(Game.Units.GetUnit(1).Placement.IsOnMap);
            Assert.Equal(Core.Missions.MissionTarget.MissionState.Failure, Game.Mission.MissionTargets.Single(t => t.Name == "win").State);
            Assert.Contains(Game.MapObjects.GetMapObjects(), o => o.Position == new Hex(9, 6) && o.Direction == SegmentDirection.South);
            Assert.Equal(5, Game.Variables.GetValue<int>("done"));
            Assert.Equal("welcome", message);
            Assert.Equal(new Hex(4, 4), focused);

            // Unit 1, removed from the map by the earlier action, is placed back at (2,5).
            var place = ActionFactory.FromXml(Xml("<a><action type='PlaceUnit' unitid='1' x='2' y='5' direction='0' /></a>", "a").GetChildNodes("action"), true);
            Run(place, new EventContext());
            Assert.Equal(new Hex(2, 5), Game.Units.GetUnit(1).Placement.Position);

            // HealUnit takes its target from the context entry named unit, and its amount is a
            // fraction rather than a hitpoint count.
            var heal = ActionFactory.FromXml(Xml("<a><action type='HealUnit' amount='0.5' /></a>", "a").GetChildNodes("action"), true);
            var scout = Game.Units.GetUnit(2);
            var health = scout.Modules.FindFirst<HealthModule>();
            health.ApplyDamage(null, 40);
            Run(heal, new EventContext("unit", scout));
            Assert.Equal(50, health.Hitpoints);
        }

        [Fact]
        public void OrbitalSupportDropsAndExtractsSquads()
        {
            RunningGame.StartMap("Hot Seat");
            int before = Game.Units.GetUnitsOfTeam(1).Count();
            // Drops a tank and a scout at (6,4); they reach the map over frames, so the count is
            // awaited.
            var drop = ActionFactory.FromXml(Xml("<a><action type='OrbitalDropUnits' team='1' x='6' y='4'><unit>tank</unit><unit>scout</unit></action></a>", "a").GetChildNodes("action"), true);
            Run(drop, new EventContext());
            RunningGame.RunUntil(() => Game.Units.GetUnitsOfTeam(1).Count(u => u.Placement.IsOnMap) == before + 2, 2000);
            Assert.Equal(before + 2, Game.Units.GetUnitsOfTeam(1).Count(u => u.Placement.IsOnMap));

            // Without a fixed field each drop lands where its own event happened.
            var follow = ActionFactory.FromXml(Xml("<a><action type='OrbitalDropUnits' team='1'><unit>tank</unit></action></a>", "a").GetChildNodes("action"), true);
            Run(follow, new EventContext("field", new Hex(3, 3)));
            Assert.True(RunningGame.RunUntil(() => Game.Units.GetUnitsOfTeam(1).Count(u => u.Placement.IsOnMap) == before + 3, 2000));
            Run(follow, new EventContext("field", new Hex(10, 6)));
            Assert.True(RunningGame.RunUntil(() => Game.Units.GetUnitsOfTeam(1).Count(u => u.Placement.IsOnMap) == before + 4, 2000));
            // The second drop with no fixed field lands within one hex of its event's field,
            // (10,6).
            Assert.Contains(Game.Units.GetUnitsOfTeam(1), u => u.Template.Name == "tank" && u.Placement.IsOnMap && u.Placement.Position.Distance(new Hex(10, 6)) <= 1);

            // Extraction takes every team 1 scout the filter matches off the map.
            var extract = ActionFactory.FromXml(Xml("<a><action type='OrbitalExtractUnits'><unitFilter><unit template='scout' team='1' /></unitFilter></action></a>", "a").GetChildNodes("action"), true);
            Run(extract, new EventContext());
            RunningGame.RunUntil(() => !Game.Units.GetUnitsOfTeam(1).Any(u => u.Template.Name == "scout" && u.Placement.IsOnMap), 2000);
            Assert.DoesNotContain(Game.Units.GetUnitsOfTeam(1), u => u.Template.Name == "scout" && u.Placement.IsOnMap);
        }

        [Fact]
        public void ComputerPlayersPlanMoveAttackAndEndTheirTurns()
        {
            // On the Skirmish map team 1 is played by an agent whose main squad has three members.
            RunningGame.StartMap("Skirmish");
            var agent = Game.Ai.GetPlayerAgent(1);
            var squad = agent.GetSquad("telit_main");
            Assert.Equal(3, squad.MemberCount);
            var sleepers = Game.Ai.GetPlayerAgent(2).GetSquad("yerla_main");
            // Team 2's squad sleeps until attacked, and after team 1's attacks it is expected to
            // be Active.
            sleepers.State = Squad.SquadState.WakeOnAttack;
            int turns = 0;
            Game.Processor.TurnEnded += (s, e) => turns++;
            var moved = new HashSet<int>();
            // Records the ids of units that received move orders.
            Game.OrderDispatcher.OnOrderDispatched += (s, e) => { if (e.Order is MoveOrder) moved.Add(((Unit)e.Order.Executer).Id); };
            var tank = Game.Units.GetUnit(1);
            System.Func<int> enemyHitpoints = () => Game.Units.GetUnitsOfTeam(2).Where(u => u.Placement.IsOnMap).Sum(u => u.Modules.FindFirst<HealthModule>().Hitpoints);
            int before = enemyHitpoints();

            // Four turn ends, two per team, within the limit of 3000.
            Assert.True(RunningGame.RunUntil(() => turns >= 4, 3000));
            Assert.Contains(1, moved);
            Assert.True(enemyHitpoints() < before);
            Assert.Equal(Squad.SquadState.Active, sleepers.State);

            // Moving the tank to the reserve squad takes it out of the main squad, so that squad
            // goes from 3 to 2.
            agent.ChangeSquad(agent.GetUnitAgent(tank), "reserve");
            Assert.Same(agent.GetSquad("reserve"), agent.GetUnitAgent(tank).Squad);
            Assert.Equal(2, squad.MemberCount);
            // Giving the tank to team 2 removes it from team 1's reserve squad.
            Game.Units.ChangeTeam(tank, 2);
            Assert.Equal(0, agent.GetSquad("reserve").MemberCount);
        }

        [Fact]
        public void AiStateLoadsAndSavesWithTheMap()
        {
            RunningGame.StartMap("Skirmish");
            var agent = Game.Ai.GetPlayerAgent(2);
            var squad = agent.GetSquad("yerla_main");
            squad.OperationAreaCenter = new Hex(6, 5);
            squad.Mission = Squad.SquadMission.DefendOperationArea;
            squad.Properties["aggression"] = 0.5f;

            // Written and read on a machine with comma decimals, as on one with dots.
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // The culture is switched to one with decimal commas for the save and load; 0.5 must
            // still be written as 0.5.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            var state = Xml("<ai />", "ai");
            new AiLoader(Game.Ai).SaveMap(state);
            // Clear empties the AI, so the checks below can only pass if LoadMap rebuilds the
            // squad from the saved state.
            Game.Ai.Clear();
            new AiLoader(Game.Ai).LoadMap(state);
            System.Globalization.CultureInfo.CurrentCulture = culture;
            Assert.Equal("6", state.GetChildNode("player[@team='2']/squad/operation_area").GetAttribute("x"));
            Assert.Equal("0.5", state.GetChildNode("player[@team='2']/squad/properties/aggression").Text);

            var loaded = Game.Ai.GetPlayerAgent(2).GetSquad("yerla_main");
            Assert.Equal(0.5f, loaded.Properties["aggression"]);
            Assert.Equal(new Hex(6, 5), loaded.OperationAreaCenter);
            Assert.Equal(Squad.SquadMission.DefendOperationArea, loaded.Mission);
            // The reloaded squad has its three members again.
            Assert.Equal(3, loaded.MemberCount);
        }
    }
}
