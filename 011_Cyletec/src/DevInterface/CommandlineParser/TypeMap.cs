/*
 * Builds a catalogue of types for the command-line parser, creating a descriptor for each added
 * type and storing it under the type's short name, while a separate list of the types themselves
 * backs Contains(Type).
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Cyletec.DevInterface.CommandlineParser
{
  sealed class TypeMap
  {
    readonly Dictionary<string, AbstractDescriptor> descriptors;
    readonly List<Type> types;

    public TypeMap()
    {
      descriptors = new Dictionary<string, AbstractDescriptor>();
      types = new List<Type>();
    }

    public void Add(Type t)
    {
      AbstractDescriptor _desc;

      // Only these exact types get a SimpleDescriptor; other types such as long or double, unless
      // they are enums, get a ClassDescriptor.
      if (t == typeof(string)
        ||  t == typeof(XmlDocument)
        || t == typeof(int)
        || t == typeof(uint)
        || t == typeof(byte)
        || t == typeof(UInt32)
        || t == typeof(UInt64)
        || t == typeof(Int32)
        || t == typeof(Boolean)
        )
      {
        _desc = new SimpleDescriptor(t);
      } else if (t.IsEnum == true) {
        _desc = new EnumDescriptor(t);
      } else {
       _desc = new ClassDescriptor(t);
      }

      if (types.Contains(t) == false)
      {
        types.Add(t);
      }

      // Keyed by the short Name, so same-named types from different namespaces share the first
      // descriptor even though both enter types.
      if (this.descriptors.ContainsKey(t.Name) == false)
      {
        this.descriptors.Add(t.Name, _desc);
      }
    }

    public AbstractDescriptor GetDescriptorByName(string name)
    {
      if (!Contains(name))
      {
        System.Diagnostics.Debugger.Break();
        throw new ArgumentNullException(nameof(name));
      }
      return this.descriptors[name];
    }
    
    public bool Contains(Type t)
    {
      return this.types.Contains(t); 
    }

    public bool Contains(string typename)
    {
      return descriptors.ContainsKey(typename);
    }
  }
}
