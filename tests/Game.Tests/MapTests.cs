/*
 * Exercises the map of a running game: each test starts the Hot Seat map through RunningGame and
 * then works on the shared GameInstance that the Game property reads. The tests load and save map
 * state through XML serializers, ask a unit's MovementModule for reachable hexes and paths, move
 * units and end turns to drive fog of war and map objects, show and clear the three highlight
 * overlays, damage ground fields and let the Randomizer rebuild a resized map. Hex numbers refer
 * to the layout of the Hot Seat map and hold only for it.
 */
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Highlights;
using GalsaNia.BW.Game.Core.Layers;
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Units.Modules;
using Xunit;

namespace GalsaNia.BW.Game.Tests
{
    /// <summary>
    /// The map: grounds and knowledge, paths, fog of war, map objects, overlays and damage.
    /// </summary>
    public class MapTests
    {
        /// <summary>
        /// Four rows of five cells, separated by newlines, with each cell written as ground|street.
        /// Row 1 reads 5|0 1|1 3|0 1|0 5|0, so the test below expects ground 3 at [2, 1] and street
        /// 1 at [1, 1], indexed column first.
        /// </summary>
        private const string Grounds = "5|0 5|0 5|0 5|0 5|0\n5|0 1|1 3|0 1|0 5|0\n5|0 1|0 2|0 5|0 5|0\n5|0 5|0 5|0 5|0 5|0";

        private static GameInstance Game
        {
            get { return RunningGame.App.Game; }
        }

        [Fact]
        public void GroundsStreetsAndKnowledgeSaveAsTheyWereLoaded()
        {
            RunningGame.StartMap("Hot Seat");
            Game.Leave();
            // The discovered grid holds one digit per hex for team 1, row by row like the grounds,
            // next to one beacon for the same team.
            var map = ResourceManager.CreateSerializer("<battleworldsmap width='5' height='4'><grounds>" + Grounds + "</grounds>"
                + "<knowledge><discovered team='1'>01100\n00000\n00100\n00000</discovered><beacons team='1'><beacon x='2' y='0' vision='0' /></beacons></knowledge></battleworldsmap>", "battleworldsmap");
            Game.LoadMapState(map);
            Assert.Equal(3, Game.Map.Grounds[2, 1]);
            Assert.Equal(1, Game.Map.Streets[1, 1]);

            var saved = ResourceManager.CreateSerializer("<battleworldsmap />", "battleworldsmap");
            Game.SaveMapState(saved);
            // Only the values must match: carriage returns, spaces that end a row and trailing
            // whitespace in the saved text are dropped before comparing.
            Assert.Equal(Grounds, saved.GetChildNode("grounds").Text.Replace("\r", "").Replace(" \n", "\n").TrimEnd());
            var discovered = saved.GetChildNode("knowledge/discovered[@team='1']").Text.Replace("\r", "");
            Assert.Equal("01100\n00000\n00100\n00000", discovered);
            Assert.Equal("2", saved.GetChildNode("knowledge/beacons[@team='1']/beacon").GetAttribute("x"));
        }

        [Fact]
        public void PathsGoAroundBlockedAndOccupiedHexes()
        {
            RunningGame.StartMap("Hot Seat");
            var tank = Game.Units.GetUnit(1);
            var movement = tank.Modules.FindFirst<MovementModule>();
            var reachable = movement.FindReachableFields().ToList();
            Assert.Contains(new Hex(5, 3), reachable);
            Assert.DoesNotContain(new Hex(0, 3), reachable);
            Assert.DoesNotContain(new Hex(3, 5), reachable);
            Assert.DoesNotContain(new Hex(9, 3), reachable);

            // With nothing in the way, the path to (5, 3) takes two steps and goes through (4, 3).
            Assert.Equal(new[] { new Hex(4, 3), new Hex(5, 3) }, movement.FindPath(new Hex(5, 3)));
            // A team 2 scout with id 70 now stands on (4, 3), so the same search must go through
            // (4, 4) instead.
            Game.Units.Spawn(70, "scout", 2, new Hex(4, 3), SegmentDirection.North);
            var path = movement.FindPath(new Hex(5, 3)).ToList();
            Assert.Equal(new[] { new Hex(4, 4), new Hex(5, 3) }, path);
            // Every two consecutive hexes of the path must be neighbours at distance 1; the
            // assertion message prints the path when they are not.
            Assert.True(path.Zip(path.Skip(1), (a, b) => a.Distance(b)).All(d => d == 1), string.Join(" ", path));
        }

        [Fact]
        public void FogOfWarFollowsVisionJamAndTurns()
        {
            RunningGame.StartMap("Hot Seat");
            var discovered = new List<Hex>();
            Game.Map.Trigger.Global.FieldDiscovered += (s, e) => { if (e.Team == 1) discovered.Add(e.Field); };
            var layer = Game.Map.Visibility.GetLayer(1);
            Assert.True(layer.IsVisible(new Hex(6, 3)));
            Assert.False(layer.IsDiscovered(new Hex(10, 6)));
            Assert.False(layer.IsVisible(new Hex(12, 3)));

            // Moving unit 2 to (7, 5) brings (10, 6), undiscovered before, into team 1's sight.
            RunningGame.Move(Game.Units.GetUnit(2), new Hex(7, 5));
            Assert.Contains(new Hex(10, 6), discovered);
            Assert.True(layer.IsDiscovered(new Hex(10, 6)));
            // No field may be reported twice: the list must have as many entries as it has
            // distinct hexes.
            Assert.Equal(discovered.Count, discovered.Distinct().Count());

            Assert.Equal(1, Game.Map.Visibility.CurrentPerspectiveTeam);
            // In this map the perspective follows the turn and passes from team 1 to team 2.
            RunningGame.EndTurn();
            Assert.Equal(2, Game.Map.Visibility.CurrentPerspectiveTeam);
        }

        [Fact]
        public void MapObjectsCountDownLeaveWrecksAndActOnEntry()
        {
            RunningGame.StartMap("Hot Seat");
            var objects = Game.MapObjects;
            // The station is created from its template, placed on (4, 5), and only then added to
            // the map objects.
            var station = objects.Create("repairstation");
            station.Position = new Hex(4, 5);
            objects.Add(station);

            var scout = Game.Units.GetUnit(2);
            var health = scout.Modules.FindFirst<HealthModule>();
            health.ApplyDamage(null, 40);
            RunningGame.Move(scout, new Hex(4, 5));
            // After taking 40 damage, the scout drives onto the station and ends 10 below its
            // maximum, and the station is removed.
            Assert.Equal(health.MaxHitpoints - 10, health.Hitpoints);
            Assert.DoesNotContain(station, objects.GetMapObjects());

            var enemy = Game.Units.Spawn(60, "scout", 2, new Hex(4, 4), SegmentDirection.North);
            // The position is read before the attack, because the destroyed unit leaves the map.
            Hex at = enemy.Placement.Position;
            enemy.Modules.FindFirst<HealthModule>().ApplyDamage(null, 50);
            // Destroying the weakened enemy leaves a wreck on its hex and turns the ground there
            // into id 2.
            RunningGame.Play(new UnitInteractOrder(scout, enemy));
            Assert.False(enemy.Placement.IsOnMap);
            var wreck = objects.GetMapObjects().Single(o => o.Position == at);
            Assert.Equal("wreck", wreck.Template.Name);
            Assert.Equal(2, Game.Map.Grounds[at]);
            RunningGame.EndTurn();
            RunningGame.EndTurn();
            RunningGame.EndTurn();
            Assert.DoesNotContain(wreck, objects.GetMapObjects());

            // A scout on (5, 0) is destroyed the same way, and the wreck there has the wreck_water
            // template.
            var swimmer = Game.Units.Spawn(61, "scout", 2, new Hex(5, 0), SegmentDirection.North);
            swimmer.Modules.FindFirst<HealthModule>().ApplyDamage(null, 50);
            RunningGame.Move(scout, new Hex(5, 1));
            RunningGame.EndTurn();
            RunningGame.EndTurn();
            RunningGame.Play(new UnitInteractOrder(scout, swimmer));
            Assert.Equal("wreck_water", objects.GetMapObjects().Single(o => o.Position == new Hex(5, 0)).Template.Name);
        }

        [Fact]
        public void OverlaysBecomeHighlightSets()
        {
            RunningGame.StartMap("Hot Seat");
            var sets = new List<HighlightSet>();
            var removed = new List<HighlightSet>();
            // Every set that is added or removed is recorded; the second argument of the removal
            // event is not used.
            Game.Map.Highlights.OnSetAdded += sets.Add;
            Game.Map.Highlights.OnSetRemoved += (s, b) => removed.Add(s);
            var tank = Game.Units.GetUnit(1);
            var movement = tank.Modules.FindFirst<MovementModule>();

            var mobility = new MobilityOverlay(Game.Map.Highlights);
            // The range set marks the reachable hexes as ACCESSABLE, and the path adds
            // MOVEDIRECTION entries.
            mobility.ShowRange(movement.FindReachableFields(), tank.Placement.Position);
            mobility.ShowPath(movement.FindPath(new Hex(5, 3)).ToList());
            Assert.Contains(sets, s => s.Type == HighlightType.ACCESSABLE && s.Fields.Contains(new Hex(5, 3)));
            Assert.Contains(sets, s => s.Entries.Any(e => e.Type == HighlightType.MOVEDIRECTION));

            var range = new AttackRangeOverlay(Game.Map.Highlights, Game.Map.Visibility);
            range.ShowAttackRange(tank);
            Assert.Contains(sets, s => s.Fields.Contains(new Hex(4, 3)) && s.Origin == tank.Placement.Position);

            var threats = new ThreatOverlay(Game.Map.Highlights);
            // Unit 3's threat appears as a NEUTRAL set whose origin is its hex, (12, 3).
            threats.ShowThreats(new List<Unit> { Game.Units.GetUnit(3) });
            Assert.Contains(sets, s => s.Type == HighlightType.NEUTRAL && s.Origin == new Hex(12, 3));

            mobility.Clear();
            range.Clear();
            threats.Clear();
            // Clearing all three overlays removes exactly as many sets as were added, and none of
            // them is left among the highlights.
            Assert.Equal(sets.Count, removed.Count);
            Assert.DoesNotContain(Game.Map.Highlights, s => sets.Contains(s));
        }

        [Fact]
        public void DamagedGroundTurnsIntoItsSuccessor()
        {
            RunningGame.StartMap("Hot Seat");
            var grounds = Game.Map.Grounds;
            // Damaging field (2, 2) turns it into ground 2, a second hit leaves it at 2, and
            // ground 5 at (0, 0) does not change when damaged.
            grounds.DamageField(new Hex(2, 2));
            Assert.Equal(2, grounds[2, 2]);
            grounds.DamageField(new Hex(2, 2));
            Assert.Equal(2, grounds[2, 2]);
            grounds.DamageField(new Hex(0, 0));
            Assert.Equal(5, grounds[0, 0]);
        }

        [Fact]
        public void RandomMapFillsGroundsUnitsAndMapObjects()
        {
            var app = RunningGame.App;
            RunningGame.StartMap("Hot Seat");
            Game.Leave();
            // The game is left before the map is resized to 32 by 32, so the Randomizer works on
            // the larger map.
            Game.Map.SetSize(32, 32);

            new GalsaNia.BW.Game.Core.Maps.Randomizer().CompleteRebuild(app);

            // Every generated ground must be one of these ids, and more than two different ones
            // must appear.
            var known = new[] { 5, 10, 15, 105, 110, 120, 210, 225, 230, 235, 400 };
            Assert.All(Game.Map.Grounds.Values, id => Assert.Contains(id, known));
            Assert.True(Game.Map.Grounds.Values.Distinct().Count() > 2);
            Assert.NotEmpty(Game.Units.GetUnitsOnMap());
            // Each unit on the map must be the same object that the map's unit layer holds at that
            // unit's position.
            Assert.All(Game.Units.GetUnitsOnMap(), u => Assert.Same(u, Game.Map.Units[u.Placement.Position]));
            Assert.All(Game.MapObjects.GetMapObjects(), o => Assert.Equal("Heromountain_01", o.Template.Name));
        }
    }
}
