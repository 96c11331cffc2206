/*
 * Handles each response fragment while a multi-fragment reply is being collected. It judges the
 * fragment against the channel's last accepted fragment (AcceptedApdu) by its FIR and FIN flags
 * and its sequence number. Every call first cancels the channel's response timer. A repeat of the
 * accepted fragment or a new middle fragment restarts the timer and keeps this state, while every
 * other case moves the channel to the shared Idle state. Middle fragments go on through
 * DoPartialResponse, and only two kinds of fragment are passed on as final: a FIN fragment that
 * follows a non-FIN accepted fragment in sequence, and a FIR+FIN fragment carrying the channel's
 * own sequence.
 */
using System;

namespace Protocols.Dnp3
{
    public class Dnp3AppChannelStateWaitForFinalResponse : Dnp3AppChannelStateWaitForResponseBase
    {
        #region Constructors
        protected static Dnp3AppChannelStateWaitForFinalResponse instance;
        public Dnp3AppChannelStateWaitForFinalResponse() : base() { }
        /// <summary>
        /// Lazily creates one shared instance under the base class lock, and new hides the base
        /// Instance. The class declares no instance fields, so every channel can share the object,
        /// and all per-channel data is read from the channel argument.
        /// </summary>
        internal static new Dnp3AppChannelStateWaitForFinalResponse Instance
        {
            get
            {
                lock (Dnp3AppChannelStateBase.lockObject)
                {
                    if (instance == null)
                    {
                        instance = new Dnp3AppChannelStateWaitForFinalResponse();
                    }

                    return instance;
                }
            }
        }
        #endregion

        public override void OnResponse(Dnp3AppChannel channel, Dnp3AppApdu apdu, TransportDnp3 transport, BaseData.VelroNex startTime, BaseData.VelroNex endTime, object context)
        {
            // The timer is cancelled before any check, so a fragment that leads to Idle leaves no
            // timeout running; only the paths that stay in this state start the timer again.
            channel.CancelTimer();
            
            if (!apdu.ApplicationControl.Fir)	// Not FIR
            {
                if (!apdu.ApplicationControl.Fin)	// Not FIN
                {
                    if (apdu.ApplicationControl.Sequence == channel.AcceptedApdu.ApplicationControl.Sequence)	// Same sequence number
                    {
                        if (!channel.AcceptedApdu.ApplicationControl.Fir)	// Expected Not FIR
                        {
                            if (!channel.AcceptedApdu.ApplicationControl.Fin)	// Exepected Not FIN
                            {
                                // A fragment with the same sequence and flags as the accepted one
                                // and equal contents counts as a repeat. It is confirmed again if
                                // it asks for confirmation, and nothing is passed on.
                                if (apdu.ApplicationFragment.Equals(channel.AcceptedApdu.ApplicationFragment))	// Repeated? Same contents?
                                {
                                    if (apdu.ApplicationControl.Con)	// CON set
                                    {
                                        channel.DoSendConfirm(apdu.ApplicationControl.Uns, apdu.ApplicationControl.Sequence);
                                    }
 
                                    channel.StartTimer();	// Stay in Wait for Final Response State
                                }
                                else // Oops, different contents.
                                {
                                    // A same-sequence fragment with different contents is dropped:
                                    // the channel returns to Idle and no response is passed on.
                                    channel.State = Dnp3AppChannelStateIdle.Instance;
                                }
                            }
                            else // Oops!
                            {
                                channel.State = Dnp3AppChannelStateIdle.Instance;
                            }
                        }
                        else // Out of sequence
                        {
                            if (!channel.AcceptedApdu.ApplicationControl.Fin)    // Exepected Not FIN
                            {
                                channel.State = Dnp3AppChannelStateIdle.Instance;
                            }
                            else // Oops!
                            {
                                channel.State = Dnp3AppChannelStateIdle.Instance;
                            }
                        }
                    }
                    else
                    {
                        // Example: if the accepted fragment had sequence 5 and was not FIN, a
                        // middle fragment carrying NextSequence(5) is taken as the next part of
                        // the reply.
                        if (apdu.ApplicationControl.Sequence == channel.NextSequence(channel.AcceptedApdu.ApplicationControl.Sequence))	// Next sequence number
                        {
                            if (!channel.AcceptedApdu.ApplicationControl.Fin)	// Expected
                            {
                                // The timer is restarted before DoPartialResponse, so it is
                                // already running for the next fragment while the partial data is
                                // handled.
                                channel.StartTimer();	// Stay in Wait for Final Response State
                                channel.DoPartialResponse(apdu, transport, startTime, endTime, context);
                            }
                            else // Oops!
                            {
                                channel.State = Dnp3AppChannelStateIdle.Instance;
                            }
                        }
                        else // Out of sequence
                        {
                            channel.State = Dnp3AppChannelStateIdle.Instance;
                        }
                    }
                }
                else // FIN
                {
                    if (apdu.ApplicationControl.Sequence == channel.NextSequence(channel.AcceptedApdu.ApplicationControl.Sequence))	// Next sequence number
                    {
                        if (!channel.AcceptedApdu.ApplicationControl.Fin)	// Expected
                        {
                            // The state is set to Idle before DoFinalResponse, so the channel is
                            // already Idle while the final response is handled.
                            channel.State = Dnp3AppChannelStateIdle.Instance;
                            channel.DoFinalResponse(apdu, transport, startTime, endTime, context);
                        }
                        else // Oops!
                        {
                            channel.State = Dnp3AppChannelStateIdle.Instance;
                        }
                    }
                    else // Out of sequence
                    {
                        if (!channel.AcceptedApdu.ApplicationControl.Fin)    // Exepected Not FIN
                        {
                            channel.State = Dnp3AppChannelStateIdle.Instance;
                        }
                        else // Oops!
                        {
                            channel.State = Dnp3AppChannelStateIdle.Instance;
                        }
                    }
                }
            }
            else // FIR
            {
                // A FIR fragment that is not FIN is accepted here only as a repeat of an accepted
                // FIR, non-FIN fragment with the same sequence and equal contents; in every other
                // case the channel returns to Idle.
                if (!apdu.ApplicationControl.Fin)	// Not FIN
                {
                    if (apdu.ApplicationControl.Sequence == channel.AcceptedApdu.ApplicationControl.Sequence)	// Same sequence number
                    {
                        if (channel.AcceptedApdu.ApplicationControl.Fir) // Expected FIR
                        {
                            if (!channel.AcceptedApdu.ApplicationControl.Fin)	// Exepected Not FIN
                            {
                                if (apdu.ApplicationFragment.Equals(channel.AcceptedApdu.ApplicationFragment))	// Repeated? Same contents?
                                {
                                    if (apdu.ApplicationControl.Con)	// CON set
                                    {
                                        channel.DoSendConfirm(apdu.ApplicationControl.Uns, apdu.ApplicationControl.Sequence);
                                    }
                                    channel.StartTimer();	// Stay in Wait for Final Response State
                                }
                                else // Oops, different contents.
                                {
                                    channel.State = Dnp3AppChannelStateIdle.Instance;
                                }
                            }
                            else // Oops!
                            {
                                channel.State = Dnp3AppChannelStateIdle.Instance;
                            }
                        }
                        else // Out of sequence
                        {
                            channel.State = Dnp3AppChannelStateIdle.Instance;
                        }
                    }
                    else
                    {
                        if (!channel.AcceptedApdu.ApplicationControl.Fir && !channel.AcceptedApdu.ApplicationControl.Fin) // Expected !FIR && !FIN
                        {
                            channel.State = Dnp3AppChannelStateIdle.Instance;
                        }
                        else // Oops!
                        {
                            channel.State = Dnp3AppChannelStateIdle.Instance;
                        }
                    }
                }
                else // FIN
                {
                    // A single-fragment reply (FIR and FIN) is compared with the channel's own
                    // Sequence rather than with the accepted fragment's sequence, and it is passed
                    // on as final only when they match.
                    if (apdu.ApplicationControl.Sequence == channel.Sequence)   // Same sequence number
                    {
                        // Message was received but
                        // confirmation failed to send - the outstation has
                        // repeated the message and we can finish up
                        channel.State = Dnp3AppChannelStateIdle.Instance;
                        channel.DoFinalResponse(apdu, transport, startTime, endTime, context);
                    }
                    else // Out of sequence
                    {
                        channel.State = Dnp3AppChannelStateIdle.Instance;
                    }
                }
            }
        }
    }
}
