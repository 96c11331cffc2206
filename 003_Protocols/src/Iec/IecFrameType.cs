using BaseData;
using BaseData.Messages;
using Protocols.Communication;
using System;
using System.Threading;

namespace Protocols.Iec {
	/// <summary>
	/// abstract class of frame layer
	/// frame layer 
	/// </summary>
	public abstract class IecFrameType : IProtocolInterface, IProtocol {
		/// <summary>
		/// Shared object for coordinating the transition
		/// </summary>
		protected Object LockObject { get; set; }

		/// <summary>
		/// Called by the application to intialize resevered resources.
		/// </summary>
		protected IecFrameType() {
			LockObject = new object();
		}

		/// <summary>
		/// abstract TransmitData function
		/// </summary>
		/// <param name="frameType">Type of frame to send.</param>
		/// <param name="dataCollection">Data to send.</param>
		/// <param name="length">Length of data.</param>
		/// <param name="context">User data.</param>
		public abstract bool Send(FrameType frameType, ProtocolDataCollection dataCollection, int length, object context);

		/// <summary>
		/// Function for connecting with the lower layer.
		/// </summary>
		/// <returns></returns>
		public bool ConnectProtocol(IProtocolInterface protocol) {
			lock (LockObject) {
				// The cast throws InvalidCastException if the protocol is not an IPortMonitor.
				PortMonitor = (IPortMonitor) protocol;
				if (!PortMonitor.ConnectProtocol(protocol)) {
					// Cleared on failure so the event handlers below treat this layer as
					// disconnected.
					PortMonitor = null;
					return (false);
				}
				// Handlers are added inside the lock, after a successful connect. Calling this
				// twice without a disconnect would subscribe each handler twice.
				PortMonitor.ReceiveCompleteHandler += new EventHandler<ProtocolDataEventArgs>(PortMonitor_ReceiveCompleteHandler);
				PortMonitor.SendCompleteHandler += new EventHandler<ProtocolDataEventArgs>(PortMonitor_SendCompleteHandler);
				PortMonitor.NotificationHandler += new EventHandler<NotifyEventArgs>(PortMonitor_NotificationHandler);
				PortMonitor.ClosedHandler += new EventHandler<EventArgs>(PortMonitor_ClosedHandler);
			}
			return (true);
		}

		/// <summary>
		/// Function for disconnecting the lower layer.
		/// </summary>
		/// <returns></returns>
		public void DisconnectProtocol(IProtocolInterface protocol) {
			lock (LockObject) {
				if (PortMonitor != null) {
					// Removing a new delegate works because delegate equality compares target and
					// method.
					PortMonitor.ReceiveCompleteHandler -= new EventHandler<ProtocolDataEventArgs>(PortMonitor_ReceiveCompleteHandler);
					PortMonitor.SendCompleteHandler -= new EventHandler<ProtocolDataEventArgs>(PortMonitor_SendCompleteHandler);
					PortMonitor.NotificationHandler -= new EventHandler<NotifyEventArgs>(PortMonitor_NotificationHandler);
					PortMonitor.ClosedHandler -= new EventHandler<EventArgs>(PortMonitor_ClosedHandler);
					PortMonitor.DisconnectProtocol(protocol);
					PortMonitor = null;
				}
			}
		}

		/// <summary>
		/// Called by the system at startup to allow for the initiatilzation
		/// of the individual protocols.
		/// </summary>
		/// <param name="closed">Flag to initliaze if the port is closed.</param>
		public void Init(bool closed) {
		}

		/// <summary>
		/// The event raised when data has been received.
		/// </summary>
		public event EventHandler<ProtocolDataEventArgs> ReceiveCompleteHandler;

		/// <summary>
		/// The event raised when data has been sent.
		/// </summary>
		public event EventHandler<ProtocolDataEventArgs> SendCompleteHandler;

		/// <summary>
		/// The event raised when a notification is raised.
		/// </summary>
		public event EventHandler<NotifyEventArgs> NotificationHandler;

		/// <summary>
		/// The event raised when the port ha been closed.
		/// </summary>
		public event EventHandler<EventArgs> ClosedHandler;

		/// <summary>
		/// Event for raising statistics of data compression.
		/// </summary>
		public event EventHandler<ProtocolStatisticsNotification> StatisticsAdjust;

		/// <summary>
		/// Virtual CounterPart of the start transmit data
		/// This user decodes the data that is in the ProtocolDataCollection
		/// of the e and returns a Clause object.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">system parameter</param>
		protected virtual void OnSendComplete(object sender, ProtocolDataEventArgs e) {
			/*
			 * We only should process events that have our context and type.
			 */
			if (e.Context is AsynchState state) {
				if (e.Timeout) {
					// On a timeout, an event with no data, flagged true, is passed up with the
					// caller's inner context.
					RaiseSendComplete(this, new ProtocolDataEventArgs(null, e.StartTime, e.EndTime, null, state.Context, true));
				} else {
					ProtocolDataCollection dataCollection = e.ProtocolDataCollection;
					//
					// Data at this level is not always completed so we do not
					// want to raise an event when we do not have a complete ProtocolDataCollection.
					//
					if (dataCollection != null) {
						ProtocolDataCollection frameData = new ProtocolDataCollection();
						int moreData = e.MoreData;
						bool handled = e.Handled;
						// Timers stay suspended while a frame is incomplete. They are resumed only
						// once ParseFrame returns a frame.
						ProtocolTimer.SuspendTimers();
						Frame frame = ParseFrame(frameData, dataCollection, e.StartTime, e.EndTime, ref moreData, ref handled);
						// The parser's request for more words and its handled flag are passed back
						// down through the shared event args.
						e.MoreData = moreData;
						e.Handled = handled;
						if (frame != null) {
							ProtocolTimer.ResumeTimers();
							e.Handled = RaiseSendComplete(this, new ProtocolDataEventArgs(frameData, e.StartTime, e.EndTime, frame, state.Context));
						}
					}
				}
			}
		}

		/// <summary>
		/// The counter part of the start receive.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">The asynch state argumments.</param>
		protected virtual void OnReceiveComplete(object sender, ProtocolDataEventArgs e) {
			/*
			 * We only should process events that have our context and type.
			 */
			if (e.Context is AsynchState state) {
				ProtocolDataCollection dataCollection = e.ProtocolDataCollection;
				if (dataCollection != null) {
					// On the first receive for this state, the state gets its own collection and
					// inner context.
					if (state.Data == null) {
						state.Data = new ProtocolDataCollection();
						state.Context = new AsynchState(null, 0);
					}
					ProtocolDataCollection frameData = new ProtocolDataCollection();
					int moreData = e.MoreData;
					bool handled = e.Handled;
					ProtocolTimer.SuspendTimers();
					// A null result means the frame is incomplete: timers remain suspended unless
					// the lower layer marked end of message.
					Frame frame = ParseFrame(frameData, dataCollection, e.StartTime, e.EndTime, ref moreData, ref handled);
					e.MoreData = moreData;
					e.Handled = handled;
					if (frame != null) {
						ProtocolTimer.ResumeTimers();
						if (frame.Error) {
							// An error frame is reported as a notification only if no one has
							// handled it yet. It then counts as handled.
							if (!e.Handled) {
								e.Handled = true;
								RaiseNotification(this, new NotifyEventArgs(NotificationType.ErrorMessage, frameData, e.StartTime, e.EndTime, MessageDirection.None, frame));
							}
						} else {
							// OR keeps a handled flag that the parser already set. The port's direction
							// goes up with the frame, for a monitor that hears both directions.
							e.Handled |= RaiseReceiveComplete(this, new ProtocolDataEventArgs(frameData, e.Direction, e.StartTime, e.EndTime, frame, state.Context));
						}
					} else {
						if (e.EndOfMessage) {
							ProtocolTimer.ResumeTimers();
						}
					}
				}
			}
		}

		/// <summary>
		/// Default Notification hander for the Notification Event
		/// </summary>
		/// <param name="sender">Sender of the event</param>
		/// <param name="e">Arguments for the event</param>
		protected virtual void OnNotificationComplete(object sender, NotifyEventArgs e) {
			if (!e.Handled) {
				// Marked handled before parsing, so the parser sees handled as true.
				e.Handled = true;
				switch (e.NotificationType) {
					case NotificationType.Message:
					case NotificationType.ErrorMessage: {
							ProtocolDataCollection dataCollection = e.ProtocolDataCollection;
							if (dataCollection != null) {
								ProtocolDataCollection frameData = new ProtocolDataCollection();
								// Notifications never request more data, so the parser's moreData
								// result is ignored.
								int moreData = 0;
								bool handled = e.Handled;
								Frame frame = ParseFrame(frameData, dataCollection, e.StartTime, e.EndTime, ref moreData, ref handled);
								// Re-raised as a Message even when the input was an ErrorMessage.
								// A null frame is still passed on.
								RaiseNotification(this, new NotifyEventArgs(NotificationType.Message, frameData, e.StartTime, e.EndTime, e.MessageDirection, frame));
							} else {
								RaiseNotification(this, e);
							}
							break;
						}
					default:
						RaiseNotification(this, e);
						break;
				}
			}
		}

		/// <summary>
		/// Raises the receieve complete event.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">The event data.</param>
		protected bool RaiseReceiveComplete(object sender, ProtocolDataEventArgs e) {
			// Returns false when there are no subscribers, so callers treat the data as unhandled.
			if (ReceiveCompleteHandler != null) {
				ReceiveCompleteHandler(this, e);
				return (e.Handled);
			}
			return (false);
		}

		/// <summary>
		/// Raises the send complete event.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">The event data.</param>
		protected bool RaiseSendComplete(object sender, ProtocolDataEventArgs e) {
			if (SendCompleteHandler != null) {
				SendCompleteHandler(this, e);
				return (e.Handled);
			}
			return (false);
		}

		/// <summary>
		/// Raises the notification event.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">The event data.</param>
		protected void RaiseNotification(object sender, NotifyEventArgs e) {
			if (NotificationHandler != null) {
				NotificationHandler(this, e);
			}
		}

		/// <summary>
		/// Raises the closed event.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">The event data.</param>
		protected void RaiseClosed(object sender, EventArgs e) {
			if (ClosedHandler != null) {
				ClosedHandler(this, e);
			}
		}

		/// <summary>
		/// Rasies the statistics adjust event.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">The event data.</param>
		protected void RaiseStatisticsAdjust(object sender, ProtocolStatisticsNotification e) {
			if (StatisticsAdjust != null) {
				StatisticsAdjust(this, e);
			}
		}

		/// <summary>
		/// Method to set a named parameter.
		/// </summary>
		/// <param name="parameter">Name of parameter</param>
		/// <param name="value">Parameter Value</param>
		/// <returns>True if the parameter is set, otherwise false</returns>
		public abstract bool SetParameter(string parameter, object value);

		/// <summary>
		/// Function Receives data from PortMonitor.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void PortMonitor_ReceiveCompleteHandler(object sender, ProtocolDataEventArgs e) {
			lock (LockObject) {
				// The lock only guards the check. The handler runs outside it, so a disconnect can
				// race with an event already in progress.
				if (PortMonitor == null) {
					return;
				}
			}
			OnReceiveComplete(sender, e);
		}

		/// <summary>
		/// Function for Port Monitor Send Handler.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void PortMonitor_SendCompleteHandler(object sender, ProtocolDataEventArgs e) {
			lock (LockObject) {
				if (PortMonitor == null) {
					return;
				}
			}
			OnSendComplete(sender, e);
		}

		/// <summary>
		/// Default Notification hander for the Notification Event
		/// </summary>
		/// <param name="sender">Sender of the event</param>
		/// <param name="e">Arguments for the event</param>
		private void PortMonitor_NotificationHandler(object sender, NotifyEventArgs e) {
			lock (LockObject) {
				if (PortMonitor == null) {
					return;
				}
			}
			OnNotificationComplete(sender, e);
		}

		/// <summary>
		/// Handles the Port Monitor Close events.
		/// </summary>
		/// <param name="sender">Sender of the event.</param>
		/// <param name="e">Arguments for the event.</param>
		private void PortMonitor_ClosedHandler(object sender, EventArgs e) {
			// Closed events are passed on without the connection check.
			RaiseClosed(this, e);
		}

		#region Abstract Methods

		/// <summary>
		/// Parses a frame from the received data.
		/// </summary>
		/// <param name="userData">Collection receiving the frame data.</param>
		/// <param name="frameData">Data to parse.</param>
		/// <param name="startTime">Start time of the data.</param>
		/// <param name="endTime">End time of the data.</param>
		/// <param name="moreData">Number of further words needed.</param>
		/// <param name="handled">Flag whether the data was handled.</param>
		/// <returns>The parsed frame, or null.</returns>
		protected abstract Frame ParseFrame(ProtocolDataCollection userData, ProtocolDataCollection frameData, VelroNex startTime, VelroNex endTime, ref int moreData, ref bool handled);

		#endregion

		#region Properties

		/// <summary>
		/// The port monitor associated with this frame layer.
		/// </summary>
		public IPortMonitor PortMonitor { get; set; }

		#endregion
	}

}
