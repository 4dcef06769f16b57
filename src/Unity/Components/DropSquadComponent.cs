/*
 * Shows orbital drops and extractions. The component registers itself as OrbitalSupport's
 * visualization and spawns a team-colored drop ship over the average position of the units
 * involved. After TouchDownTime seconds it tells OrbitalSupport to complete the drop or
 * extraction. The ship then stays until its animation stops and is destroyed. A new drop or
 * extraction replaces any ship still shown, and Abort clears everything.
 */
using System.Linq;
using GalsaNia.BW.Game.Core.Missions.Abilities;
using GalsaNia.BW.Game.Unity.Components.Projectiles;
using UnityEngine;

namespace GalsaNia.BW.Game.Unity.Components
{
    [AddComponentMenu("GalsaNia/Battleworlds/Units/Drop Squad")]
    class DropSquadComponent : GameComponent, IOrbitalSupportVisualization
    {
        /// <summary>
        /// Seconds from spawning the ship until the drop or extraction is completed.
        /// </summary>
        public float TouchDownTime = 3;
        public GameObject DropShipPrefab;
        private OrbitalDropSquad _dropSquad;
        private OrbitalExtraction _extraction;
        private float _dropCountdown;
        private GameObject _dropShip;

        private GameViewComponent _view;
        private UnitManagerComponent _units;

        /// <summary>
        /// Leaves any pending extraction set. UpdateComponent serves the drop first, so such an
        /// extraction completes only after the drop does.
        /// </summary>
        public void DropSquad(OrbitalDropSquad dropSquad)
        {
            if (_dropShip != null)
            {
                Destroy(_dropShip);
            }
            _dropSquad = dropSquad;
            _dropCountdown = TouchDownTime;

            var touchdown = CalculateTouchDownPos(_dropSquad.Units.Select(u => u.Position));
            _dropShip = FX.Spawn(DropShipPrefab, touchdown, Quaternion.identity);
            int teamID = _dropSquad.Team;
            SetUnitColorRecursive(_dropShip.transform, _units.GetUnitColor(teamID));
        }

        public void Extract(OrbitalExtraction extraction)
        {
            if (_dropShip != null)
            {
                Destroy(_dropShip);
            }
            _extraction = extraction;
            _dropCountdown = TouchDownTime;

            var touchdown = CalculateTouchDownPos(_extraction.Units.Select(u => u.Placement.Position));
            _dropShip = FX.Spawn(DropShipPrefab, touchdown, Quaternion.identity);
            int teamID = _extraction.Team;
            SetUnitColorRecursive(_dropShip.transform, _units.GetUnitColor(teamID));
        }

        public void Abort()
        {
            if (_dropShip != null)
            {
                Destroy(_dropShip);
            }
            _dropShip = null;
            _dropSquad = null;
            _extraction = null;
        }

        /// <summary>
        /// Walks all descendants depth-first, but not parent itself. Reading renderer.material
        /// gives each renderer its own material copy, so the tint leaves the shared material
        /// unchanged.
        /// </summary>
        private void SetUnitColorRecursive(Transform parent, Color color)
        {
            foreach (Transform child in parent)
            {
                if (child.renderer)
                {
                    child.renderer.material.SetColor("_UnitColor", color);
                }
                SetUnitColorRecursive(child, color);
            }
        }

        /// <summary>
        /// Averages the world positions of the hexes and sets y to 0. For example, hexes at (0,0,0)
        /// and (2,0,4) give (1,0,2). Expects at least one position.
        /// </summary>
        private Vector3 CalculateTouchDownPos(System.Collections.Generic.IEnumerable<Core.Hex> positions)
        {
            var result = new Vector3();
            foreach (var hex in positions)
            {
                result += _view.HexToWorld(hex);
            }
            result /= positions.Count();
            result.y = 0;

            return result;
        }

        /// <summary>
        /// Returns false, leaving OrbitalSupport untouched, if the view or unit manager component
        /// is missing.
        /// </summary>
        public override bool InitializeComponent()
        {
            _view = GameApp.Components.Find<GameViewComponent>();
            if (_view == null) return false;
            _units = GameApp.Components.Find<UnitManagerComponent>();
            if (_units == null) return false;

            OrbitalSupport.Visualization = this;

            return true;
        }

        public override void DeinitializeComponent()
        {
            OrbitalSupport.Visualization = null;
        }

        /// <summary>
        /// The countdown ends only when it drops below 0. For example, TouchDownTime 3 with 1
        /// second per tick completes on the fourth tick.
        /// </summary>
        public override void UpdateComponent(float deltaTime)
        {
            if (_dropSquad != null)
            {
                _dropCountdown -= deltaTime;
                if (_dropCountdown < 0)
                {
                    OrbitalSupport.CompleteOribtalSupport(_dropSquad);
                    _dropSquad = null;
                    _dropCountdown = 0;
                }
            }
            else if (_extraction != null)
            {
                _dropCountdown -= deltaTime;
                if (_dropCountdown < 0)
                {
                    OrbitalSupport.CompleteOrbitalExtraction(_extraction);
                    _extraction = null;
                    _dropCountdown = 0;
                }
            }
            else if (_dropShip != null)
            {
                // Reached only once no drop or extraction is pending; the ship is kept while its
                // animation plays.
                Animation anim = _dropShip.GetComponentInChildren<Animation>();
                if (!anim.isPlaying)
                {
                    Destroy(_dropShip);
                    _dropShip = null;
                }
            }
        }
    }
}
