/*
 * Base class for unit modules. Init stores the owning container and Deinit clears it, so Container
 * is null outside that span. Subclasses override these methods and OnOrderVisualized to react to
 * order visualisation events.
 */
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Core.Units.UnitEventArgs;

namespace GalsaNia.BW.Game.Core.Units.Modules
{
	public class Module 
    {
        /// <summary>
        /// Callback type limited to Order subtypes.
        /// </summary>
        public delegate bool ExecuteOrderCallback<T>(T o) where T : Order;
        public IModuleContainer Container { get; private set; }

        public Module() { }

        public virtual void Init(IModuleContainer moduleContainer) 
        {
            this.Container = moduleContainer;
        }

        public virtual void Deinit() 
        {
            this.Container = null;
        }

        public void Done(Order o) 
        {
            
        }
        
        public void Update(float dtime) 
        {
        }

        /// <summary>
        /// This is called whenever an order is visualized
        /// </summary>
        public virtual void OnOrderVisualized(UnitOrderVisualisationEventArgs eventArgs) { }
    }
}
