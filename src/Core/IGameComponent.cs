using System;

namespace GalsaNia.BW.Game.Core
{
    /// <summary>
    /// A part of the running game that the ComponentRegistry initializes, updates in order and
    /// waits for while it loads.
    /// </summary>
    public interface IGameComponent : IComparable
    {
        bool IsLoadingComplete { get; }

        bool IsUpdateRequired { get; }

        bool Initialized { get; set; }

        /// <summary>
        /// True once the component is ready; until then it is asked again.
        /// </summary>
        bool InitializeComponent();

        void DeinitializeComponent();

        void UpdateComponent(float deltaTime);
    }
}
