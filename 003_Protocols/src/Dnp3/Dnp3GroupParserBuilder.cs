/*
 * Maps DNP3 authentication settings (key change methods, key wrap algorithms, MAC algorithms) to
 * key sizes, MAC lengths, challenge sizes and signature hash algorithms, and computes MACs, DSA
 * signatures and IVs from them. A key change method feeds MacKeyChangeMethod, whose result drives
 * ChallengeSize, while BuildMac computes a full digest or tag and then sizes it through MacSize
 * using the same network and version flags that BuildMacAlgorithm takes. The key openers look up
 * an RTU, user or CA entry in Dnp3AsymmetricKeys, try a named key in the given key storage
 * provider first, and fall back to importing a stored XML public key when no private key is
 * required. Opener failures show a warning box and return null, and certificate check failures
 * return false.
 */
namespace Protocols.Dnp3
{
	using BaseData;
	using System;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using System.Linq;
	using BaseData.Dnp;
	using System.Security.Cryptography;
	using TestSet6000.BouncyCastle;
	using Security.CryptographyDsa;
	using Security.Cryptography;
	using RSACng = Security.Cryptography.RSACng;
	using DSACng = Security.CryptographyDsa.DSACng;

	/// <summary>
	/// Static dnp3 builder holding a collection of functions within its repertoire.
	/// </summary>
	public class Dnp3GroupParserBuilder
	{
		/// <summary>
		/// Methods with no case here fall back to KeySize128. Asym_70 and Asym_71 give the same
		/// sizes as Asym_68 and Asym_69.
		/// </summary>
		public static BaseData.Dnp.AsymKeySize KeyChangeMethodSize(BaseData.Dnp.KeyChangeMethod keyChangeMethod)
		{
			switch (keyChangeMethod)
			{
				case BaseData.Dnp.KeyChangeMethod.Sym_3:
					return BaseData.Dnp.AsymKeySize.KeySize128;

				case BaseData.Dnp.KeyChangeMethod.Sym_4:
					return BaseData.Dnp.AsymKeySize.KeySize256;

				case BaseData.Dnp.KeyChangeMethod.Sym_5:
					return BaseData.Dnp.AsymKeySize.KeySize256;

				case BaseData.Dnp.KeyChangeMethod.Asym_67:
					return BaseData.Dnp.AsymKeySize.KeySize1024;

				case BaseData.Dnp.KeyChangeMethod.Asym_68:
					return BaseData.Dnp.AsymKeySize.KeySize2048;

				case BaseData.Dnp.KeyChangeMethod.Asym_69:
					return BaseData.Dnp.AsymKeySize.KeySize3072;

				case BaseData.Dnp.KeyChangeMethod.Asym_70:
					return BaseData.Dnp.AsymKeySize.KeySize2048;

				case BaseData.Dnp.KeyChangeMethod.Asym_71:
					return BaseData.Dnp.AsymKeySize.KeySize3072;

				default:
					return BaseData.Dnp.AsymKeySize.KeySize128;
			}
		}

		/// <summary>
		/// Every wrap algorithm except Aes256, including unknown values, yields KeySize128.
		/// </summary>
		public static BaseData.Dnp.KeySize KeySize(BaseData.Dnp.KeyWrapAlgorithm keyWrapAlgorithm)
		{
			switch (keyWrapAlgorithm)
			{
				case BaseData.Dnp.KeyWrapAlgorithm.Aes128:
					return BaseData.Dnp.KeySize.KeySize128;

				case BaseData.Dnp.KeyWrapAlgorithm.Aes256:
					return BaseData.Dnp.KeySize.KeySize256;

				default:
					return BaseData.Dnp.KeySize.KeySize128;
			}
		}

		/// <summary>
		/// Only the GMAC branch uses iv. The network and version flags do not change the digest
		/// itself, only the length requested from Dnp3UpdateKey.ResizeArray. For example, a 20-byte
		/// HMAC-SHA1 digest with network false and version V5 is passed on with length 8.
		/// </summary>
		internal static byte[] BuildMac(BaseData.Dnp.MacAlgorithm macAlgorithm, bool network, BaseData.Dnp.AuthenticationVersion version, byte[] key, byte[] iv, byte[] data)
		{
			byte[] mac = new byte[0];

			switch (macAlgorithm)
			{
				case BaseData.Dnp.MacAlgorithm.HMacAesGmac:
					{
						AesGmac aesGmac = new AesGmac();
						mac = aesGmac.EncryptTag(key, iv, data);
					}
					break;

				case BaseData.Dnp.MacAlgorithm.HMacSha1Serial:
				case BaseData.Dnp.MacAlgorithm.HMacSha1Net:
				case BaseData.Dnp.MacAlgorithm.HMacSha1Serial8:
					{
						HMACSHA1 hmac = new HMACSHA1(key);
						mac = hmac.ComputeHash(data);
					}
					break;

				case BaseData.Dnp.MacAlgorithm.HMacSha256Serial:
				case BaseData.Dnp.MacAlgorithm.HMacSha256Net:
					{
						HMACSHA256 hmac = new HMACSHA256(key);
						mac = hmac.ComputeHash(data);
					}
					break;

				default:
					// None and other unhandled algorithms return the empty array directly, without
					// calling ResizeArray.
					return mac;
			}

			return Dnp3UpdateKey.ResizeArray(mac, MacSize(macAlgorithm, network, version));
		}
		
		/// <summary>
		/// The hash algorithm is set before signing. VerifySignature must be given the same
		/// CngAlgorithm, for example from KeyChangeAlgorithm, or a valid signature will not verify.
		/// </summary>
		internal static byte[] BuildSignature(CngAlgorithm cngAlgorithm, CngKey key, byte[] data)
		{
			DSACng dsaCng = new DSACng(key);
			dsaCng.SignatureHashAlgorithm = cngAlgorithm;

			return dsaCng.SignData(data);
		}

		internal static bool VerifySignature(CngAlgorithm cngAlgorithm, CngKey key, byte[] data, byte[] signature)
		{
			DSACng dsaCng = new DSACng(key);
			dsaCng.SignatureHashAlgorithm = cngAlgorithm;

			return dsaCng.VerifyData(data, signature);
		}

		/// <summary>
		/// Normalises the SHA variants to the transport in use. For SHA-1, network gives Net,
		/// serial with V5 gives Serial8, and any other serial case gives Serial. For SHA-256,
		/// network gives Net and otherwise Serial. GMAC and any other value are returned unchanged.
		/// </summary>
		internal static BaseData.Dnp.MacAlgorithm BuildMacAlgorithm(BaseData.Dnp.MacAlgorithm hmacAlgorithm, bool network, BaseData.Dnp.AuthenticationVersion version)
		{
			switch (hmacAlgorithm)
			{
				case BaseData.Dnp.MacAlgorithm.HMacSha1Serial:
				case BaseData.Dnp.MacAlgorithm.HMacSha1Net:
				case BaseData.Dnp.MacAlgorithm.HMacSha1Serial8:
					return network ? BaseData.Dnp.MacAlgorithm.HMacSha1Net : version == BaseData.Dnp.AuthenticationVersion.V5 ? BaseData.Dnp.MacAlgorithm.HMacSha1Serial8 : BaseData.Dnp.MacAlgorithm.HMacSha1Serial;

				case BaseData.Dnp.MacAlgorithm.HMacSha256Serial:
				case BaseData.Dnp.MacAlgorithm.HMacSha256Net:
					return network ? BaseData.Dnp.MacAlgorithm.HMacSha256Net : BaseData.Dnp.MacAlgorithm.HMacSha256Serial;
			}

			return hmacAlgorithm;
		}

		/// <summary>
		/// Worked values: HMacSha1Serial with network false and a version other than V5 gives 4.
		/// The same algorithm with V5 gives 8, and with network true gives 10. GMAC is 12 whatever
		/// the flags, and unknown algorithms give 0.
		/// </summary>
		internal static int MacSize(BaseData.Dnp.MacAlgorithm hmacAlgorithm, bool network, BaseData.Dnp.AuthenticationVersion version)
		{
			switch (hmacAlgorithm)
			{
				case BaseData.Dnp.MacAlgorithm.HMacSha1Serial:
				case BaseData.Dnp.MacAlgorithm.HMacSha1Net:
					return network ? 10 : version == BaseData.Dnp.AuthenticationVersion.V5 ? 8 : 4;

				case BaseData.Dnp.MacAlgorithm.HMacSha1Serial8:
					return network ? 10 : 8;

				case BaseData.Dnp.MacAlgorithm.HMacSha256Serial:
				case BaseData.Dnp.MacAlgorithm.HMacSha256Net:
					return network ? 16 : 8;

				case BaseData.Dnp.MacAlgorithm.HMacAesGmac:
					return 12;
			}

			return 0;
		}

		/// <summary>
		/// Goes through the MAC mapping. For example, Sym_3 maps to HMacSha1Net and gives 20, while
		/// Sym_4 gives 32. An unknown method maps to None and reaches the default branch, giving
		/// 32.
		/// </summary>
		internal static int ChallengeSize(BaseData.Dnp.KeyChangeMethod keyChangeMethod)
		{
			return ChallengeSize(MacKeyChangeMethod(keyChangeMethod));
		}

		internal static int ChallengeSize(BaseData.Dnp.MacAlgorithm hmacAlgorithm)
		{
			switch (hmacAlgorithm)
			{
				case BaseData.Dnp.MacAlgorithm.HMacSha1Serial:
				case BaseData.Dnp.MacAlgorithm.HMacSha1Net:
					return 20;

				default:
					return 32;
			}
		}

		/// <summary>
		/// Concatenates address (2 bytes), user (2), ksq (4) and csq (4) into a 12-byte array.
		/// BitConverter uses the host byte order, so the field layout follows that order.
		/// </summary>
		internal static byte[] BuildIv(ushort address, ushort user, uint ksq, uint csq)
		{
			List<byte> iv = new List<byte>();

			iv.AddRange(BitConverter.GetBytes(address));
			iv.AddRange(BitConverter.GetBytes(user));
			iv.AddRange(BitConverter.GetBytes(ksq));
			iv.AddRange(BitConverter.GetBytes(csq));

			return iv.ToArray<byte>();
		}
		/// <summary>
		/// Unknown methods return None, which makes BuildMac produce an empty array.
		/// </summary>
		internal static BaseData.Dnp.MacAlgorithm MacKeyChangeMethod(KeyChangeMethod keyChangeMethod)
		{
			switch (keyChangeMethod)
			{
				case BaseData.Dnp.KeyChangeMethod.Sym_3:
					return BaseData.Dnp.MacAlgorithm.HMacSha1Net;

				case BaseData.Dnp.KeyChangeMethod.Sym_4:
					return BaseData.Dnp.MacAlgorithm.HMacSha256Net;

				case BaseData.Dnp.KeyChangeMethod.Sym_5:
					return BaseData.Dnp.MacAlgorithm.HMacAesGmac;

				case BaseData.Dnp.KeyChangeMethod.Asym_67:
					return BaseData.Dnp.MacAlgorithm.HMacSha1Net;

				case BaseData.Dnp.KeyChangeMethod.Asym_68:
				case BaseData.Dnp.KeyChangeMethod.Asym_69:
					return BaseData.Dnp.MacAlgorithm.HMacSha256Net;

				case BaseData.Dnp.KeyChangeMethod.Asym_70:
				case BaseData.Dnp.KeyChangeMethod.Asym_71:
					return BaseData.Dnp.MacAlgorithm.HMacAesGmac;
			}

			return BaseData.Dnp.MacAlgorithm.None;
		}

		/// <summary>
		/// Symmetric methods and unknown values fall through to Sha1, the same result as Asym_67.
		/// </summary>
		internal static CngAlgorithm KeyChangeAlgorithm(BaseData.Dnp.KeyChangeMethod keyChangeMethod)
		{
			switch (keyChangeMethod)
			{
				case BaseData.Dnp.KeyChangeMethod.Asym_67:
					return CngAlgorithm.Sha1;

				case BaseData.Dnp.KeyChangeMethod.Asym_68:
				case BaseData.Dnp.KeyChangeMethod.Asym_69:
				case BaseData.Dnp.KeyChangeMethod.Asym_70:
				case BaseData.Dnp.KeyChangeMethod.Asym_71:
					return CngAlgorithm.Sha256;
			}

			return CngAlgorithm.Sha1;
		}

		/// <summary>
		/// Takes the first RTU whose name matches exactly. A named key in the provider is returned
		/// when it exists, even if privateKey is false. A missing RTU, a missing key or a caught
		/// exception all yield null, and the exception case also shows a warning box.
		/// </summary>
		internal static CngKey OpenRtuKey(Dnp3AsymmetricKeys authenticationAsymmetricKeys, string ksp, string rtuName, bool privateKey)
		{
			Dnp3SAV5Rtu rtu = authenticationAsymmetricKeys.Rtus.Find(r => r.RtuName == rtuName);

			if (rtu != null)
			{
				try
				{
					if (!string.IsNullOrEmpty(rtu.PrivateKeyName))
					{
						CngProvider cngProvider = new CngProvider(ksp);
						if (CngKey.Exists(rtu.PrivateKeyName, cngProvider))
						{
							return CngKey.Open(rtu.PrivateKeyName, cngProvider);
						}
					}

					// The public key fallback is skipped when a private key is demanded. The RTU
					// public key is imported as RSA, whereas the user and CA openers import DSA.
					if (!privateKey && !string.IsNullOrEmpty(rtu.PublicKey))
					{
						RSACng rsaCng = new RSACng();
						rsaCng.FromXmlString(rtu.PublicKey);
						return rsaCng.Key; 
					}
				}
				catch(Exception ex)
				{
					MessageBox.Show("OpenRtuKey  " + ex.Message, "Exception", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return null;
				}
			}

			return null;
		}

		internal static CngKey OpenUserKey(Dnp3AsymmetricKeys authenticationAsymmetricKeys, string ksp, string rtuName, string userName, bool privateKey)
		{
			// NUL characters are removed first so that names carrying zero padding still match
			// stored names. The match then requires both RtuName and the cleaned UserName to be
			// equal.
			userName = userName.Replace("\0", "");

			Dnp3SAV5User user = authenticationAsymmetricKeys.Users.Find(u => u.RtuName == rtuName && u.UserName == userName);

			if (user != null)
			{
				try
				{
					if (!string.IsNullOrEmpty(user.PrivateKeyName))
					{
						CngProvider cngProvider = new CngProvider(ksp);
						if (CngKey.Exists(user.PrivateKeyName, cngProvider))
						{
							return CngKey.Open(user.PrivateKeyName, cngProvider);
						}
					}

					if (!privateKey && !string.IsNullOrEmpty(user.PublicKey))
					{
						DSACng dsaCng = new DSACng();
						dsaCng.FromXmlString(user.PublicKey);
						return dsaCng.Key;
					}
				}
				catch (Exception ex)
				{
					MessageBox.Show("OpenUserKey  " + ex.Message, "Exception", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return null;
				}
			}

			return null;
		}

		/// <summary>
		/// No lookup is done here: CAKey is read directly, and the same order applies as in the
		/// other openers, provider key first and then the XML public key when privateKey is false.
		/// </summary>
		internal static CngKey OpenCAKey(Dnp3AsymmetricKeys authenticationAsymmetricKeys, string ksp, bool privateKey)
		{
			try
			{

				if (!string.IsNullOrEmpty(authenticationAsymmetricKeys.CAKey.PrivateKeyName))
				{
					CngProvider cngProvider = new CngProvider(ksp);
					if (CngKey.Exists(authenticationAsymmetricKeys.CAKey.PrivateKeyName, cngProvider))
					{
						return CngKey.Open(authenticationAsymmetricKeys.CAKey.PrivateKeyName, cngProvider);
					}
				}

				if (!privateKey && !string.IsNullOrEmpty(authenticationAsymmetricKeys.CAKey.PublicKey))
				{
					DSACng dsaCng = new DSACng();
					dsaCng.FromXmlString(authenticationAsymmetricKeys.CAKey.PublicKey);
					return dsaCng.Key;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("OpenCAKey  " + ex.Message, "Exception", MessageBoxButtons.OK, MessageBoxIcon.Warning);

				return null;
			}

			return null;
		}

		/// <summary>
		/// Empty certificate data, and certificate types other than Id and Attribute, return false.
		/// Only a CryptographicException is caught, written to the console and turned into false;
		/// any other exception propagates to the caller.
		/// </summary>
		internal static bool VerifyCertificate(BaseData.Dnp.CertificateType certificateType, BaseData.ByteVector certificateData, CngKey publicKey)
		{
			try
			{
				if (certificateData.Items.Count == 0)
					return false;

				switch (certificateType)
				{
					case CertificateType.Id:
						return Certificate.VerifyIdCertificate(certificateData.Items.ToArray(), publicKey);

					case CertificateType.Attribute:
						return Certificate.VerifyAttributeCertificate(certificateData.Items.ToArray(), publicKey);
				}

				return false;
			}
			catch (CryptographicException Cexp)
			{
				Console.WriteLine(Cexp.Message);
				return false;
			}
		}
	   
	}


}
//************************************** EOF ******************************
