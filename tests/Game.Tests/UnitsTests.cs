/*
 * Tests for units running on the shared application's game: their templates, spawning and removal,
 * movement, combat, abilities, save and load, hidden units and mines, selection, and orders. Most
 * tests start the "Hot Seat" map first, so unit ids 1, 2 and 3 and the tank's hex (3,3) refer to
 * that map's starting units. Orders go through RunningGame.Play or RunningGame.Move, and the tests
 * assert the game state afterwards. Units added during a test come from Spawn, which also runs a
 * frame so that each unit has its visual before it is used.
 */
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Units.Modules;
using GalsaNia.BW.Game.Core.Units.Weapons;
using Xunit;

namespace GalsaNia.BW.Game.Tests
{
    /// <summary>
    /// Units: templates, the unit manager, moves, attacks, the special abilities, unit
    /// state, selection and orders.
    /// </summary>
    public class UnitsTests
    {
        /// <summary>
        /// Shortcut to the running application's game instance.
        /// </summary>
        private static GameInstance Game
        {
            get { return RunningGame.App.Game; }
        }

        /// <summary>
        /// Takes the next free id, places the unit facing north and calls TurnStarted with its
        /// team's player, so the unit is set up for a started turn before the test uses it.
        /// </summary>
        private static Unit Spawn(string type, int team, int x, int y)
        {
            var unit = Game.Units.Spawn(Game.Units.GetFreeUnitId(), type, team, new Hex(x, y), SegmentDirection.North);
            unit.TurnStarted(Game.Processor.GetPlayer(team), false);
            // The visual is made on the next frame, as in the running game.
            UnityEngine.EngineLoop.RunFrames(1);
            return unit;
        }

        [Fact]
        public void TemplatesCarryTheManifestsUnitData()
        {
            var tank = RunningGame.App.Manifest.UnitTemplates.GetEntry("tank");
            Assert.Equal("heavy", tank.ArmorClass);
            Assert.Equal(100f, tank.Properties["hitpoints"]);
            // The tank's actions are exactly Move followed by Attack, in that order.
            Assert.Equal(new[] { ActionType.Move, ActionType.Attack }, tank.Actions.Select(a => a.Type));
            // For ground 5 the tank's cost is -1 and MayEnter is false, while the scout may enter
            // the same ground.
            Assert.Equal(-1, tank.MoveCostProvider.GetCost(5));
            Assert.False(tank.MoveCostProvider.MayEnter(5));
            Assert.True(RunningGame.App.Manifest.UnitTemplates.GetEntry("scout").MoveCostProvider.MayEnter(5));
            Assert.Equal("armor_plating", tank.UpgradeScheme.First().Name);
            Assert.Equal(100, RunningGame.App.Manifest.UnitTemplates.GetEntry("factory").Resources.GetValue("material"));
            Assert.Equal("telit", tank.Faction);
            Assert.NotNull(tank.ModuleConfig.GetChildNode("aspect/weapon"));
        }

        [Fact]
        public void UnitsAreSpawnedReplacedChangeTeamAndAreFound()
        {
            RunningGame.StartMap("Hot Seat");
            var added = new List<Unit>();
            // Subscribed before spawning so that the scout's OnUnitAdded event is seen.
            Game.Units.OnUnitAdded += (s, e) => added.Add(e.Unit);
            var scout = Spawn("scout", 1, 5, 5);
            Assert.Same(scout, Game.Map.Units[new Hex(5, 5)]);
            Assert.Same(scout, Game.Units.GetUnit(scout.Id));
            Assert.Contains(scout, added);
            Assert.Contains(scout, Game.Units.GetUnitsOfTeam(1));

            // Replace keeps the id and the hex and swaps the template; a frame is run for the new
            // visual, as in Spawn.
            var tank = Game.Units.Replace(scout.Id, "tank");
            UnityEngine.EngineLoop.RunFrames(1);
            Assert.Equal("tank", Game.Units.GetUnit(scout.Id).Template.Name);
            Assert.Equal(new Hex(5, 5), tank.Placement.Position);

            Game.Units.ChangeTeam(tank, 2);
            Assert.Contains(tank, Game.Units.GetUnitsOfTeam(2));
            Assert.True(tank.IsEnemy(1));
            // Once the tank belongs to team 2, it is among the threats to unit 1 at (5,4), next to
            // the tank at (5,5).
            Assert.Contains(tank, Game.Units.FindThreats(Game.Units.GetUnit(1), new Hex(5, 4)));

            // Create makes a unit that is not placed on the map.
            var created = Game.Units.Create("scout", 1);
            Assert.False(created.Placement.IsOnMap);
            // The tank is taken off the map before it is removed, and afterwards neither its id
            // nor its hex finds it.
            tank.RemoveFromMap();
            Game.Units.Remove(tank);
            Assert.Null(Game.Units.GetUnit(scout.Id));
            Assert.Null(Game.Map.Units[new Hex(5, 5)]);
        }

        [Fact]
        public void MovingSpendsMovementAndEntersFieldsOnTheWay()
        {
            RunningGame.StartMap("Hot Seat");
            var tank = Game.Units.GetUnit(1);
            var entered = new List<Hex>();
            var left = new List<Hex>();
            Game.Map.Trigger.Global.UnitEntered += (s, e) => entered.Add(e.Field);
            Game.Map.Trigger.Global.UnitLeft += (s, e) => left.Add(e.Field);
            var actions = tank.Modules.FindFirst<ActionModule>();
            var movement = tank.Modules.FindFirst<MovementModule>();
            Assert.True(movement.CanMove());

            RunningGame.Move(tank, new Hex(5, 3));
            Assert.Equal(new Hex(5, 3), tank.Placement.Position);
            Assert.Null(Game.Map.Units[new Hex(3, 3)]);
            Assert.Same(tank, Game.Map.Units[new Hex(5, 3)]);
            // The move from (3,3) to (5,3) records only the destination as entered and only the
            // start as left. After it the Move action is spent and the tank cannot move.
            Assert.Equal(new[] { new Hex(5, 3) }, entered);
            Assert.Equal(new[] { new Hex(3, 3) }, left);
            Assert.False(actions.HasAction(ActionType.Move));
            Assert.False(movement.CanMove());
        }

        [Fact]
        public void AttacksDealWeaponDamageDrawCounterFireAndKill()
        {
            RunningGame.StartMap("Hot Seat");
            var tank = Game.Units.GetUnit(1);
            var enemy = Spawn("tank", 2, 4, 3);
            var enemyHealth = enemy.Modules.FindFirst<HealthModule>();
            var tankHealth = tank.Modules.FindFirst<HealthModule>();

            RunningGame.Play(new UnitInteractOrder(tank, enemy));
            // 35 +-5% through 20% armour: 27 to 30 lost; the counter fire deals the same scaled by
            // the defender's remaining health.
            Assert.InRange(enemyHealth.MaxHitpoints - enemyHealth.Hitpoints, 27, 30);
            Assert.InRange(tankHealth.MaxHitpoints - tankHealth.Hitpoints, 18, 23);
            Assert.False(tank.Modules.FindFirst<ActionModule>().HasAction(ActionType.Attack));

            var scout = Spawn("scout", 1, 4, 4);
            // The enemy is left with 1 hitpoint, so the scout's attack kills it. died uses |= so
            // that later death events of other units cannot reset it.
            enemyHealth.ApplyDamage(null, enemyHealth.Hitpoints - 1);
            bool died = false;
            Game.Units.OnUnitDied += (s, e) => died |= e.Unit == enemy;
            RunningGame.Play(new UnitInteractOrder(scout, enemy));
            Assert.True(died);
            Assert.Null(Game.Units.GetUnit(enemy.Id));
            // A map object appears on the dead enemy's hex. The scout keeps full health, so no
            // counter fire came back.
            Assert.Contains(Game.MapObjects.GetMapObjects(), o => o.Position == new Hex(4, 3));
            Assert.Equal(scout.Modules.FindFirst<HealthModule>().MaxHitpoints, scout.Modules.FindFirst<HealthModule>().Hitpoints);
        }

        [Fact]
        public void FactoriesProduceContainersCarryAndTheUnitsAbilitiesWork()
        {
            RunningGame.StartMap("Hot Seat");
            var factory = Spawn("factory", 1, 6, 2);
            var material = factory.Resources.GetValue("material");
            RunningGame.Play(new ProduceUnitOrder(factory, "tank"));
            // Producing a tank costs the factory 40 material. The tank goes into the factory's
            // container and is not on the map.
            Assert.Equal(material - 40, factory.Resources.GetValue("material"));
            var built = factory.Modules.FindFirst<ContainerModule>().GetLoadedUnits().Single();
            var produced = Game.Units.GetUnit(built.Id);
            Assert.Equal("tank", produced.Template.Name);
            Assert.False(produced.Placement.IsOnMap);

            var transporter = Spawn("transporter", 1, 5, 5);
            var scout = Game.Units.GetUnit(2);
            // Moving the scout onto the transporter's hex loads it and takes it off the map.
            RunningGame.Move(scout, new Hex(5, 5));
            var cargo = transporter.Modules.FindFirst<ContainerModule>();
            Assert.True(cargo.HasLoaded(scout));
            Assert.False(scout.Placement.IsOnMap);
            RunningGame.EndTurn();
            RunningGame.EndTurn();
            // After two turn ends the transporter unloads the scout at (6,6), and the container no
            // longer holds it.
            RunningGame.Play(new UnloadUnitOrder(transporter, scout, new Hex(6, 6)));
            Assert.Equal(new Hex(6, 6), scout.Placement.Position);
            Assert.False(cargo.HasLoaded(scout));

            var truck = Spawn("repairtruck", 1, 7, 6);
            var health = scout.Modules.FindFirst<HealthModule>();
            health.ApplyDamage(null, 30);
            RunningGame.Play(new UnitInteractOrder(truck, scout));
            // The repair takes back part of the 30 damage.
            Assert.True(health.Hitpoints > health.MaxHitpoints - 30);
            // Its repair is spent for this turn.
            health.ApplyDamage(null, 30);
            Assert.False(truck.Modules.FindFirst<InteractModule>().CanInteractWith(scout).Possible);

            var hacker = Spawn("hacker", 2, 7, 2);
            // The team 2 hacker's interaction turns the factory over to team 2.
            RunningGame.Play(new UnitInteractOrder(hacker, factory));
            Assert.Equal(2, factory.Team);

            var layer = Spawn("minelayer", 2, 9, 4);
            RunningGame.Play(new LayMineOrder(layer, new Hex(9, 5)));
            // The order places a unit with the "mine" template on the target hex.
            Assert.Equal("mine", Game.Map.Units[new Hex(9, 5)].Template.Name);

            var artillery = Spawn("artillery", 2, 10, 2);
            // The artillery starts undeployed with 0 attack power. Interacting with itself
            // switches it to deployed.
            Assert.Equal("undeployed", artillery.Modules.FindFirst<ModeModule>().CurrentModeName);
            Assert.Equal(0f, artillery.Properties.Get("attackpower"));
            RunningGame.Play(new UnitInteractOrder(artillery, artillery));
            Assert.Equal("deployed", artillery.Modules.FindFirst<ModeModule>().CurrentModeName);

            var sleeper = Game.Units.GetUnit(3);
            RunningGame.Play(new SleepOrder(sleeper));
            Assert.True(sleeper.Modules.FindFirst<ActionModule>().IsSleeping);

            var veteran = Game.Units.GetUnit(1);
            var experience = veteran.Modules.FindFirst<ExperienceModule>();
            // 5 experience gives rank 1, and upgrade "A1" then adds 0.25 to the 0.2 base armour,
            // giving 0.45 to three decimals.
            experience.GrantExperience(5);
            Assert.Equal(1, experience.Rank);
            RunningGame.Play(new UpgradeOrder(veteran, "A1"));
            Assert.Equal(0.2f + 0.25f, veteran.Properties.Get("armor"), 3);
        }

        [Fact]
        public void UnitStateSavesAndLoadsWithTheGame()
        {
            RunningGame.StartMap("Hot Seat");
            var scout = Game.Units.GetUnit(2);
            scout.Modules.FindFirst<HealthModule>().ApplyDamage(null, 25);
            var factory = Spawn("factory", 1, 6, 2);
            var artillery = Spawn("artillery", 2, 10, 2);
            factory.Resources.ChangeAmount("material", -30);
            int material = factory.Resources.GetValue("material");
            // A fresh serializer with a battleworldsmap root receives the map state, including a
            // health node for unit 2.
            var state = ResourceManager.CreateSerializer("<battleworldsmap />", "battleworldsmap");
            Game.SaveMapState(state);
            Assert.NotNull(state.GetChildNode("units/unit[@id='2']/health"));

            // After leaving, the loaded state must restore everything. This covers the scout's
            // remaining 35 hitpoints after 25 damage, the factory's lowered material, the scout's
            // hex and the undeployed artillery's 0 attack power.
            Game.Leave();
            Game.LoadMapState(state);
            Assert.Equal(35, Game.Units.GetUnit(2).Modules.FindFirst<HealthModule>().Hitpoints);
            Assert.Equal(material, Game.Units.GetUnit(factory.Id).Resources.GetValue("material"));
            Assert.Equal(new Hex(3, 5), Game.Units.GetUnit(2).Placement.Position);
            Assert.Equal(0f, Game.Units.GetUnit(artillery.Id).Properties.Get("attackpower"));
        }

        [Fact]
        public void HiddenUnitsCutMovesAndMinesStopAndStunTheirEnemy()
        {
            RunningGame.StartMap("Hot Seat");
            var layer = Spawn("minelayer", 2, 5, 2);
            RunningGame.Play(new LayMineOrder(layer, new Hex(5, 3)));
            var mine = Game.Map.Units[new Hex(5, 3)];
            // The mine at (5,3) is hidden from team 1, and the tank's path to (6,3) still runs
            // through it.
            Assert.True(mine.IsHiddenFor(1));
            var tank = Game.Units.GetUnit(1);
            var path = tank.Modules.FindFirst<MovementModule>().FindPath(new Hex(6, 3)).ToList();
            Assert.Contains(new Hex(5, 3), path);
            RunningGame.Play(new MoveOrder(tank, path));
            // The move ends on the mine's hex. The mine is removed and the tank has 0 movement
            // points left.
            Assert.Equal(new Hex(5, 3), tank.Placement.Position);
            Assert.Null(Game.Units.GetUnit(mine.Id));
            Assert.Equal(0f, tank.Properties.Get("movementPoints"));

            // A hidden unit without a sensor stops a mover before it, here on the first hex.
            var hidden = Spawn("scout", 2, 8, 5);
            hidden.Hide();
            var scout = Spawn("scout", 1, 7, 5);
            // With the hidden scout on (8,5), the move towards (9,5) leaves team 1's scout on
            // (7,5).
            RunningGame.Move(scout, new Hex(9, 5));
            Assert.Equal(new Hex(7, 5), scout.Placement.Position);
            RunningGame.EndTurn();
            Assert.Equal(2, Game.Processor.CurrentPlayer.Team);
        }

        [Fact]
        public void SelectingAndHoveringHexesSelectsUnits()
        {
            RunningGame.StartMap("Hot Seat");
            var selected = new List<Unit>();
            Game.Units.OnUnitSelected += (s, e) => selected.Add(e.Unit);
            // Selecting the tank's hex selects unit 1 and raises OnUnitSelected.
            Game.Map.SelectHex(new Hex(3, 3));
            Assert.Same(Game.Units.GetUnit(1), Game.Units.SelectedUnit);
            Assert.Same(Game.Units.GetUnit(1), selected.Last());
            Game.Map.HoverHex(new Hex(3, 5));

            // With 1 as the step, selection goes from unit 1 to unit 2. After unit 2 sleeps, the
            // same step from unit 2 returns to unit 1.
            Game.Units.SelectNextUnit(Game.Units.SelectedUnit, 1);
            Assert.Same(Game.Units.GetUnit(2), Game.Units.SelectedUnit);
            Game.Units.ToggleSelectedUnitSleeping();
            // Toggling sleep goes through the order dispatcher, so the test waits until the
            // dispatcher is empty before checking.
            RunningGame.RunUntil(() => Game.OrderDispatcher.IsEmpty);
            Assert.True(Game.Units.GetUnit(2).Modules.FindFirst<ActionModule>().IsSleeping);
            Game.Units.SelectNextUnit(Game.Units.SelectedUnit, 1);
            Assert.Same(Game.Units.GetUnit(1), Game.Units.SelectedUnit);
        }

        [Fact]
        public void OrdersSerializeToTheSameOrder()
        {
            RunningGame.StartMap("Hot Seat");
            var tank = Game.Units.GetUnit(1);
            var orders = new Order[]
            {
                new MoveOrder(tank, new List<Hex> { new Hex(4, 3), new Hex(5, 3) }),
                new UnitInteractOrder(tank, Game.Units.GetUnit(3)),
                new PlayerOrder(Game.Processor, PlayerOrder.ActionType.EndTurn),
                new ProduceUnitOrder(tank, "scout"),
            };
            foreach (var order in orders)
            {
                // Every order gets the same fixed id before the round trip.
                order.Id = 7;
                var node = ResourceManager.CreateSerializer("<order />", "order");
                OrderFactory.SerializeOrder(order, node);
                var copy = OrderFactory.DeserializeOrder(node);
                Assert.IsType(order.GetType(), copy);
                var again = ResourceManager.CreateSerializer("<order />", "order");
                OrderFactory.SerializeOrder(copy, again);
                // The copy has the same type, and serializing it again gives exactly the same
                // string as the original did.
                Assert.Equal(node.GetAsString(), again.GetAsString());
            }
        }
    }
}
