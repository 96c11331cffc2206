/*
 * Exception that carries only a message, passed unchanged to the base Exception.
 */
using System;

namespace Protocols.Dnp3.SaV5
{
    public class Dnp3AppSaV5ChannelStateException : Exception
    {
        public Dnp3AppSaV5ChannelStateException(String message)
            : base(message)
        {
        }
    }
}
