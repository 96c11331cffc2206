/*
 * Marks a property or field with a GroupClass value, which is set when the attribute is created
 * and can be read or replaced afterwards.
 */
using System;

namespace BaseData.Dnp
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class GroupClassAttribute : Attribute
    {
        public GroupClass GroupClass { get => groupClass; set => groupClass = value; }
        public GroupClassAttribute(GroupClass groupClass)
        {
            GroupClass = groupClass;
        }
        private GroupClass groupClass;
    }
}
