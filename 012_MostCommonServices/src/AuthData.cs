namespace Most.Common.Services;

#region AuthData

/// <summary>
/// Authentication data - stores user session information
/// </summary>
public class AuthData
{
    /// <summary>
    /// Account ID (-1 by default)
    /// </summary>
    public long AccountID { get; set; } = -1;

    /// <summary>
    /// Encrypted token
    /// </summary>
    public string TokenEncrypted { get; set; } = string.Empty;

    /// <summary>
    /// Decrypted access token
    /// </summary>
    public string TokenDecrypted { get; set; } = string.Empty;

    /// <summary>
    /// Authentication method used
    /// </summary>
    public string AuthMethod { get; set; } = string.Empty;
}

#endregion AuthData
