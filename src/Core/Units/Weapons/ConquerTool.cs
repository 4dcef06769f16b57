/*
 * Tool limited to conquer interactions. After the base tool checks pass, it applies only to
 * targets carrying a ConquerableModule that accepts the source unit. Using it just builds
 * ConquerUnitEventArgs, and the conquer amount is applied elsewhere. GetPower reads the modified
 * conquerpower property, 1.0 by default, as a whole number.
 */
using GalsaNia.BW.Game.Core.Units.Modules;
using GalsaNia.BW.Game.Core.Units.Resources;
using GalsaNia.BW.Game.Core.Utils;
using GalsaNia.BW.Game.Core.Units.UnitEventArgs;

namespace GalsaNia.BW.Game.Core.Units.Weapons
{
    public class ConquerTool : Tool, IConquerTool
    {
        public ConquerTool() : base()
        {
            InteractionTypes = InteractionType.CONQUER;

            Properties.Set("conquerpower", 1.0f);
        }

		public override CanInteractResult CanBeUsedOn(Unit sourceUnit, Hex sourcePosition, Unit targetUnit, Hex targetPosition, ResourceCollection resources)
		{
			var baseResult = base.CanBeUsedOn(sourceUnit, sourcePosition,targetUnit, targetPosition, resources);
			if (!baseResult.Possible)
			{
				return baseResult;
			}

			// A failing base check is returned unchanged, so its reason wins over the conquer
			// check.
			return CanConquer(sourceUnit, targetUnit);
		}
		
		public override bool CanGenerallyBeUsedOn(Unit sourceUnit, Unit targetUnit, ResourceCollection resources)
        {
            return base.CanGenerallyBeUsedOn(sourceUnit, targetUnit, resources)
				&& CanConquer(sourceUnit, targetUnit).Possible;
		}

		private CanInteractResult CanConquer(Unit sourceUnit, Unit targetUnit)
		{
			// A missing module and a refusal both report NOT_CONQUERABLE, so callers cannot tell
			// them apart by reason.
			var con = targetUnit.Modules.FindFirst<ConquerableModule>();

            if (con == null)
            {
				return new CanInteractResult(false, CannotInteractReason.NOT_CONQUERABLE, this);				
            }

		    if (!con.CanConquer(sourceUnit))
		    {
                return new CanInteractResult(false, CannotInteractReason.NOT_CONQUERABLE, this);                
		    }

			return new CanInteractResult(true, CannotInteractReason.NONE, this);
		}

		protected override InteractWithUnitEventArgs internalUse(Unit sourceUnit, Unit targetUnit, Modules.InteractContext context)
        {
            var args = new ConquerUnitEventArgs(sourceUnit, targetUnit, this);

            // don't apply conquer-amount here, as it is still necessary to check the capture-stage.

            return args;
        }

        public int GetPower(Unit sourceUnit)
        {
            // The cast truncates, e.g. a modified power of 1.9 yields 1.
            return (int)GetModifiedProperty("conquerpower", sourceUnit);
        }

        public override bool AllowsOpportunityAttack
        {
            // Conquering never allows an opportunity attack.
            get
            {
                return false;
            }
        }
    }
}
