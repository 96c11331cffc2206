using System;
using BaseData;

namespace Protocols.Dnp3
{
	/// <summary>
	/// Summary description for Dnp3AppTimeoutEvent.
	/// </summary>
	public class Dnp3AppTimeoutEvent : EventArgs
	{
		#region Private variables

		private Object context;

		#endregion
		#region Constructors

		/// <summary>
		/// The context is stored as given and may be null.
		/// </summary>
		public Dnp3AppTimeoutEvent(Object context)
		{
			this.context = context;
		}

		#endregion
		#region Public Attributes

		#region Context

		/// <summary>
		///	Provides access to the context field.
		/// </summary>
		/// <value>
		///		The value of the context field.
		/// </value>
		/// <remarks>
		///		<list type="table">
		///			<listheader>
		///				<term>
		///					Term
		///				</term>
		///				<description>
		///					Description
		///				</description>
		///			</listheader>
		///			<item>
		///				<term>
		///					Get
		///				</term>
		///				<description>
		///					The value of the field may be retrieved with the following expression.<br/>
		///					val = Context
		///				</description>
		///			</item>
		///		</list>
		///	</remarks>
		public Object Context
		{ 
			get
			{
				return context; 
			}
		}

		#endregion

		#endregion
	}
}
