/*
 * Builds ExchangeTaskMonitor instances that are already attached to a transport: one or two serial
 * ports, a LAN client connection, LAN listeners, or a passive TCP network capture. Each factory
 * constructs the monitor, assigns a PortMonitor, calls CreateProtocol and only then opens the
 * transport, so the protocol exists before any port is connected. A connect or listen call that
 * fails makes the factory return null at once, and the partly built monitor is dropped. The public
 * serial entry point chooses between the async and raw builders, which then choose a port monitor
 * class from the serial options.
 */
using System;
using Proto = Protocols;
using BaseData;
using Protocols.Communication;
using Protocols.Exchange;

namespace Protocols
{
    public partial class ExchangeTaskMonitor : TaskMonitor
    {
        // Create a connected serial exchange task monitor.
        public static ExchangeTaskMonitor CreateConnectSerial(Proto.MProtocol protocol, TSComponentCollection components,
            int responseTimeout, SerialParameters primarySerialOptions, SerialParameters secondarySerialOptions, 
            Iec.StationType stationType, bool monitor, ushort address)
        {
            // Async protocols go to the builder that handles both native and raw-async ports.
            // Every other protocol goes to the raw builder, which returns null unless AseUsbPort
            // accepts the options.
            if (protocol.IsAsynch())
            {
                return CreateConnectSerialAsync(protocol, components, responseTimeout, 
                    primarySerialOptions, secondarySerialOptions, stationType, monitor, address);
            }
            else
            {
                return CreateConnectSerialRaw(protocol, components, responseTimeout,
                    primarySerialOptions, secondarySerialOptions, stationType, monitor, address);
            }
        }

        // Create a connected primary LAN exchange task monitor.
        public static ExchangeTaskMonitor CreatePrimaryLan(Proto.MProtocol protocol, TSComponentCollection components,
            int responseTimeout, LanParameters lanOptions, ushort address)
        {
            ExchangeTaskMonitor taskMonitor = new ExchangeTaskMonitor(
                protocol, components, Iec.StationType.Primary, false, // Monitor should always be off for primary ExchangeTask.
                responseTimeout, address);

            // The port monitor is given the monitor's AllowReconnect. The test-set monitors in the
            // serial builders are built without it.
            taskMonitor.PortMonitor = new PortMonitor(taskMonitor.AllowReconnect);
            // Null serial parameters have a fixed effect in CreateProtocol. An async protocol gets
            // a character time of 0, and a raw protocol is timed as if at 9600 baud.
            taskMonitor.CreateProtocol(null);

            // The two ClientMode checks are independent. A mode that matches neither Stream nor
            // SslStream opens no connection, yet the monitor is still returned.
            if (lanOptions.ClientMode == ClientModes.Stream)
            {
                if (!taskMonitor.ConnectStream(lanOptions.HostName, lanOptions.PortNum, lanOptions.IpV6, false))
                    return null;
            }

            if (lanOptions.ClientMode == ClientModes.SslStream)
            {
                // The SSL client uses SslPortNum rather than PortNum. Its two leading arguments
                // are passed as null.
                if (!taskMonitor.ConnectSslStream(null, null, lanOptions.HostName, lanOptions.SslPortNum, lanOptions.IpV6, false))
                    return null;
            }

            return taskMonitor;
        }

        // Create a connected secondary LAN exchange task monitor.
        public static ExchangeTaskMonitor CreateSecondaryLan(Proto.MProtocol protocol, TSComponentCollection components,
            int responseTimeout, LanParameters lanOptions, ushort address)
        {
            ExchangeTaskMonitor taskMonitor = new ExchangeTaskMonitor(
                protocol, components, Iec.StationType.Secondary, false, // Monitor should always be off for Exchange.
                responseTimeout, address);

            taskMonitor.PortMonitor = new PortMonitor(taskMonitor.AllowReconnect);
            taskMonitor.CreateProtocol(null);

            // The plain listener on PortNum is always opened. When AllowSsl is set, a second
            // listener on SslPortNum is added, so one secondary accepts both kinds of client. A
            // failure of either listener returns null.
            if (!taskMonitor.ListenStream(lanOptions.PortNum, lanOptions.IpV6))
                return null;

            if (lanOptions.AllowSsl)
            {
                if (!taskMonitor.ListenSslStream(null, lanOptions.SslPortNum, lanOptions.IpV6))
                    return null;
            }

            return taskMonitor;
        }

        // Create a connected monitor LAN exchange task monitor.
        public static ExchangeTaskMonitor CreateMonitorLan(Proto.MProtocol protocol, TSComponentCollection components,
            int responseTimeout, LanParameters lanOptions, ushort address, string adaptorName, int bufferSize, int numberOfBuffers,
            System.Net.IPAddress[] masterFilter, System.Net.IPAddress[] slaveFilter, bool bpfEnabled)
        {
            // A passive network monitor takes no station's part, so each message keeps the
            // direction the capture gives it; traffic comes from the capture adapter, not a socket.
            ExchangeTaskMonitor taskMonitor = new ExchangeTaskMonitor(
                protocol, components, Iec.StationType.None, false, // Monitor should always be off for Exchange.
                responseTimeout, address);

            taskMonitor.PortMonitor = new PortMonitor(taskMonitor.AllowReconnect);
            taskMonitor.CreateProtocol(null);

            // Capture is limited to TCP. The master and slave address filters and the bpfEnabled
            // flag are handed on unchanged to the network monitor connection.
            if (!taskMonitor.ConnectNetworkMonitor(adaptorName, bufferSize, numberOfBuffers, 
                ProtocolFilter.TCP, masterFilter, slaveFilter, bpfEnabled))
                return null;

            return taskMonitor;
        }

        // Create a connected serial exchange task monitor using the Async protocol.
        private static ExchangeTaskMonitor CreateConnectSerialAsync(Proto.MProtocol protocol, TSComponentCollection components,
            int responseTimeout, SerialParameters primarySerialOptions, SerialParameters secondarySerialOptions, 
            Iec.StationType stationType, bool monitor, ushort address)
        {
            // Two tests choose among four paths. SerialNativeAsynch decides between native async
            // and raw-async handling, and AseUsbPort then decides between a test-set port and an
            // ordinary port.
            ExchangeTaskMonitor taskMonitor = new ExchangeTaskMonitor(protocol, components, stationType, monitor, responseTimeout, address);
            if (TaskMonitor.SerialNativeAsynch(primarySerialOptions, secondarySerialOptions)) // Use the serial port's native async capability.
            {
                if (TaskMonitor.AseUsbPort(primarySerialOptions, secondarySerialOptions))
                {
                    // The test-set port monitor takes no reconnect setting, unlike PortMonitor.
                    taskMonitor.PortMonitor = new PortMonitorTestSet();
                    // Only the primary options feed CreateProtocol, so the character time comes
                    // from the primary port's baud rate and framing. With no primary options it is
                    // 0.
                    taskMonitor.CreateProtocol(primarySerialOptions);
                    // Either side may be null, and a null side is simply skipped. When both are
                    // null, the monitor is returned with no port open. The primary is connected
                    // first, so a failure on the secondary returns null after the primary is
                    // already connected.
                    if (primarySerialOptions != null && !taskMonitor.ConnectSerialTestSet(
                        primarySerialOptions.PortName, primarySerialOptions.RcvDirection, primarySerialOptions.Carrier,
                        primarySerialOptions.BaudRate, primarySerialOptions.BitsPerWord,
                        primarySerialOptions.Parity, primarySerialOptions.StopBits, 
                        primarySerialOptions.PreMark, primarySerialOptions.PostMark,
                        primarySerialOptions.ReceiveSquelch, primarySerialOptions.CharGap))
                        return null;
                    if (secondarySerialOptions != null && !taskMonitor.ConnectSerialTestSet(
                        secondarySerialOptions.PortName, secondarySerialOptions.RcvDirection, secondarySerialOptions.Carrier,
                        secondarySerialOptions.BaudRate, secondarySerialOptions.BitsPerWord,
                        secondarySerialOptions.Parity, secondarySerialOptions.StopBits,
                        secondarySerialOptions.PreMark, secondarySerialOptions.PostMark,
                        secondarySerialOptions.ReceiveSquelch, secondarySerialOptions.CharGap))
                        return null;
                }
                else
                {
                    // This ordinary-port path connects each side with ConnectSerial, using the
                    // same per-port settings as the test-set path, including CharGap.
                    taskMonitor.PortMonitor = new PortMonitor(taskMonitor.AllowReconnect);
                    taskMonitor.CreateProtocol(primarySerialOptions);
                    if (primarySerialOptions != null && !taskMonitor.ConnectSerial(
                        primarySerialOptions.PortName, primarySerialOptions.RcvDirection, primarySerialOptions.Carrier,
                        primarySerialOptions.BaudRate, primarySerialOptions.BitsPerWord,
                        primarySerialOptions.Parity, primarySerialOptions.StopBits,
                        primarySerialOptions.PreMark, primarySerialOptions.PostMark,
                        primarySerialOptions.ReceiveSquelch, primarySerialOptions.CharGap))
                        return null;
                    if (secondarySerialOptions != null && !taskMonitor.ConnectSerial(
                        secondarySerialOptions.PortName, secondarySerialOptions.RcvDirection, secondarySerialOptions.Carrier,
                        secondarySerialOptions.BaudRate, secondarySerialOptions.BitsPerWord,
                        secondarySerialOptions.Parity, secondarySerialOptions.StopBits,
                        secondarySerialOptions.PreMark, secondarySerialOptions.PostMark,
                        secondarySerialOptions.ReceiveSquelch, secondarySerialOptions.CharGap))
                        return null;
                }
            }
            else  // The system should use the async raw capability.
            {
                if (TaskMonitor.AseUsbPort(primarySerialOptions, secondarySerialOptions))
                {
                    // In raw-async mode on a test set, the port monitor samples the line itself,
                    // so it needs idle bytes in place of a character gap.
                    taskMonitor.PortMonitor = new PortMonitorRawTestSetAsync();
                    taskMonitor.CreateProtocol(primarySerialOptions);
                    // Only Primary maps to MasterSlave. Secondary, None and any other station type
                    // map to SlaveMaster. The two idle bytes are taken once, and the same pair
                    // goes to both ports.
                    BaseData.Messages.MessageDirection messageDirection = (stationType == Iec.StationType.Primary) ? BaseData.Messages.MessageDirection.MasterSlave : BaseData.Messages.MessageDirection.SlaveMaster;
                    byte idle1 = protocol.Idle1(messageDirection);
                    byte idle2 = protocol.Idle2(messageDirection);
                    // The raw-async test-set connect takes MarkFavor and the two idle bytes where
                    // ConnectSerialTestSet takes CharGap.
                    if (primarySerialOptions != null && !taskMonitor.ConnectSerialRawAsyncTestSet(
                        primarySerialOptions.PortName, primarySerialOptions.RcvDirection, primarySerialOptions.Carrier,
                        primarySerialOptions.BaudRate, primarySerialOptions.BitsPerWord,
                        primarySerialOptions.Parity, primarySerialOptions.StopBits,
                        primarySerialOptions.PreMark, primarySerialOptions.PostMark, primarySerialOptions.MarkFavor,
                        primarySerialOptions.ReceiveSquelch, idle1, idle2))
                        return null;
                    if (secondarySerialOptions != null && !taskMonitor.ConnectSerialRawAsyncTestSet(
                        secondarySerialOptions.PortName, secondarySerialOptions.RcvDirection, secondarySerialOptions.Carrier,
                        secondarySerialOptions.BaudRate, secondarySerialOptions.BitsPerWord,
                        secondarySerialOptions.Parity, secondarySerialOptions.StopBits,
                        secondarySerialOptions.PreMark, secondarySerialOptions.PostMark, secondarySerialOptions.MarkFavor,
                        secondarySerialOptions.ReceiveSquelch, idle1, idle2))
                        return null;
                }
                else
                {
                    // A raw-async protocol on an ordinary port follows the same ConnectSerial
                    // sequence as the native branch above.
                    taskMonitor.PortMonitor = new PortMonitor(taskMonitor.AllowReconnect);
                    taskMonitor.CreateProtocol(primarySerialOptions);
                    if (primarySerialOptions != null && !taskMonitor.ConnectSerial(
                        primarySerialOptions.PortName, primarySerialOptions.RcvDirection, primarySerialOptions.Carrier,
                        primarySerialOptions.BaudRate, primarySerialOptions.BitsPerWord,
                        primarySerialOptions.Parity, primarySerialOptions.StopBits,
                        primarySerialOptions.PreMark, primarySerialOptions.PostMark,
                        primarySerialOptions.ReceiveSquelch, primarySerialOptions.CharGap))
                        return null;
                    if (secondarySerialOptions != null && !taskMonitor.ConnectSerial(
                        secondarySerialOptions.PortName, secondarySerialOptions.RcvDirection, secondarySerialOptions.Carrier,
                        secondarySerialOptions.BaudRate, secondarySerialOptions.BitsPerWord,
                        secondarySerialOptions.Parity, secondarySerialOptions.StopBits,
                        secondarySerialOptions.PreMark, secondarySerialOptions.PostMark,
                        secondarySerialOptions.ReceiveSquelch, secondarySerialOptions.CharGap))
                        return null;
                }
            }

            return taskMonitor;
        }

        // Create a connected serial exchange task monitor using the Raw protocol.
        private static ExchangeTaskMonitor CreateConnectSerialRaw(Proto.MProtocol protocol, TSComponentCollection components,
            int responseTimeout, SerialParameters primarySerialOptions, SerialParameters secondarySerialOptions, 
            Iec.StationType stationType, bool monitor, ushort address)
        {
            // Raw protocols are supported only on test-set ports. Any other port type yields null
            // without a port being opened.
            ExchangeTaskMonitor taskMonitor = new ExchangeTaskMonitor(protocol, components, stationType, monitor, responseTimeout, address);
            if (TaskMonitor.AseUsbPort(primarySerialOptions, secondarySerialOptions))
            {
                // Invert and Reverse are read from the primary options before any null check, so
                // this branch needs primary options to be present. Their values also apply to the
                // secondary port.
                taskMonitor.PortMonitor = new PortMonitorRawTestSet(primarySerialOptions.Invert, primarySerialOptions.Reverse);
                taskMonitor.CreateProtocol(primarySerialOptions);
                // As in the async builder, Primary gets MasterSlave idle bytes and every other
                // station type gets SlaveMaster idle bytes.
                BaseData.Messages.MessageDirection messageDirection = (stationType == Iec.StationType.Primary) ? BaseData.Messages.MessageDirection.MasterSlave : BaseData.Messages.MessageDirection.SlaveMaster;
                byte idle1 = protocol.Idle1(messageDirection);
                byte idle2 = protocol.Idle2(messageDirection);
                // The raw test-set connect takes no word length, parity or stop bits, only the
                // baud rate and line settings, plus MarkFavor and the idle bytes.
                if (primarySerialOptions != null && !taskMonitor.ConnectSerialRawTestSet(
                    primarySerialOptions.PortName, primarySerialOptions.RcvDirection, primarySerialOptions.Carrier,
                    primarySerialOptions.BaudRate,
                    primarySerialOptions.PreMark, primarySerialOptions.PostMark, primarySerialOptions.MarkFavor, primarySerialOptions.ReceiveSquelch, idle1, idle2))
                    return null;
                if (secondarySerialOptions != null && !taskMonitor.ConnectSerialRawTestSet(
                    secondarySerialOptions.PortName, secondarySerialOptions.RcvDirection, secondarySerialOptions.Carrier,
                    secondarySerialOptions.BaudRate,
                    secondarySerialOptions.PreMark, secondarySerialOptions.PostMark, secondarySerialOptions.MarkFavor, secondarySerialOptions.ReceiveSquelch, idle1, idle2))
                    return null;
            }
            else
            {
                return null;
            }

            return taskMonitor;
        }

        // Create the exchange protocol matching the protocol type and serial settings.
        private void CreateProtocol(SerialParameters serialParameters)
        {
            // The protocol is created only once. A later call finds Protocol already set and
            // changes nothing, even when it passes different serial parameters.
            if (Protocol == null)
            {
                if (MProtocol.IsAsynch())
                {
                    if (serialParameters != null)
                    {
                        // The character time is in milliseconds: the value from AsyncRawLength
                        // times 1000, divided by the baud rate. For example, if AsyncRawLength
                        // returns 11 at 9600 baud, the result is 11 × 1000 / 9600 ≈ 1.146 ms. The
                        // division is in double, so a baud rate of 0 gives infinity rather than an
                        // exception.
                        double characterTime = PortMonitorRawAsync.AsyncRawLength((uint)serialParameters.BitsPerWord, serialParameters.Parity, serialParameters.StopBits) * 1000d / serialParameters.BaudRate;
                        Protocol = new ExchangeProtocolAsync(StationType, Monitor, Address, MProtocol, Components, ApplicationTimeout, characterTime);
                    }
                    else
                    {
                        Protocol = new ExchangeProtocolAsync(StationType, Monitor, Address, MProtocol, Components, ApplicationTimeout, 0d);
                    }
                }
                else
                {
                    // A raw stream on LAN has no baud rate; its bits are timed as at 9600 baud.
                    Protocol = new ExchangeProtocolRaw(StationType, Monitor, Address, MProtocol, Components, ApplicationTimeout, serialParameters != null ? (uint)serialParameters.BaudRate : 9600);
                }
            }
        }
    }
}
