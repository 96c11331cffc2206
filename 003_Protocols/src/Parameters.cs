/*
 * Holds the settings for an End Item's two kinds of link: serial line options in SerialParameters
 * and network options in LanParameters. Both classes are plain data holders with public setters,
 * so values can still be changed after construction. Each constructor copies its arguments into
 * the matching properties unchanged, with no range checks or null checks, so any validation must
 * happen wherever these objects are consumed.
 */
using System.IO.Ports;
using BaseData;
using BaseData.Messages;
namespace Protocols {
    /**
     * This class contains the configuration options for an End Item. These are used in the communication for setting the
     * End Item to Asynch / Synch etc.
     */
    public class SerialParameters {
        public bool NativeAsynch { get; set; }
        public string PortName { get; set; }
        public MessageDirection RcvDirection { get; set; }
        public CarrierOption Carrier { get; set; }
        public int BaudRate { get; set; }
        public int BitsPerWord { get; set; }
        /// <summary>
        /// Parity and StopBits are the System.IO.Ports enums, so these values can be handed
        /// directly to a SerialPort's Parity and StopBits properties.
        /// </summary>
        public Parity Parity { get; set; }
        public StopBits StopBits { get; set; }
        public uint PreMark { get; set; }
        public uint PostMark { get; set; }
        public uint ReceiveSquelch { get; set; }
        public uint CharGap { get; set; }
        public MarkFavor MarkFavor { get; set; }
        public bool Invert { get; set; }
        public bool Reverse { get; set; }

        /// <summary>
        /// The argument order differs from the property order: markFavor comes before
        /// receiveSquelch and charGap. Positional callers must follow this signature, and because
        /// receiveSquelch and charGap are both uint, swapping them would still compile but store
        /// the wrong values. A null or empty portName is stored as given.
        /// </summary>
        public SerialParameters( bool nativeAsynch, 
                                 string portName, 
                                 MessageDirection rcvDirection, 
                                 CarrierOption carrier, 
                                 int baudRate, 
                                 int bitsPerWord, 
                                 Parity parity, 
                                 StopBits stopBits,
                                 uint preMark,
                                 uint postMark,      
                                 MarkFavor markFavor,
                                 uint receiveSquelch,
                                 uint charGap,
                                 bool invert,
                                 bool reverse ) {
            this.NativeAsynch = nativeAsynch;
            this.PortName = portName;
            this.RcvDirection = rcvDirection;
            this.Carrier = carrier;
            this.BaudRate = baudRate;
            this.BitsPerWord = bitsPerWord;
            this.Parity = parity; 
            this.StopBits = stopBits;
            this.PreMark = preMark;
            this.PostMark = postMark;
            this.MarkFavor = markFavor;
            this.ReceiveSquelch = receiveSquelch;
            this.CharGap = charGap;
            this.Invert = invert;
            this.Reverse = reverse;
        }
    }

    /**
     * Contains the Lan configuration options for an End Item.
     */
    public class LanParameters {
        public string HostName { get; set; }
        public int PortNum { get; set; }
        public int LocalPortNum { get; set; }
        public int SslPortNum { get; set; }
        public bool IpV6 { get; set; }
        public ClientModes ClientMode { get; set; }
        public int ConnectTimeout { get; set; }
        public bool DualEndPoint { get; set; }
        public bool DisableUdpListen { get; set; }
        public bool AllowSsl { get; set; }


        /// <summary>
        /// Full constructor that sets every property, including SslPortNum and ClientMode. Like the
        /// serial constructor, it copies the arguments unchanged without any validation.
        /// </summary>
        public LanParameters( string hostName, 
                              int portNum,
                              int localPortNum,
                              int sslPortNum,
                              bool ipV6, 
                              ClientModes clientMode, 
                              int connectTimeout, 
                              bool dualEndPoint,
                              bool disableUdpListen, 
                              bool allowSsl ) {
            this.HostName = hostName;
            this.PortNum = portNum;
            this.LocalPortNum = localPortNum;
            this.SslPortNum = sslPortNum;
            this.IpV6 = ipV6;
            this.ClientMode = clientMode;
            this.ConnectTimeout = connectTimeout;
            this.DualEndPoint = dualEndPoint;
            this.DisableUdpListen = disableUdpListen;
            this.AllowSsl = allowSsl;
        }

        /// <summary>
        /// Shorter constructor that never assigns SslPortNum or ClientMode. SslPortNum therefore
        /// stays 0 and ClientMode keeps the default value of ClientModes unless they are set later
        /// through their properties. This holds even when allowSsl is true, so a caller that needs
        /// an SSL port must set SslPortNum afterwards.
        /// </summary>
        public LanParameters( string hostName,
                              int portNum,
                              int localPortNum,
                              bool ipV6,
                              int connectTimeout,
                              bool dualEndPoint,
                              bool disableUdpListen,
                              bool allowSsl ) {
            this.HostName = hostName;
            this.PortNum = portNum;
            this.LocalPortNum = localPortNum;
            this.IpV6 = ipV6;
            this.ConnectTimeout = connectTimeout;
            this.DualEndPoint = dualEndPoint;
            this.DisableUdpListen = disableUdpListen;
            this.AllowSsl = allowSsl;
        }
    }
}
