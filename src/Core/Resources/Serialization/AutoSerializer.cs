/*
 * Writes an object graph into an IGraphSerializer node tree by reflection, and reads it back the
 * same way. It uses public fields and properties marked with ValueAttribute or
 * GenericSetAttribute. Every node gets an IsNull attribute. Primitives and strings become node
 * text, marked members become named child nodes, and marked lists become a set node with a Length
 * attribute and one element node per item. When reading, Unserialize(type) creates the instance
 * and the ref overload fills its members, going through UnserializeList for sets.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Linq;
using GalsaNia.BW.Game.Core.Resources;

namespace GalsaNia.BW.Game.Core.Resources.Serialization
{
  public class AutoSerializer
  {
    /// <summary>
    /// A null o stops after writing IsNull true, so that node has no children. Example: a field
    /// marked Value("hp", null) that holds 5 gives a child node hp with IsNull false and text 5.
    /// </summary>
    public void Serialize(IGraphSerializer serializer, object o)
    {
      serializer.SetAttribute("IsNull", o == null);

      if (o == null)
      {
        return;
      }

      // Only IsPrimitive types and string are written as text, so decimal, enums and other structs
      // go through the member loops below.
      if (IsPrimitiveOrString(o.GetType()))
      {
        serializer.Text = o.ToString();
        return;
      }

      // Children take the attribute's name, not the member's, and the value's runtime type drives
      // the recursive write.
      foreach (var field in o.GetType().GetFields().Where(each => each.IsDefined(typeof(ValueAttribute), true)))
      {
        var attrib = (ValueAttribute)field.GetCustomAttributes(typeof(ValueAttribute), true).First();

        var value = field.GetValue(o);
        var childNode = serializer.CreateChildNode(attrib.Name);

        Serialize(childNode, value);
      }

      foreach (var property in o.GetType().GetProperties().Where(each => each.IsDefined(typeof(ValueAttribute), true)))
      {
        var attrib = (ValueAttribute)property.GetCustomAttributes(typeof(ValueAttribute), true).First();

        var value = property.GetValue(o, null);
        var childNode = serializer.CreateChildNode(attrib.Name);

        Serialize(childNode, value);
      }

      // A set member gets its set node directly under this node, and a null list still gets a
      // node, marked IsNull.
      foreach (var field in o.GetType().GetFields().Where(each => each.IsDefined(typeof(GenericSetAttribute), true)))
      {
        var attrib = (GenericSetAttribute)field.GetCustomAttributes(typeof(GenericSetAttribute), true).First();
        var list = (IList)field.GetValue(o);

        SerializeList(serializer, attrib, list);
      }

      foreach (var property in o.GetType().GetProperties().Where(each => each.IsDefined(typeof(GenericSetAttribute), true)))
      {
        var attrib = (GenericSetAttribute)property.GetCustomAttributes(typeof(GenericSetAttribute), true).First();
        var list = (IList)property.GetValue(o, null);

        SerializeList(serializer, attrib, list);
      }
    }

    private void SerializeList(IGraphSerializer serializer, GenericSetAttribute attribute, IList list)
    {
      var setNode = serializer.CreateChildNode(attribute.Name);
      setNode.SetAttribute("IsNull", list == null);

      if (list == null)
      {
        return;
      }

      // Example: a list of three items gives Length 3 and three element nodes, each written by
      // Serialize under ElementName.
      setNode.SetAttribute("Length", list.Count);

      foreach (var each in list)
      {
        var childNode = setNode.CreateChildNode(attribute.ElementName);
        Serialize(childNode, each);
      }
    }

    /// <summary>
    /// Every node read here must carry the IsNull attribute, which Serialize writes on each node it
    /// creates.
    /// </summary>
    public object Unserialize(IGraphSerializer serializer, Type type)
    {
      if (bool.Parse(serializer.GetAttribute("IsNull", "")))
      {
        return null;
      }

      // String has no parameterless constructor, so an empty string seeds the ref overload, which
      // then replaces it. Every other type needs a parameterless constructor for
      // Activator.CreateInstance.
      var ret = type == typeof(string) ? string.Empty : Activator.CreateInstance(type);

      Unserialize(serializer, ref ret);
      return ret;
    }

    /// <summary>
    /// o is passed by ref because a primitive or string cannot be filled in place and is replaced
    /// by the converted node text.
    /// </summary>
    public void Unserialize(IGraphSerializer serializer, ref object o)
    {
      if (o == null)
      {
        throw new InvalidOperationException();
      }

      if (IsPrimitiveOrString(o.GetType()))
      {
        o = Convert.ChangeType(serializer.Text, o.GetType());
      }

      foreach (var field in o.GetType().GetFields().Where(eachField => eachField.IsDefined(typeof(ValueAttribute), true)))
      {
        var attrib = (ValueAttribute)field.GetCustomAttributes(typeof(ValueAttribute), true).First();
        var childNode = serializer.GetChildNode(attrib.Name);

        // A missing child node leaves the member at the value the constructor gave it.
        if (childNode != null)
        {
          // A non-null attribute Type replaces the declared type when reading, so a member
          // declared as an interface or base type can be created as a concrete type.
          var type = attrib.Type ?? field.FieldType;
          field.SetValue(o, Unserialize(childNode, type));
        }
      }

      foreach (var property in o.GetType().GetProperties().Where(eachField => eachField.IsDefined(typeof(ValueAttribute), true)))
      {
        var attrib = (ValueAttribute)property.GetCustomAttributes(typeof(ValueAttribute), true).First();
        var childNode = serializer.GetChildNode(attrib.Name);

        if (childNode != null)
        {
          var type = attrib.Type ?? property.PropertyType;
          property.SetValue(o, Unserialize(childNode, type), null);
        }
      }

      foreach (var field in o.GetType().GetFields().Where(eachField => eachField.IsDefined(typeof(GenericSetAttribute), true)))
      {
        var attrib = (GenericSetAttribute)field.GetCustomAttributes(typeof(GenericSetAttribute), true).First();
        var childNode = serializer.GetChildNode(attrib.Name);

        if (childNode != null)
        {
          // ListType defaults to the member's type and ElementType to that type's array element
          // type, so a plain array member needs no overrides.
          field.SetValue(o, UnserializeList(childNode, attrib.ListType ?? field.FieldType, attrib.ElementType ?? field.FieldType.GetElementType(), attrib.ElementName));
        }
      }

      foreach (var property in o.GetType().GetProperties().Where(eachProperty => eachProperty.IsDefined(typeof(GenericSetAttribute), true)))
      {
        var attrib = (GenericSetAttribute)property.GetCustomAttributes(typeof(GenericSetAttribute), true).First();
        var childNode = serializer.GetChildNode(attrib.Name);

        if (childNode != null)
        {
          property.SetValue(o, UnserializeList(childNode, attrib.ListType ?? property.PropertyType, attrib.ElementType ?? property.PropertyType.GetElementType(), attrib.ElementName), null);
        }
      }
    }

    private IList UnserializeList(IGraphSerializer serializer, Type listType, Type elementType, string elementName)
    {
      if (bool.Parse(serializer.GetAttribute("IsNull", "")))
      {
        return null;
      }

      int length = int.Parse(serializer.GetAttribute("Length", ""));            
      // listType needs a constructor taking one int. For an array type this gives length slots,
      // filled below by index. Other list types treat the int as capacity and are filled by Add.
      var set = (IList)Activator.CreateInstance(listType, length);

      var iter = serializer.GetChildNodes(elementName).GetEnumerator();
      
      for (int i = 0; i < length; i++)
      {
        // Element nodes are matched to items by position: the i-th node read becomes the i-th
        // item.
        iter.MoveNext();
        var item = Unserialize(iter.Current, elementType);
        if (listType.IsArray)
        {
          set[i] = item;
        }
        else
        {
          set.Add(item);
        }
      }

      return set;
    }

    private static bool IsPrimitiveOrString(Type type)
    {
      return type.IsPrimitive || type == typeof(string);
    }
  }
}
