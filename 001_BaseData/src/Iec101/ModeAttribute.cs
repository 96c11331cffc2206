/*
 * An attribute for properties and fields that carries one ModeType value, which is ModeType.Both
 * when built without an argument.
 */
using System;

namespace BaseData.Iec101
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class ModeAttribute : Attribute
	{
		ModeType mode;

		public ModeAttribute()
		{
			mode = ModeType.Both;
		}

		public ModeAttribute(ModeType mode)
		{
			this.mode = mode;
		}

		/// <summary>
		/// MODE
		/// </summary>
		public ModeType Mode
		{
			get { return mode; }
		}
	}
}
