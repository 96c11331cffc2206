using BaseData;
using BaseData.Dnp;
using BaseData.Iec101;

namespace Protocols.Dnp3
{
	/// <summary>
	/// The DNP class is used to pass messages as defined by
	/// DNP. 
	/// </summary>
	public interface IDnp3 
	{
        /// <summary>
        /// The data link layer options.
        /// </summary>
        Dnp3DataLinkOptions DLOptions { get; set; }

        /// <summary>
        /// Secure authentication settings used together with the key state and asymmetric key
        /// properties below.
        /// </summary>
        DnpSecureAuthenticationOptions AuthenticationOptions { get; set; }

        /// <summary>
        /// Current key state used by secure authentication.
        /// </summary>
        Dnp3KeyStates AuthenticationKeyState { get; set; }

        /// <summary>
        /// Asymmetric keys used by secure authentication.
        /// </summary>
        Dnp3AsymmetricKeys AuthenticationAsymmetricKeys { get; set; }

        /// <summary>
        /// The SetParameter method is used to set user
        /// defined parameters
        /// </summary>
        /// <param name="parameter">is the parameter defined by protocol</param>
        /// <param name="value">is an object whose type depends on the protocol</param>
        /// <returns>true if the parameter exists and was set; false if not</returns>
        bool SetParameter(string parameter, object value);

        /// <summary>
        /// The Send function is used to send an object value and qualifier.
        /// </summary>
        /// <param name="dlFunction">is the requested data link function</param>
        /// <param name="apFunction">is the requested application layer function</param>
        /// <param name="apConfirm">is true if application confirmation is requested</param>
        /// <param name="applicationObjects">is the requested application layer index & objects</param>
        /// <param name="context">is a reference to a test step and index value to trigger other 
        /// steps for subsequent processing.</param>
        /// <returns>true if able to send; false if not</returns>
        bool Send(DLFunction dlFunction, APFunction apFunction, bool apConfirm, DnpApplicationGroupCollection applicationObjects, object context);

        /// <summary>
        /// The Send function is used to send an object value and qualifier.
        /// </summary>
        /// <param name="dlFunction">is the requested data link function</param>
        /// <param name="apFunction">is the requested application layer function</param>
        /// <param name="apConfirm">is true if application confirmation is requested</param>
        /// <param name="indications">is the requested application layer indications (used for response APME)</param>
        /// <param name="applicationObjects">is the requested application layer index & objects</param>
        /// <param name="context">is a reference to a test step and index value to trigger other 
        /// steps for subsequent processing.</param>
        /// <returns>true if able to send; false if not</returns>
        bool Send(DLFunction dlFunction, APFunction apFunction, bool apConfirm, Indications indications, DnpApplicationGroupCollection applicationObjects, object context);
 
        /// <summary>
        /// The Broadcast message is used to send a broadcast message.
        /// </summary>
        /// <param name="address">is the destination address of 0xffff</param>
        /// <param name="dlFunction">is the requested data link function</param>
        /// <param name="apFunction">is the requested application layer function</param>
        /// <param name="apConfirm">is true if application confirmation is requested</param>
        /// <param name="applicationObjects">is the requested application layer index & objects</param>
        /// <param name="context">is a reference to a test step and index value to trigger other 
        /// steps for subsequent processing.</param>
        /// <returns>true if a broadcast is sent; false if not</returns>
        bool Broadcast(ushort address, DLFunction dlFunction, APFunction apFunction, bool apConfirm, DnpApplicationGroupCollection applicationObjects, object context);
    }
}
