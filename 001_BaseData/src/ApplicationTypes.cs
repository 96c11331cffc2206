/*
 * Provides reflection helpers that read metadata attributes from types, fields, properties and
 * enumeration entries. It also holds a cloneable name/query pair and two small attribute classes.
 * Every lookup in Attributes follows the same pattern: reject a null type, find the member by
 * name, and read the first matching custom attribute. When the member or attribute is absent, it
 * falls back to a fixed default: null, true, false, an enum value or a caller-supplied default.
 * Enumeration-entry helpers pass the incoming name through Enums.EnumName before the field lookup,
 * and BrowseAttribute and OsVersionAttribute are among the attributes these helpers read.
 */
using System;
using System.Collections.Generic;
using BaseData;
namespace BaseData
{
  /// <summary>
  /// Marked serializable; holds a name together with its query text.
  /// </summary>
  [Serializable]
  public class TSQuery : ICloneable
  {
    private string name;
    private string query;

    /// <summary>
    /// Written as an XML attribute rather than a child element by XmlSerializer; Query, having no
    /// such marker, is written as an element.
    /// </summary>
    [System.Xml.Serialization.XmlAttribute]
    public string Name
    {
      get
      {
        return name;
      }
      set
      {
        name = value;
      }
    }
    
    public string Query
    {
      get
      {
        return query;
      }
      set
      {
        query = value;
      }
    }

    /// <summary>
    /// Starts both values as empty strings, so a default-constructed instance (XmlSerializer needs
    /// this parameterless constructor) begins with non-null text.
    /// </summary>
    public TSQuery()
    {
      Name = string.Empty;
      Query = string.Empty;
    }

    /// <summary>
    /// Stores the arguments as given; null is not checked here.
    /// </summary>
    public TSQuery(string name, string query)
    {
      Name = name;
      Query = query;
    }

    /// <summary>
    /// Copy constructor used by Clone. Chaining to this() first sets empty values, which the two
    /// assignments below then overwrite with the source's strings; a null source throws
    /// ArgumentNullException.
    /// </summary>
    protected TSQuery(TSQuery obj)
      : this()
    {
      if (obj == null)
      {
        throw new ArgumentNullException("obj");
      }

      this.Name = obj.Name;
      this.Query = obj.Query;
    }

    /// <summary>
    /// Returns a new TSQuery built through the copy constructor; because strings are immutable,
    /// nothing in the copy can be changed through the original.
    /// </summary>
    public object Clone()
    {
      return new TSQuery(this);
    }
  }
  
  /// <summary>
  /// Static-only helper: the private constructor prevents instances, and every member is a static
  /// reflection lookup.
  /// </summary>
  [System.Xml.Serialization.XmlType(TypeName = "Attrib")]
  public sealed class Attributes
  {
    private Attributes()
    {
    }

    /// <summary>
    /// Reads DescriptionAttribute from any member, searching inherited attributes too, and returns
    /// the first one's text, or null when none is present.
    /// </summary>
    public static string TypeDescription(System.Reflection.MemberInfo type)
    {
      if (type == null)
      {
        throw new ArgumentNullException("type");
      }
      object[] descAttributes = type.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), true);
      if ((descAttributes != null) && (descAttributes.Length > 0))
      {
        System.ComponentModel.DescriptionAttribute descAttrib = (System.ComponentModel.DescriptionAttribute)descAttributes[0];
        return descAttrib.Description;
      }
      return null;
    }

    /// <summary>
    /// Looks up a public field by name (for an enum, one entry) and returns its
    /// DescriptionAttribute text, or null when either the field or the attribute is missing.
    /// </summary>
    public static string FieldDescription(System.Type type, string name)
    {
      if (type == null)
      {
        throw new ArgumentNullException("type");
      }
      System.Reflection.FieldInfo field = type.GetField(name);
      if (field != null)
      {
        object[] descAttributes = field.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), true);
        if ((descAttributes != null) && (descAttributes.Length > 0))
        {
          System.ComponentModel.DescriptionAttribute descAttrib = (System.ComponentModel.DescriptionAttribute)descAttributes[0];
          return descAttrib.Description;
        }
      }
      return null;
    }

    /// <summary>
    /// Decides whether a field is shown. A standard BrowsableAttribute wins if present, otherwise
    /// the project's BrowseAttribute is consulted; when neither exists, or the field is not found,
    /// the answer defaults to true.
    /// </summary>
    public static bool FieldBrowsable(System.Type type, string name)
    {
      if (type == null)
      {
        throw new ArgumentNullException("type");
      }

      System.Reflection.FieldInfo field = type.GetField(name);
      if (field != null)
      {
        object[] descAttributes = field.GetCustomAttributes(typeof(System.ComponentModel.BrowsableAttribute), true);
        if ((descAttributes != null) && (descAttributes.Length > 0))
        {
          System.ComponentModel.BrowsableAttribute descAttrib = (System.ComponentModel.BrowsableAttribute)descAttributes[0];
          return descAttrib.Browsable;
        }
        // Reached only when no BrowsableAttribute was found on the field.
        descAttributes = field.GetCustomAttributes(typeof(BaseData.BrowseAttribute), true);
        if ((descAttributes != null) && (descAttributes.Length > 0))
        {
          BrowseAttribute browse = (BrowseAttribute)descAttributes[0];
          return browse.Browse;
        }
      }
      return true;
    }

    /// <summary>
    /// Returns the display strings attached through the property grid's
    /// PropertyValueDisplayedAsAttribute, one ToString result per entry, or null when the field or
    /// attribute is absent. Callers must handle null separately from an empty list.
    /// </summary>
    public static ListCollection<string> FieldDisplayedAsAttribute(Type type, string name)
    {
      if (type == null)
      {
        throw new ArgumentNullException("type");
      }
      System.Reflection.FieldInfo field = type.GetField(name);
      if (field != null)
      {
        object[] browseAttribute = field.GetCustomAttributes(typeof(VisualHint.SmartPropertyGrid.PropertyValueDisplayedAsAttribute), true);
        if ((browseAttribute != null) && (browseAttribute.Length > 0))
        {
          ListCollection<string> strings = new ListCollection<string>();
          VisualHint.SmartPropertyGrid.PropertyValueDisplayedAsAttribute displayAsAttrib = (VisualHint.SmartPropertyGrid.PropertyValueDisplayedAsAttribute)browseAttribute[0];
          // DisplayedValues is cast to object[], so each value, whatever its type, is turned into
          // text in its original order.
          foreach (object o in (object[])displayAsAttrib.DisplayedValues)
          {
            strings.Add(o.ToString());
          }
          return strings;
        }
      }
      return null;
    }

    /// <summary>
    /// Same precedence as FieldBrowsable, applied to a public property: BrowsableAttribute first,
    /// then BrowseAttribute, default true.
    /// </summary>
    public static bool PropertyBrowsable(System.Type type, string property)
    {
      if (type == null)
      {
        throw new ArgumentNullException("type");
      }

      System.Reflection.PropertyInfo pi = type.GetProperty(property);
      if (pi != null)
      {
        object[] descAttributes = pi.GetCustomAttributes(typeof(System.ComponentModel.BrowsableAttribute), true);
        if ((descAttributes != null) && (descAttributes.Length > 0))
        {
          System.ComponentModel.BrowsableAttribute descAttrib = (System.ComponentModel.BrowsableAttribute)descAttributes[0];
          return descAttrib.Browsable;
        }
        descAttributes = pi.GetCustomAttributes(typeof(BaseData.BrowseAttribute), true);
        if ((descAttributes != null) && (descAttributes.Length > 0))
        {
          BrowseAttribute browse = (BrowseAttribute)descAttributes[0];
          return browse.Browse;
        }
      }
      return true;
    }

    /// <summary>
    /// Returns the DisplayNameAttribute text if declared, otherwise the name passed in, so an
    /// unknown property still yields a usable label; e.g. property "Port" with no attribute returns
    /// "Port".
    /// </summary>
    public static string PropertyDisplayName(System.Type type, string property)
    {
      if (type == null)
      {
        throw new ArgumentNullException("type");
      }
      string displayName = property;
      System.Reflection.PropertyInfo pi = type.GetProperty(property);
      if (pi != null)
      {
        object[] descAttributes = pi.GetCustomAttributes(typeof(System.ComponentModel.DisplayNameAttribute), false);
        if (descAttributes != null && descAttributes.Length > 0)
        {
          System.ComponentModel.DisplayNameAttribute displayNameAttrib = (System.ComponentModel.DisplayNameAttribute)descAttributes[0];
          if (displayNameAttrib != null)
          {
            displayName = displayNameAttrib.DisplayName;
          }
          else
          {
            displayName = pi.Name;
          }
        }
      }
      return displayName;
    }

    /// <summary>
    /// Unlike TypeDescription and FieldDescription, this falls back to the property name rather
    /// than null when no description exists.
    /// </summary>
    public static string PropertyDescription(System.Type type, string property)
    {
      if (type == null)
      {
        throw new ArgumentNullException("type");
      }
      string desc = property;
      System.Reflection.PropertyInfo pi = type.GetProperty(property);
      if (pi != null)
      {
        object[] descAttributes = pi.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
        if (descAttributes != null && descAttributes.Length > 0)
        {
          System.ComponentModel.DescriptionAttribute descAttrib = (System.ComponentModel.DescriptionAttribute)descAttributes[0];
          if (descAttrib != null)
          {
            desc = descAttrib.Description;
          }
        }
      }
      return desc;
    }

    /// <summary>
    /// Returns the CategoryAttribute text, or an empty string when the property or its category is
    /// missing.
    /// </summary>
    public static string PropertyCategory(System.Type type, string property)
    {
      if (type == null)
      {
        throw new ArgumentNullException("type");
      }
      string desc = string.Empty;
      System.Reflection.PropertyInfo pi = type.GetProperty(property);
      if (pi != null)
      {
        object[] descAttributes = pi.GetCustomAttributes(typeof(System.ComponentModel.CategoryAttribute), false);
        if (descAttributes != null && descAttributes.Length > 0)
        {
          System.ComponentModel.CategoryAttribute catAttrib = (System.ComponentModel.CategoryAttribute)descAttributes[0];
          if (catAttrib != null)
          {
            desc = catAttrib.Category;
          }
        }
      }
      return desc;
    }

    /// <summary>
    /// Property counterpart of FieldDisplayedAsAttribute, with the same null-versus-list contract.
    /// </summary>
    public static ListCollection<string> PropertyDisplayedAsAttribute(System.Type type, string property)
    {
      if (type == null)
      {
        throw new ArgumentNullException("type");
      }
      System.Reflection.PropertyInfo pi = type.GetProperty(property);
      if (pi != null)
      {
        object[] browseAttribute = pi.GetCustomAttributes(typeof(VisualHint.SmartPropertyGrid.PropertyValueDisplayedAsAttribute), true);
        if ((browseAttribute != null) && (browseAttribute.Length > 0))
        {
          ListCollection<string> strings = new ListCollection<string>();
          VisualHint.SmartPropertyGrid.PropertyValueDisplayedAsAttribute displayAsAttrib = (VisualHint.SmartPropertyGrid.PropertyValueDisplayedAsAttribute)browseAttribute[0];
          foreach (object o in (object[])displayAsAttrib.DisplayedValues)
          {
            strings.Add(o.ToString());
          }
          return strings;
        }
      }
      return null;
    }

    /// <summary>
    /// True only when the property carries ProtocolSpecificAttribute and its Protocols contain
    /// protocolDescription. An unmarked or unknown property returns false, so it counts as
    /// belonging to no protocol.
    /// </summary>
    public static bool PropertyProtocol(System.Type type, string property, string protocolDescription)
    {
      if (type == null)
      {
        throw new ArgumentNullException("type");
      }
      System.Reflection.PropertyInfo pi = type.GetProperty(property);
      if (pi != null)
      {
        object[] protocolAttribute = pi.GetCustomAttributes(typeof(BaseData.ProtocolSpecificAttribute), true);
        if ((protocolAttribute != null) && (protocolAttribute.Length > 0))
        {
          BaseData.ProtocolSpecificAttribute protocols = (BaseData.ProtocolSpecificAttribute)protocolAttribute[0];
          // Protocols is copied into a List to use Contains, which compares with the default
          // string equality, so case must match exactly.
          List<string> stringProtocols = new List<string>(protocols.Protocols);
          return stringProtocols.Contains(protocolDescription);
        }
      }
      return false;
    }

    /// <summary>
    /// Reports the AdvancedAttribute flag for a property; false when the property or attribute is
    /// missing.
    /// </summary>
    public static bool PropertyAdvanced(System.Type type, string property)
    {
      if (type == null)
      {
        throw new ArgumentNullException("type");
      }

      System.Reflection.PropertyInfo pi = type.GetProperty(property);
      if (pi != null)
      {
        object[] protocolAttribute = pi.GetCustomAttributes(typeof(BaseData.AdvancedAttribute), true);
        if ((protocolAttribute != null) && (protocolAttribute.Length > 0))
        {
          BaseData.AdvancedAttribute proto = (BaseData.AdvancedAttribute)protocolAttribute[0];
          return proto.Advanced;
        }
      }
      return false;
    }

    /// <summary>
    /// For an enumeration entry, true when its ModeAttribute is Balanced or Both, and also true
    /// when the entry exists but has no ModeAttribute, so unmarked entries count for both modes.
    /// False only when no field matches or the mode is Unbalanced; e.g. an entry marked Unbalanced
    /// returns false here and true from UnbalancedAttribute.
    /// </summary>
    public static bool BalancedAttribute(Type type, string name)
    {
      if (type == null)
      {
        throw new ArgumentNullException("type");
      }

      // The name is mapped through Enums.EnumName before the public field lookup; the later
      // enumeration helpers do the same.
      System.Reflection.FieldInfo field = type.GetField(BaseData.Enums.EnumName(type, name));
      if (field != null)
      {
        object[] protocolAttribute = field.GetCustomAttributes(typeof(BaseData.Iec101.ModeAttribute), true);
        if ((protocolAttribute != null) && (protocolAttribute.Length > 0))
        {
          Iec101.ModeAttribute proto = (Iec101.ModeAttribute)protocolAttribute[0];
          return ((proto.Mode == BaseData.Iec101.ModeType.Balanced) || (proto.Mode == BaseData.Iec101.ModeType.Both));
        }
        return true;
      }
      return false;
    }

    /// <summary>
    /// Mirror of BalancedAttribute: true for Unbalanced or Both, true for an existing unmarked
    /// entry, false otherwise.
    /// </summary>
    public static bool UnbalancedAttribute(Type type, string name)
    {
      if (type == null)
      {
        throw new ArgumentNullException("type");
      }

      System.Reflection.FieldInfo field = type.GetField(BaseData.Enums.EnumName(type, name));
      if (field != null)
      {
        object[] protocolAttribute = field.GetCustomAttributes(typeof(BaseData.Iec101.ModeAttribute), true);
        if ((protocolAttribute != null) && (protocolAttribute.Length > 0))
        {
          BaseData.Iec101.ModeAttribute proto = (BaseData.Iec101.ModeAttribute)protocolAttribute[0];
          return ((proto.Mode == BaseData.Iec101.ModeType.Unbalanced) || (proto.Mode == BaseData.Iec101.ModeType.Both));
        }
        return true;
      }
      return false;
    }

    /// <summary>
    /// Returns the FcvAttribute flag for an enumeration entry; an unmarked or unknown entry gives
    /// false, unlike the mode checks above.
    /// </summary>
    public static bool FcvAttribute(Type type, string name)
    {
      if (type == null)
      {
        throw new ArgumentNullException("type");
      }

      System.Reflection.FieldInfo field = type.GetField(BaseData.Enums.EnumName(type, name));
      if (field != null)
      {
        object[] protocolAttribute = field.GetCustomAttributes(typeof(BaseData.Iec101.FcvAttribute), true);
        if ((protocolAttribute != null) && (protocolAttribute.Length > 0))
        {
          BaseData.Iec101.FcvAttribute proto = (BaseData.Iec101.FcvAttribute)protocolAttribute[0];
          return proto.Fcv;
        }
      }
      return false;
    }

    /// <summary>
    /// Same shape as FcvAttribute, reading PrmAttribute instead; default false.
    /// </summary>
    public static bool PrmAttribute(Type type, string name)
    {
      if (type == null)
      {
        throw new ArgumentNullException("type");
      }

      System.Reflection.FieldInfo field = type.GetField(BaseData.Enums.EnumName(type, name));
      if (field != null)
      {
        object[] protocolAttribute = field.GetCustomAttributes(typeof(BaseData.Iec101.PrmAttribute), true);
        if ((protocolAttribute != null) && (protocolAttribute.Length > 0))
        {
          BaseData.Iec101.PrmAttribute proto = (BaseData.Iec101.PrmAttribute)protocolAttribute[0];
          return proto.Prm;
        }
      }
      return false;
    }

    /// <summary>
    /// Returns a new list of the entry's ProtocolSpecificAttribute protocols, or null when the
    /// entry or attribute is missing.
    /// </summary>
    public static ListCollection<string> ProtocolAttribute(Type type, string name)
    {
      if (type == null)
      {
        throw new ArgumentNullException("type");
      }

      System.Reflection.FieldInfo field = type.GetField(BaseData.Enums.EnumName(type, name));
      if (field != null)
      {
        object[] protocolAttribute = field.GetCustomAttributes(typeof(BaseData.ProtocolSpecificAttribute), true);
        if ((protocolAttribute != null) && (protocolAttribute.Length > 0))
        {
          BaseData.ProtocolSpecificAttribute proto = (BaseData.ProtocolSpecificAttribute)protocolAttribute[0];
          return new ListCollection<string>(proto.Protocols);
        }
      }
      return null;
    }

    /// <summary>
    /// Resolves the entry's VariationAttribute name to a type by prefixing the namespace; e.g. a
    /// Variation of "X" looks up BaseData.Dnp.X. Returns null when the entry, attribute or name is
    /// missing, or when Assembly.GetType finds no such type.
    /// </summary>
    public static Type VariationAttribute(Type type, string name)
    {
      if (type == null)
      {
        throw new ArgumentNullException("type");
      }

      System.Reflection.FieldInfo field = type.GetField(BaseData.Enums.EnumName(type, name));
      if (field != null)
      {
        object[] protocolAttribute = field.GetCustomAttributes(typeof(BaseData.Dnp.VariationAttribute), true);
        if ((protocolAttribute != null) && (protocolAttribute.Length > 0))
        {
          BaseData.Dnp.VariationAttribute proto = (BaseData.Dnp.VariationAttribute)protocolAttribute[0];
          string typeName = proto.Variation;
          if (typeName != null)
          {
            // Only the assembly running this code is searched, so the named type must be defined
            // in the same assembly as these helpers.
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            return assembly.GetType(string.Format("BaseData.Dnp.{0}", typeName));
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Same resolution as VariationAttribute, using the QualityAttribute's Quality name.
    /// </summary>
    public static Type QualityAttribute(Type type, string name)
    {
      if (type == null)
      {
        throw new ArgumentNullException("type");
      }

      System.Reflection.FieldInfo field = type.GetField(BaseData.Enums.EnumName(type, name));
      if (field != null)
      {
        object[] protocolAttribute = field.GetCustomAttributes(typeof(BaseData.Dnp.QualityAttribute), true);
        if ((protocolAttribute != null) && (protocolAttribute.Length > 0))
        {
          BaseData.Dnp.QualityAttribute proto = (BaseData.Dnp.QualityAttribute)protocolAttribute[0];
          string typeName = proto.Quality;
          if (typeName != null)
          {
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            return assembly.GetType(string.Format("BaseData.Dnp.{0}", typeName));
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Returns the entry's GroupClass, defaulting to Static when the entry or attribute is missing.
    /// </summary>
    public static Dnp.GroupClass GroupClassAttribute(Type type, string name)
    {
      if (type == null)
      {
        throw new ArgumentNullException("type");
      }

      System.Reflection.FieldInfo field = type.GetField(BaseData.Enums.EnumName(type, name));
      if (field != null)
      {
        object[] protocolAttribute = field.GetCustomAttributes(typeof(BaseData.Dnp.GroupClassAttribute), true);
        if ((protocolAttribute != null) && (protocolAttribute.Length > 0))
        {
          BaseData.Dnp.GroupClassAttribute proto = (BaseData.Dnp.GroupClassAttribute)protocolAttribute[0];
          return proto.GroupClass;
        }
      }
      return Dnp.GroupClass.Static;
    }

    /// <summary>
    /// Returns the entry's AuthenticationClass, defaulting to NotApplicable when the entry or
    /// attribute is missing.
    /// </summary>
    public static Dnp.AuthenticationClass AuthenticationClassAttribute(Type type, string name)
    {
      if (type == null)
      {
        throw new ArgumentNullException("type");
      }

      System.Reflection.FieldInfo field = type.GetField(BaseData.Enums.EnumName(type, name));
      if (field != null)
      {
        object[] protocolAttribute = field.GetCustomAttributes(typeof(BaseData.Dnp.AuthenticationClassAttribute), true);
        if ((protocolAttribute != null) && (protocolAttribute.Length > 0))
        {
          BaseData.Dnp.AuthenticationClassAttribute proto = (BaseData.Dnp.AuthenticationClassAttribute)protocolAttribute[0];
          return proto.AuthenticationClass;
        }
      }
      return Dnp.AuthenticationClass.NotApplicable;
    }

    /// <summary>
    /// A null or empty name short-circuits to ClassType.None before any reflection; a missing entry
    /// or attribute gives the same result.
    /// </summary>
    public static Iec101.ClassType ClassAttribute(Type type, string name)
    {
      if (type == null)
      {
        throw new ArgumentNullException("type");
      }

      if (!string.IsNullOrEmpty(name))
      {
        // Must convert the name that comes in from enumeration entry to Base*Type
        System.Reflection.FieldInfo field = type.GetField(BaseData.Enums.EnumName(type, name));
        if (field != null)
        {
          object[] protocolAttribute = field.GetCustomAttributes(typeof(BaseData.Iec101.ClassAttribute), true);
          if ((protocolAttribute != null) && (protocolAttribute.Length > 0))
          {
            BaseData.Iec101.ClassAttribute proto = (BaseData.Iec101.ClassAttribute)protocolAttribute[0];
            return proto.ClassValue;
          }
        }
      }
      return Iec101.ClassType.None;
    }

    /// <summary>
    /// Returns the entry's VersionAttribute value, or the caller's defaultVersion when the entry or
    /// attribute is missing; e.g. an unmarked entry with defaultVersion 2 returns 2.
    /// </summary>
    public static uint VersionAttribute(Type type, string name, uint defaultVersion)
    {
      if (type == null)
      {
        throw new ArgumentNullException("type");
      }

      // Must convert the name that comes in from enumeration entry to Base*Type
      System.Reflection.FieldInfo field = type.GetField(BaseData.Enums.EnumName(type, name));
      if (field != null)
      {
        object[] protocolAttribute = field.GetCustomAttributes(typeof(BaseData.Dnp.VersionAttribute), true);
        if ((protocolAttribute != null) && (protocolAttribute.Length > 0))
        {
          BaseData.Dnp.VersionAttribute proto = (BaseData.Dnp.VersionAttribute)protocolAttribute[0];
          return proto.Version;
        }
      }
      return defaultVersion;
    }

    /// <summary>
    /// String counterpart of VersionAttribute, reading OsVersionAttribute; defaultVersion is
    /// returned unchanged, null included.
    /// </summary>
    public static string OsVersionAttribute(Type type, string name, string defaultVersion)
    {
      if (type == null)
      {
        throw new ArgumentNullException("type");
      }

      // Must convert the name that comes in from enumeration entry to Base*Type
      System.Reflection.FieldInfo field = type.GetField(BaseData.Enums.EnumName(type, name));
      if (field != null)
      {
        object[] protocolAttribute = field.GetCustomAttributes(typeof(BaseData.OsVersionAttribute), true);
        if ((protocolAttribute != null) && (protocolAttribute.Length > 0))
        {
          BaseData.OsVersionAttribute proto = (BaseData.OsVersionAttribute)protocolAttribute[0];
          return proto.Version;
        }
      }
      return defaultVersion;
    }

    /// <summary>
    /// True when the type itself, or a base type since inheritance is requested, carries
    /// TerminateTreeAttribute.
    /// </summary>
    public static bool TerminateTree(Type type)
    {
      if (type == null)
      {
        throw new ArgumentNullException("type");
      }

      object[] protocolAttribute = type.GetCustomAttributes(typeof(BaseData.TerminateTreeAttribute), true);
      return ((protocolAttribute != null) && (protocolAttribute.Length > 0));
    }

    /// <summary>
    /// Property-level overload: true when the named public property carries TerminateTreeAttribute;
    /// false for an unmarked or unknown property.
    /// </summary>
    public static bool TerminateTree(Type type, string name)
    {
      if (type == null)
      {
        throw new ArgumentNullException("type");
      }

      System.Reflection.PropertyInfo pi = type.GetProperty(name);
      if (pi != null)
      {
        object[] protocolAttribute = pi.GetCustomAttributes(typeof(BaseData.TerminateTreeAttribute), true);
        return ((protocolAttribute != null) && (protocolAttribute.Length > 0));
      }
      return false;
    }
  }

  /// <summary>
  /// Marker with no data; only its presence is checked by the two TerminateTree helpers.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
  public sealed class TerminateTreeAttribute : System.Attribute
  {
    public TerminateTreeAttribute()
      : base()
    {
    }
  }

  /// <summary>
  /// Browse attribute class.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
  public sealed class BrowseAttribute : System.Attribute
  {
    /// <summary>
    /// Value exposed by Browse and consulted by FieldBrowsable and PropertyBrowsable only after no
    /// standard BrowsableAttribute is found.
    /// </summary>
    private bool browse;

    public BrowseAttribute(bool browse)
    {
      this.browse = browse;
    }

    public bool Browse
    {
      get
      {
        return browse;
      }
    }
  }

  /// <summary>
  /// OS Version attribute class.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
  public sealed class OsVersionAttribute : System.Attribute
  {
    /// <summary>
    /// Returned by Attributes.OsVersionAttribute when this attribute is present on an enumeration
    /// entry.
    /// </summary>
    private string version;

    public OsVersionAttribute(string version)
    {
      this.version = version;
    }

    public string Version
    {
      get
      {
        return version;
      }
    }
  }
}
