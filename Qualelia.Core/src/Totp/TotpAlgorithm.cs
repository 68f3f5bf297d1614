namespace Qualelia.Core.Totp;

/// <summary>The spec's hash function names.</summary>
public enum TotpAlgorithm { Sha1, Sha256, Sha512 }
