/*
 * Vision source with a settable position and vision points that VisibilityLayer treats as a
 * viewer. Each new instance takes a default ID, such as "beacon_0" and then "beacon_1", from a
 * static counter shared by all beacons.
 */
using GalsaNia.BW.Game.Core.Layers;
using GalsaNia.BW.Game.Core.Network;

namespace GalsaNia.BW.Game.Core.Units
{
    /// <summary>
    /// A stand alone object providing visibility.
    /// </summary>
    public class VisionBeacon : VisibilityLayer.IViewer
    {
        public static int NumberOfBeacons { get; private set; }
        private string _id;

        public string ID 
        {
            get
            {
                return _id;
            }
            set
            {
                // Null assignments are ignored, so ID is never null.
                if (value != null)
                {
                    _id = value;
                }
            }
        }

        public Hex Position { get; set; }

        public int VisionPoints { get; set; }

        public VisionBeacon()
        {
            ID = "beacon_" + NumberOfBeacons;
            // The counter never goes down, so default IDs are not reused.
            NumberOfBeacons++;
        }
    }
}
