/*
 * Maps an aura name to a new Aura filled with property modifiers from a fixed table, each naming a
 * property, an operation (SET, MULTIPLY or ADD) and a value. A name not in the table still yields
 * an Aura, just with no modifiers. Only "stunned" also sets a Duration.
 */
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Utils;

namespace GalsaNia.BW.Game.Core.Units.Properties
{
    public class AuraFactory
    {
        public Aura CreateAuraByName(string name)
        {
            var aura = new Aura(name);

			// Matching is case-sensitive; an unlisted name produces an Aura that carries only its
			// name.
			switch (name)
			{
				case "god":
					addAuraPropertyMod(aura, "attackpower", PropertyModifierOperation.SET, 10f);
					addAuraPropertyMod(aura, "armor", PropertyModifierOperation.SET, 1f);
					break;
				case "stunned":
					// Every other aura leaves Duration as Aura's constructor sets it.
					aura.Duration = 1;
					// Multiplying by 0 zeroes the property, e.g. 5 movement points become 0;
					// stunned does this to both movement and attack power.
					addAuraPropertyMod(aura, "movementPoints", PropertyModifierOperation.MULTIPLY, 0f);
					addAuraPropertyMod(aura, "attackpower", PropertyModifierOperation.MULTIPLY, 0f);
                    break;
                case "loaded":
					addAuraPropertyMod(aura, "attackpower", PropertyModifierOperation.MULTIPLY, 0f);
					addAuraPropertyMod(aura, "mayselfinteract", PropertyModifierOperation.MULTIPLY, 0f);
                    break;
                case "deployed":
					addAuraPropertyMod(aura, "movementPoints", PropertyModifierOperation.MULTIPLY, 0f);
                    break;
                case "undeployed":
					addAuraPropertyMod(aura, "attackpower", PropertyModifierOperation.MULTIPLY, 0f);
                    break;
                case "dived":
					// Factors below 1 scale the value down, e.g. 10 movement points times 0.7
					// gives 7.
					addAuraPropertyMod(aura, "movementPoints", PropertyModifierOperation.MULTIPLY, 0.7f);
					addAuraPropertyMod(aura, "vision", PropertyModifierOperation.MULTIPLY, 0.7f);
					addAuraPropertyMod(aura, "weapon_submarine_flak", PropertyModifierOperation.MULTIPLY, 0.0f);
                    break;
				case "armor25":
					// ADD adds to the property, so armor25 adds 0.25 to armor.
					addAuraPropertyMod(aura, "armor", PropertyModifierOperation.ADD, 0.25f);
					break;
				case "armor33":
					addAuraPropertyMod(aura, "armor", PropertyModifierOperation.ADD, 0.33f);
					break;
				case "armor50":
					addAuraPropertyMod(aura, "armor", PropertyModifierOperation.ADD, 0.5f);
					break;
				case "attackpower25":
					addAuraPropertyMod(aura, "attackpower", PropertyModifierOperation.ADD, 0.25f);
					break;
				case "attackpower50":
					addAuraPropertyMod(aura, "attackpower", PropertyModifierOperation.ADD, 0.5f);
					break;
				case "movement33":
					// A factor of 1.33 raises the value by about a third, e.g. 6 becomes about
					// 7.98.
					addAuraPropertyMod(aura, "movementPoints", PropertyModifierOperation.MULTIPLY, 1.33f);
					break;
				case "movement50":
					addAuraPropertyMod(aura, "movementPoints", PropertyModifierOperation.MULTIPLY, 1.5f);
					break;
				case "vision25":
					addAuraPropertyMod(aura, "vision", PropertyModifierOperation.MULTIPLY, 1.25f);
					break;
				case "vision33":
					addAuraPropertyMod(aura, "vision", PropertyModifierOperation.MULTIPLY, 1.33f);
					break;
				case "shootbacks1":
					addAuraPropertyMod(aura, "shootbacks", PropertyModifierOperation.ADD, 1);
					break;
				case "infiniteShootbacks":
					Logger.Log("ADd Aura: Infinite Shootbacks");
					addAuraPropertyMod(aura, "shootbacks", PropertyModifierOperation.SET, -1);
					break;
				case "maxrange1":
					addAuraPropertyMod(aura, "maxRange", PropertyModifierOperation.ADD, 1);
					break;
				case "range2":
					// One aura can carry several modifiers; here both range bounds move by 2.
					addAuraPropertyMod(aura, "minRange", PropertyModifierOperation.ADD, 2);
					addAuraPropertyMod(aura, "maxRange", PropertyModifierOperation.ADD, 2);
					break;
				case "breakthrough":
					addAuraPropertyMod(aura, "blockCostPercentage", PropertyModifierOperation.MULTIPLY, 0);
					break;
				case "squash5":
					addAuraPropertyMod(aura, "movecostID_9", PropertyModifierOperation.SET, 5);
					break;
				case "hidden":
					addAuraPropertyMod(aura, "movementPoints", PropertyModifierOperation.MULTIPLY, 0.7f);
					break;
				case "selfheal10":
					addAuraPropertyMod(aura, "selfheal", PropertyModifierOperation.ADD, 0.1f);
					break;
			}
            return aura;
        }

        private void addAuraPropertyMod(Aura a, string valueName, PropertyModifierOperation operation, float value)
        {
            // Appends to the aura's list, so several modifiers, even for the same property,
            // accumulate in order.
            a.PropertyMods.Add(new AuraPropertyMod(valueName, new PropertyMod(operation, value)));
        }
    }
}
