using System;
using System.Collections.Generic;
using System.Reflection;

namespace BaseData
{
    /// <summary>
    /// Enum type toolset Class
    /// </summary>
    public sealed class Enums
    {
        // Mimic static class
        private Enums()
        {
        }

        /// <summary>
        /// Converts the specified enum type to a List of string values
        /// </summary>
        /// <param name="type">The enum Type to convert</param>
        /// <returns>A ListCollection containing the values.</returns>
        /// <exception cref="ArgumentNullException">Thrown when the parameter is null.</exception>
        public static ListCollection<string> EnumList(Type type)
        {
            // Check for any argument exceptions.
            if (type == null) 
                throw new ArgumentNullException("type");

            ListCollection<string> enums = new ListCollection<string>();

            // Public static fields are returned in declaration order, so the list follows the
            // enum's declared order; IsSpecialName drops the instance value__ field.
            foreach (FieldInfo field in type.GetFields())
            {
                if (!field.IsSpecialName && Attributes.FieldBrowsable(type, field.Name))
                {
                    string desc = Attributes.FieldDescription(type, field.Name);
                    if (desc != null)
                        enums.Add(desc);
                    else
                        enums.Add(field.Name);
                }
            }

            return enums;
        }


        /// <summary>
        /// Converts the specified enum type to a List of string values for the bits set in value
        /// </summary>
        /// <param name="type">The enum Type to convert</param>
        /// <returns>A List</returns>
        /// <exception cref="ArgumentNullException">Thrown when the parameter is null.</exception>
        public static ListCollection<string> EnumList(Type type, int value)
        {
            // Check for any argument exceptions.
            if (type == null)
                throw new ArgumentNullException("type");

            ListCollection<string> enums = new ListCollection<string>();

            foreach (FieldInfo field in type.GetFields())
            {
                if (!field.IsSpecialName && Attributes.FieldBrowsable(type, field.Name))
                {
                    int val = (int)field.GetValue(null);
                    // Any shared bit selects the field, so a multi-bit field is listed when just
                    // one of its bits is set, and a zero-valued field is never listed.
                    if ((val & value) != 0)
                    {
                        string desc = Attributes.FieldDescription(type, field.Name);
                        if (desc != null)
                            enums.Add(desc);
                        else
                            enums.Add(field.Name);
                    }
                }
            }

            return enums;
        }


        /// <summary>
        /// Converts the specified List&lt;T&gt;, where T is an enum Type, to a List of the descriptions
        /// </summary>
        /// <param name="values">The List&lt;T&gt; to be converted</param>
        /// <returns>A List containing the enum descriptions for the enums in <paramref name="values"/></returns>
        public static ListCollection<string> EnumList<T>(ListCollection<T> values)
        {
            ListCollection<string> enums = new ListCollection<string>();
            Type en = typeof(T);

            foreach (var value in values)
            {
                // Values whose text is not a single member name are skipped, so combined flags add
                // nothing.
                FieldInfo field = en.GetField(value.ToString());
                if (field != null && !field.IsSpecialName && Attributes.FieldBrowsable(en, field.Name))
                {
                    int val = (int)field.GetValue(null);

                    string desc = Attributes.FieldDescription(en, field.Name);
                    if (desc != null)
                        enums.Add(desc);
                    else
                        enums.Add(field.Name);
                }
            }

            return enums;
        }

        /// <summary>
        /// Converts the enum value of <paramref name="value"/> to a string of its name.
        /// </summary>
        /// <param name="type">The enum type</param>
        /// <param name="value">The value to be converted</param>
        /// <returns>The name of the enum.</returns>
        /// <exception cref="ArgumentNullException">Thrown when the parameter is null.</exception>
        public static string EnumName(Type type, int value)
        {
            // Check for any argument exceptions.
            if (type == null) 
                throw new ArgumentNullException("type");

            foreach (FieldInfo field in type.GetFields())
            {
                if (!field.IsSpecialName)
                {
                    int val = (int)field.GetValue(null);
                    // The first field with an equal value wins, so aliases return the earliest
                    // declared name; browsable is not checked here.
                    if (val == value)
                        return field.Name;
                }
            }

            return null;
        }

        /// <summary>
        /// Converts the enum name of <paramref name="name"/> or description to a string of its name
        /// </summary>
        /// <param name="type">The enum type</param>
        /// <param name="name">The value to be converted</param>
        /// <returns>The name of the enum.</returns>
        /// <exception cref="ArgumentNullException">Thrown when the parameter is null.</exception>
        public static string EnumName(Type type, string name)
        {
            // Check for any argument exceptions.
            if (type == null)
                throw new ArgumentNullException("type");

            foreach (FieldInfo field in type.GetFields())
            {
                if (!field.IsSpecialName)
                {
                    // The name is tried first and then the description for each field in turn, so
                    // an earlier field's description beats a later field's name.
                    if (field.Name == name || Attributes.FieldDescription(type, field.Name) == name)
                        return field.Name;
                }
            }

            return null;
        }

        public static string EnumDescription(Type type, int value)
        {
            foreach (FieldInfo field in type.GetFields())
            {
                if (!field.IsSpecialName)
                {
                    int val = (int)field.GetValue(null);
                    if (val == value)
                    {
                        string desc = Attributes.FieldDescription(type, field.Name);
                        if (desc != null)
                            return desc;
                        else
                            return field.Name;
                    }
                }
            }

            // A value with no matching field falls back to its number as text, e.g. 42 gives "42".
            return String.Format("{0}", value);
        }

        public static string EnumDescription<T>(T value)
        {
            Type type = typeof(T);

            // ToString on a combined flags value or an undefined number gives no field name, so
            // GetField returns null and the value's own text is returned.
            FieldInfo field = type.GetField(value.ToString());
 
            if (field != null && !field.IsSpecialName) 
            {
                string desc = Attributes.FieldDescription(type, field.Name);
                if (desc != null)
                    return desc;
                else
                    return field.Name;
            }

            return String.Format("{0}", value);
        }

        
        /// <summary>
        /// Converts the name of, or description for, an enum value to that enum value
        /// </summary>
        /// <typeparam name="T">The enum type</typeparam>
        /// <param name="name">The name or description of the enum value.
        /// </param>
        /// <returns>The enum value</returns>
        public static T EnumValue<T>(string name)
        {
            Type type = typeof(T);

            foreach (FieldInfo field in type.GetFields())
            {
                if (!field.IsSpecialName)
                {
                    string desc = Attributes.FieldDescription(type, field.Name);
                    // Descriptions are tested before names on each field, and fields are scanned
                    // in order, so the first field matching either wins.
                    if (desc != null && desc == name)
                        return (T)field.GetValue(null);

                    if (field.Name == name)
                        return (T)field.GetValue(null);
                }
            }

            // An unknown name throws rather than returning a default value.
            throw new System.ArgumentException(String.Format("Parameter Name ({0}) is not defined in {1}.", name, type.Name));
        }


        /// <summary>
        /// Converts a list of names that are a mapping of a multi-enum to its enum value
        /// </summary>
        /// <typeparam name="T">The enum type that must be a registered</typeparam>
        /// <param name="names">A list of names that are a mapping of a multi-enum to its enum value.
        /// Each name in the list should identify an enum that explicitly identified as part of the multi-enum.
        /// </param>
        /// <returns>An enum</returns>
        public static T EnumValue<T>(ListCollection<string> names)
        {
            Type type = typeof(T);

            int v = 0;
            
            foreach (FieldInfo field in type.GetFields())
            {
                if (!field.IsSpecialName)
                {
                    string desc = Attributes.FieldDescription(type, field.Name);
                    // Every field whose name or description is in names adds its bits; unknown
                    // names are ignored and an empty list gives 0.
                    if (desc != null && names.Contains(desc))
                        v |= (int)field.GetValue(null);

                    if (names.Contains(field.Name))
                        v |= (int)field.GetValue(null);
                }
            }

            return Enums.EnumConvert<T>(v);
        }

        /// <summary>
        /// Converts the specified enum type to a List of string values for the bits in value.
        /// Fields with displayed-as options add their first option when the bit is set, otherwise their second.
        /// </summary>
        /// <param name="type">The enum Type to convert</param>
        /// <param name="value">The bits to select for</param>
        /// <returns>A List</returns>
        /// <exception cref="ArgumentNullException">Thrown when the parameter is null.</exception>
        public static ListCollection<string> EnumValueList(Type type, int value)
        {
            // Check for any argument exceptions.
            if (type == null)
                throw new ArgumentNullException("type");

            ListCollection<string> enums = new ListCollection<string>();

            foreach (FieldInfo field in type.GetFields())
            {
                if (!field.IsSpecialName && Attributes.FieldBrowsable(type, field.Name))
                {
                    int val = (int)field.GetValue(null);
                    ListCollection<string> options = Attributes.FieldDisplayedAsAttribute(type, field.Name);
                    if (options != null)
                    {
                        // A set bit picks option 0 and a clear bit option 1, so these fields
                        // always add one entry whether or not the bit is set.
                        int index = ((val & value) != 0) ? 0 : 1;
                        enums.Add(options[index]);
                    }
                    else if ((val & value) != 0)
                    {
                        string desc = Attributes.FieldDescription(type, field.Name);
                        if (desc != null)
                            enums.Add(desc);
                        else
                            enums.Add(field.Name);
                    }
                }
            }

            return enums;
        }

        /// <summary>
        /// Converts the name of, or description for, an enum value to that enum value
        /// </summary>
        /// <param name="type">The enum type</param>
        /// <param name="name">The name or description of the enum value.
        /// </param>
        /// <returns>The enum value</returns>
        public static int EnumValue(Type type, string name)
        {
            // Check for any argument exceptions.
            if (type == null) 
                throw new ArgumentNullException("type");

            foreach (FieldInfo field in type.GetFields())
            {
                if (!field.IsSpecialName)
                {
                    string desc = Attributes.FieldDescription(type, field.Name);
                    if (desc != null && desc == name)
                        return (int)field.GetValue(null);

                    if (field.Name == name)
                        return (int)field.GetValue(null);
                }
            }

            throw new System.ArgumentException(String.Format("Parameter Name ({0}) is not defined in {1}.", name, type.Name));
        }

        /// <summary>
        /// Converts a list of names that are a mapping of a multi-enum to its enum value
        /// </summary>
        /// <param name="type">The enum type</param>
        /// <param name="names">A list of names that are a mapping of a multi-enum to its enum value.
        /// Each name in the list should identify an enum that explicitly identified as part of the multi-enum.
        /// </param>
        /// <returns>An enum</returns>
        public static int EnumValue(Type type, ListCollection<string> names)
        {
            // Check for any argument exceptions.
            if (type == null)
                throw new ArgumentNullException("type");

            int v = 0;

            foreach (FieldInfo field in type.GetFields())
            {
                if (!field.IsSpecialName)
                {
                    string desc = Attributes.FieldDescription(type, field.Name);
                    if (desc != null && names.Contains(desc))
                        v |= (int)field.GetValue(null);

                    if (names.Contains(field.Name))
                        v |= (int)field.GetValue(null);
                }
            }

            return v;
        }

        /// <summary>
        /// Converts a list of names that are a mapping of a multi-enum to its enum value
        /// </summary>
        /// <param name="type">The enum type</param>
        /// <param name="names">A list of names that are a mapping of a multi-enum to its enum value.
        /// Each name in the list should identify an enum that explicitly identified as part of the multi-enum.
        /// </param>
        /// <returns>An enum</returns>
        public static int EnumValueValue(Type type, ListCollection<string> names)
        {
            // Check for any argument exceptions.
            if (type == null)
                throw new ArgumentNullException("type");

            int v = 0;

            foreach (FieldInfo field in type.GetFields())
            {
                if (!field.IsSpecialName)
                {
                    ListCollection<string> options = Attributes.FieldDisplayedAsAttribute(type, field.Name);
                    if (options != null)
                    {
                        foreach (string name in names)
                        {
                            // To eliminate problems with faults & variables that include the chars "FF" (such as "FFEE" FFEF" & "FFFE")
                            //    created by using IndexOf alone, we need to verify that options.IndexOf returns zero
                            if (options.IndexOf(name) == 0)
                            {
                                v |= (int)field.GetValue(null);
                                break;
                            }
                        }
                    }
                    else
                    {
                        string desc = Attributes.FieldDescription(type, field.Name);
                        if (desc != null && names.Contains(desc))
                            v |= (int)field.GetValue(null);

                        if (names.Contains(field.Name))
                            v |= (int)field.GetValue(null);
                    }
                }
            }

            return v;
        }

        /// <summary>
        /// Generic conversion from a value to an enum
        /// </summary>
        /// <typeparam name="T">The enum type</typeparam>
        /// <param name="value">An enum value.
        /// </param>
        /// <returns>An enum</returns>
        public static T EnumConvert<T>(int value)
        {
            // Enum.ToObject accepts numbers with no defined member, so the result may not be a
            // declared value.
            return (T)Enum.ToObject(typeof(T), value);
        }
        
        public static T EnumConvert<T>(ulong value)
        {
            return (T)Enum.ToObject(typeof(T), value);
        }

        public static int EnumConvert<T>(T value)
        {
            // The cast to int assumes T is an int-backed enum; ToObject returns the boxed enum,
            // which unboxes only to the matching underlying type.
            return (int)Enum.ToObject(typeof(T), value);
        }

        /// <summary>
        /// Converts the specified enum type to a List of values and their associated names
        /// </summary>
        /// <param name="type">The enum Type to convert</param>
        /// <returns>A List of enum values and their associated names.</returns>
        /// <exception cref="ArgumentNullException">Thrown when the parameter is null.</exception>
        public static ListCollection<string> EnumValueList(Type type)
        {
            // Check for any argument exceptions.
            if (type == null)
                throw new ArgumentNullException("type");

            ListCollection<string> enums = new ListCollection<string>();

            foreach (FieldInfo field in type.GetFields())
            {
                if (!field.IsSpecialName && Attributes.FieldBrowsable(type, field.Name))
                {
                    int val = (int)field.GetValue(null);

                    string desc = Attributes.FieldDescription(type, field.Name);
                    if (desc != null)
                        enums.Add(String.Format("{0}: {1}", val, desc));
                    else
                        enums.Add(String.Format("{0}: {1}", val, field.Name));
                }
            }

            return enums;
        }


        /// <summary>
        /// Converts the specified enum type to a List of values and their associated names
        /// </summary>
        /// <returns>A List of enum values and their associated names.</returns>
        public static ListCollection<string> EnumValueList<T>()
        {
            ListCollection<string> enums = new ListCollection<string>();

            foreach (FieldInfo field in typeof(T).GetFields())
            {
                if (!field.IsSpecialName && Attributes.FieldBrowsable(typeof(T), field.Name))
                {
                    int val = (int)field.GetValue(null);

                    string desc = Attributes.FieldDescription(typeof(T), field.Name);
                    if (desc != null)
                        enums.Add(String.Format("{0}: {1}", val, desc));
                    else
                        enums.Add(String.Format("{0}: {1}", val, field.Name));
                }
            }

            return enums;
        }


        /// <summary>
        /// Converts the specified List&lt;T&gt;, where T is an enum Type, 
        ///    to a List of the values and descriptions
        /// </summary>
        /// <param name="values">The List&lt;T&gt; to be converted</param>
        /// <returns>A List containing the enum values and descriptions for the enums in <paramref name="values"/></returns>
        public static ListCollection<string> EnumValueList<T>(ListCollection<T> values)
        {
            ListCollection<string> enums = new ListCollection<string>();
            Type en = typeof(T);

            foreach (var value in values)
            {
                FieldInfo field = en.GetField(value.ToString());
                if (field != null && !field.IsSpecialName && Attributes.FieldBrowsable(en, field.Name))
                {
                    int val = (int)field.GetValue(null);

                    string desc = Attributes.FieldDescription(en, field.Name);
                    if (desc != null)
                        enums.Add(String.Format("{0}: {1}", val, desc));
                    else
                        enums.Add(String.Format("{0}: {1}", val, field.Name));
                }
            }

            return enums;
        }

        public static string EnumValueDescription<T>(T value)
        {
            Type type = typeof(T);

            FieldInfo field = type.GetField(value.ToString());

            if (field != null && !field.IsSpecialName) 
            {
                int val = (int)field.GetValue(null);
                
                string desc = Attributes.FieldDescription(type, field.Name);
                if (desc != null)
                    return String.Format("{0}: {1}", val, desc);
                else
                    return String.Format("{0}: {1}", val, field.Name);
            }

            return String.Format("{0}", value);
        }

        public static string EnumValueName<T>(T value)
        {
            Type type = typeof(T);

            FieldInfo field = type.GetField(value.ToString());

            if (field != null && !field.IsSpecialName)
            {
                int val = (int)field.GetValue(null);

                return String.Format("{0}: {1}", val, field.Name);
            }

            return String.Format("{0}", value);
        }

        public static T EnumValueValue<T>(string name)
        {
            // Input in "value: name" form keeps only the text before the first colon, so "3: Open"
            // becomes "3" before it is converted.
            int n = name.IndexOf(':');
            if (n >= 0)
                name = name.Substring(0,n);

            // Text that TSDisplayString can convert is used as the number itself; only text it
            // rejects is looked up as a name or description.
            AseTypeData ts = TSDisplayString.ConvertString(name);
            if (ts != null)
                return EnumConvert<T>((int)(long)ts);

            return Enums.EnumValue<T>(name);
        }

        public static string EnumValueDescription(Type type, int value)
        {
            // Check for any argument exceptions.
            if (type == null)
                throw new ArgumentNullException("type");

            foreach (FieldInfo field in type.GetFields())
            {
                if (!field.IsSpecialName && Attributes.FieldBrowsable(type, field.Name))
                {
                    int val = (int)field.GetValue(null);
                    if (val == value)
                    {
                        string desc = Attributes.FieldDescription(type, field.Name);
                        if (desc != null)
                            return String.Format("{0}: {1}", val, desc);
                        else
                            return String.Format("{0}: {1}", val, field.Name);
                    }
                }
            }

            return String.Format("{0}", value);
        }

        public static int EnumValueValue(Type type, string name)
        {
            // Check for any argument exceptions.
            if (type == null)
                throw new ArgumentNullException("type");

            if (name == null)
                throw new ArgumentNullException("name");

            int n = name.IndexOf(':');
            if (n >= 0)
                name = name.Substring(0, n);

            AseTypeData ts = TSDisplayString.ConvertString(name);
            if (ts != null)
                return (int)(long)ts;

            return EnumValue(type, name);
        }

        /// <summary>
        /// Converts the enum value names and descriptions from type T and returns the results in
        /// ListCollection&lt;EnumDescription&gt;.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static ListCollection<EnumDescription<T>> EnumDescriptionList<T>()
        {
            ListCollection<EnumDescription<T>> list = new ListCollection<EnumDescription<T>>();

            Type type = typeof(T);

            // Each "value: description" string is parsed back to its value, so the list pairs each
            // value with its display text.
            ListCollection<string> descs = EnumValueList(type);

            foreach (string desc in descs)
            {
                list.Add(new EnumDescription<T>(EnumValueValue<T>(desc), desc));
            }

            return list;
        }

        /// <summary>
        /// Converts the enum value names and descriptions for the specified type
        /// and returns the results in
        /// ListCollection&lt;EnumDescription&gt;.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static ListCollection<EnumDescription> EnumDescriptionList(Type type)
        {
            ListCollection<EnumDescription> list = new ListCollection<EnumDescription>();

            ListCollection<string> descs = EnumValueList(type);

            foreach (string desc in descs)
            {
                list.Add(new EnumDescription(EnumValueValue(type, desc), desc));
            }

            return list;
        }

        
        /// <summary>
        /// Converts the Attributes.BalancedAttribute enum Type to a List of string values
        /// </summary>
        /// <param name="type">The Attributes.BalancedAttribute enum Type to convert</param>
        /// <returns>A List of string values balanced descriptions for the enums in the parameter
        /// <paramref name="type"/> unbalanced descriptions should not be included in the list. </returns>
        /// <exception cref="ArgumentNullException">Thrown when the parameter is null.</exception>
        public static ListCollection<string> EnumBalancedPrmList(Type type, bool prm)
        {
            // Check for any argument exceptions.
            if (type == null)
                throw new ArgumentNullException("type");

            ListCollection<string> enums = new ListCollection<string>();

            foreach (FieldInfo field in type.GetFields())
            {
                // A field is listed only when it is browsable, marked balanced, and its prm
                // attribute equals prm.
                if (!field.IsSpecialName && Attributes.FieldBrowsable(type, field.Name) &&
                Attributes.BalancedAttribute(type, field.Name) && Attributes.PrmAttribute(type, field.Name) == prm)
                {
                    string desc = Attributes.FieldDescription(type, field.Name);
                    if (desc != null)
                        enums.Add(desc);
                    else
                        enums.Add(field.Name);
                }
            }

            return enums;
        }

        public static string EnumBalancedPrmDescription<T>(bool prm, T value)
        {
            Type type = typeof(T);

            foreach (FieldInfo field in type.GetFields())
            {
                if (!field.IsSpecialName)
                {
                    // The cast assumes every public field of T is of type T, which holds for an
                    // enum's constant fields.
                    T val = (T)field.GetValue(null);
                    // Values are compared as ints, so aliases with the same value are told apart
                    // only by their balanced and prm attributes.
                    if (EnumConvert<T>(val) == EnumConvert<T>(value) &&
                        Attributes.BalancedAttribute(type, field.Name) && Attributes.PrmAttribute(type, field.Name) == prm)
                    {
                        string desc = Attributes.FieldDescription(type, field.Name);
                        if (desc != null)
                            return desc;
                        else
                            return field.Name;
                    }
                }
            }

            return null;
        }

        public static string EnumBalancedPrmName<T>(bool prm, T value)
        {
            Type type = typeof(T);

            foreach (FieldInfo field in type.GetFields())
            {
                if (!field.IsSpecialName)
                {
                    T val = (T)field.GetValue(null);
                    if (EnumConvert<T>(val) == EnumConvert<T>(value) && 
                        Attributes.BalancedAttribute(type, field.Name) && Attributes.PrmAttribute(type, field.Name) == prm)
                    {
                        return field.Name;
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Converts the Attributes.UnbalancedAttribute enum Type to a List of string values
        /// </summary>
        /// <param name="type">The Attributes.UnbalancedAttribute enum Type to convert</param>
        /// <returns>A List of string values unbalanced descriptions for the enums in the parameter
        /// <paramref name="type"/> balanced descriptions should not be included in the list. </returns>
        /// <exception cref="ArgumentNullException">Thrown when the parameter is null.</exception>
        public static ListCollection<string> EnumUnbalancedPrmList(Type type, bool prm)
        {
            // Check for any argument exceptions.
            if (type == null)
                throw new ArgumentNullException("type");

            ListCollection<string> enums = new ListCollection<string>();

            foreach (FieldInfo field in type.GetFields())
            {
                // Same filter as the balanced list but requires the unbalanced attribute instead.
                if (!field.IsSpecialName && Attributes.FieldBrowsable(type, field.Name) &&
                    Attributes.UnbalancedAttribute(type, field.Name) && Attributes.PrmAttribute(type, field.Name) == prm)
                {
                    string desc = Attributes.FieldDescription(type, field.Name);
                    if (desc != null)
                        enums.Add(desc);
                    else
                        enums.Add(field.Name);
                }
            }

            return enums;
        }

        public static string EnumUnbalancedPrmDescription<T>(bool prm, T value)
        {
            Type type = typeof(T);

            foreach (FieldInfo field in type.GetFields())
            {
                if (!field.IsSpecialName)
                {
                    T val = (T)field.GetValue(null);
                    if (EnumConvert<T>(val) == EnumConvert<T>(value) &&
                        Attributes.UnbalancedAttribute(type, field.Name) && Attributes.PrmAttribute(type, field.Name) == prm)
                    {
                        string desc = Attributes.FieldDescription(type, field.Name);
                        if (desc != null)
                            return desc;
                        else
                            return field.Name;
                    }
                }
            }

            return null;
        }

        public static string EnumUnbalancedPrmName<T>(bool prm, T value)
        {
            Type type = typeof(T);

            foreach (FieldInfo field in type.GetFields())
            {
                if (!field.IsSpecialName)
                {
                    T val = (T)field.GetValue(null);
                    if (EnumConvert<T>(val) == EnumConvert<T>(value) &&
                        Attributes.UnbalancedAttribute(type, field.Name) && Attributes.PrmAttribute(type, field.Name) == prm)
                    {
                        return field.Name;
                    }
                }
            }

            return null;
        }

        public static ListCollection<string> ProtocolList(Type type, string name)
        {
            ListCollection<string> enums = new ListCollection<string>();

            foreach (FieldInfo field in type.GetFields())
            {
                if (!field.IsSpecialName && Attributes.FieldBrowsable(type, field.Name))
                {
                    ListCollection<string> protocol = Attributes.ProtocolAttribute(type, field.Name);
                    // A field with no protocol attribute is shown for every protocol; one with a
                    // list is shown only when the list contains name.
                    if (protocol == null || protocol.Contains(name))
                    {
                        string desc = Attributes.FieldDescription(type, field.Name);
                        if (desc != null)
                            enums.Add(desc);
                        else
                            enums.Add(field.Name);
                    }
                }
            }

            return enums;
        }

        public static ListCollection<string> ProtocolValueList(Type type, string name)
        {
            ListCollection<string> enums = new ListCollection<string>();

            foreach (FieldInfo field in type.GetFields())
            {
                if (!field.IsSpecialName && Attributes.FieldBrowsable(type, field.Name))
                {
                    ListCollection<string> protocol = Attributes.ProtocolAttribute(type, field.Name);
                    if (protocol == null || protocol.Contains(name))
                    {
                        int val = (int)field.GetValue(null);

                        string desc = Attributes.FieldDescription(type, field.Name);
                        if (desc != null)
                            enums.Add(String.Format("{0}: {1}", val, desc));
                        else
                            enums.Add(String.Format("{0}: {1}", val, field.Name));
                    }
                 }
            }

            return enums;
        }

        public static string ProtocolDescription<T>(T value, string name)
        {
            Type type = typeof(T);

            FieldInfo field = type.GetField(value.ToString());

            if (field != null && !field.IsSpecialName)
            {
                ListCollection<string> protocol = Attributes.ProtocolAttribute(type, field.Name);
                // A field with no protocol attribute is described for any protocol name; one with
                // a list returns null when name is not in it.
                if (protocol != null && !protocol.Contains(name))
                    return null;

                string desc = Attributes.FieldDescription(type, field.Name);
                if( desc != null )
                    return desc;
                
                return field.Name;
            }

            return null;
        }

        public static string ProtocolName<T>(T value, string name)
        {
            Type type = typeof(T);

            FieldInfo field = type.GetField(value.ToString());

            if (field != null && !field.IsSpecialName)
            {
                ListCollection<string> protocol = Attributes.ProtocolAttribute(type, field.Name);
                if (protocol != null && !protocol.Contains(name))
                    return null;

                return field.Name;
            }

            return null;
        }

        /// <summary>
        /// Converts the specified enum type to a List of string values
        /// </summary>
        /// <param name="version">The version to select for</param>
        /// <returns>A List of enum names.</returns>
        public static ListCollection<string> EnumVersionList<T>(string osVersion, uint version)
        {
            ListCollection<string> enums = new ListCollection<string>();

            Type type = typeof(T);

            foreach (FieldInfo field in type.GetFields())
            {
                // A field is kept only when VersionAttribute returns the requested version
                // unchanged and osVersion sorts at or after the field's OS version by
                // ordinal-culture string comparison, not numeric order.
                if (!field.IsSpecialName && Attributes.FieldBrowsable(type, field.Name) && 
                    Attributes.VersionAttribute(type, field.Name, version) == version &&
                    osVersion.CompareTo(Attributes.OsVersionAttribute(type, field.Name, osVersion)) >= 0)
                {
                    int val = (int)field.GetValue(null);

                    string desc = Attributes.FieldDescription(type, field.Name);
                    if (desc != null)
                        enums.Add(desc);
                    else
                        enums.Add(field.Name);
                }
            }

            return enums;
        }

        /// <summary>
        /// Converts the oSversion to a List of string values
        /// </summary>
        /// <param name="osVersion">The os version to select for</param>
        /// <returns>A List of enum names.</returns>
        public static ListCollection<string> EnumOsVersionList<T>(string osVersion)
        {
            ListCollection<string> enums = new ListCollection<string>();

            Type type = typeof(T);

            foreach (FieldInfo field in type.GetFields())
            {
                // OS versions are compared as strings, so "10" sorts before "9" and the result
                // depends on the string format.
                if (!field.IsSpecialName && Attributes.FieldBrowsable(type, field.Name) &&
                    osVersion.CompareTo(Attributes.OsVersionAttribute(type, field.Name, osVersion)) >= 0)
                {
                    int val = (int)field.GetValue(null);

                    string desc = Attributes.FieldDescription(type, field.Name);
                    if (desc != null)
                        enums.Add(desc);
                    else
                        enums.Add(field.Name);
                }
            }

            return enums;
        }
    }

    public class EnumDescription<T>
    {
        T enumValue;
        string description;

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public T EnumValue
        {
            get { return enumValue; }
            set { enumValue = value; }
        }

        public EnumDescription(T enumValue, string description)
        {
            this.Description = description;
            this.EnumValue = enumValue;
        }
    }

    public class EnumDescription
    {
        int enumValue;
        string description;

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public int EnumValue
        {
            get { return enumValue; }
            set { enumValue = value; }
        }

        public EnumDescription(int enumValue, string description)
        {
            this.Description = description;
            this.EnumValue = enumValue;
        }
    }

    public class ExchangeCollection : TSExchangeCollection
    {
        private AseCriticalSection exchangeLock;
        private bool fileModified = false;
        private string fileName;

        public AseCriticalSection ExchangeLock
        {
            get { return exchangeLock; }
            set { exchangeLock = value; }
        }

        public bool FileModified
        {
            get { return fileModified; }
            set 
            { 
                fileModified = value;
                // The event fires on every set, even when the value does not change.
                if(FileModifiedChanged != null)
                    FileModifiedChanged.Invoke( this, new EventArgs());
            }
        }

        public string FileName
        {
            get { return fileName; }
            set 
            { 
                fileName = value;
                if (FileNameChanged != null)
                    FileNameChanged.Invoke(this, new EventArgs());
            }
        }

        public bool HasFileName
        {
            // Null and empty names both count as having no file name.
            get { return (!string.IsNullOrEmpty(FileName)); }
        }

        public ExchangeCollection()
        {
            // Each collection gets its own lock object; the setter lets callers replace or share
            // it.
            exchangeLock = new AseCriticalSection();
        }

        public void Add(TSExchange exchange)
        {
            base.Add(exchange);
            ResolveLinkExchanges();
        }

        public void AddRange(IEnumerable<TSExchange> exchanges)
        {
            base.AddRange(exchanges);
            ResolveLinkExchanges();
        }

        public void Insert(int index,TSExchange exchange)
        {
            // An index greater than Count is ignored; an index equal to Count appends at the
            // end, so an empty collection can take an insert at index 0.
            if(index <= Count)
            {
                base.Insert( index, exchange);
                ResolveLinkExchanges();
            }
        }


        /// <summary>
        /// Clears all the derived classes Exchangecollections
        /// </summary>
        public void Clear()
        {
            base.Clear();
        }


        public event EventHandler FileNameChanged;

        public event EventHandler FileModifiedChanged;

        /// <summary>
        /// Links are rebuilt across every element of every exchange on each add or insert, so the
        /// cost grows with the square of the collection size.
        /// </summary>
        public void ResolveLinkExchanges()
        {
            // Find LinkExchange objects using their link name
            foreach (TSExchange ex in this.Items)
            {
                foreach (TSExchangeElement e in ex.Items)
                {
                    if (e.IsLinked())
                    {
                        foreach (TSExchange ex2 in this.Items)
                        {
                            // Each link takes the first exchange in list order whose Name matches;
                            // a link with no match keeps whatever LinkExchange it already held.
                            if (e.Link == ex2.Name)
                            {
                                e.LinkExchange = ex2;
                                break;
                            }
                        }
                    }
                }
            }
        }
    }
}
