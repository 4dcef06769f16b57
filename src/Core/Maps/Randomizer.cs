/*
 * Generates a random map: CompleteRebuild overwrites every ground cell and then spawns units and
 * map objects, both driven by one list of points of interest. randomizeGrounds scatters one point
 * per 8×8 block and types it as base, mountain or battlefield, then derives each hex's ground id
 * from the weighted influence of nearby points. randomizeUnits walks the same list to place
 * buildings, mountain objects and opposing squads. The map, the managers, the point list, the team
 * and the counters are fields set during CompleteRebuild, so the other methods rely on it having
 * run and on grounds being built before units.
 */
using System;
using System.Collections.Generic;
using GalsaNia.BW.Game.Core.MapObjects;
using GalsaNia.BW.Game.Core.Units;

namespace GalsaNia.BW.Game.Core.Maps
{
    public class Randomizer
    {
        private Random _rand;
        private int _team;
        private UnitManager _unitManager;
        private MapObjectManager _moManager;
        private Map _map;
        /// <summary>
        /// Caps how many units one rebuild spawns. The counter it is checked against is reset in
        /// CompleteRebuild.
        /// </summary>
        private int UNIT_LIMIT = 5900;

        public Randomizer()
        {
            _rand = new Random();
        }

        private enum POIType {BASE, MOUNTAIN, BATTLEFIELD}

        private class PointOfInterest
        {
            public Hex Position;
            public POIType Type;
            public int Weight;

            public PointOfInterest(Hex position, POIType type, int weight)
            {
                Position = position;
                Type = type;
                Weight = weight;
            }
        }

        private List<PointOfInterest> pois;
        private int _unitCounter;
        private int _lastUnitId;

        public void CompleteRebuild(GameApplication app)
        {
            _map = app.Game.Map;
            _unitCounter = 0;
            _unitManager = app.Game.Units;
            _moManager = app.Game.MapObjects;
            randomizeGrounds(app.Game.Map.Grounds);
            randomizeUnits();
        }

        private void randomizeStreets()
        {
            for (var i=0; i<pois.Count/4; i++) {
                
                var idx1 = GetPointOfInterestIdx(_rand.Next(pois.Count), -1);
                var idx2 = GetPointOfInterestIdx(_rand.Next(pois.Count), idx1);

                if (idx1 < 0 || idx2 < 0) {
                    continue;
                }
                
                var poi1 = pois[idx1];
                var poi2 = pois[idx2];
                if (poi1.Position.Distance(poi2.Position) > 20) {
                    continue;
                }

                var sid = 3;
                
                if (poi1.Type == POIType.MOUNTAIN || poi2.Type == POIType.MOUNTAIN) {
                    sid = -1;
                } else if (poi1.Type == POIType.BASE || poi2.Type == POIType.BASE) {
                    sid = 1;
                }
                
                if (sid > 0) {
                    BuildStreetBetween(poi1.Position, poi2.Position, sid);    
                }

            }
            _map.Streets.BroadcastChanges();
        }

        private void BuildStreetBetween(Hex startHex, Hex targetHex, int streetId)
        {
            var upgradeMap = new System.Collections.Generic.Dictionary<int, int>();
            upgradeMap[-1] = -1;
            upgradeMap[1] = 1;
            upgradeMap[2] = 3;
            upgradeMap[3] = 6;
            
            List<Hex> path = null;
            if (path == null || path.Count <= 3) {
                return;
            }
            
            foreach (var hex in path) {
                if (streetId == 3 && _map.Grounds[hex] == 120) {
                    _map.Streets[hex] = 1;
                }
                else if (streetId == 1 && _map.Grounds[hex] == 105) {
                    _map.Streets[hex] = 3;
                } else {
                    _map.Streets[hex] = streetId;
                }
            }
        }

        /// <summary>
        /// Searches from startIdx to the end, then wraps from 0 up to startIdx, for the first point
        /// of the given type other than excludeIdx. Returns -1 when none matches.
        /// </summary>
        private int GetPointOfInterestIdx(int startIdx, POIType pOIType, int excludeIdx)
        {
            for (var i = startIdx; i < pois.Count; i++) {
                if (pois[i].Type == pOIType && i != excludeIdx) {
                    return i;
                }
            }
            for (var i = 0; i < startIdx; i++) {
                if (pois[i].Type == pOIType && i != excludeIdx) {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns startIdx unless it equals excludeIdx, in which case it returns the next index,
        /// wrapping to 0. It returns -1 only when no other index exists, as with an empty list or a
        /// single point that is excluded.
        /// </summary>
        private int GetPointOfInterestIdx(int startIdx, int excludeIdx)
        {
            for (var i = startIdx; i < pois.Count; i++) {
                if (i != excludeIdx) {
                    return i;
                }
            }
            for (var i = 0; i < startIdx; i++) {
                if (i != excludeIdx) {
                    return i;
                }
            }

            return -1;
        }

        private void randomizeGrounds(HexFieldMap grounds)
        {
            pois = new List<PointOfInterest>();
            var fieldSize = 8;
            var boundary = 2;
            int minWeight = 4;
            var maxWeight = 10;
            // Each 8×8 block gets one point placed 2 to 5 cells inside it, since Random.Next
            // excludes its upper bound. Blocks at the right or bottom edge can place the point
            // beyond the map when the map size is not a multiple of 8.
            for (var x = 0; x < _map.Width; x += fieldSize) {
                for (var y = 0; y < _map.Height; y += fieldSize) {
                    var coords = new Hex(_rand.Next(x + boundary, x + (fieldSize - boundary)),
                        _rand.Next(y + boundary, y + (fieldSize - boundary)));
                    // Roughly 20% of points become bases, 20% mountains and 60% battlefields, each
                    // with a weight from 4 to 9.
                    var value = _rand.Next(100);
                    if (value < 20) {
                        pois.Add(new PointOfInterest(coords, POIType.BASE, _rand.Next(minWeight, maxWeight)));
                    }
                    else if (value < 40) {
                        pois.Add(new PointOfInterest(coords, POIType.MOUNTAIN, _rand.Next(minWeight, maxWeight)));
                    }
                    else {
                        pois.Add(new PointOfInterest(coords, POIType.BATTLEFIELD, _rand.Next(minWeight, maxWeight)));
                    }
                }
            }

            for (var x = 0; x < grounds.Width; x++) {
                for (var y = 0; y < grounds.Height; y++) {
                    var hex = new Hex(x, y);
                    var hexId = GetNewId(hex);
                    grounds[x, y] = hexId;
                }
            }

            grounds.BroadcastChanges();
        }

        /// <summary>
        /// perimeter sums, over all points, how far the hex lies inside each point's weight.
        /// roughness adds that same amount for bases and subtracts it for mountains. Example with
        /// no other point in range: a hex 2 away from a base of weight 7 gets 5 and 5, so it
        /// returns 120. A hex 1 away from a mountain of weight 6 gets 5 and -5, so it returns 110
        /// or 400 with equal odds.
        /// </summary>
        private int GetNewId(Hex hex)
        {
            var perimeter = 0;
            var roughness = 0;
            foreach (var poi in pois) {
                var add11 = poi.Weight - hex.Distance(poi.Position);
                perimeter += add11 > 0 ? add11 : 0;
                if (poi.Type == POIType.BASE) {
                    var mult11 = poi.Weight - hex.Distance(poi.Position);
                    roughness += mult11 > 0 ? mult11 : 0;
                } else if (poi.Type == POIType.MOUNTAIN) {
                    var diff11 = poi.Weight - hex.Distance(poi.Position);
                    roughness -= diff11 > 0 ? diff11 : 0;
                }
            }

            if (perimeter >= 4) {
                if (roughness > 2) {
                    return 120;
                }
                else if (roughness < 0) {
                    if (_rand.Next(10) < 5) {
                        return 110;
                    }
                    return 400;
                }

                // Only a roughness from 0 to 2 reaches this point, and bonus adds 0 to 2. So
                // perimeter 4 yields 235, 230 or 225, and perimeter 5 plus 2 yields 210.
                var bonus = perimeter + _rand.Next(0, 3);
                if (bonus > 6) {
                    return 210;
                }
                else if (bonus > 5) {
                    return 225;
                }
                else if (bonus > 4) {
                    return 230;
                }
                return 235;
            }
            else if (perimeter >= 3) {
                return 105;
            }
            else if (perimeter >= 2) {
                return 15;
            }
            else if (perimeter >= 1) {
                return 10;
            }

            return 5;
        }


        /// <summary>
        /// Unit ids restart at 0 for each rebuild and rise only when a spawn succeeds.
        /// </summary>
        private void randomizeUnits()
        {
            _team = 1;
            _lastUnitId = 0;

            foreach (var poi in pois) {
                switch (poi.Type) {
                    case POIType.BASE:
                        _team = 1;
                        PlaceBase(poi.Position);
                        break;
                    case POIType.MOUNTAIN:
                        PlaceMapObject(poi.Position);
                        break;
                    case POIType.BATTLEFIELD:
                        // 65% of battlefields get a team 1 squad facing south-east and a team 2
                        // squad starting two columns to the right, facing north-west.
                        if (_rand.Next(100) < 65) {
                            _team = 1;
                            PlaceSquad(_team, poi.Position, SegmentDirection.SouthEast);
                            _team = 2;
                            PlaceSquad(_team, new Hex(poi.Position.X+2, poi.Position.Y), SegmentDirection.NorthWest);
                        }
                        break;
                }
            }

            _map.Units.BroadcastChanges();
        }

        private void PlaceMapObject(Hex hex)
        {
            // Points near the right or bottom edge can lie beyond the map, so those are skipped.
            if (hex.X >= _map.Width || hex.Y >= _map.Height) {
                return;
            }

            var mo = _moManager.Create("Heromountain_01");
            mo.Position = hex;
            mo.Direction = (SegmentDirection)_rand.Next(6);
            _moManager.Add(mo);
        }

        /// <summary>
        /// Half the time, two big buildings face opposite directions (dir and dir + 3 mod 6), each
        /// 1 or 2 hexes from the centre. Otherwise a big building sits on the centre. Each of the
        /// other five directions, rotated by a random offset, then gets a small building 2 to 4
        /// hexes out with 50% chance.
        /// </summary>
        private void PlaceBase(Hex baseCenter)
        {
            int value = _rand.Next(100);
            if (value < 50) {
                var dir = (SegmentDirection)_rand.Next(0, 6);
                PlaceUnit(GetTemplateForBaseBig(), _team, baseCenter.GetNeighbour(dir, _rand.Next(1, 3)), dir);
                dir = (SegmentDirection)(((int)dir + 3) % 6);
                PlaceUnit(GetTemplateForBaseBig(), _team, baseCenter.GetNeighbour(dir, _rand.Next(1, 3)), dir);
            } else if (value < 100) {
                var max = _rand.Next(6);
                for (var i=0; i<6; i++) {
                    var direction = (SegmentDirection) (((int)(i + max)) % 6);
                    if (i == 0) {
                        PlaceUnit(GetTemplateForBaseBig(), _team, baseCenter, direction);
                    }
                    else if (_rand.Next(10) < 5) {
                        PlaceUnit(GetTemplateForBaseSmall(), _team, baseCenter.GetNeighbour(direction, _rand.Next(2, 5)), direction);
                    }
                }
            }
        }

        /// <summary>
        /// Places 2 or 3 rows. After each row the centre moves 1 or 2 hexes the opposite way
        /// (direction + 3 mod 6), so later rows form behind the first.
        /// </summary>
        private void PlaceSquad(int team, Hex centerHex, SegmentDirection direction)
        {
            var maxRows = _rand.Next(2, 4);
            for (var row = 1; row <= maxRows; row++) {
                PlaceRow(team, centerHex, direction, row);
                centerHex = centerHex.GetNeighbour((SegmentDirection) (((int) direction + 3) % 6), _rand.Next(1, 3));
            }
        }

        /// <summary>
        /// Walks 3 to 5 positions and fills each with 30% chance. It steps alternately in direction
        /// + 4 and direction + 5 mod 6, so the row zigzags between those two directions.
        /// </summary>
        private void PlaceRow(int team, Hex centerHex, SegmentDirection direction, int row)
        {
            var maxColumns = _rand.Next(3, 6);
            for (var column=0; column < maxColumns; column++) {
                if (_rand.Next(100) < 30) {
                    PlaceUnit(GetTemplateForRow(row), team, centerHex, direction);
                }
                centerHex = centerHex.GetNeighbour((SegmentDirection) (((int) direction + (column % 2 == 0 ? 4 : 5)) % 6));
            }
        }

        /// <summary>
        /// Odds: 20% radar, 80% gunturret.
        /// </summary>
        private string GetTemplateForBaseSmall()
        {
            switch (_rand.Next(10)) {
                case 0:
                case 1:
			        return "radar";
                case 2:
                default:
                    return "gunturret";
            }
        }

        /// <summary>
        /// Odds: 20% headquarters_i, 30% lightfactory, 50% depot_i.
        /// </summary>
        private string GetTemplateForBaseBig()
        {
            switch (_rand.Next(10)) {
                case 0:
                case 1:
                    return "headquarters_i";
                case 2:
                case 3:
                case 4:
                    return "lightfactory";
                default:
                    return "depot_i";
            }
        }

        /// <summary>
        /// First row: 40% lighttank, 60% infantrybot. Second row: 10% pickup, 10% lighttank, 40%
        /// bigfoot, 40% buggy. Third row: 30% artillery, 20% pickup, 30% helicopter, 20%
        /// rockettank. Any other row gives infantrybot.
        /// </summary>
        private string GetTemplateForRow(int row)
        {
            if (row == 1) {
                int value = _rand.Next(10);
                switch (value) {
                    case 0:
                    case 1:
                    case 2:
                    case 3:
                        return "lighttank";
                    case 4:
                    default:
                        return "infantrybot";
                }
            } else if (row == 2) {
                var value = _rand.Next(10);
                switch (value) {
                    case 0:
                        return "pickup";
                    case 1:
                        return "lighttank";
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                        return "bigfoot";
                    default:
                        return "buggy";
                }
            } else if (row == 3) {
                var value = _rand.Next(10);
                switch (value) {
                    case 0:
                    case 1:
                    case 2:
                        return "artillery";
                    case 3:
                    case 4:
                        return "pickup";
                    case 5:
                    case 6:
                    case 7:
                        return "helicopter";
                    default:
                        return "rockettank";
                }
            }

            return "infantrybot";
        }

        /// <summary>
        /// Returns null and uses no id when the cap is reached, or when the hex is past the map's
        /// right or bottom edge or unusable. Only a successful spawn advances the counter and the
        /// id.
        /// </summary>
        private Unit PlaceUnit(string templateName, int team, Hex suggestedHex, SegmentDirection diretion)
        {
            if (_unitCounter >= UNIT_LIMIT) {
                return null;
            }

            if (suggestedHex.X >= _map.Width || suggestedHex.Y >= _map.Height) {
                return null;
            }

            var template = _unitManager.UnitTemplates.GetEntry(templateName);
            _team = team;
            // The unit goes on the suggested hex when it lies on the map and is free.
            Hex? hex = _map.Navigation[suggestedHex] != null && _map.Units[suggestedHex] == null ? suggestedHex : (Hex?)null;
            if (hex != null) {
                _unitCounter++;
                return _unitManager.Spawn(_lastUnitId++, template, team, hex.Value, diretion);
            }

            return null;
        }
    }
}
