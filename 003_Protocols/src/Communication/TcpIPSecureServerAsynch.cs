/*
 * Wraps each accepted TCP connection in an SslStream, runs an asynchronous TLS server handshake,
 * and turns successful connections into secure client objects. The base server calls
 * OnAcceptComplete, which starts the handshake. AuthenticateAsServerComplete finishes it, claims a
 * socket slot and raises the accept notification. Handshake and I/O failures go to NotifyError
 * instead. Two static helpers look up certificates by subject name and application policy in the
 * personal store of the current user or the local machine.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;
//
namespace Protocols.Communication {
  /// <summary>Class handling a TCP/IP Secure Server Socket</summary>
  public class TcpIPSecureServerAsynch : TcpIPServerAsynch {
    // Private Members
    private X509Certificate       serverCertificate;
    /// <summary>
    /// Used twice per connection: it decides whether a validation callback is attached to the
    /// SslStream, and whether the handshake asks the client for a certificate.
    /// </summary>
    private Boolean                   clientCertificateRequired;
    private Boolean                   checkCertificateRevocation;
    /// <summary>
    /// The constructor sets this to TLS 1.2, so other protocol versions need an explicit assignment
    /// before connections are accepted.
    /// </summary>
    private SslProtocols          sslProtocols;
    /// <summary>
    /// Built once in the constructor and reused as the completion callback for every handshake.
    /// </summary>
    private AsyncCallback         authenticateAsServerCallback;
    // Private Properties
    private AsyncCallback AuthenticateAsServerCallback {
      get { return authenticateAsServerCallback; }
      set { authenticateAsServerCallback = value; }
      }
    // Public Properties
    public X509Certificate ServerCertificate {
      get { return serverCertificate; }
      set { serverCertificate = value; }
      }
    public Boolean ClientCertificateRequired {
      get { return clientCertificateRequired; }
      set { clientCertificateRequired = value; }
      }
    public Boolean CheckCertificateRevocation {
      get { return checkCertificateRevocation; }
      set { checkCertificateRevocation = value; }
      }
    public SslProtocols SslProtocols {
      get { return sslProtocols; }
      set { sslProtocols = value; }
      }
    /// <summary>Default Constructor</summary>
    /// <param name="serverCertificate">Server Certificate</param>
    /// <param name="maxConnections">Maximum Connections</param>
    public TcpIPSecureServerAsynch ( X509Certificate serverCertificate, Int32 maxConnections ) 
    : base ( maxConnections ) {
      ServerCertificate = serverCertificate;
      SslProtocols = SslProtocols.Tls12;
      ClientCertificateRequired = true;
      // This must be set before any connection is accepted, because OnAcceptComplete passes it
      // straight to BeginAuthenticateAsServer.
      AuthenticateAsServerCallback = new AsyncCallback ( AuthenticateAsServerComplete );
      }
    /// <summary>Get User Certificate</summary>
    /// <param name="certificateSubjectName">Certificate Subject Name</param>
    public static X509Certificate2 GetUserCertificate ( String certificateSubjectName, Boolean userAuthentication ) {
      // Open Certificate Store
      var certStore = new X509Store( StoreName.My, StoreLocation.CurrentUser );
      certStore.Open( OpenFlags.ReadOnly );
      // Locate Single Certificate
      var certificateCollection = certStore.Certificates.Find( X509FindType.FindBySubjectName, certificateSubjectName, true );
      // The flag picks which application policy identifier the subject matches must also carry.
      if ( userAuthentication ) {
        certificateCollection = certificateCollection.Find ( X509FindType.FindByApplicationPolicy, "1.3.6.1.5.5.7.3.2", true );
        } else {
        certificateCollection = certificateCollection.Find ( X509FindType.FindByApplicationPolicy, "1.3.6.1.4.1.311.10.3.4", true );
        }
      // If several certificates match, the first one in the collection wins. The store is closed
      // on both return paths.
      if ( certificateCollection.Count > 0 ) {
        certStore.Close ();
        return certificateCollection[0];
        }
      // Return Null
      certStore.Close ();
      return null;
      }
    /// <summary>Get Server Certificate</summary>
    /// <param name="certificateSubjectName">Certificate Subject Name</param>
    public static X509Certificate2 GetServerCertificate ( String certificateSubjectName ) {
      // Open Certificate Store
      var certStore = new X509Store ( StoreName.My, StoreLocation.LocalMachine );
      certStore.Open ( OpenFlags.ReadOnly );
      // Locate Single Certificate
      var certificateCollection = certStore.Certificates.Find ( X509FindType.FindBySubjectName, certificateSubjectName, true );
      // The subject matches are narrowed further to certificates carrying this application policy,
      // again keeping only valid ones.
      certificateCollection = certificateCollection.Find ( X509FindType.FindByApplicationPolicy, "1.3.6.1.5.5.7.3.1", true );
      if ( certificateCollection.Count > 0 ) {
        certStore.Close ();
        return certificateCollection[0];
        }
      // Return Null
      certStore.Close ();
      return null;
      }
    /// <summary>Handle OnAcceptComplete event</summary>
    protected override void OnAcceptComplete ( TcpClient tcpClient ) {
      // The stream does not own the socket, because leaveInnerStreamOpen is false only with
      // respect to the inner NetworkStream.
      SslStream sslStream = null;
      // Create SSL Stream
			if ( ClientCertificateRequired ) {
				sslStream = new SslStream ( tcpClient.GetStream (), false, new RemoteCertificateValidationCallback ( CertificateValidationCallback ) );
				} else {
				sslStream = new SslStream ( tcpClient.GetStream (), false );      
				}
      // Use SSL
      sslStream.BeginAuthenticateAsServer ( ServerCertificate, ClientCertificateRequired, SslProtocols, CheckCertificateRevocation, AuthenticateAsServerCallback, new Object[] {tcpClient, sslStream} );
      }
    /// <summary>AuthenticateAsServer complete</summary>
    private void AuthenticateAsServerComplete ( IAsyncResult result ) {
      // This runs on the completion thread of the asynchronous handshake.
      var state = result.AsyncState as Object[];
      var tcpClient = state[0] as TcpClient;
      var sslStream = state[1] as SslStream;
      try {
        // Authenticate as Server
        sslStream.EndAuthenticateAsServer ( result );
        // Get IP Address
        var remoteEndPoint = (IPEndPoint)tcpClient.Client.RemoteEndPoint;
        var ipAddress = remoteEndPoint.Address;
        // Create Secure TCPIP Client Socket
        var tcpIPClient = new TcpIPSecureClientAsynch ( this, tcpClient, sslStream, ipAddress.ToString (), Port );
        // Lock Socket Index
        if ( LocateSocketIndex ( tcpIPClient ) == false ) {
          NotifyError ( new AcceptErrorException ( "Unable To Accept Socket Connection" ) );
          tcpIPClient.Dispose ();
          return;
          }
        // Accept Connection
        NotifyAccept ( tcpIPClient );
        } catch ( AuthenticationException exception ) {
          // On any of these three failures the stream is disposed, so the connection is dropped
          // after the error is reported.
          NotifyError ( exception );
					sslStream.Dispose ();
        } catch ( System.IO.IOException exception ) {
          NotifyError ( exception );
					sslStream.Dispose ();
        } catch ( System.ComponentModel.Win32Exception exception ) {
          NotifyError ( exception );
					sslStream.Dispose ();
        }
      }
    /// <summary>Validate the Client Certificate</summary>
		private static bool CertificateValidationCallback ( object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors ) {
			// Any chain, name or missing-certificate error rejects the client certificate, with no
			// exceptions allowed.
			if ( sslPolicyErrors != SslPolicyErrors.None ) {
				return false;
				}
			return true;
			}
    }
  }
