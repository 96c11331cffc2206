using System;

namespace BaseData
{
    /// <summary>
    /// Names the exchange flag a property stands for in the exchange list.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ExchangeGuiAttribute : Attribute
    {
        private string name;

        public string Name
        {
            get { return name; }
        }

        public ExchangeGuiAttribute(string name)
        {
            this.name = name;
        }
    }
}
