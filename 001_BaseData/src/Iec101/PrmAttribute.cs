/*
 * An attribute for properties and fields that carries a single prm flag, which must be given at
 * construction.
 */
using System;

namespace BaseData.Iec101
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class PrmAttribute : Attribute
	{
		bool prm;

		public PrmAttribute(bool prm)
		{
			this.prm = prm;
		}

		/// <summary>
		/// PRM
		/// </summary>
		public bool Prm
		{
			get { return prm; }
		}
	}
}
