/*
 * Keeps a unit's tools in an active and an inactive list and answers which active tool can act on
 * a target. Lookups walk the active list in order, so list order decides which tool wins. A
 * collection copied from another keeps that one as its template and records only how its own lists
 * differ from it. HasChanges compares the lists, SaveGameState writes the differences as "active"
 * and "inactive" nodes by tool type, and LoadGameState replays those nodes through SetActive. The
 * copy shares Tool instances with its template, because only the lists are new.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.Actions;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Units.Modules;
using GalsaNia.BW.Game.Core.Units.Resources;
using GalsaNia.BW.Game.Core.Units.Weapons;
using GalsaNia.BW.Game.Core.Utils;

namespace GalsaNia.BW.Game.Core.Units.Weapons
{
    public class ToolCollection
    {
        public ToolCollection()
        {
            _template = null;
            _activeTools = new List<Tool>();
            _inactiveTools = new List<Tool>();            
        }

        /// <summary>
        /// The template-based members read _template, so HasChanges and SaveGameState need a
        /// collection built with this constructor.
        /// </summary>
        public ToolCollection(ToolCollection tools)
        {
            _template = tools;
            _activeTools = new List<Tool>(tools._activeTools);
            _inactiveTools = new List<Tool>(tools._inactiveTools);
        }

        internal Tool FindTool(Unit sourceUnit, Unit targetUnit, ResourceCollection resource, Tool.InteractionType interactionTypes)
        {
            foreach (Tool tool in _activeTools)
            {
                // Returns the first active tool whose interaction flags overlap the requested ones
                // and that reports the use as possible, or null when none does.
                if ((tool.InteractionTypes & interactionTypes) > 0 && tool.CanBeUsedOn(sourceUnit, targetUnit, resource).Possible == true)
                {
                    return tool;
                }
            }
            return null;
        }

        /// <summary>
        /// Same search as above, with explicit source and target positions passed to CanBeUsedOn.
        /// </summary>
        internal Tool FindTool(Unit sourceUnit, Hex sourcePosition, Unit targetUnit, Hex targetPosition, ResourceCollection resource, Tool.InteractionType interactionTypes)
        {
            foreach (Tool tool in _activeTools)
            {
                if ((tool.InteractionTypes & interactionTypes) > 0 && tool.CanBeUsedOn(sourceUnit, sourcePosition, targetUnit, targetPosition, resource).Possible == true)
                {
                    return tool;
                }
            }
            return null;
        }

        /// <summary>
        /// Lazy: each CanBeUsedOn call runs only as the caller enumerates, so stopping early skips
        /// the remaining tools.
        /// </summary>
        public IEnumerable<CanInteractResult> EvaluateTools(Unit sourceUnit, Unit targetUnit, ResourceCollection resource, Tool.InteractionType interactionTypes)
        {
            foreach (Tool tool in _activeTools)
            {
                if ((tool.InteractionTypes & interactionTypes) > 0)
                    yield return tool.CanBeUsedOn(sourceUnit, targetUnit, resource);
            }
        }

        public CanInteractResult GetFirstCanInteractResult(Unit sourceUnit, Unit targetUnit, ResourceCollection resource, Tool.InteractionType interactionTypes)
        {
            CanInteractResult invalidResult = null;
            foreach (CanInteractResult result in EvaluateTools(sourceUnit, targetUnit, resource, interactionTypes))
            {
                // A possible result is returned at once; otherwise the result of the first
                // matching tool is kept to explain the failure.
                if (result.Possible)
                    return result;
                if (invalidResult == null)
                    invalidResult = result;
            }
            // If no other result, return a failed result without errors
            if (invalidResult == null)
                invalidResult = new CanInteractResult(false, CannotInteractReason.NONE);
            return invalidResult;
        }

        public IEnumerable<T> GetActiveToolOfType<T>(Tool.InteractionType interactionTypes = Tool.InteractionType.ANY) where T:Tool
        {
            foreach (Tool tool in _activeTools)
                if ((tool is T) && ((tool.InteractionTypes & interactionTypes) > 0))
                    yield return tool as T;
        }

        internal void Add(Tool tool, bool active)
        {
            if (active)
                _activeTools.Add(tool);
            else
                _inactiveTools.Add(tool);
        }

        public void SetActive(string toolname, bool active)
        {
            if (active)
            {
                // Only the first tool of this type moves, and it is appended at the end. Example:
                // with active tools [A, B], deactivating A and then activating it again gives [B,
                // A], so FindTool now tries B first.
                var newTool = _inactiveTools.FirstOrDefault(t => t.Type == toolname);
                if (newTool != null)
                {
                    _inactiveTools.Remove(newTool);
                    _activeTools.Add(newTool);
                }
            }
            else
            {
                var newTool = _activeTools.FirstOrDefault(t => t.Type == toolname);
                if (newTool != null)
                {
                    _activeTools.Remove(newTool);
                    _inactiveTools.Add(newTool);
                }
            }
        }

        private List<Tool> _activeTools;
        private List<Tool> _inactiveTools;
        private ToolCollection _template;

        /// <summary>
        /// Checks both lists against the template in both directions; only membership counts, not
        /// order.
        /// </summary>
        internal bool HasChanges()
        {
            foreach (var tool in _activeTools)
            {
                if (!_template._activeTools.Contains(tool))
                    return true;
            }
            foreach (var tool in _template._activeTools)
            {
                if (!_activeTools.Contains(tool))
                    return true;
            }

            foreach (var tool in _inactiveTools)
            {
                if (!_template._inactiveTools.Contains(tool))
                    return true;
            }
            foreach (var tool in _template._inactiveTools)
            {
                if (!_inactiveTools.Contains(tool))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A tool removed from a list is not written on its own, but moving it always adds it to
        /// the other list, and that entry records the move.
        /// </summary>
        internal void SaveGameState(IGraphSerializer interactNode)
        {
            foreach (var tool in _activeTools)
            {
                if (!_template._activeTools.Contains(tool))
                {
                    IGraphSerializer toolNode = interactNode.CreateChildNode("active");
                    toolNode.SetAttribute("tool", tool.Type);
                }
            }
            foreach (var tool in _inactiveTools)
            {
                if (!_template._inactiveTools.Contains(tool))
                {
                    IGraphSerializer toolNode = interactNode.CreateChildNode("inactive");
                    toolNode.SetAttribute("tool", tool.Type);
                }
            }
        }

        internal void LoadGameState(IGraphSerializer interactNode)
        {
            if (interactNode == null)
                return;
            // Active nodes are replayed before inactive ones, and a type that matches no tool
            // leaves the lists unchanged.
            foreach (IGraphSerializer toolNode in interactNode.GetChildNodes("active"))
            {
                string toolType = toolNode.GetAttribute("tool", "");
                SetActive(toolType, true);
            }
            foreach (IGraphSerializer toolNode in interactNode.GetChildNodes("inactive"))
            {
                string toolType = toolNode.GetAttribute("tool", "");
                SetActive(toolType, false);
            }
        }
    }

}
