/*
 * An attribute for properties and fields that carries a single fcv flag, given at construction
 * with no default.
 */
using System;

namespace BaseData.Iec101
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class FcvAttribute : Attribute
	{
		bool fcv;

		public FcvAttribute(bool fcv)
		{
			this.fcv = fcv;
		}

		/// <summary>
		/// FCV
		/// </summary>
		public bool Fcv
		{
			get { return fcv; }
		}
	}
}
