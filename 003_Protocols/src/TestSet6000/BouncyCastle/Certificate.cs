/*
 * Builds, parses and checks X.509 identity certificates and version 2 attribute certificates with
 * BouncyCastle, bridging to CNG-backed RSA and DSA keys. The creation methods turn CngKeys into
 * BouncyCastle keys. They can encode a UserRoleInfo as DER into a non-critical extension under the
 * IEC62351UserRoles OID, and they return DER bytes. The decode path reads that extension back
 * through DecodeUserRoles and DecodeUserInfo, so its element order must match ToAsn1Object. The
 * import methods turn certificate or PKCS#12 bytes into .NET key XML strings. The verify methods
 * check the validity period, the presence of the extension and, when a key is given, the
 * signature.
 */
using BaseData;
using BaseData.Dnp;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;
using Security.Cryptography;
using Security.CryptographyDsa;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using RSACng = Security.Cryptography.RSACng;
using DSACng = Security.CryptographyDsa.DSACng;

namespace TestSet6000.BouncyCastle
{
    public class Certificate
    {
        /// <summary>
        /// OID under which the role extension is written and looked up; the create, verify and
        /// decode methods all read it, so certificates made under another value fail verification
        /// and decode to an empty role list.
        /// </summary>
        public static string IEC62351UserRoles = "1.2.840.10070.8.1";

        /// <summary>
        /// Signs with kp's private key while the subject public key comes from kpPublic, so the
        /// certified key can differ from the signing key. The issuer DN is the application's
        /// product name, and the validity runs from now for expiry whole days.
        /// </summary>
        private static X509Certificate CreateSelfSignedIdCertificate(
            AsymmetricCipherKeyPair kp,
            AsymmetricKeyParameter kpPublic,
            string name,
            string signatureAlgorithm,
            UInt16 expiry,
            Asn1Encodable extensionValue)
        {
            X509V3CertificateGenerator gen = new X509V3CertificateGenerator();
            // A random 120-bit probable prime serves as the serial number, so serials are not
            // sequential and are not tracked anywhere.
            gen.SetSerialNumber(BigInteger.ProbablePrime(120, new SecureRandom()));
            gen.SetSubjectDN(new X509Name("CN=" + name));
            gen.SetIssuerDN(new X509Name("CN=" + Application.ProductName));
            gen.SetNotBefore(DateTime.Now);
            // Expiry counts days; 365 gives a one-year window. The two DateTime.Now reads differ
            // slightly, and DecodeSelfSignedCertificate truncates the span back to whole days.
            gen.SetNotAfter(DateTime.Now.Add(new TimeSpan(expiry, 0, 0, 0)));
            gen.SetSignatureAlgorithm(signatureAlgorithm);
            gen.SetPublicKey(kpPublic);

            // A null extensionValue yields a certificate without the role extension, which
            // VerifyIdCertificate then rejects.
            if (extensionValue != null)
            {
                gen.AddExtension(
                    IEC62351UserRoles,
                    false,
                    extensionValue);
            }

            return gen.Generate(kp.Private);
        }

        /// <summary>
        /// Attribute certificates carry no public key: only kp.Private is used, to sign, and the
        /// holder is identified by a CN name alone.
        /// </summary>
        private static X509V2AttributeCertificate CreateSelfSignedAttributeCertificate(
            AsymmetricCipherKeyPair kp,
            string name,
            string signatureAlgorithm,
            UInt16 expiry,
            Asn1Encodable extensionValue)
        {
            X509V2AttributeCertificateGenerator gen = new X509V2AttributeCertificateGenerator();
            gen.SetSerialNumber(BigInteger.ProbablePrime(120, new SecureRandom()));
            gen.SetHolder(new AttributeCertificateHolder(new X509Name("CN=" + name)));
            gen.SetIssuer(new AttributeCertificateIssuer(new X509Name("CN=" + Application.ProductName)));
            gen.SetNotBefore(DateTime.Now);
            gen.SetNotAfter(DateTime.Now.Add(new TimeSpan(expiry, 0, 0, 0)));
            gen.SetSignatureAlgorithm(signatureAlgorithm);

            if (extensionValue != null)
            {
                gen.AddExtension(
                    IEC62351UserRoles,
                    false,
                    extensionValue);
            }

            // The generator returns the attribute-certificate interface, which is cast to the
            // concrete V2 type the callers need for GetEncoded.
            return (X509V2AttributeCertificate)gen.Generate(kp.Private);
        }

        /// <summary>
        /// Parses DER or PEM certificate bytes with BouncyCastle; callers treat a null result as
        /// "no certificate".
        /// </summary>
        private static X509Certificate ParseIdCertificate(byte[] certData)
        {
            X509CertificateParser parser = new X509CertificateParser();
            return parser.ReadCertificate(certData);
        }

        private static X509V2AttributeCertificate ParseAttributeCertificate(byte[] certData)
        {
            X509AttrCertParser parser = new X509AttrCertParser();
            var attrCert = parser.ReadAttrCert(certData);
            return (X509V2AttributeCertificate)attrCert;
        }

        /// <summary>
        /// Returns the DSA public key of an identity certificate as .NET XML, without private
        /// parts, or null when the certificate does not parse or holds a non-DSA key.
        /// </summary>
        public static string ImportDsaPublicCertificate(byte[] certData)
        {
            X509Certificate cert = ParseIdCertificate(certData);
            if (cert != null)
            {
                // The as-cast filters key types: an RSA certificate gives null here and falls
                // through to the null return.
                DsaPublicKeyParameters dsaPublic = cert.GetPublicKey() as DsaPublicKeyParameters;
                if (dsaPublic != null)
                {
                    DSACng dsa = new DSACng();
                    dsa.ImportParameters(ToDsaParameters(dsaPublic));

                    return dsa.ToXmlString(false);
                }
            }

            return null;
        }

        /// <summary>
        /// Same as the DSA import, but for RSA keys, using the BouncyCastle to .NET parameter
        /// conversion directly.
        /// </summary>
        public static string ImportRsaPublicCertificate(byte[] certData)
        {
            X509Certificate cert = ParseIdCertificate(certData);
            if (cert != null)
            {
                RsaKeyParameters rsaPublic = cert.GetPublicKey() as RsaKeyParameters;
                if (rsaPublic != null)
                {
                    RSACng rsa = new RSACng();
                    rsa.ImportParameters(DotNetUtilities.ToRSAParameters(rsaPublic));
                    return rsa.ToXmlString(false);
                }
            }

            return null;
        }

        /// <summary>
        /// Opens a PKCS#12 container with the password and returns the first RSA private key found,
        /// as full .NET XML including private parameters, or null if none. A null password throws
        /// at ToCharArray.
        /// </summary>
        public static string ImportRsaPrivateCertificate(byte[] certData, string password)
        {
            using (MemoryStream stream = new MemoryStream(certData))
            {
                Pkcs12Store pkcsStore = new Pkcs12Store(stream, password.ToCharArray());
                // Aliases are walked in store order and the loop returns on the first match, so
                // with several RSA keys only one is exported.
                foreach (string alias in pkcsStore.Aliases)
                {
                    if (pkcsStore.IsKeyEntry(alias))
                    {
                        AsymmetricKeyEntry keyEntry = pkcsStore.GetKey(alias);
                        if (keyEntry.Key.IsPrivate)
                        {
                            RsaPrivateCrtKeyParameters rsaPrivatePara = keyEntry.Key as RsaPrivateCrtKeyParameters;
                            if (rsaPrivatePara != null)
                            {
                                RSACng rsa = new RSACng();
                                rsa.ImportParameters(DotNetUtilities.ToRSAParameters(rsaPrivatePara));
                                // The key is marked for plaintext export before ToXmlString(true),
                                // because exporting private parameters from a CNG key needs that
                                // policy.
                                rsa.Key.SetProperty(new CngProperty("Export Policy", BitConverter.GetBytes((int)CngExportPolicies.AllowPlaintextExport), CngPropertyOptions.None));

                                return rsa.ToXmlString(true);
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The DSA counterpart of ImportRsaPrivateCertificate: it returns the first DSA private key
        /// in the PKCS#12 container as XML with private parameters, or null.
        /// </summary>
        public static string ImportDsaPrivateCertificate(byte[] certData, string password)
        {
            using (MemoryStream stream = new MemoryStream(certData))
            {
                Pkcs12Store pkcsStore = new Pkcs12Store(stream, password.ToCharArray());
                foreach (string alias in pkcsStore.Aliases)
                {
                    if (pkcsStore.IsKeyEntry(alias))
                    {
                        AsymmetricKeyEntry keyEntry = pkcsStore.GetKey(alias);
                        if (keyEntry.Key.IsPrivate)
                        {
                            DsaPrivateKeyParameters dsaPrivatePara = keyEntry.Key as DsaPrivateKeyParameters;
                            if (dsaPrivatePara != null)
                            {
                                // BouncyCastle's DSA private parameters hold only X, so the public
                                // value Y is read from the certificate stored under the same
                                // alias.
                                X509CertificateEntry certEntry = pkcsStore.GetCertificate(alias);
                                DsaPublicKeyParameters dsaPublicPara = certEntry.Certificate.GetPublicKey() as DsaPublicKeyParameters;
                                if (dsaPublicPara != null)
                                {
                                    DSACng dsa = new DSACng();
                                    dsa.ImportParameters(ToDsaParameters(dsaPrivatePara, dsaPublicPara));
                                    dsa.Key.SetProperty(new CngProperty("Export Policy", BitConverter.GetBytes((int)CngExportPolicies.AllowPlaintextExport), CngPropertyOptions.None));

                                    return dsa.ToXmlString(true);
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns true only if the bytes parse, the certificate is in its validity period now, and
        /// the role extension is present. With a non-null publicKey the signature must also verify;
        /// a null key skips the signature check entirely.
        /// </summary>
        public static bool VerifyIdCertificate(byte[] certData, CngKey publicKey)
        {
            if (certData == null || certData.Length == 0)
            {
                return false;
            }

            try
            {
                X509Certificate idCert = ParseIdCertificate(certData);
                if (idCert == null)
                {
                    return false;
                }

                // IsValidNow compares the current time with NotBefore and NotAfter, so a
                // certificate created moments ago with a one-year expiry passes.
                if (!idCert.IsValidNow)
                {
                    return false;
                }

                if (idCert.GetExtensionValue(new DerObjectIdentifier(IEC62351UserRoles)) == null)
                {
                    return false;
                }

                if (publicKey != null)
                {
                    // The authority's key is DSA: it signs the certificates (CreateSelfSignedDsaCertificate).
                    DSACng dsa = new DSACng(publicKey);
                    // Verify throws on a bad signature rather than returning false; the catch
                    // below turns that into false.
                    idCert.Verify(Org.BouncyCastle.Security.DotNetUtilities.GetDsaPublicKey(dsa));
                }
            }
            catch (Exception ex)
            {
                // Any parse or verification exception is written to the console and reported only
                // as false, so callers cannot tell the failure causes apart.
                Console.WriteLine(ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same checks as VerifyIdCertificate, applied to a version 2 attribute certificate, with
        /// the signature checked against an RSA key built from the given CngKey.
        /// </summary>
        public static bool VerifyAttributeCertificate(byte[] certData, CngKey publicKey)
        {
            if (certData == null || certData.Length == 0)
            {
                return false;
            }

            try
            {
                X509V2AttributeCertificate attrCert = ParseAttributeCertificate(certData);
                if (attrCert == null)
                {
                    return false;
                }

                if (!attrCert.IsValidNow)
                {
                    return false;
                }

                if (attrCert.GetExtensionValue(new DerObjectIdentifier(IEC62351UserRoles)) == null)
                {
                    return false;
                }

                if (publicKey != null)
                {
                    RSACng rsa = new RSACng(publicKey);
                    attrCert.Verify(Org.BouncyCastle.Security.DotNetUtilities.GetRsaPublicKey(rsa));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Makes an identity certificate without the role extension, signed by key and certifying
        /// publicKey, valid for 365 days. The signature hash depends on the signing key size.
        /// </summary>
        public static byte[] CreateSelfSignedDsaCertificate(CngKey key, CngKey publicKey, string name)
        {
            DSACng dsaKey = new DSACng(key);
            DSACng dsaPublicKey = new DSACng(publicKey);
            var signatureAlgorithm = (dsaKey.KeySize > 1204) ? "SHA256withDSA" : "SHA1withDSA";

            var idCert = CreateSelfSignedIdCertificate(
                DotNetUtilities.GetDsaKeyPair(dsaKey),
                DotNetUtilities.GetDsaPublicKey(dsaPublicKey),
                name,
                signatureAlgorithm,
                365,
                null);

            return idCert.GetEncoded();
        }

        /// <summary>
        /// RSA variant of the plain identity certificate: signed by key, certifying publicKey, with
        /// no role extension.
        /// </summary>
        public static byte[] CreateSelfSignedRsaCertificate(CngKey key, CngKey publicKey, string name)
        {
            RSACng rsaKey = new RSACng(key);
            RSACng rsaPublicKey = new RSACng(publicKey);
            var signatureAlgorithm = (rsaKey.KeySize > 1204) ? "SHA256withRSA" : "SHA1withRSA";

            var idCert = CreateSelfSignedIdCertificate(
                DotNetUtilities.GetRsaKeyPair(rsaKey),
                DotNetUtilities.GetRsaPublicKey(rsaPublicKey),
                name,
                signatureAlgorithm,
                365, /* 1 year expiry */
                null);

            return idCert.GetEncoded();
        }


        /// <summary>
        /// Builds either an identity or an attribute certificate carrying userRoleInfo in the role
        /// extension, signed with key, with userRoleInfo.Expiry as the validity in days.
        /// </summary>
        public static byte[] CreateSelfSignedDsaCertificate(CertificateType certificateType, CngKey key, CngKey publicKey, string name, UserRoleInfo userRoleInfo)
        {
            DSACng dsaKey = new DSACng(key);
            DSACng dsaPublicKey = new DSACng(publicKey);
            // The extension value is a sequence that wraps one user-role sequence, which is the
            // outer-list shape DecodeUserRoles expects.
            var userRoleAsn1 = new Asn1EncodableVector(new Asn1Encodable[] { ToAsn1Object(userRoleInfo) });
            var asn1 = new DerSequence(userRoleAsn1);
            var signatureAlgorithm = (dsaKey.KeySize > 1204) ? "SHA256withDSA" : "SHA1withDSA";

            switch (certificateType)
            {
                case CertificateType.Id:
                    var idCert = CreateSelfSignedIdCertificate(
                        DotNetUtilities.GetDsaKeyPair(dsaKey),
                        DotNetUtilities.GetDsaPublicKey(dsaPublicKey),
                        name,
                        signatureAlgorithm,
                        userRoleInfo.Expiry,
                        asn1);

                    return idCert.GetEncoded();

                // The attribute branch ignores publicKey, since an attribute certificate has no
                // subject key field.
                case CertificateType.Attribute:
                    var attrCert = CreateSelfSignedAttributeCertificate(
                        DotNetUtilities.GetDsaKeyPair(dsaKey),
                        name,
                        signatureAlgorithm,
                        userRoleInfo.Expiry,
                        asn1);

                    return attrCert.GetEncoded();
            }

            // Reached only for CertificateType values other than Id and Attribute.
            return null;
        }

        /// <summary>
        /// Reads the holder name, validity length in days and role extension back into UserRoleInfo
        /// entries, one per encoded role sequence. Returns null when parsing fails, and an empty
        /// list when the extension is missing.
        /// </summary>
        public static List<UserRoleInfo> DecodeSelfSignedCertificate(CertificateType certificateType, byte[] certData)
        {
            string name;
            UInt16 expiry;
            byte[] publicKey;

            switch (certificateType)
            {
                case CertificateType.Id:
                    X509Certificate idCert = ParseIdCertificate(certData);
                    if (idCert != null)
                    {
                        name = GetName(idCert.SubjectDN);
                        var expiryTimeSpan = idCert.NotAfter - idCert.NotBefore;
                        // The span is truncated to whole days, e.g. 365 days plus a fraction of a
                        // second gives 365. Spans above 65535 days do not fit the UInt16.
                        expiry = (UInt16)expiryTimeSpan.TotalDays;
                        // For identity certificates the DER SubjectPublicKeyInfo is returned with
                        // each role; SubjectPublicDsaKeyInfo(byte[]) can turn it back into key
                        // XML.
                        publicKey = idCert.CertificateStructure.SubjectPublicKeyInfo.GetDerEncoded();

                        return DecodeUserRoles(idCert.GetExtensionValue(new DerObjectIdentifier(IEC62351UserRoles)), name, expiry, publicKey);
                    }

                    break;

                case CertificateType.Attribute:
                    var attrCert = ParseAttributeCertificate(certData);
                    // The name comes from the first holder entity name, so a holder without entity
                    // names is treated as undecodable and yields null.
                    if (attrCert != null && attrCert.Holder.GetEntityNames().Count() > 0)
                    {
                        name = GetName(attrCert.Holder.GetEntityNames()[0]);
                        expiry = (UInt16)((attrCert.NotAfter - attrCert.NotBefore).TotalDays);

                        // Attribute certificates have no public key, so the decoded roles carry
                        // none.
                        return DecodeUserRoles(attrCert.GetExtensionValue(new DerObjectIdentifier(IEC62351UserRoles)), name, expiry, null);
                    }

                    break;
            }

            return null;
        }

        /// <summary>
        /// Produces the DER SubjectPublicKeyInfo of a DSA public key. It certifies that key in a
        /// throwaway certificate signed by a freshly generated 1024-bit RSA key and keeps only the
        /// key field.
        /// </summary>
        public static byte[] SubjectPublicDsaKeyInfo(CngKey publicKey)
        {
            CngKeyCreationParameters keyParas = new CngKeyCreationParameters();
            keyParas.ExportPolicy = CngExportPolicies.AllowPlaintextExport;
            var lengthProperty = new CngProperty("Length", BitConverter.GetBytes(1024), CngPropertyOptions.None);
            keyParas.Parameters.Add(lengthProperty);

            // The temporary RSA key exists only to sign the throwaway certificate; its signature
            // is never used afterwards.
            CngKey key = CngKey.Create(Security.Cryptography.CngAlgorithm2.Rsa, null, keyParas);
            RSACng rsaKey = new RSACng(key);
            DSACng dsaPublicKey = new DSACng(publicKey);

            var idCert = CreateSelfSignedIdCertificate(
                DotNetUtilities.GetRsaKeyPair(rsaKey),
                DotNetUtilities.GetDsaPublicKey(dsaPublicKey),
                "SRN",
                "SHA1withRSA",
                365, /* 1 year expiry */
                null);

            return idCert.CertificateStructure.SubjectPublicKeyInfo.GetDerEncoded();
        }

        /// <summary>
        /// Inverse of the CngKey overload: it parses SubjectPublicKeyInfo DER into DSA public-key
        /// XML. It returns an empty string for null or empty input, or for a key that is not DSA.
        /// </summary>
        public static string SubjectPublicDsaKeyInfo(byte[] publicKey)
        {
            if (publicKey == null || publicKey.Length == 0)
                return string.Empty;

            // PublicKeyFactory decodes the algorithm from the SubjectPublicKeyInfo itself, so an
            // RSA key info parses fine but fails the DSA cast.
            DsaPublicKeyParameters dsaPublicPara = PublicKeyFactory.CreateKey(publicKey) as DsaPublicKeyParameters;
            if (dsaPublicPara == null)
                return string.Empty;

            DSAParameters dsaParameters = ToDsaParameters(dsaPublicPara);
            DSACng dsa = new DSACng();
            dsa.ImportParameters(dsaParameters);

            return dsa.ToXmlString(false);
        }

        /// <summary>
        /// Copies BouncyCastle DSA public parameters into .NET DSAParameters. The unsigned byte
        /// form drops the leading zero sign byte that a signed encoding would add.
        /// </summary>
        private static DSAParameters ToDsaParameters(DsaPublicKeyParameters dsaKeyParameters)
        {
            DSAParameters dsaManagedkeyParameters = new DSAParameters();
            dsaManagedkeyParameters.G = dsaKeyParameters.Parameters.G.ToByteArrayUnsigned();
            dsaManagedkeyParameters.P = dsaKeyParameters.Parameters.P.ToByteArrayUnsigned();
            dsaManagedkeyParameters.Q = dsaKeyParameters.Parameters.Q.ToByteArrayUnsigned();
            dsaManagedkeyParameters.Y = dsaKeyParameters.Y.ToByteArrayUnsigned();

            // Counter and Seed are copied only when the domain parameters carry generation values;
            // otherwise they keep their defaults.
            if (dsaKeyParameters.Parameters.ValidationParameters != null)
            {
                dsaManagedkeyParameters.Counter = dsaKeyParameters.Parameters.ValidationParameters.Counter;
                dsaManagedkeyParameters.Seed = dsaKeyParameters.Parameters.ValidationParameters.GetSeed();
            }

            return dsaManagedkeyParameters;
        }

        /// <summary>
        /// Builds full .NET DSA parameters from a private key, which supplies X and the domain, and
        /// a matching public key, which supplies Y; both must come from the same key pair.
        /// </summary>
        private static DSAParameters ToDsaParameters(DsaPrivateKeyParameters dsaPrivateKeyParameters, DsaPublicKeyParameters dsaPublicKeyParameters)
        {
            DSAParameters dsaManagedkeyParameters = new DSAParameters();
            dsaManagedkeyParameters.G = dsaPrivateKeyParameters.Parameters.G.ToByteArrayUnsigned();
            dsaManagedkeyParameters.P = dsaPrivateKeyParameters.Parameters.P.ToByteArrayUnsigned();
            dsaManagedkeyParameters.Q = dsaPrivateKeyParameters.Parameters.Q.ToByteArrayUnsigned();
            dsaManagedkeyParameters.X = dsaPrivateKeyParameters.X.ToByteArrayUnsigned();
            dsaManagedkeyParameters.Y = dsaPublicKeyParameters.Y.ToByteArrayUnsigned();

            if (dsaPrivateKeyParameters.Parameters.ValidationParameters != null)
            {
                dsaManagedkeyParameters.Counter = dsaPrivateKeyParameters.Parameters.ValidationParameters.Counter;
                dsaManagedkeyParameters.Seed = dsaPrivateKeyParameters.Parameters.ValidationParameters.GetSeed();
            }

            return dsaManagedkeyParameters;
        }

        /// <summary>
        /// Returns the first CN value of the name with NUL characters removed, or an empty string
        /// when the name has no CN.
        /// </summary>
        private static string GetName(X509Name x509Name)
        {
            string name = string.Empty;
            IList commonNames = x509Name.GetValueList(X509Name.CN);
            if (commonNames.Count > 0)
            {
                name = commonNames[0].ToString().Replace("\0", "");
            }

            return name;
        }

        /// <summary>
        /// Unwraps the extension octet string and expects a sequence of user-role sequences. Each
        /// well-formed entry becomes a UserRoleInfo stamped with the certificate's name, expiry and
        /// optional key; entries that are not sequences or fail DecodeUserInfo are skipped.
        /// </summary>
        private static List<UserRoleInfo> DecodeUserRoles(Asn1OctetString iecUserRolesStr, string name, UInt16 expiry, byte[] publicKey)
        {
            List<UserRoleInfo> userRoleInfoList = new List<UserRoleInfo>();
            if (iecUserRolesStr != null)
            {
                // The extension value is DER wrapped in an octet string, so it must be re-parsed
                // before its contents can be read.
                var iecUserRoles = X509ExtensionUtilities.FromExtensionValue(iecUserRolesStr) as DerSequence;
                if (iecUserRoles != null)
                {
                    foreach (Asn1Encodable encodable in iecUserRoles)
                    {
                        var asnSequence = encodable as DerSequence;
                        if (asnSequence != null)
                        {
                            UserRoleInfo userRoleInfo = DecodeUserInfo(asnSequence);
                            if (userRoleInfo != null)
                            {
                                // The name is stored as UTF-8 bytes, and the same name, expiry and
                                // key are copied into every decoded role.
                                userRoleInfo.Name = new ByteVector(Encoding.UTF8.GetBytes(name));
                                if (publicKey != null)
                                {
                                    userRoleInfo.PublicKey = new ByteVector(publicKey);
                                }

                                userRoleInfo.Expiry = expiry;
                                userRoleInfoList.Add(userRoleInfo);
                            }
                        }

                    }
                }
            }

            return userRoleInfoList;
        }

        /// <summary>
        /// Decodes one role sequence laid out as ToAsn1Object writes it: role-ID list, area of
        /// responsibility, revision and role definition by position, then optional trailing items.
        /// Sequences shorter than 4 or longer than 6 return null.
        /// </summary>
        private static UserRoleInfo DecodeUserInfo(DerSequence asnSequence)
        {
            if (asnSequence.Count < 4 || asnSequence.Count > 6)
            {
                return null;
            }

            UserRoleInfo userRoleInfo = new UserRoleInfo();
            int i = 0;
            // Positions are fixed: an element of the wrong type at a slot is skipped without
            // shifting the later slots.
            var roleIdList = asnSequence[i++] as DerSequence;
            if (roleIdList != null)
            {
                foreach (Asn1Encodable encodable in roleIdList)
                {
                    var roleId = encodable as DerInteger;
                    if (roleId != null)
                    {
                        userRoleInfo.RoleIds.Add((UserRole)roleId.Value.IntValue);
                    }
                }
            }

            var distribution = asnSequence[i++] as DerUtf8String;
            if (distribution != null)
            {
                userRoleInfo.AreaOfResponsibility = distribution.GetString();
            }

            var revision = asnSequence[i++] as DerInteger;
            if (revision != null)
            {
                userRoleInfo.Revision = revision.Value.IntValue;
            }

            var roleDefinition = asnSequence[i++] as DerUtf8String;
            if (roleDefinition != null)
            {
                userRoleInfo.RoleDefinition = roleDefinition.GetString();
            }

            // Trailing elements are matched by type rather than position, so the enumerated item
            // sets Operation and an integer sets Sequence in either order; if several integers
            // appear, the last one wins.
            for (int j = i; j < asnSequence.Count; j++)
            {
                var operation = asnSequence[j] as DerEnumerated;
                if (operation != null)
                {
                    userRoleInfo.Operation = (UserStatusOperation)operation.Value.IntValue;
                }

                var sequence = asnSequence[j] as DerInteger;
                if (sequence != null)
                {
                    userRoleInfo.Sequence = sequence.Value.IntValue;
                }
            }

            return userRoleInfo;
        }

        /// <summary>
        /// Encodes one UserRoleInfo as a six-element DER sequence in the order DecodeUserInfo reads
        /// it: role-ID sequence, area, revision, role definition, operation (enumerated) and
        /// sequence number (integer).
        /// </summary>
        private static DerSequence ToAsn1Object(UserRoleInfo userRole)
        {
            var asnEncodableVector = new Asn1EncodableVector(new Asn1Encodable[] { });
            var roleIds = new Asn1EncodableVector(new Asn1Encodable[] { });

            foreach (UserRole roleId in userRole.RoleIds)
            {
                // Each role value is cut to 16 bits before encoding, so a role outside the short
                // range decodes as a different number.
                short tmpId = (short)roleId;
                roleIds.Add(new DerInteger(tmpId));
            }

            asnEncodableVector.Add(new DerSequence(roleIds));
            asnEncodableVector.Add(new DerUtf8String(userRole.AreaOfResponsibility));
            asnEncodableVector.Add(new DerInteger(userRole.Revision));
            asnEncodableVector.Add(new DerUtf8String(userRole.RoleDefinition));

            asnEncodableVector.Add(new DerEnumerated((int)userRole.Operation));
            asnEncodableVector.Add(new DerInteger(userRole.Sequence));

            return new DerSequence(asnEncodableVector);
        }
    }
}
