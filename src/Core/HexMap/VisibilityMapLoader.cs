/*
 * Loads and saves each team's visibility layer: which cells are discovered, stored as rows of '0'
 * and '1' characters, and the vision beacons with their position and vision points. Layers are
 * looked up by team number in the map's VisibilityLayerCollection. SaveMap writes, per team in
 * ascending order, a beacons node followed by a discovered node, and LoadMap reads both kinds
 * back.
 */
using System;
using System.Linq;
using System.Text;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Layers;
using System.IO;

namespace GalsaNia.BW.Game.Core.HexMap
{
    public class VisibilityMapLoader : IMapLoader
    {
        VisibilityLayerCollection _visibilities;

        public VisibilityMapLoader(Map map)
        {
            this._visibilities = map.Visibility;
        }

        public void LoadMap(IGraphSerializer element)
        {
            foreach (IGraphSerializer discovered in element.GetChildNodes("discovered"))
            {
                int team = discovered.GetAttribute<int>("team", 0);

                VisibilityLayer layer = _visibilities.GetLayer(team);

                // Expects at least layer.Height lines of at least layer.Width characters, one line
                // per row y with column x as the character index, as SaveMap writes them. For
                // example, a 3x2 layer reads "101" and "000".
                StringReader reader = new StringReader(discovered.Text);

                for (int y = 0; y < layer.Height; y++)
                {
                    string line = reader.ReadLine();

                    for (int x = 0; x < layer.Width; x++)
                    {
                        // Only '0' means undiscovered; any other character marks the cell
                        // discovered.
                        layer[x, y].Discovered = (line[x] == '0') ? false : true;
                    }
                }
            }

            // Every layer's beacons are cleared before any are read, so loaded beacons replace the
            // existing ones rather than adding to them. Teams without a beacons node end up with
            // no beacons.
            foreach (int key in _visibilities.Teams)
            {
                _visibilities.GetLayer(key).ClearBeacons();
            }

            foreach (IGraphSerializer beaconBlock in element.GetChildNodes("beacons"))
            {
                int team = beaconBlock.GetAttribute<int>("team", 0);

                VisibilityLayer layer = _visibilities.GetLayer(team);

                foreach (IGraphSerializer beacon in beaconBlock.GetChildNodes("beacon"))
                {
                    VisionBeacon vBeacon = new VisionBeacon();
                    vBeacon.Position = new Hex(
                        beacon.GetAttribute<int>("x", 0),
                        beacon.GetAttribute<int>("y", 0)
                    );
                    // Missing attributes fall back to 0 for both position components and for
                    // vision.
                    vBeacon.VisionPoints = beacon.GetAttribute<int>("vision", 0);
                    layer.AddBeacon(vBeacon);
                }
            }
        }

        public void SaveMap(IGraphSerializer element)
        {
            foreach(int team in _visibilities.Teams.OrderBy(team => team))
            {
                VisibilityLayer layer = _visibilities.GetLayer(team);

                IGraphSerializer mapEntry = element.CreateChildNode("beacons");
                mapEntry.SetAttribute("team", team);
                foreach (VisionBeacon beacon in layer.Beacons)
                {
                    IGraphSerializer beaconEntry = mapEntry.CreateChildNode("beacon");
                    beaconEntry.SetAttribute("x", beacon.Position.X);
                    beaconEntry.SetAttribute("y", beacon.Position.Y);
                    beaconEntry.SetAttribute("vision", beacon.VisionPoints);
                }

                IGraphSerializer discovered = element.CreateChildNode("discovered");
                discovered.SetAttribute("team", team);
                StringBuilder builder = new StringBuilder();
                for (int y = 0; y < layer.Height; y++)
                {
                    for (int x = 0; x < layer.Width; x++)
                    {
                        char d = (layer.IsDiscovered(x, y)) ? '1' : '0';
                        builder.Append(d);
                    }
                    // No line break follows the last row, so ReadLine in LoadMap finds exactly
                    // Height rows.
                    if (y < layer.Height - 1)
                    {
                        builder.Append(Environment.NewLine);
                    }
                }
                discovered.Text = builder.ToString();
            }
        }
    }
}
