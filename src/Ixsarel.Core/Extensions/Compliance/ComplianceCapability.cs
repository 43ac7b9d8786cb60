namespace Ixsarel.Core.Extensions.Compliance;

/// <summary>
/// Compliance capability flags indicating what regulatory features an implementation supports.
/// </summary>
[Flags]
public enum ComplianceCapability
{
    /// <summary>
    /// Zero means no capabilities; HasFlag(None) is always true, so compare with == instead.
    /// </summary>
    None                = 0,
    /// <summary>
    /// Each member is one bit, so sets combine: DigitalSignature | WormStorage = 1 | 8 = 9.
    /// </summary>
    DigitalSignature    = 1 << 0,  // Cryptographic digital signatures
    ChainOfCustody      = 1 << 1,  // Chain of custody tracking
    TamperEvidentAudit  = 1 << 2,  // Tamper-evident audit trail (hash chains)
    WormStorage         = 1 << 3,  // Write-once-read-many storage
    RetentionPolicy     = 1 << 4,  // Configurable data retention
    DataRedaction       = 1 << 5,  // PHI/PII redaction support
    EncryptionAtRest    = 1 << 6,  // Encryption at rest
    CrossReferencing    = 1 << 7,  // Cross-record linking and references
}
