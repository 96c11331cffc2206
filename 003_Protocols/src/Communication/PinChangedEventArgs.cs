/*
 * Carries one serial control-line change to event subscribers: which pin changed, its level after
 * the change and the message direction it belongs to. The constructor sets all three, and they
 * stay writable afterwards.
 */
namespace Protocols.Communication
{
    using System.IO.Ports;
    using BaseData.Messages;

    public class PinChangedEventArgs : System.EventArgs
    {
        private SerialPinChange changeType;
        /// <summary>
        /// Pin level after the change, as given by whoever raises the event.
        /// </summary>
        private bool currentState;

        public SerialPinChange ChangeType
        {
            get
            {
                return changeType;
            }
            set
            {
                changeType = value;
            }
        }

        public bool CurrentState
        {
            get
            {
                return currentState;
            }
            set
            {
                currentState = value;
            }
        }

        public MessageDirection Direction { get; set; }

        public PinChangedEventArgs(SerialPinChange changeType, bool currentState, MessageDirection direction)
        {
            this.ChangeType = changeType;
            this.CurrentState = currentState;

            this.Direction = direction;
        }
    }
}
