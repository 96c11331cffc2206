using System;
using System.Threading;

using BaseData;
using BaseData.Iec104;
using BaseData.Messages;

namespace Protocols.Iec
{
	/// <summary>
	/// IEC 104 protocol data link layer
	/// </summary>
	/// <remarks>
	/// This class defines the IEC 104 data link layer.  The connect protocol for IEC 104 is in theory on IEC 101, but since
	/// IEC 101 was not otherwise implemented, we simplified by lumping these two layers into one.  This means that the connect
	/// protocol for IEC 104 is the same as that for LAN.
	/// </remarks>
	public class Iec104DataLink : IecDataLink
	{
		DataLinkIec104 DataLinkControl;									// Data Link Control
		private ushort VS
		{
			get;
			set;
		}
		private ushort VR
		{
			get;
			set;
		}
		private ushort AckVS
		{
			get;
			set;
		}
		private ushort AckVR
		{
			get;
			set;
		}

		public Iec104DataLinkOptions Iec104Options
		{
			get;
			set;
		}

		private Timer Timer2
		{
			get;
			set;
		}
		private Timer Timer3
		{
			get;
			set;
		}
		private object Timer2Context
		{
			get;
			set;
		}
		private object Timer3Context
		{
			get;
			set;
		}
		private bool StartDT 
		{ 
			get;
			set;
		}
		private bool StopDT
		{
			get;
			set;
		}

		private object Lock
		{
			get;
			set;
		}

		public event EventHandler<IEC104DisconnectEventArgs> DisconnectNeeded;

		/// <summary>
		/// Default constructor
		/// </summary>
		public Iec104DataLink()
		{
			Iec104Options = new Iec104DataLinkOptions();
			DataLinkControl = new DataLinkIec104();
			Timer2 = new Timer(Timer2_Elapsed);
			Timer3 = new Timer(Timer3_Elapsed);
			Lock = new object();
		}

		public Iec104DataLink(Iec104DataLinkOptions options) : this()
		{
			this.Iec104Options = options;
		}

		/// <summary>
		/// Connect the IEC 104 data link from LAN
		/// </summary>
		/// <param name="protocol"></param>
		/// <returns></returns>
		public override bool ConnectProtocol(IProtocolInterface protocol)
		{
			return ConnectPort(new IecFrameTypeLan(), protocol);
		}

		/// <summary>
		/// Disconnect the IEC 104 Data Link Protocol
		/// </summary>
		/// <param name="protocol"></param>
		public override void DisconnectProtocol(IProtocolInterface protocol)
		{
			this.DisableTimer2();
			this.DisableTimer3();

			base.DisconnectProtocol (protocol);
		}

		public override bool SetParameter(string parameter, object value)
		{
			return false;
		}

		/// <summary>
		/// Send a U-Frame
		/// </summary>
		/// <param name="type"></param>
		/// <param name="context"></param>
		/// <returns></returns>
		public bool Send(UFormatTypes type, object context)
		{	
			// Create a new asynchstate that only contains the context, as the command will be empty
			// We'll use this one when when calling the base class on send complete, receive complete, and timeout
			SendAsynchState = new Communication.AsynchState(new ProtocolDataCollection(), 0, context);

			// Create the Data Link
			ProtocolDataCollection dataLink = BuildDataLinkUnnumbered(type);

			// Send the data
			lock( this.Lock )
			{	
				// Check if I-Frames are pending
				if( (type & UFormatTypes.StopDTAct) == UFormatTypes.StopDTAct ||
					(type & UFormatTypes.StopDTCon) == UFormatTypes.StopDTCon )
				{
					// A stop request must not leave received I-frames unacknowledged, so a pending
					// S-frame goes out ahead of the U-frame under the same lock.
					if(this.VR != this.AckVS)
					{
						ProtocolDataCollection dataLinkControl = BuildDataLinkSupervisory();
						SendDataLink(FrameType.Variable, dataLinkControl, SendAsynchState);
					}
				}

				// U-frames carry no sequence numbers, so VS and VR are left unchanged here.
				return SendDataLink(FrameType.Variable, dataLink, SendAsynchState);
			}
		}

		/// <summary>
		/// Send an I-Frame
		/// </summary>
		/// <param name="userData"></param>
		/// <param name="context"></param>
		/// <returns></returns>
		/// <remarks>
		/// Returns false if we exceed the 'k-limit'
		/// </remarks>
		public bool Send(ProtocolDataCollection userData, object context)
		{	 
			// Check the configured driver type
			lock( this.Lock )
			{	
				// If we're not a controlled station, we need to receive a StartDT_ACT before we can send
				if (this.Iec104Options.StationType != StationType.Secondary)
				{
					if (!StartDT)
						return false;
				}

				// Check for k-limit
				int k = VS - AckVR;
				if(k < 0)
				{
					// Wrap-around case: sequence numbers are 15-bit, so when VS has wrapped past
					// zero the outstanding count is taken modulo 32768. Example: AckVR = 32766, VS
					// = 2 gives k = 32768 - (32764 & 0x7FFF) = 4.
					k = (32768 - ((AckVR - VS) & 0x7FFF));
				}

				// When K I-frames are unacknowledged, nothing is sent and VS stays as it
				// was, so the caller must retry once AckVR moves.
				if (k >= this.Iec104Options.K)
				{
					return false;
				}

				// Create a new asynchstate that contains both the command and the context
				SendAsynchState = new Communication.AsynchState(userData, userData == null ? 0 : userData.Count, context);

				// Create the Data Link
				ProtocolDataCollection dataLink = BuildDataLinkInfo(userData);
					
				// Update VS
				this.VS = (ushort)((++this.VS) & 0x7FFF);

				// Send the data
				return SendDataLink(FrameType.Variable, dataLink, SendAsynchState);
			} 
		}

		/// <summary>
		/// On Send Complete
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		internal override void OnSendComplete(object sender, ProtocolDataEventArgs e)
		{
			// Check the state
			Communication.AsynchState state = e.Context as Communication.AsynchState;

			if(state != null)
			{
				if(e.Timeout)
				{
					DisableTimer();
					RaiseNotification(this, new NotifyEventArgs(NotificationType.Timeout,"Request Timeout"));
					RaiseSendComplete(this, new ProtocolDataEventArgs(null, e.StartTime, e.EndTime, state.Context, true));
				}
				else
				{
					// Check that the collection is not null
					ProtocolDataCollection dataLinkCollection = e.ProtocolDataCollection;
					if(dataLinkCollection != null)
					{
						Frame frame = e.Message as Frame;

						// Check the frame type
						switch(frame.FrameType)
						{
							case FrameType.Variable:
							{
								// 
								// Parse the data link layer
								//
								ProtocolDataCollection remainingData = new ProtocolDataCollection();
								DataLinkIec104 dataLink = ParseDataLink(remainingData, frame, dataLinkCollection);

								if(dataLink != null)
								{
									// Update the driver
									// Lock the object while we update this piece of state
									lock( this.Lock )
									{
										switch(dataLink.ControlType)
										{
											case ControlFormat.IFormat:
												// Update AckVS
												this.AckVS = dataLink.NR;
												break;

											case ControlFormat.SFormat:
												// Update AckVS
												this.AckVS = dataLink.NR;

												// A Supervisory frame means that it's a Response, so raise the notification
												RaiseNotification(this, new NotifyEventArgs(NotificationType.Message, 
																							remainingData, 
																							e.StartTime, 
																							e.EndTime,
																							(this.Iec104Options.StationType == StationType.Secondary) ? MessageDirection.SlaveMaster : MessageDirection.MasterSlave,
																							dataLink));
												break;

											case ControlFormat.UFormat:

												// These flags mark a control frame as sent and still
												// waiting for its confirmation. The flag is cleared
												// when the matching CON comes back, and OnTimeout
												// reads it.
												if (dataLink.StartDTAct)
												{
													this.EnableTimer(this.Iec104Options.ResponseTimeout, this.SendAsynchState);
													this.DataLinkControl.StartDTCon = true;
												}

												if(dataLink.StopDTAct)
												{
													this.EnableTimer(this.Iec104Options.ResponseTimeout, this.SendAsynchState);
													this.DataLinkControl.StopDTCon = true;
												}

												if (dataLink.TestFRAct)
												{
													this.EnableTimer(this.Iec104Options.ResponseTimeout, this.SendAsynchState);
													this.DataLinkControl.TestFRCon = true;
												}

												if(dataLink.StartDTCon)
												{
													this.DataLinkControl.StartDTCon = false;
												}

												if(dataLink.StopDTCon)
												{
													this.DataLinkControl.StopDTCon = false;
												}

												if(dataLink.TestFRCon)
												{
													this.DataLinkControl.TestFRCon = false;
												}

												break;
										}
									}

									// Raise the send complete only if this isn't a supervisory frame
									if(dataLink.ControlType != ControlFormat.SFormat)
									{
										RaiseSendComplete(this, new ProtocolDataEventArgs(remainingData, e.StartTime, e.EndTime, dataLink, state.Context));
									}

									// Reset the T3 Timer since we got a READ message from the LAN
									EnableTimer3(new Communication.AsynchState(null, 0, e.Context));
								}
							}
							break;

							default:
								if(!e.Handled)
								{
									e.Handled = true;
									RaiseNotification(this, new NotifyEventArgs(NotificationType.FrameError, frame.FrameData));
								}
								break;
						}
					}
				}
			}
		}

		/// <summary>
		/// On Receive Complete
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		internal override void OnReceiveComplete(object sender, ProtocolDataEventArgs e)
		{
			// Check the state
			Communication.AsynchState state = e.Context as Communication.AsynchState;

			if(state != null)
			{
				// Check that the collection is not null
				ProtocolDataCollection dataLinkCollection = e.ProtocolDataCollection;
				if(dataLinkCollection != null)
				{
					// Pull the commands off of the data that we got from the state
					if(state.Data == null)
					{
						// state.Data is set only as a marker on the first receive. Context gets a
						// fresh empty AsynchState for later callbacks.
						state.Data = new ProtocolDataCollection();	// Only used as a flag here
						state.Context = new Communication.AsynchState(null, 0);
					}

					Frame frame = e.Message as Frame;

					// Check the frame type
					switch(frame.FrameType)
					{
						case FrameType.Variable:
						{
							// Parse the data link layer
							ProtocolDataCollection remainingData = new ProtocolDataCollection();
							DataLinkIec104 dataLink = ParseDataLink(remainingData, frame, dataLinkCollection);

							// Disable T2 Timer since it's a new request
							DisableTimer();

							// Update the driver
							// Lock the object while we update this piece of state
							lock( this.Lock )
							{
								switch(dataLink.ControlType)
								{
									case ControlFormat.IFormat:
										// Update AckVR
										this.AckVR = dataLink.NR;

										// Check that N(S) and VR match; a monitor hears both stations' numbering
										// in one counter, so it does not check.
										if(dataLink.NS != this.VR && !Iec104Options.Monitor)
										{
											// Raise an Error Message showing that the sequence got missed
											RaiseNotification(this, 
												new NotifyEventArgs(NotificationType.ErrorMessage, 
																	remainingData, 
																	e.StartTime, 
																	e.EndTime,
																	(this.Iec104Options.StationType == StationType.Secondary) ? MessageDirection.MasterSlave : MessageDirection.SlaveMaster,
																	dataLink));
										
											// Send pending S-Frame if VR != AckVS
											if(this.VR != this.AckVS)
											{
												this.DisableTimer2();
												ProtocolDataCollection dataLinkDataTerm = BuildDataLinkSupervisory();
												if(!Iec104Options.Monitor)
												{
													SendDataLink(FrameType.Variable, dataLinkDataTerm, SendAsynchState);
												}
											}

											// Send a U-Frame STOPDT_ACT
											// Disable T3 Timer since we're about to send a U-frame to disconnect the connection
											this.DisableTimer3();

											// On a sequence mismatch all four counters go back to
											// zero before STOPDT_ACT is built, so the link
											// restarts numbering from zero. StopDT is set only
											// while that frame is sent.
											int tmpI = 0;
											AckVS = VR = VS = AckVR = (ushort)tmpI;
											StartDT = false;
											StopDT = true;

											ProtocolDataCollection dataLinkDataU = BuildDataLinkUnnumbered(UFormatTypes.StopDTAct);

											SendDataLink(FrameType.Variable,
													   dataLinkDataU,
													   SendAsynchState);

											StopDT = false;
											DataLinkControl.StopDTCon = false;

											DisableTimer();

											// Raise the disconnect notification
											RaiseNotification(this, new NotifyEventArgs(NotificationType.Disconnect, ProtocolStrings.DisconnectSequenceError));
											
											if (this.DisconnectNeeded != null)
											{
												this.DisconnectNeeded(this, new IEC104DisconnectEventArgs(IEC104DisconnectEventArgs.Action.SequenceError));
											}
										}
										else
										{
											// Update VR
											this.VR = (ushort)((++this.VR) & 0x7FFF);

											// Send pending S-Frame if (k == w)
											int k = dataLink.NS - AckVS;
											if(k < 0)
											{
												// Same 15-bit wrap rule as the send side: NS = 1
												// with AckVS = 32767 gives k = 32768 - 32766 = 2
												// frames received since the last acknowledgement.
												k = (32768 - ((AckVS - dataLink.NS) & 0x7FFF));
											}

											// Acknowledge with an S-frame once W frames are
											// unacknowledged; k counts from zero, hence the +1.
											// Example: W = 8 and k = 7 sends an S-frame.
											if(k+1 >= this.Iec104Options.W)
											{
												this.DisableTimer2();
												ProtocolDataCollection dataLinkDataTerm = BuildDataLinkSupervisory();
												SendDataLink(FrameType.Variable, dataLinkDataTerm, SendAsynchState); 
											}
                      
											// Release our lock for the next call
											Monitor.Exit(this.Lock);

											// Notify the ReceiveComplete Handler
											RaiseReceiveComplete(this, new ProtocolDataEventArgs(remainingData, e.Direction, e.StartTime, e.EndTime, dataLink, state.Context));

											// Re-Apply the lock
											Monitor.Enter(this.Lock);

											// Start T2 Timer
											if(k == 0)		// Only Start T2 Timer if since Exit from W
											{
												EnableTimer2(this.SendAsynchState);
											}
										}
										break;

									case ControlFormat.SFormat:
										// Update AckVR
										this.AckVR = dataLink.NR;

										// A Supervisory frame means that it's a Response, so raise the notification
										RaiseNotification(this, new NotifyEventArgs(NotificationType.Message, 
																					remainingData, 
																					e.StartTime, 
																					e.EndTime,
																					Iec104Options.Monitor ? e.Direction : (this.Iec104Options.StationType == StationType.Secondary) ? MessageDirection.MasterSlave : MessageDirection.SlaveMaster,
																					dataLink));
										break;

									case ControlFormat.UFormat:
										// Check for STARTDT_ACT
										if(dataLink.StartDTAct)
										{
											this.DataLinkControl.StartDTCon = true;
											
											// Send a STARTDT_CON Frame
											this.StartDT = true;
											SendAsynchState = new Communication.AsynchState(null, 0, e.Context);
											ProtocolDataCollection dataLinkDataU = BuildDataLinkUnnumbered(UFormatTypes.StartDTCon);

											SendDataLink(FrameType.Variable, dataLinkDataU, SendAsynchState);
										}

										// Check for STOPDT_ACT
										if(dataLink.StopDTAct)
										{
											this.DataLinkControl.StopDTCon = true;
											
											// Send a STOPDT_CON Frame
											this.StartDT = false;
											SendAsynchState = new Communication.AsynchState(null, 0, e.Context);
											ProtocolDataCollection dataLinkDataU = BuildDataLinkUnnumbered(UFormatTypes.StopDTCon);

											SendDataLink(FrameType.Variable, dataLinkDataU, SendAsynchState);
										}

										// Check for TESTFR_ACT
										if(dataLink.TestFRAct)
										{                          
											this.DataLinkControl.TestFRCon = true;
											
											// Send a TESTFR_CON Frame
											SendAsynchState = new Communication.AsynchState(null, 0, e.Context);
											ProtocolDataCollection dataLinkDataU = BuildDataLinkUnnumbered(UFormatTypes.TestFRCon);

											SendDataLink(FrameType.Variable, dataLinkDataU, SendAsynchState);
										}
                    
										// Check for STARTDT_CON
										if (dataLink.StartDTCon)
										{
											this.DataLinkControl.StartDTCon = false;
											this.StartDT = true;
										}
                    
										// Check for STOPDT_CON
										if (dataLink.StopDTCon)
										{
											this.DataLinkControl.StopDTCon = false;

											// STOPDT_CON ends the link only when this side asked
											// for the stop. Otherwise it just clears the pending
											// flag.
											if (this.StopDT)
											{
												this.StopDT = false;

												// Raise the disconnect notification
												RaiseNotification(this, new NotifyEventArgs(NotificationType.Disconnect, ProtocolStrings.DisconnectSequenceError));

												if (this.DisconnectNeeded != null)
												{
													this.DisconnectNeeded(this, new IEC104DisconnectEventArgs(IEC104DisconnectEventArgs.Action.SequenceError));
												}
											}
										}
                    
										// Check for TESTFR_CON
										if(dataLink.TestFRCon)
										{
											this.DataLinkControl.TestFRCon = false;
										}

										// Raise the receive complete once the frame is taken in, so a
										// handler may send I-frames as soon as STARTDT_CON arrives
										RaiseReceiveComplete(this, new ProtocolDataEventArgs(remainingData, e.Direction, e.StartTime, e.EndTime, dataLink, state.Context));
										break;
								}
							}

							// Reset the T3 Timer since we got a READ message from the LAN
							EnableTimer3(new Communication.AsynchState(null, 0, e.Context));
						}
						break;

						default:
							if(!e.Handled)
							{
								e.Handled = true;
								RaiseNotification(this, new NotifyEventArgs(NotificationType.FrameError, frame.FrameData));
							}
							break;
					}
				}
			}
		}

		/// <summary>
		/// On Timeout
		/// </summary>
		internal override void OnTimeout(ProtocolDataEventArgs e)
		{
			// Check the state
			Communication.AsynchState state = e.Context as Communication.AsynchState;

			if(state != null)
			{
				// Update the driver for a T2T3 Timeout
				// Lock the object while we update this piece of state
				lock( this.Lock )
				{
					// VS == AckVR if we haven't sent any messages to the server (other than U and S frames)
					if(VS != AckVR)
					{
						// This is a T1 Timeout
						int tmpI = 0;
						AckVS = VR = VS = AckVR = (ushort)tmpI;
						StartDT = false;

						// Create a new basic datalink
						DataLinkControl = new DataLinkIec104();

						// Raise the disconnect notification
						RaiseNotification(this, new NotifyEventArgs(NotificationType.Disconnect, ProtocolStrings.DisconnectTimeout));

						if (this.DisconnectNeeded != null)
						{
							this.DisconnectNeeded(this, new IEC104DisconnectEventArgs(IEC104DisconnectEventArgs.Action.Timeout));
						}
					}

					// A U-frame confirmation is still expected or still owed. This check is
					// separate from the one above, so both disconnect events can fire in one call.
					if (this.DataLinkControl.StartDTCon == true ||
							 this.DataLinkControl.StopDTCon  == true ||
							 this.DataLinkControl.TestFRCon  == true)
					{
						// This is a T2T3 timeout
						int tmpI = 0;
						AckVS = VR = VS = AckVR = (ushort)tmpI;
						StartDT = false;

						// Create a new basic datalink
						DataLinkControl = new DataLinkIec104();

						// Raise the disconnect notification
						RaiseNotification(this, new NotifyEventArgs(NotificationType.Disconnect, ProtocolStrings.DisconnectTimeout));

						if (this.DisconnectNeeded != null)
						{
							this.DisconnectNeeded(this, new IEC104DisconnectEventArgs(IEC104DisconnectEventArgs.Action.Timeout));
						}
					}
				}					
			}
		}

		/// <summary>
		/// On Notification
		/// </summary>
		/// <param name="e"></param>
		internal override void OnNotification(object sender, NotifyEventArgs e)
		{
			switch (e.NotificationType)
			{
				case NotificationType.Message:
				case NotificationType.ErrorMessage:
				{
					Frame frame = e.Message as Frame;

					// The frame is parsed into data-link form only when both the frame and its
					// collection exist. Otherwise the notification is passed on as it came.
					if(frame != null)
					{
						// Parse the data link
						ProtocolDataCollection dataLinkCollection = e.ProtocolDataCollection;
						if(dataLinkCollection != null)
						{
							ProtocolDataCollection remainingData = new ProtocolDataCollection();
							DataLinkIec104 dataLink = ParseDataLink(remainingData, frame, dataLinkCollection);

							// Raise the notification
							RaiseNotification(this, new NotifyEventArgs(NotificationType.Message, 
								remainingData, 
								e.StartTime, 
								e.EndTime,
								(this.Iec104Options.StationType == StationType.Secondary) ? MessageDirection.SlaveMaster : MessageDirection.MasterSlave,
								dataLink));
							return;
						}
					}
				}
					RaiseNotification(this, e);
					break;

				default:
					RaiseNotification(this, e);
					break;
			}
		}

		/// <summary>
		/// On Closed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		internal override void OnClosed(object sender, EventArgs e)
		{
			// Disable timers
			DisableTimer2();
			DisableTimer3();

			// Reset variables
			int tmpI = 0;
			AckVS = VR = VS = AckVR = (ushort)tmpI;
			StartDT = false;

			// Raise the closed status
			RaiseClosed(this, e);
		}

		#region Local Methods
		/// <summary>
		/// Timer 2 has elapsed (send a supervisory message)
		/// </summary>
		/// <param name="context"></param>
		private void Timer2_Elapsed(object context)
		{
			// Pull the context from the timer
			Communication.AsynchState state = Timer2Context as Communication.AsynchState;

			// Disable the timer, so we don't have round-off errors
			DisableTimer2();

			if (state != null)
			{
				// Lock the object while we update this piece of state
				lock( this.Lock )
				{
					// Make sure the message has not already been sent
					if(this.VR != this.AckVS)
					{
						ProtocolDataCollection dataLinkControl = BuildDataLinkSupervisory();
						SendDataLink(FrameType.Variable, dataLinkControl, state);
					}
				}
			}
		}

		/// <summary>
		/// Timer 3 has elapsed (send a TestFR Message)
		/// </summary>
		/// <param name="context"></param>
		private void Timer3_Elapsed(object context)
		{
			// Pull the context from the timer
			Communication.AsynchState state = Timer3Context as Communication.AsynchState;

			// Disable the timer, so we don't have round-off errors
			DisableTimer3();

			if (state != null)
			{
				// Create the Data Link
				ProtocolDataCollection dataLink = BuildDataLinkUnnumbered(UFormatTypes.TestFRAct);

				// Send the data
				SendDataLink(FrameType.Variable, dataLink, state);
			}
		}
		#endregion
			

		#region Data Link Methods
		/// <summary>
		/// Parses a IEC104 DataLink
		/// </summary>
		/// <param name="dataCollection"></param>
		/// <param name="frame"></param>
		/// <param name="dataLinkData"></param>
		/// <returns></returns>
		private DataLinkIec104 ParseDataLink(ProtocolDataCollection dataCollection, Frame frame, ProtocolDataCollection dataLinkData)
		{
			DataLinkIec104 dataLink = new DataLinkIec104(frame);
			int index = 0;

			// Verify that the dataLink data was fully parsed
			switch(frame.FrameType)
			{
				case FrameType.Variable:
				{
					// The first four bytes form the control field, least significant byte first.
					// Everything after them is passed on as user data.
					byte lowLowReg		= (byte)dataLinkData[index++].WordData;
					byte lowHighReg		= (byte)dataLinkData[index++].WordData;
					byte highLowReg		= (byte)dataLinkData[index++].WordData;
					byte highHighReg	= (byte)dataLinkData[index++].WordData;
					
					ushort lowReg		= AseBitArray.MakeWord(lowLowReg, lowHighReg);
					ushort highReg		= AseBitArray.MakeWord(highLowReg, highHighReg);

					dataLink.Control	= AseBitArray.MakeValue(lowReg, highReg);
				}
				break;
			}

			// Get data past the header bytes
			if (dataCollection != null)
			{
				while (index < dataLinkData.Count)
				{
					dataCollection.Add(dataLinkData[index++]);
				}
			}

			return dataLink;
		}

		/// <summary>
		/// Builds an IEC 60870-5-104 Data Link
		/// </summary>
		/// <param name="userData"></param>
		/// <returns></returns>
		private ProtocolDataCollection BuildDataLinkInfo(ProtocolDataCollection userData)
		{
			// Create the data link
			ProtocolDataCollection dataLink = new ProtocolDataCollection();

			// Create the values
			ushort nrReg = (ushort)(this.VS << 1);
			ushort nsReg = (ushort)(this.VR << 1);

			// Add the control
			dataLink.Add(new ProtocolData(AseBitArray.LOByte(nrReg)));
			dataLink.Add(new ProtocolData(AseBitArray.HIByte(nrReg)));
			dataLink.Add(new ProtocolData(AseBitArray.LOByte(nsReg)));
			dataLink.Add(new ProtocolData(AseBitArray.HIByte(nsReg)));

			// Add the data
			if(userData != null)
			{
				for(int index = 0; index < userData.Count; index ++)
				{
					dataLink.Add(userData[index]);
				}
			}

			// Return the data link
			return dataLink;
		}

		/// <summary>
		/// Build U-Frame
		/// </summary>
		/// <returns></returns>
		private ProtocolDataCollection BuildDataLinkUnnumbered(UFormatTypes type)
		{
			// Create the data link
			ProtocolDataCollection dataLink = new ProtocolDataCollection();

			// Create the data link
			byte controlField = (byte)((byte)type | (byte)ControlFormat.UFormat);

			// Add the control
			dataLink.Add(new ProtocolData(controlField));
			dataLink.Add(new ProtocolData((byte)0));
			dataLink.Add(new ProtocolData((byte)0));
			dataLink.Add(new ProtocolData((byte)0));

			// Return the data link
			return dataLink;
		}

		/// <summary>
		/// Build S-Frame
		/// </summary>
		/// <returns></returns>
		private ProtocolDataCollection BuildDataLinkSupervisory()
		{
			// Create the data link
			ProtocolDataCollection dataLink = new ProtocolDataCollection();

			// Create the values
			ushort typeReg = (ushort)(0x0001);
			ushort nsReg = (ushort)(this.VR << 1);

			// Add the control
			dataLink.Add(new ProtocolData(AseBitArray.LOByte(typeReg)));
			dataLink.Add(new ProtocolData(AseBitArray.HIByte(typeReg)));
			dataLink.Add(new ProtocolData(AseBitArray.LOByte(nsReg)));
			dataLink.Add(new ProtocolData(AseBitArray.HIByte(nsReg)));

			// Return the data link
			return dataLink;
		}
		#endregion

		#region Frame Methods
		/// <summary>
		/// Sends the data link frame
		/// </summary>
		/// <param name="frameType"></param>
		/// <param name="dataLinkData"></param>
		/// <param name="context"></param>
		/// <returns></returns>
		private bool SendDataLink(FrameType frameType, ProtocolDataCollection dataLinkData, object context)
		{
			bool stat;

			// In monitor mode nothing is ever written to the link, and every send returns false.
			if( !Iec104Options.Monitor )
			{
				lock( this.LockObject )
				{
					if( this.IecFrameType != null )
					{
						stat = this.IecFrameType.Send(frameType, dataLinkData, dataLinkData.Count, context);
					}
					else
					{
						return false;
					}
				}
			}
			else
			{
				return false;
			}

			return stat;
		}
		#endregion

		#region Timer Control methods
		/// <summary>
		/// EnableTimer
		/// </summary>
		protected void EnableTimer2(object context)
		{
			lock (Timer2)
			{
				lock (this)
				{
					// A running T2 keeps its first deadline. Later calls do nothing until
					// DisableTimer2 clears the context.
					if (Timer2Context == null)
					{
						this.Timer2Context = context;
						// T2 and T3 are set in seconds and fire once; the period of -1 turns off
						// repeating.
						this.Timer2.Change(this.Iec104Options.T2 * 1000, -1);
					}
				}
			}
		}

		/// <summary>
		/// DisableTimer
		/// </summary>
		protected void DisableTimer2()
		{
			lock (Timer2)
			{
				Timer2Context = null;
				Timer2.Change(-1, -1);
			}
		}

		/// <summary>
		/// EnableTimer
		/// </summary>
		protected void EnableTimer3(object context)
		{
			lock (Timer3)
			{
				lock(this)
				{
					// Unlike T2, every call resets T3 to a full interval.
					this.Timer3Context = context;
					this.Timer3.Change(this.Iec104Options.T3 * 1000, -1);
				}
			}
		}

		/// <summary>
		/// DisableTimer
		/// </summary>
		protected void DisableTimer3()
		{
			lock (Timer3)
			{
				Timer3Context = null;
				Timer3.Change(-1, -1);
			}
		}
		#endregion
	}

	/// <summary>
	/// IEC104 event arguments for events that can cause a disconnect which is
	/// implementation specific.
	/// </summary>
	public class IEC104DisconnectEventArgs : EventArgs 
	{
		public enum Action
		{
			/// <summary>
			/// Both the local device and the remote device have their
			/// current sequence out of sync resulting in a disconnect.
			/// </summary>
			SequenceError,

			/// <summary>
			/// A timeout occured while communicating with the device.
			/// </summary>
			Timeout
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="reason">
		/// Reason for the disconnect.
		/// </param>
		public IEC104DisconnectEventArgs(Action reason) 
		{
			DisconnectReason = reason;
		}

		/// <summary>
		/// The reason for the disconnect.
		/// </summary>
		public Action DisconnectReason 
		{
			get;
			set;
		}
	}
}
