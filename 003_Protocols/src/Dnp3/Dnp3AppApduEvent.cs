using System;
using BaseData;
using BaseData.Iec101;

namespace Protocols.Dnp3
{
	/// <summary>
	/// Summary description for Dnp3AppApduEvent.
	/// </summary>
	public class Dnp3AppApduEvent : EventArgs
	{
		#region Private variables

		private ushort							address;
		private Dnp3AppApdu						apdu;
		private DLFunction						dlFunction;
		private TransportDnp3					transport;
		private VelroNex						startTime;
		private VelroNex						endTime;
		private int								numRetries;
		private Object							context;

		#endregion
		#region Constructors

		/// <summary>
		/// Fields not set by a constructor keep their defaults: zero address, retries and DL
		/// function, and null transport, times and context.
		/// </summary>
		public Dnp3AppApduEvent(Dnp3AppApdu apdu)
		{
			this.apdu = apdu;
		}

		/// <summary>
		/// Used for outgoing requests; no transport or times are recorded.
		/// </summary>
		public Dnp3AppApduEvent(Dnp3AppApdu apdu, DLFunction dlFunction, Object context) 
		: this (apdu)
		{
			this.dlFunction = dlFunction;
			this.context = context;
		}

		/// <summary>
		/// Adds a retry count to the send form; NumRetries is zero for every other constructor.
		/// </summary>
		public Dnp3AppApduEvent(Dnp3AppApdu apdu, DLFunction dlFunction, int numRetries, Object context) 
		: this (apdu, dlFunction, context)

		{
			this.numRetries = numRetries;
		}

		/// <summary>
		/// Adds a destination address; Address is zero for every other constructor.
		/// </summary>
		public Dnp3AppApduEvent(Dnp3AppApdu apdu, DLFunction dlFunction, Object context, ushort address) 
		: this (apdu, dlFunction, context)
		{
			this.address = address;
		}

		/// <summary>
		/// Used for received or completed messages, which carry the transport and the times of the
		/// first and last characters instead of a DL function.
		/// </summary>
		public Dnp3AppApduEvent(Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, Object context) 
		: this (apdu)
		{
			this.transport = transport;
			this.startTime = startTime;
			this.endTime = endTime;
			this.context = context;
		}

		#endregion
		#region Public Attributes

		#region Address

		/// <summary>
		///	Provides access to the address field.
		/// </summary>
		/// <value>
		///		The value of the address field.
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
		///					val = Address
		///				</description>
		///			</item>
		///		</list>
		///	</remarks>
		public ushort Address
		{ 
			get
			{
				return address; 
			}
		}

		#endregion
		#region DlFunction

		/// <summary>
		///	Provides access to the dlFunction field.
		/// </summary>
		/// <value>
		///		The value of the dlFunction field.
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
		///					val = DlFunction
		///				</description>
		///			</item>
		///		</list>
		///	</remarks>
		public DLFunction DlFunction
		{ 
			get
			{
				return dlFunction; 
			}
		}

		#endregion
		#region Transport

		/// <summary>
		///	Provides access to the transport field.
		/// </summary>
		/// <value>
		///		The value of the transport field.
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
		///					val = Transport
		///				</description>
		///			</item>
		///		</list>
		///	</remarks>
		public TransportDnp3 Transport
		{ 
			get
			{
				return transport; 
			}
		}

		#endregion
		#region Apdu

		/// <summary>
		///	Provides access to the message field.
		/// </summary>
		/// <value>
		///		The value of the message field.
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
		///					val = Apdu
		///				</description>
		///			</item>
		///		</list>
		///	</remarks>
		///	
		public Dnp3AppApdu Apdu
		{ 
			get
			{
				return apdu; 
			}
		}

		#endregion
		#region StartTime

		/// <summary>
		///	Provides access to the startTime field.
		/// </summary>
		/// <value>
		///		The value of the startTime field.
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
		///					val = StartTime
		///				</description>
		///			</item>
		///		</list>
		///	</remarks>
		public VelroNex StartTime
		{ 
			get
			{
				return startTime; 
			}
		}

		#endregion
		#region EndTime

		/// <summary>
		///	Provides access to the endTIme field.
		/// </summary>
		/// <value>
		///		The value of the endTime field.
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
		///					val = EndTime
		///				</description>
		///			</item>
		///		</list>
		///	</remarks>
		public VelroNex EndTime
		{ 
			get
			{
				return endTime; 
			}
		}

		#endregion
		#region NumRetries

		/// <summary>
		///	Provides access to the numRetries field.
		/// </summary>
		/// <value>
		///		The value of the numRetries field.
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
		///					val = NumRetries
		///				</description>
		///			</item>
		///		</list>
		///	</remarks>
		public int NumRetries
		{ 
			get
			{
				return numRetries; 
			}
		}

		#endregion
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
