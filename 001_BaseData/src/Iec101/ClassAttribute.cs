/*
 * A marker attribute for properties and fields that carries one ClassType value, which is
 * ClassType.None when the parameterless constructor is used.
 */
using System;

namespace BaseData.Iec101
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class ClassAttribute : Attribute
	{
		ClassType classValue;

		public ClassAttribute()
		{
			classValue = ClassType.None;
		}

		public ClassAttribute(ClassType classValue)
		{
			this.classValue = classValue;
		}

		/// <summary>
		/// CLASS TYPE
		/// </summary>
		public ClassType ClassValue
		{
			get { return classValue; }
		}

	}
}
