/*
 * Lets a unit build other units from templates by spending its "material" resource and loading
 * each new unit into its own container module. Init registers ExecuteProduceOrder for
 * ProduceUnitOrder, which runs ProduceUnit, while GetProducables lists buildable templates
 * together with their cost and affordability. The allowed type names start as a copy of the
 * constructor's list and may be narrowed by LoadGameState; SaveGameState writes them back only
 * once the default flag is cleared. CanLoadResult pairs a yes or no answer with a
 * CannotLoadReason.
 */
using System.Linq;
using System.Collections.Generic;


using GalsaNia.BW.Game.Core.Units.Resources;

namespace GalsaNia.BW.Game.Core.Units.Modules
{
    /// <summary>
    /// By adding the production module to a unit, the unit will receive the ability to 
    /// produce units by expending points in the "material" resource.
    /// </summary>
    public class ProductionModule : Module, Interfaces.IGamestateListener
    {
        public class ProducableUnit
        {
            public UnitTemplate Template;
            public int Cost;
            public bool HasMaterials;
        }

        UnitManager Manager { get { return Container.Unit.Manager; } }

        /// <summary>
        /// ToArray snapshots the caller's sequence, so later changes to that sequence do not alter
        /// the defaults.
        /// </summary>
        private readonly IEnumerable<string> _defaultProducableUnitTypes;
        private List<string> _producableUnits;

        /// <summary>
        /// True while the allowed list still equals the constructor defaults; while it is true,
        /// SaveGameState writes nothing.
        /// </summary>
        private bool _defaultProducableUnits;
        
        public ProductionModule(IEnumerable<string> producableUnittypes)
        {
            _defaultProducableUnitTypes = producableUnittypes.ToArray();
            _producableUnits = new List<string>(_defaultProducableUnitTypes);
            _defaultProducableUnits = true;
        }

        public override void Init(IModuleContainer moduleContainer)
        {
            base.Init(moduleContainer);
            Container.RegisterCallback<Orders.ProduceUnitOrder>(ExecuteProduceOrder);
        }

        bool ExecuteProduceOrder(Orders.ProduceUnitOrder order)
        {
            return ProduceUnit(order.UnitType);
        }

        /// <summary> enumerate all units that can be produced </summary>
        public IEnumerable<ProducableUnit> GetProducables()
        {
            ResourceCollection res = this.Container.Unit.Resources;
            // Material is read once here, but the query below runs lazily, so HasMaterials
            // reflects the amount at this call while templates and the allowed list are read when
            // the result is enumerated; for example, 100 material and a cost of 120 give
            // HasMaterials false.
            int mats = res.GetValue("material");
            return from each in Manager.UnitTemplates.GetEntries()
                   where each.BuildInfo != null && _producableUnits.Contains(each.Name)
                   select new ProducableUnit { Template = each, Cost = each.BuildInfo.Cost, HasMaterials = each.BuildInfo.Cost <= mats };
        }

        bool ProduceUnit(string unitType)
        {
            // Without a ContainerModule on the same unit there is nowhere to put the new unit, so
            // production returns false.
            ContainerModule cont = Container.FindFirst<ContainerModule>();
            ResourceCollection res = Container.Unit.Resources;
            UnitManager man = Container.Unit.Manager;

            if (man == null || cont == null || res == null)
            {
                return false;
            }

            UnitTemplate template = man.UnitTemplates.GetEntry(unitType);
            if (template == null || template.BuildInfo == null)
            {
                return false;
            }

            int cost = template.BuildInfo.Cost;
            if (!res.Has("material", cost))
            {
                return false;
            }

            var unit = Container.Unit.Manager.Create(template, Container.Unit.Team);
            if (unit == null)
            {
                return false;
            }

            // Material is charged only after Create has returned a unit, so a failed creation
            // costs nothing.
            res.ChangeAmount("material", -1 * cost);
            cont.LoadUnit(unit, true);
            return true;
        }

        public void LoadGameState(GalsaNia.BW.Game.Core.Resources.IGraphSerializer unitNode)
        {
            var prodNode = unitNode.GetChildNode("production");
            if (prodNode != null)
            {
                var units = new List<string>();
                foreach (var guNode in prodNode.GetChildNodes("producable"))
                {
                    var type = guNode.GetAttribute("type", "");
                    // Only types that are already allowed are kept, so a save can narrow the list
                    // but never add to it; an empty production node leaves nothing producible, and
                    // a missing node leaves the list untouched.
                    if (this._producableUnits.Contains(type)) {
                        units.Add(type);
                    }
                }
                _producableUnits = units;
                _defaultProducableUnits = false;
            }
        }

        public void SaveGameState(GalsaNia.BW.Game.Core.Resources.IGraphSerializer unitNode)
        {
            if (!_defaultProducableUnits)
            {
                var prodNode = unitNode.CreateChildNode("production");
                foreach (var type in _producableUnits)
                {
                    var guNode = prodNode.CreateChildNode("producable");
                    guNode.SetAttribute("type", type);
                }
            }
        }

        /// <summary>
        /// Returns the live list, so changes made by callers alter what can be produced.
        /// </summary>
        public List<string> ProducableUnits { get { return _producableUnits; } }
        public bool DefaultProducableUnits
        {
            get
            {
                return _defaultProducableUnits;
            }
            set
            {
                _defaultProducableUnits = value;
            }
        }
        public IEnumerable<string> DefaultProducableUnitTypes { get { return _defaultProducableUnitTypes; } }
    }


    /// <summary>
    /// Result of a check whether loading is possible, with the reason if it is not
    /// </summary>
    public class CanLoadResult
    {
        public bool Possible { get; set; }
        public CannotLoadReason Reason { get; set; }

        /// <summary>
        /// Reason defaults to None.
        /// </summary>
        public CanLoadResult(bool possible)
        {
            Possible = possible;
            Reason = CannotLoadReason.None;
        }

        public CanLoadResult(bool possible, CannotLoadReason reason)
        {
            Possible = possible;
            Reason = reason;
        }
    }
}
