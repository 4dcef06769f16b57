/*
 * Marks a field or property for AutoSerializer. Name becomes its child node name, and a non-null
 * Type replaces the declared type when reading.
 */
using System;

namespace GalsaNia.BW.Game.Core.Resources.Serialization
{
  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
  public class ValueAttribute : Attribute
  {
    private readonly string _name;
    private readonly Type _type;

    public ValueAttribute(string name, Type type)
    {
      _name = name;
      _type = type;
    }

    public string Name
    {
      get { return _name; }
    }

    public Type Type
    {
      get { return _type; }
    }
  }
}
