using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using DataModels.EntityModels.Commercial;

namespace DataModels.EntityModels.Platform;
#region ApiCredential (Abstract Base)

/// <summary>
/// Abstract TPH base for carrier API credentials.
/// 
/// Credentials are OWNED BY ORGANISATIONS so each customer can connect
/// their own carrier account (e.g. their own HE360 login, their own Ethernet
/// contract reference).
/// </summary>
public abstract class ApiCredential
{
    /// <summary>
    /// TPH base: all credential kinds share one table, so the subtype columns are nullable.
    /// </summary>
    public Guid   Id   { get; set; }
    public string? Name { get; set; }
    public Guid OrganisationId { get; set; }
    public virtual Organisation? Organisation { get; set; }
    /// <summary>
    /// The credential is used against one carrier on behalf of its owning organisation.
    /// </summary>
    public Guid CarrierId { get; set; }
    public virtual Carrier? Carrier { get; set; }

    public string? AccountReference { get; set; }

    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    public DateTime? ModifiedAtUtc { get; set; }
    public virtual ICollection<CarrierApiIntegration> CarrierApiIntegrations { get; set; } = new List<CarrierApiIntegration>();
}
#endregion

#region UserPasswordCredential

/// <summary>
/// Plain username/password login, with an optional TOTP secret for carriers that also require a
/// one-time code.
/// </summary>
public class UserPasswordCredential : ApiCredential
{
    public string? Username { get; set; }
    public string? Password { get; set; }
    public string? TotpSecret { get; set; }
}
#endregion

#region ApiKeyCredential

/// <summary>
/// Key-based login; SecondaryKey holds the second key for carriers that issue two.
/// </summary>
public class ApiKeyCredential : ApiCredential
{
    public string? ApiKey { get; set; }
    public string? SecondaryKey { get; set; }
}
#endregion

#region X509CertificateCredential

/// <summary>
/// Carrier API credential authenticated with an X509 client certificate.
/// Used by carriers such as EIG that require mutual TLS (mTLS) authentication.
/// </summary>
public class X509CertificateCredential : ApiCredential
{
    /// <summary>
    /// SHA-1 thumbprint of the certificate (hex string, no separators).
    /// Used to locate the certificate in the X509Store at runtime.
    /// </summary>
    public string? CertificateThumbprint { get; set; }

    /// <summary>
    /// PFX/PKCS12 certificate bytes.
    /// </summary>
    public byte[]? CertificateData { get; set; }

    /// <summary>
    /// Password used to open the PFX (may be empty string for no password).
    /// </summary>
    public string? CertificatePassword { get; set; }

    /// <summary>
    /// Expiry date of the certificate, populated when certificate is loaded.
    /// </summary>
    public DateTime? ExpiryDate { get; set; }

    /// <summary>
    /// Optional username for carriers that combine cert auth with a username/password
    /// inside the SOAP Auth element.
    /// </summary>
    public string? Username { get; set; }

    /// <summary>
    /// Optional password — see <see cref="Username"/>.
    /// </summary>
    public string? Password { get; set; }

    /// <summary>
    /// Loads certificate and extracts thumbprint and expiry date.
    /// </summary>
    public void LoadCertificateInfo(string? password = null)
    {
        // Nothing to read; thumbprint and expiry are left unchanged rather than cleared.
        if (CertificateData == null || CertificateData.Length == 0)
        {
            return;
        }

        // Every failure text and step is collected so the final exception explains which load
        // combinations were tried.
        var attemptErrors = new System.Collections.Generic.List<string>();
        var debugInfo = new System.Text.StringBuilder();
        
        debugInfo.AppendLine($"Certificate size: {CertificateData.Length} bytes");
        debugInfo.AppendLine($"Password provided: {!string.IsNullOrEmpty(password)}");
        
        try
        {
            X509Certificate2? cert = null;
            // Exportable lets the private key be exported again after loading, which some TLS
            // client setups need.
            var flags = X509KeyStorageFlags.Exportable;

            // Attempt 1: Try with null password and Exportable flag
            if (string.IsNullOrEmpty(password))
            {
                try
                {
                    debugInfo.AppendLine("Attempt 1: Loading with null password and Exportable flag");
                    // A PFX with no password can be sealed with either a null or an empty
                    // password, and PKCS#12 treats these differently, so both are tried.
                    cert = X509CertificateLoader.LoadPkcs12(CertificateData, null, flags);
                    debugInfo.AppendLine("Attempt 1: SUCCESS");
                }
                catch (Exception ex1)
                {
                    var err = $"Attempt 1 (null, Exportable): {ex1.GetType().Name} - {ex1.Message}";
                    attemptErrors.Add(err);
                    debugInfo.AppendLine(err);
                    
                    // Attempt 2: Try with empty string password instead
                    try
                    {
                        debugInfo.AppendLine("Attempt 2: Loading with empty password and Exportable flag");
                        cert = X509CertificateLoader.LoadPkcs12(CertificateData, string.Empty, flags);
                        debugInfo.AppendLine("Attempt 2: SUCCESS");
                    }
                    catch (Exception ex2)
                    {
                        var err2 = $"Attempt 2 (empty, Exportable): {ex2.GetType().Name} - {ex2.Message}";
                        attemptErrors.Add(err2);
                        debugInfo.AppendLine(err2);
                        
                        // Attempt 3: Try with DefaultKeySet flags instead
                        try
                        {
                            debugInfo.AppendLine("Attempt 3: Loading with DefaultKeySet flags");
                            // Last fallback with default key storage flags; if this also fails the
                            // original error propagates.
                            cert = X509CertificateLoader.LoadPkcs12(CertificateData, null, X509KeyStorageFlags.DefaultKeySet);
                            debugInfo.AppendLine("Attempt 3: SUCCESS");
                        }
                        catch (Exception ex3)
                        {
                            var err3 = $"Attempt 3 (null, DefaultKeySet): {ex3.GetType().Name} - {ex3.Message}";
                            attemptErrors.Add(err3);
                            debugInfo.AppendLine(err3);
                            // Rethrows the third failure; the outer catch wraps it with the
                            // gathered debug text.
                            throw; // Re-throw after trying all combinations
                        }
                    }
                }
            }
            else
            {
                // User provided password explicitly - use it with Exportable flag
                try
                {
                    debugInfo.AppendLine("Loading with provided password and Exportable flag");
                    cert = X509CertificateLoader.LoadPkcs12(CertificateData, password, flags);
                    debugInfo.AppendLine("SUCCESS with provided password");
                }
                catch (Exception ex)
                {
                    var err = $"With password, Exportable: {ex.GetType().Name} - {ex.Message}";
                    attemptErrors.Add(err);
                    debugInfo.AppendLine(err);
                    // An explicit password gets only one attempt; fallbacks apply only when no
                    // password is given.
                    throw;
                }
            }

            // Defensive guard; each successful branch assigns cert, so this only fires if that
            // changes.
            if (cert == null)
            {
                debugInfo.AppendLine("ERROR: cert is null after all attempts");
                throw new InvalidOperationException("Failed to load certificate with any method");
            }

            debugInfo.AppendLine("Certificate loaded successfully");
            debugInfo.AppendLine($"Subject: {cert.Subject}");
            debugInfo.AppendLine($"Thumbprint: {cert.Thumbprint}");
            debugInfo.AppendLine($"Has Private Key: {cert.HasPrivateKey}");
            debugInfo.AppendLine($"Expires: {cert.NotAfter}");
            
            // Thumbprint and expiry are stored before the private-key check, so a certificate
            // without a key still leaves them updated on this object even though the method
            // throws.
            CertificateThumbprint = cert.Thumbprint;
            ExpiryDate = cert.NotAfter;
            
            // mTLS requires the client certificate to have a private key for authentication
            if (!cert.HasPrivateKey)
            {
                debugInfo.AppendLine("ERROR: Certificate does not have a private key!");
                throw new InvalidOperationException("Certificate does not contain a private key. Client certificate authentication requires a certificate with a private key.");
            }
            
            debugInfo.AppendLine("SUCCESS: Certificate validation complete");
        }
        catch (Exception ex)
        {
            var debugText = debugInfo.ToString();
            // Every failure, including the private-key check, ends here as one
            // InvalidOperationException whose message carries the step log; the log never includes
            // the password.
            throw new InvalidOperationException($"Failed to load certificate information: {ex.Message}\n\nDebug Info:\n{debugText}", ex);
        }
    }
}
#endregion

#region OAuth2Credential

/// <summary>
/// Carrier credential for OAuth 2.0 Client Credentials flow.
/// Stores ClientId + ClientSecret together with the <see cref="TokenEndpoint"/>
/// and requested scope.
/// </summary>
public class OAuth2Credential : ApiCredential
{
    /// <summary>
    /// Client credentials flow: ClientId and ClientSecret are exchanged at TokenEndpoint for an
    /// access token with the given Scope.
    /// </summary>
    public string? ClientId { get; set; }
    public string? ClientSecret { get; set; }
    public string? TokenEndpoint { get; set; }
    public string? Scope { get; set; }
}
#endregion
