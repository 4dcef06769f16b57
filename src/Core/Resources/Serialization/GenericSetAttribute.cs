/*
 * Marks a list field or property for AutoSerializer. Name labels the set node and ElementName
 * labels each item node. ListType and ElementType replace the member's types when reading, and
 * null means the member's types are used.
 */
using System;

namespace GalsaNia.BW.Game.Core.Resources.Serialization
{
  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
  public class GenericSetAttribute : Attribute
  {
    private readonly string _name;
    private readonly string _elementName;
    private readonly Type _listType;
    private readonly Type _elementType;

    public GenericSetAttribute(string name, string elementName, Type listType, Type elementType)
    {
      _name = name;
      _elementName = elementName;
      _listType = listType;
      _elementType = elementType;
    }

    public string Name
    {
      get { return _name; }
    }

    public string ElementName
    {
      get { return _elementName; }
    }

    public Type ListType
    {
      get { return _listType; }
    }

    public Type ElementType
    {
      get { return _elementType; }
    }
  }
}
