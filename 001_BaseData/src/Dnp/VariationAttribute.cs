/*
 * Marks a property or field with a variation string that is fixed when the attribute is created
 * and has no setter.
 */
using System;

namespace BaseData.Dnp
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class VariationAttribute : Attribute
    {
        public string Variation { get => variation; }

        public VariationAttribute(string variation)
        {
            this.variation = variation;
        }
        private string variation;
    }
}
