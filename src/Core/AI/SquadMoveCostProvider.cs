using System;
using System.Collections.Generic;
using System.Linq;

using GalsaNia.BW.Game.Core.Layers;
using GalsaNia.BW.Game.Core.Maps;
using GalsaNia.BW.Game.Core.Units.Modules;
using GalsaNia.BW.Game.Core.Utils;
using GalsaNia.BW.Game.Core.Units;

namespace GalsaNia.BW.Game.Core.AI
{
	/// <summary>
	/// MovementCostProvider für das Regiment integriert die Bewegungskosten der einzelnen Units.
	/// </summary>
	public class SquadMoveCostProvider: INavNodeCostProvider
	{
        private Squad _squad;
        private Map _map;
        
        /// <summary>
        /// MovecostField-ID zu MovementFactor
        /// </summary>
        private Dictionary<int, float> _mcLookup = new Dictionary<int, float>();

        
        /// <summary>
        /// Konstruktor für das gegebene Regiment auf der gegebenen Karte.
        /// </summary>
		public SquadMoveCostProvider(Squad squad, Map map)
		{
            _squad = squad;
            _map = map;
        }

        /// <summary>
        /// Leere den Zwischenspeicher für Bodenartmultiplikatoren.
        /// </summary>
        public void ClearCache()
        {
            _mcLookup.Clear();            
        }

        /// <summary>
        /// Überprüfen ob der Weg abgegangen werden darf. Jeder Weg ist erlaubt.
        /// </summary>
        /// <param name="lastHex">ein Hex vor dem Zielhex</param>
        /// <param name="fromHex">das Hex an dem wir zunächst losgehen</param>
        /// <param name="nextHex">Das nächste Hex wo wir hinwolle</param>
        /// <returns></returns>
        public bool Validate(Hex lastHex, Hex fromHex, Hex nextHex)
		{
			return true;
        }


        public bool IsValidEndPoint(Hex pos)
        {
            return true;
        }

        /// <summary>
        /// Bestimme die maximale Preismodifikation aus der Liste aller Einheiten im regiment.
        /// </summary>
        /// <param name="moveCostId">Bewegungskosten-ID zu der die Preismodifikation bestimmt werden soll</param>
        /// <returns>Der multiplikative Faktor für die Preise, -1 falls nicht passierbar</returns>
        public float GetNormalizedMaxMoveCost(int moveCostId)
        {
            float retVal;
            if (_mcLookup.TryGetValue(moveCostId, out retVal))
            {
                return retVal;
            }
            // Each unit's cost is divided by its movement points, and the slowest unit sets the
            // factor. Example: cost 2 with 4 MP gives 0.5, cost 3 with 3 MP gives 1.0, so the
            // factor is 1.0.
            retVal = 0;
            foreach (var unit in _squad.Members.Select(ua => ua.Unit))
            {
                var movementModule = unit.Modules.FindFirst<MovementModule>();
                // Units that cannot move are ignored; if none can move, the factor is 0.
                if (movementModule == null || movementModule.MovementPoints <= 0)
                {
                    continue;
                }
                // Anteilige Kosten der Einheit
                int cost = movementModule.MoveCostProvider.GetCost(moveCostId);
                if (cost < 0)
                {
                    // The result -1 is returned without being cached, so it is recomputed on each
                    // call.
                    return -1;
                }
                int mp = movementModule.MovementPoints;
                float normalizedCost = cost / (float)mp;
                retVal = Math.Max(normalizedCost, retVal);
            }
            _mcLookup[moveCostId] = retVal;
            return retVal;
        }

        /// <summary>
        /// Bestimme ob man von Feld zu Feld durch kommt.
        /// </summary>
        /// <param name="fromHex">das von Feld</param>
        /// <param name="nextHex">das nach Feld</param>
        /// <returns>Möglichkeit</returns>
        private bool IsTransitionPossible(Hex fromHex, Hex nextHex)
        {
            // A step between two street hexes is always allowed, whatever the ground transit rules
            // say.
            if (_map.Streets[fromHex] > 0 && _map.Streets[nextHex] > 0)
            {
                return true;
            }
            int mtgFrom = _map.Grounds[fromHex];
            int mtgTo = _map.Grounds[nextHex];
            foreach (var unit in _squad.Members.Select(ua => ua.Unit))
            {
                var movementModule = unit.Modules.FindFirst<MovementModule>();
                if (movementModule == null || movementModule.MovementPoints <= 0)
                {
                    continue;
                }

                // If any single unit cannot make the ground transition, the whole squad is
                // blocked.
                int transitCost = movementModule.MoveCostProvider.GetTransitCost(mtgFrom, mtgTo);
                if (transitCost < 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Überprüfen ob man in eine Node geht und ermittlung der dafür benötigten Energie.
        /// </summary>
        /// <param name="nextHex">die Node nach der untersucht werden soll</param>
        /// <param name="combinedCost">Kosten die bisher aufgebraucht wurden</param>
        /// <param name="fromHex">Von welcher Node man kommt</param>
        /// <returns>-1 falls  die Node nicht zugänglich ist, sonst wie viel Energie man für den Weg zu der Node braucht</returns>
        public int GetNodeEntryCost(Hex nextHex, int combinedCost, Hex fromHex)
        {
            if (!IsTransitionPossible(fromHex, nextHex))
            {
                return -1;
            }
            
            int moveCostId;
            int streetTypeOfnextHex = _map.Streets[nextHex];
            // A street on the target hex overrides the ground's move-cost ID.
            if (streetTypeOfnextHex > 0)
            {
                moveCostId = _map.Streets.StreetDefintions.GetEntry(streetTypeOfnextHex).MovecostID;
            }
            else
            {
                moveCostId = _map.Grounds.GetGroundDefinitionOfField(nextHex).MovecostID;
            }

            var moveCostFactor = GetNormalizedMaxMoveCost(moveCostId);

            if (moveCostFactor >= 0f)
            {
                // The factor is scaled to an integer cost, so 1.0 gives 100 and 0.5 gives 50.
                // combinedCost is not used.
                return (int) (100f * moveCostFactor);
            }
            return -1;
        }
	}
}
