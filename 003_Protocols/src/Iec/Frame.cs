using System;
using Protocols;

namespace Protocols.Iec {
	/// <summary>
	/// Frame class is a container class for a decoded message.
	/// There variables like raw data, length, checksum, 
	/// source address.  Basically, it is an intermediate data types
	/// between bytes and message/clause.
	/// </summary>
	public class Frame : ICloneable {
		#region Private Members

		/// <summary>
		/// Frame type.
		/// </summary>
		private FrameType frameType;

		/// <summary>
		/// Length of the frame.
		/// </summary>
		private ushort length;

		/// <summary>
		/// Flag to indicate error
		/// </summary>
		private bool error;

		/// <summary>
		/// Data collection of bytes
		/// </summary>
		private ProtocolDataCollection frameData;

		#endregion

		#region Properties
		/// <summary>
		/// This Property sets and return frame type;
		/// </summary>
		public FrameType FrameType {
			get { return frameType; }
			set { frameType = value; }
		}

		/// <summary>
		/// This property gets and sets the length of the frame
		/// </summary>
		public ushort Length {
			get { return length; }
			set { length = value; }
		}

		/// <summary>
		/// Get/set the errors in the frame.
		/// </summary>
		public bool Error {
			get {
				return error;
			}
			set {
				error = value;
			}
		}

		/// <summary>
		/// Gets the data collection of the frame
		/// </summary>
		public ProtocolDataCollection FrameData {
			get { return frameData; }
		}

		#endregion

		#region Public Methods
		/// <summary>
		/// The default constructor.
		/// </summary>
		public Frame() {
		}

		/// <summary>
		/// The constructor.
		/// </summary>
		/// <param name="frameData">Data collection of bytes</param>
		public Frame(ProtocolDataCollection frameData) {
			// Throws NullReferenceException if frameData is null, because Error is read from it.
			// The collection is kept by reference, not copied.
			this.frameData = frameData;
			// The frame starts with the error flag of its data collection.
			Error = frameData.Error;
		}

		/// <summary>
		/// The constructor
		/// </summary>
		/// <param name="frameData">Data Collection</param>
		/// <param name="frameType">frame Type</param>
		/// <param name="length">Length of the frame</param>
		public Frame(ProtocolDataCollection frameData, FrameType frameType,
			byte length) : this(frameData) {
			// The length parameter is a byte here, although the property holds a ushort.
			FrameType = frameType;
			Length = length;
		}

		/// <summary>
		/// copy nonvirtual clone function.
		/// </summary>
		/// <param name="obj"></param>
		protected Frame(Frame obj) {
			// Error is not copied, so a clone starts with Error false.
			FrameType = obj.FrameType;
			Length = obj.Length;
			// The data collection is cloned so that the copy does not share words with the source
			// frame. This throws if FrameData is null, as with the default constructor.
			frameData = (ProtocolDataCollection) obj.FrameData.Clone();
		}

		/// <summary>
		/// call thats clones the frame
		/// </summary>
		/// <returns></returns>
		public object Clone() {
			return new Frame(this);
		}

		#endregion
	}
}
