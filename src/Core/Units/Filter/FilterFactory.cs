/*
 * Converts trees of unit filters to and from serializer nodes, with one node name for each filter
 * kind. Composite filters (all, any, not) recurse through the same child read and write helpers.
 * Reading visits the node kinds in a fixed order rather than in document order, and writing groups
 * the filters by type. A round trip therefore can reorder the children of a composite filter.
 */
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.Resources;

namespace GalsaNia.BW.Game.Core.Units.Filter;

public static class FilterFactory
{
    #region constants

    private const string TypeKeyBelongsToSquad = "belongsToSquad";

    private const string KeySquadName = "squadName";

    #endregion
    /// <summary>
    /// Returns null when the node holds no filter. When it holds several, only the first in the
    /// order all, any, not, unit, id, lastCreated, belongsToSquad is kept; for example, a unit node
    /// plus an all node yields the MatchAll.
    /// </summary>
    public static IUnitFilter? CreateUnitFilter(IGraphSerializer parent)
    {
        return createChildFilters(parent).FirstOrDefault();
    }

    public static void SaveIUnitFilter(IGraphSerializer parent, IUnitFilter filter)
    {
        SaveChildFilters(parent, new []{filter});
    }

    /// <summary>
    /// Builds every child filter, grouped by kind in this order, so nodes of the same kind keep
    /// their relative order.
    /// </summary>
    private static List<IUnitFilter> createChildFilters(IGraphSerializer filternode)
    {
        var result = new List<IUnitFilter>();

        foreach(var allNode in filternode.GetChildNodes("all"))
        {
            result.Add(createAllFilter(allNode));
        }
        foreach(var anyNode in filternode.GetChildNodes("any"))
        {
            result.Add(createAnyFilter(anyNode));
        }
        foreach(var notNode in filternode.GetChildNodes("not"))
        {
            result.Add(createNotFilter(notNode));
        }
        foreach(var unitNode in filternode.GetChildNodes("unit"))
        {
            result.Add(createUnitFilter(unitNode));
        }
        foreach(var idNode in filternode.GetChildNodes("id"))
        {
            result.Add(createId(idNode));
        }
        foreach (var nodeLastCreated in filternode.GetChildNodes("lastCreated"))
        {
            result.Add(createLastCreated());
        }
        foreach (var bsNode in filternode.GetChildNodes(TypeKeyBelongsToSquad))
        {
            result.Add(CreateBelongsToSquad(bsNode));
        }
        return result;
    }

    /// <summary>
    /// Writes the filters grouped by type, so children saved as [unit, all] come back as [all,
    /// unit]. Filters of any other type are not written, and null entries are skipped by OfType.
    /// </summary>
    private static void SaveChildFilters(IGraphSerializer parent, IEnumerable<IUnitFilter> children)
    {
        foreach(var all in children.OfType<MatchAll>())
        {
            SaveMatchAll(all, parent);
        }
        foreach (var any in children.OfType<MatchAny>())
        {
            SaveMatchAny(any, parent);
        }
        foreach (var not in children.OfType<NotMatch>())
        {
            SaveNotMatch(not, parent);
        }
        foreach(var unit in children.OfType<UnitFilter>())
        {
            SaveUnit(unit, parent);
        }
        foreach(var unitId in children.OfType<UnitId>())
        {
            SaveId(unitId, parent);
        }
        foreach (var created in children.OfType<LastCreated>())
        {
            SaveLastCreated(created, parent);
        }
        foreach (var bs in children.OfType<BelongsToSquad>())
        {
            SaveBelongsToSquad(bs, parent);
        }
    }

    private static void SaveBelongsToSquad(BelongsToSquad filter, IGraphSerializer parentSerializer)
    {
        var all = parentSerializer.CreateChildNode(TypeKeyBelongsToSquad);
        all.SetAttribute(KeySquadName, filter.SquadName);
    }

    /// <summary>
    /// This filter carries no data, so its node has no attributes or text.
    /// </summary>
    private static IUnitFilter createLastCreated()
    {
        return new LastCreated();
    }

    private static void SaveLastCreated(LastCreated each, IGraphSerializer parent)
    {
        parent.CreateChildNode("lastCreated");
    }

    private static IUnitFilter CreateBelongsToSquad(IGraphSerializer graphSerializer)
    {
        // A missing attribute gives an empty squad name.
        return new BelongsToSquad {SquadName = graphSerializer.GetAttribute(KeySquadName, string.Empty)};
    }

    private static IUnitFilter createId(IGraphSerializer idNode)
    {
        var result = new UnitId();

        // Non-numeric text leaves Id at whatever value a new UnitId holds.
        if(int.TryParse(idNode.Text, out var id))
        {
            result.Id = id;
        }

        return result;
    }

    private static void SaveId(UnitId unitid, IGraphSerializer parent)
    {
        var node = parent.CreateChildNode("id");

        node.Text = unitid.Id.ToString();
    }

    private static IUnitFilter createUnitFilter(IGraphSerializer unitNode)
    {
        var result = new UnitFilter();

        // Each attribute is set only when present, so the filter's own defaults stand for absent
        // ones.
        if(unitNode.HasAttribute("template"))
        {
            result.TemplateName = unitNode.GetAttribute("template", "");
        }
        if(unitNode.HasAttribute("team"))
        {
            result.TeamId = unitNode.GetAttribute("team", 0);
        }

        return result;
    }

    private static void SaveUnit(UnitFilter unit, IGraphSerializer parent)
    {
        var node = parent.CreateChildNode("unit");

        // Team and template are written only when set, which keeps an unset value unset after
        // reading it back.
        if(unit.TeamId != null)
        { 
            node.SetAttribute("team", unit.TeamId.Value);
        }
        if(!string.IsNullOrEmpty(unit.TemplateName))
        {
            node.SetAttribute("template", unit.TemplateName);
        }
    }

    /// <summary>
    /// The inner filter is read with CreateUnitFilter, so only one child counts, and an empty node
    /// gives a null inner filter.
    /// </summary>
    private static IUnitFilter createNotFilter(IGraphSerializer notNode)
    {
        return new NotMatch
        {
            UnitFilter = CreateUnitFilter(notNode)
        };
    }

    private static void SaveNotMatch(NotMatch match, IGraphSerializer parent)
    {
        var node = parent.CreateChildNode("not");

        // A null inner filter is dropped by OfType, which leaves an empty node that reads back as
        // null.
        SaveChildFilters(node, new[] { match.UnitFilter });
    }

    /// <summary>
    /// All and any keep every child filter, unlike not, which keeps one.
    /// </summary>
    private static IUnitFilter createAllFilter(IGraphSerializer allNode)
    {
        return new MatchAll
        {
            Filters = createChildFilters(allNode)
        };
    }

    private static void SaveMatchAll(MatchAll match, IGraphSerializer parent)
    {
        var node = parent.CreateChildNode("all");

        SaveChildFilters(node, match.Filters);
    }

    private static IUnitFilter createAnyFilter(IGraphSerializer anyNode)
    {
        return new MatchAny
        {
            Filters = createChildFilters(anyNode)
        };
    }

    private static void SaveMatchAny(MatchAny match, IGraphSerializer parent)
    {
        var node = parent.CreateChildNode("any");

        SaveChildFilters(node, match.Filters);
    }
}
