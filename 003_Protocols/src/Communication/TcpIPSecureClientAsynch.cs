/*
 * Runs a TLS client on top of the base asynchronous TCP client. Connect resolves a client
 * certificate and the server name to authenticate, then opens the TCP connection through the base
 * class. AllocateStream wraps the base NetworkStream in an SslStream and authenticates as a
 * client, and later reads and writes in this class go through that SslStream rather than the raw
 * stream. Send writes synchronously and reopens a dropped connection first, while Receive starts
 * an asynchronous read that OnReceiveComplete finishes. LockObject serializes the SslStream work
 * in Disconnect, Send, Receive and both completion handlers.
 */
using System;
using System.DirectoryServices;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Net.Security;
using System.Net.Sockets;
using System.Security;

namespace Protocols.Communication
{
  //----------------------------------------------------------------------------
  public class TcpIPSecureClientAsynch : TcpIPClientAsynch
  {
    //--------------------------------------------------------------------------
    private X509Certificate clientCertificate;
    /// <summary>
    /// Set by Connect from the certificate lookup and offered to the server in AllocateStream;
    /// Connect returns false before any connection attempt when it is null.
    /// </summary>
    private X509Certificate ClientCertificate
    {
      get { return clientCertificate; }
      set { clientCertificate = value; }
    }

    //--------------------------------------------------------------------------
    private string clientCertificateName;
    /// <summary>
    /// Stored by Connect once the default has been filled in, so Send can reconnect with the same
    /// certificate name.
    /// </summary>
    public string ClientCertificateName
    {
      get { return clientCertificateName; }
      set { clientCertificateName = value; }
    }

    //--------------------------------------------------------------------------
    private string serverCertificateName;
    /// <summary>
    /// Name the server certificate must match in AuthenticateAsClient; when it is empty, Connect
    /// fills it with the DNS host name of the target.
    /// </summary>
    public string ServerCertificateName
    {
      get { return serverCertificateName; }
      set { serverCertificateName = value; }
    }

    //--------------------------------------------------------------------------
    private System.Net.Security.SslStream sslStream;
    /// <summary>
    /// Null until AllocateStream creates it and null again after Disconnect; the second constructor
    /// sets it from an SslStream it is given.
    /// </summary>
    public SslStream SslStream 
    {
      get { return sslStream; }
      set { sslStream = value; }
    }

    //--------------------------------------------------------------------------
    private bool checkCertificateRevocation;
    /// <summary>
    /// Passed to AuthenticateAsClient as its revocation-check flag, so it must be set before
    /// connecting; it defaults to false.
    /// </summary>
    public bool CheckCertificateRevocation
    {
      get { return checkCertificateRevocation; }
      set { checkCertificateRevocation = value; }
    }

    //--------------------------------------------------------------------------
    private object LockObject { get; set; }

    //--------------------------------------------------------------------------
    public TcpIPSecureClientAsynch()
		{
      LockObject = new object();
    }

    //--------------------------------------------------------------------------
    public TcpIPSecureClientAsynch(TcpIPServerAsynch socketServer, 
      TcpClient tcpClient, SslStream sslStream, string ipAddress, int port)
      : base(socketServer, tcpClient, ipAddress, port)
    {
      // Wraps a connection that already exists with its own SslStream, so Connect does not need to
      // run for such an instance.
      SslStream = sslStream;
      LockObject = new object();
    }

    //--------------------------------------------------------------------------
    public bool Connect(string clientCertificateName, string serverCertificateName,
      string name, int port, bool ipV6, bool deferred)
    {
      if (string.IsNullOrEmpty(clientCertificateName))
      {
        string name1 = WindowsIdentity.GetCurrent().Name;
        string[] nameParts = name1.Split('\\');

        // A user outside a Windows domain (Mono on Linux) is named by the login name alone.
        clientCertificateName = name1;
        if (nameParts.Length == 2)
        {
          DirectoryEntry directoryEntry =
            new DirectoryEntry("WinNT://" + nameParts[0] + "/" + nameParts[1]);
          clientCertificateName = directoryEntry.Properties["FullName"].Value.ToString();
        }
      }

      // The certificate lookup runs before any DNS or socket work, so a missing certificate fails
      // fast with false.
      ClientCertificate = TcpIPSecureServerAsynch.GetUserCertificate(clientCertificateName, true);
      if (ClientCertificate == null)
        return false;

      // An empty server name falls back to the DNS host name of the target; with no target either,
      // the call returns the deferred flag without storing the names or opening a connection.
      if (string.IsNullOrEmpty(serverCertificateName))
      {
        try
        {
          if (string.IsNullOrEmpty(name))
            return deferred;

          IPHostEntry entry = Dns.GetHostEntry(name);
          if (entry != null)
          {
            serverCertificateName = entry.HostName;
          }
        }
        catch (SocketException e)
        {
          // Resolution failures are only written to the console and end the attempt with false.
          Console.WriteLine(e.Message);
          Console.WriteLine(string.Format(CultureInfo.CurrentCulture,
            "Your computer was unable to resolve hostname {0}." +
            "  If necessary, add an entry to " +
            @"%SystemRoot%\system32\drivers\etc\hosts, or flush your DNS resolver cache, and try again.",
            new object[] { name }));

          return false;
        }
      }

      ClientCertificateName = clientCertificateName;
      ServerCertificateName = serverCertificateName;

      // The base Connect runs only when no stream is open yet, so an instance that is already
      // connected returns false here.
      if (NetworkStream == null && Connect(name, port, ipV6, deferred))
        return true;

      return false;
    }

    //--------------------------------------------------------------------------
    public override void Disconnect()
    {
      // The SslStream is closed and cleared under the lock before the base tears down the TCP
      // side, so no other locked call sees a closed stream that is still non-null.
      lock (LockObject)
      {
        if (SslStream != null)
          SslStream.Close();
        SslStream = null;

        base.Disconnect();
      }
    }

    //--------------------------------------------------------------------------
    public override bool Send(byte[] sendBuffer, int length, object context)
    {
      if (sendBuffer == null)
        throw new ArgumentNullException("sendBuffer");

      // A dropped or never-opened connection is reopened here with the stored names, address and
      // port before writing.
      // The client is read once, so a completion's Shutdown cannot null it between the checks.
      TcpClient client = TcpClient;
      if (client == null || client.Connected == false)
      {
        if (Connect(ClientCertificateName, ServerCertificateName,
            ConnectionAddress, Port, IpV6, false) == false)
          return false;
      }

      lock (LockObject)
      {
        try
        {
          // A null or non-writable SslStream, for example after AllocateStream failed to
          // authenticate, shuts the connection down and reports failure instead of writing.
          if (SslStream != null && SslStream.CanWrite)
            SslStream.Write(sendBuffer, 0, length);
          else
          {
            Shutdown();
            return false;
          }
        }
        catch (IOException)
        {
          // An IOException shuts down only when the socket itself has dropped; otherwise the
          // connection stays up and just this send fails.
          if (TcpClient != null && TcpClient.Connected == false)
            Shutdown();

          return false;
        }
      }

      // Raised directly because the write above is synchronous, and only after the lock is
      // released.
      NotifySendComplete(sendBuffer, length, context);
      return true;
    }

    //--------------------------------------------------------------------------
    public override void Receive(byte[] rcvBuffer, int length, int timeout, 
      object context)
    {
      if (rcvBuffer == null)
        throw new ArgumentNullException("rcvBuffer");

      // A length of zero up to rcvBuffer.Length is accepted; any value outside that range throws.
      if (length < 0 || length > rcvBuffer.Length)
        throw new ArgumentOutOfRangeException("length",
          "Parameter length must be positive and less that rcvBuffer length");

      lock (LockObject)
      {
        // The check is on the underlying NetworkStream, while the read is issued on SslStream; the
        // AsynchState carries the buffer, length and context so the completion can recover them
        // from AsyncState.
        if (NetworkStream != null && NetworkStream.CanRead)
        {
          try
          {
            SslStream.BeginRead(rcvBuffer, 0, length, ReadCallback,
              new AsynchState(rcvBuffer, length, context));
          }
          catch (IOException)
          {
            Shutdown();
          }
        }
        else
          Shutdown();
      }
    }

    //--------------------------------------------------------------------------
    protected override void OnReceiveComplete(IAsyncResult ar)
    {
      int rcvCount = 0;
      lock (LockObject)
      {
        try
        {
          // A stream already cleared by Disconnect turns the completion into a no-op.
          if (SslStream != null && SslStream.CanRead)
          {
            rcvCount = SslStream.EndRead(ar);
            // A read of zero bytes means the peer closed the stream, so the connection is shut
            // down and no data is reported.
            if (rcvCount <= 0)
            {
              Shutdown();
              return;
            }
          }
          else
            return;
        }
        catch (IOException)
        {
          Shutdown();
          return;
        }
        catch (ObjectDisposedException)
        {
          Shutdown();
          return;
        }
      }

      // Delivery happens after the lock is released, so a slow handler does not hold up Send or
      // Disconnect on other threads.
      if (rcvCount > 0)
      {
        AsynchState state = ar.AsyncState as AsynchState;
        NotifyReceiveComplete(state.GetDataBuffer(), rcvCount, state.Context);
      }
    }

    //--------------------------------------------------------------------------
    protected override void OnSendComplete(IAsyncResult ar)
    {
      // Mirrors OnReceiveComplete: EndWrite runs under the lock, stream errors shut down, and the
      // notification uses the length stored in the state.
      lock (LockObject)
      {
        try
        {
          if (SslStream != null && SslStream.CanWrite)
            SslStream.EndWrite(ar);
          else
            return;
        }
        catch (IOException)
        {
          Shutdown();
          return;
        }
        catch (ObjectDisposedException)
        {
          Shutdown();
          return;
        }
      }

      AsynchState state = ar.AsyncState as AsynchState;
      NotifySendComplete(state.GetDataBuffer(), state.Length, state.Context);
    }

    //-----------------------------------------------------------------------------
    protected override void AllocateStream()
    {
      try
      {
        // Must run first because it supplies the NetworkStream the SslStream wraps; passing false
        // for leaveInnerStreamOpen means closing the SslStream also closes that NetworkStream.
        base.AllocateStream();
        SslStream = new SslStream(NetworkStream, false,
          new RemoteCertificateValidationCallback(CertificateValidationCallback));

        X509CertificateCollection collection = new X509CertificateCollection();
        collection.Add(ClientCertificate);

        // SslProtocols.None lets the operating system pick the protocol version. The handshake
        // blocks until it ends, and on failure the error is reported and the connection is
        // dropped.
        sslStream.AuthenticateAsClient(ServerCertificateName,
          collection, SslProtocols.None, CheckCertificateRevocation);
      }
      catch (AuthenticationException e)
      {
        NotifyError(e);
        Disconnect();
      }
      catch (IOException e)
      {
        NotifyError(e);
        Disconnect();
      }
      catch (ObjectDisposedException)
      {
        // A disposed stream during the handshake drops the connection without an error
        // notification.
        Disconnect();
      }
    }

    //--------------------------------------------------------------------------
    private static bool CertificateValidationCallback(object sender,
      X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
      // Accepts the server only when no policy errors are reported; a name mismatch, a missing
      // certificate, a chain error or any combination of these flags is rejected.
      switch (sslPolicyErrors)
      {
        case SslPolicyErrors.None:
          return true;
        case SslPolicyErrors.RemoteCertificateNameMismatch:
          return false;
        case SslPolicyErrors.RemoteCertificateNotAvailable:
          return false;
        case SslPolicyErrors.RemoteCertificateChainErrors:
          return false;
        default:
          return false;
      }
    }
  }
}
