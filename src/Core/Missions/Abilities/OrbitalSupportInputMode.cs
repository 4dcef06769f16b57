/*
 * Runs an input mode that lets a team call in an orbital drop of a fixed four-unit squad. Start
 * creates the squad units. It then gathers the hexes reachable by the team's land units as the
 * legal drop zone and highlights that zone. Each hover change assigns every squad member the
 * nearest free legal hex around the hovered one and highlights those targets. A mouse-up with any
 * button other than SELECT hands the squad and its positions to the player abilities, and Stop
 * removes squad units still held and clears both highlights.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GalsaNia.BW.Game.Core;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Input;
using GalsaNia.BW.Game.Core.Highlights;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Units.Modules;

namespace GalsaNia.BW.Game.Core.Missions.Abilities
{
    public class OrbitalSupportInputMode : InputMode
    {
        #region Fields

        protected int _team;
        protected Map _map;
        protected UnitManager _units;
        protected PlayerAbilities _abilities;

        protected Hex? _mouseOverHex;
        protected Overlay _legalDropPositionsHighlight;
        protected Overlay _targetFieldsHighlight;

        /// <summary>
        /// Each name is passed to UnitManager.Create in list order, which is also the order in
        /// which members claim hexes in FindDropPositions, so earlier names get the hexes closest
        /// to the hovered one.
        /// </summary>
        private List<string> _dropSquadTemplateNames = new List<string> { "buggy", "infantrybot", "jeep", "lighttank" };
        private List<Unit> _dropSquad = new List<Unit>();

        private Dictionary<Unit, Hex> _dropPositions = new Dictionary<Unit, Hex>();
        private HashSet<Hex> _legalDropPositions = new HashSet<Hex>();

        #endregion

        #region Constructors

        public OrbitalSupportInputMode(GameInstance game, int team)
        {
            _map = game.Map;
            _units = game.Units;
            _abilities = game.Abilities;
            _team = team;

            // Two separate overlays let the drop zone and the per-member targets be cleared
            // independently; update clears only the target overlay.
            _legalDropPositionsHighlight = new MobilityOverlay(_map.Highlights);
            _targetFieldsHighlight = new MobilityOverlay(_map.Highlights);
        }

        #endregion

        #region Input Functions


        public override void mouseUp(InputManager.MouseFunction button)
        {
            // The squad is requested before the hex is selected; SpawnDropSquad does nothing when
            // no drop positions were found, but the hex is still selected.
            if (_mouseOverHex.HasValue && button != InputManager.MouseFunction.SELECT)
            {
                SpawnDropSquad();
                _map.SelectHex(_mouseOverHex);
            }
        }

        #endregion

        #region InputMode Functions

        /// <summary>
        /// Set things up and do things when the mode starts.
        /// </summary>
        public override void Start(Hex? mouseOverHex)
        {
            _mouseOverHex = mouseOverHex;
            // Order matters: update needs both the squad and the legal hex set, so both are built
            // before it runs.
            CreateDropSquad();
            FindLegalHexPositions();
            update();
        }

        /// <summary>
        /// Assumes every unit tagged "land" has a MovementModule. With no hex hovered when the mode
        /// starts, the highlight's origin is the default hex.
        /// </summary>
        private void FindLegalHexPositions()
        {
            _legalDropPositions.Clear();
            var landUnits = _units.GetUnitsOfTeam(_team).Where(unit => unit.Tags.Contains("land"));
            foreach (var landUnit in landUnits)
            {
                MovementModule movement = landUnit.Modules.FindFirst<MovementModule>();
                _legalDropPositions.UnionWith(movement.FindReachableFields());
            }
            _legalDropPositionsHighlight.Clear(HighlightSet.Behavior.Instant);
            _legalDropPositionsHighlight.Add(_legalDropPositions, HighlightType.DEPLOYMENT_ZONE, _mouseOverHex.GetValueOrDefault());
        }

        public override void Stop()
        {
            base.Stop();
            DisbandDropSquad();
            _legalDropPositionsHighlight.Clear(HighlightSet.Behavior.Instant);
            _targetFieldsHighlight.Clear(HighlightSet.Behavior.Instant);
        }

        public override void setMouseOverHex(Hex? mouseOverHex)
        {
            // Nullable equality treats two nulls as equal, so staying on one hex or staying off
            // the map triggers no recomputation.
            if (_mouseOverHex == mouseOverHex)
            {
                return;
            }
            _mouseOverHex = mouseOverHex;
            _map.HoverHex(mouseOverHex);
            update();
        }

        protected virtual void update()
        {
            _targetFieldsHighlight.Clear(HighlightSet.Behavior.Instant);

            if (!_mouseOverHex.HasValue || !_mouseOverHex.HasValue)
            {
                return;
            }

            FindDropPositions(_mouseOverHex.Value);
        }

        #endregion

        /// <summary>
        /// Greedy assignment: members in squad order each take the closest legal, not yet taken hex
        /// that their own movement module accepts. For example, hovering legal hex H, the first
        /// member gets H itself if its module allows it, the next gets a hex at distance 1, and so
        /// on; OrderBy is stable, so ties keep the set's enumeration order.
        /// </summary>
        private void FindDropPositions(Hex hex)
        {
            _dropPositions.Clear();

            _targetFieldsHighlight.Clear(HighlightSet.Behavior.Instant);

            if (!_mouseOverHex.HasValue || !_mouseOverHex.HasValue || !_legalDropPositions.Contains(_mouseOverHex.Value))
            {
                return;
            }

            var spawnPoint = _mouseOverHex.Value;
            foreach (var squadMember in _dropSquad)
            {
                MovementModule movementModule = squadMember.Modules.FindFirst<MovementModule>();

                // Hexes given to earlier members are excluded; the lazy query is evaluated within
                // this iteration, before the dictionary gains the current member, and the cast to
                // Hex? makes FirstOrDefault return null rather than a default hex when nothing
                // qualifies.
                var availablePositions = _legalDropPositions.Except(_dropPositions.Values);
                // If no free hex is legal for this member, the squad cannot drop here, so the
                // positions are emptied and SpawnDropSquad skips the request.
                Hex? position = availablePositions.OrderBy(field => field.Distance(spawnPoint)).
                    Where(pos => movementModule.IsLegalHex(pos, false)).Cast<Hex?>().FirstOrDefault();
                if (!position.HasValue)
                {
                    _dropPositions.Clear();
                    return;
                }
                _dropPositions[squadMember] = position.Value;
            }

            // Highlights are added only after every member was placed, so a partial assignment is
            // never shown.
            foreach (Hex position in _dropPositions.Values)
            {
                _targetFieldsHighlight.Add(position, HighlightType.ACCESSABLE);
            }
        }

        private void CreateDropSquad()
        {
            foreach (var squadMemberName in _dropSquadTemplateNames)
            {
                _dropSquad.Add(_units.Create(squadMemberName, _team));
            }
        }

        /// <summary>
        /// Removes only units still in the squad list; after a successful request the list is
        /// empty, so dropped units are left to the ability.
        /// </summary>
        private void DisbandDropSquad()
        {
            foreach (var squadMember in _dropSquad)
            {
                _units.Remove(squadMember);
            }
        }

        private void SpawnDropSquad()
        {
            // The positions are empty when the hovered hex is not a legal drop point, or when a
            // member has no free legal hex, so the request is skipped.
            if (_dropPositions.Count > 0)
            {
                var supportUnits = new List<OrbitalSupportUnit>();
                foreach (var squadMember in _dropSquad)
                {
                    // Every member lands facing north.
                    supportUnits.Add(new OrbitalSupportUnit(squadMember, _dropPositions[squadMember], SegmentDirection.North));
                }
                _abilities.RequestOrbitalSupport(supportUnits);
                // Clearing hands the units over: Stop no longer removes them, and later hover
                // changes find no members to place.
                _dropSquad.Clear();
            }
        }
    }
}
