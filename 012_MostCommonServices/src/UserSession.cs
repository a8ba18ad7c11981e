using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Talritra;
using Talritra.Helpers;
using Microsoft.Web.WebView2.Core;

namespace Most.Common.Services;

#region DebugLogger

/// <summary>
/// Debug logging helper for cookie and session tracking
/// </summary>
public static class DebugLogger
{
    private const string LogPrefix = "[DEBUG_COOKIE]";

    /// <summary>
    /// Obfuscates a token/session for safe logging
    /// Shows first 'showFirst' and last 'showLast' chars, hides the rest
    /// </summary>
    private static string Obfuscate(string? value, int showFirst = 10, int showLast = 4)
    {
        // Null and empty values both log as "[null]", so the two cases can't be told apart in the
        // log.
        if (string.IsNullOrEmpty(value))
            return "[null]";
        // With the defaults, values of up to 17 characters (10 + 4 + 3) show only their first 10
        // characters and their length. A 15-character value gives its first 10 chars and
        // "[length=15]". A 20-character value gives its first 10, "...", then its last 4.
        if (value.Length <= showFirst + showLast + 3)
            return $"'{value.Substring(0, System.Math.Min(showFirst, value.Length))}...[length={value.Length}]'";
        return $"'{value.Substring(0, showFirst)}...{value.Substring(value.Length - showLast)}'";
    }

    /// <summary>
    /// Logs a message to the debug logger
    /// </summary>
    public static void Log(string message)
    {
        // Every entry carries the prefix so cookie and session lines can be filtered out of the
        // shared log.
        Talritra.Logger.DebugLog(LogPrefix + " " + message);
    }

    /// <summary>
    /// Logs a single cookie with obfuscated value
    /// </summary>
    private static void LogCookie(string source, string name, string value, string domain, DateTime? expires)
    {
        var expiresStr = expires?.ToString("yyyy-MM-dd HH:mm:ss") ?? "session";
        var obfuscatedValue = Obfuscate(value);
        Log($"[{source}] {name}={obfuscatedValue} | domain={domain} | expires={expiresStr}");
    }

    /// <summary>
    /// Logs all cookies for a URL (WebView2 source)
    /// </summary>
    public static async Task LogAllCookiesAsync(string source, CoreWebView2CookieManager? cookieManager, string url)
    {
        // When trace is off, nothing is logged and the cookie manager is never queried.
        if (CommandLineHelper.IsTraceEnabled)
        {
            try
            {
                if (cookieManager is null)
                {
                    Log($"[{source}] CookieManager is null");
                    return;
                }

                // The query is made on the call even though the result is only used for logging.
                var cookies = await cookieManager.GetCookiesAsync(url);
                Log($"[{source}] ========== COOKIES FOR {url} ==========");
                Log($"[{source}] Total cookies: {cookies.Count}");

                foreach (var cookie in cookies)
                {
                    LogCookie(source, cookie.Name, cookie.Value, cookie.Domain, cookie.Expires);
                }

                Log($"[{source}] ========== END COOKIES ==========");
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so cookie logging never throws into the
                // caller.
                Log($"[{source}] Error logging cookies: {ex.Message}");
            }
        }

        await Task.CompletedTask;
    }

    /// <summary>
    /// Logs the full UserSession state (obfuscated tokens only)
    /// </summary>
    [Conditional("DEBUG")]
    public static void LogUserSession(string source, UserSession session)
    {
        if (session is null)
        {
            Log($"[{source}] UserSession is null");
            return;
        }

        // The session is built into one string so it lands as a single log entry rather than
        // interleaving with other lines.
        var builder = new System.Text.StringBuilder();
        builder.AppendLine($"[{source}] ========== USER SESSION ==========");
        builder.AppendLine($"  SessionId: {Obfuscate(session.SessionId)}");
        builder.AppendLine($"  AccessToken: {Obfuscate(session.AccessToken)}");
        builder.AppendLine($"  RefreshToken: {Obfuscate(session.RefreshToken)}");
        builder.AppendLine($"  IdToken: {Obfuscate(session.IdToken)}");
        builder.AppendLine($"  GaiToken: {Obfuscate(session.GaiToken)}");
        builder.AppendLine($"  CsrfToken: {Obfuscate(session.CsrfToken)}");
        builder.AppendLine($"  DomainSid: {Obfuscate(session.DomainSid)}");
        // Username is written in full, unlike the token fields.
        builder.AppendLine($"  Username: {session.Username ?? "[null]"}");
        builder.AppendLine($"  AccountID: {session.AccountID}");
        builder.AppendLine($"  OAuthClientID: {Obfuscate(session.OAuthClientID)}");
        // ExpiresAt is printed without a zone marker; the property holds UTC.
        builder.AppendLine($"  ExpiresAt: {session.ExpiresAt:yyyy-MM-dd HH:mm:ss}");
        builder.AppendLine($"  IsValid: {session.IsValid}");
        // The setters accept null, so a missing dictionary is reported as 0 items.
        builder.AppendLine($"  TalritraCookies: {session.TalritraCookies?.Count ?? 0} items");
        builder.AppendLine($"  TankiCookies: {session.TankiCookies?.Count ?? 0} items");
        builder.AppendLine($"[{source}] ========== END USER SESSION ==========");
        Log(builder.ToString());
    }

    /// <summary>
    /// Logs cookie presence check
    /// </summary>
    [Conditional("DEBUG")]
    public static void LogCookiePresence(string source, string name, bool exists, string domain, int valueLength = 0)
    {
        // This goes through Logger.Log rather than Log, so the prefix is added by hand here.
        Logger.Log($"{LogPrefix} [{source}] Cookie '{name}' exists={exists}, domain={domain}, valueLength={valueLength}");
    }
}

#endregion DebugLogger


#region UserSession

/// <summary>
/// Represents a complete user session with all authentication cookies
/// Stores not just tokens, but also domain-specific cookies
/// </summary>
public class UserSession
{

    /// <summary>
    /// Access token - primary authentication token
    /// </summary>
    public string? AccessToken { get; set; }

    /// <summary>
    /// Refresh token - for obtaining new access tokens
    /// </summary>
    public string? RefreshToken { get; set; }

    /// <summary>
    /// ID token
    /// </summary>
    public string? IdToken { get; set; }

    /// <summary>
    /// GAI token
    /// </summary>
    public string? GaiToken { get; set; }

    /// <summary>
    /// Convenience: tspaid value extracted from TalritraCookies
    /// </summary>
    public string Tspaid
    {
        // A missing cookie yields an empty string, never null. This getter throws if TalritraCookies
        // has been set to null.
        get => TalritraCookies.TryGetValue("tspaid", out var val) ? val : string.Empty;
    }

    /// <summary>
    /// Convenience: wgni_sessionid value extracted from TalritraCookies
    /// </summary>
    public string WgniSessionId
    {
        get => TalritraCookies.TryGetValue("wgni_sessionid", out var val) ? val : string.Empty;
    }

    /// <summary>
    /// Convenience: wgni_csrftoken value extracted from TalritraCookies
    /// </summary>
    public string WgniCsrfToken
    {
        get => TalritraCookies.TryGetValue("wgni_csrftoken", out var val) ? val : string.Empty;
    }

    /// <summary>
    /// Convenience: wgn_account_is_authenticated value extracted from TalritraCookies
    /// </summary>
    public string WgnAccountIsAuthenticated
    {
        get => TalritraCookies.TryGetValue("wgn_account_is_authenticated", out var val) ? val : string.Empty;
    }

    /// <summary>
    /// Convenience: sessionid value extracted from TankiCookies
    /// </summary>
    public string SessionId
    {
        // Keys use the dictionary's default case-sensitive comparer, so cookie names must match
        // exactly.
        get => TankiCookies.TryGetValue("sessionid", out var val) ? val : string.Empty;
    }

    /// <summary>
    /// Convenience: GAI value extracted from TankiCookies
    /// </summary>
    public string GaiTokenRaw
    {
        // This reads the raw cookie only. It is independent of the settable GaiToken property.
        get => TankiCookies.TryGetValue("GAI", out var val) ? val : string.Empty;
    }

    /// <summary>
    /// Convenience: csrftoken value extracted from TankiCookies
    /// </summary>
    public string CsrfToken
    {
        get => TankiCookies.TryGetValue("csrftoken", out var val) ? val : string.Empty;
    }

    /// <summary>
    /// Convenience: domain_sid value extracted from TankiCookies
    /// </summary>
    public string DomainSid
    {
        get => TankiCookies.TryGetValue("domain_sid", out var val) ? val : string.Empty;
    }

    /// <summary>
    /// Username/login
    /// </summary>
    public string? Username { get; set; }

    /// <summary>
    /// Account ID
    /// </summary>
    public int AccountID { get; set; }

    /// <summary>
    /// OAuth Client ID
    /// </summary>
    public string? OAuthClientID { get; set; }

    /// <summary>
    /// Token expiration time in UTC
    /// </summary>
    public DateTime ExpiresAt { get; set; }

    /// <summary>
    /// TalritraCookies - cookie name/value pairs
    /// Contains: tspaid, wgni_sessionid, wgni_csrftoken, wgn_account_is_authenticated
    /// </summary>
    public Dictionary<string, string> TalritraCookies { get; set; } = new();

    /// <summary>
    /// TankiCookies - cookie name/value pairs
    /// Contains: sessionid, GAI, csrftoken, domain_sid
    /// </summary>
    public Dictionary<string, string> TankiCookies { get; set; } = new();

    /// <summary>
    /// Whether the current access token is still valid (not expired)
    /// </summary>
    public bool IsValid => !string.IsNullOrEmpty(AccessToken) && ExpiresAt > DateTime.UtcNow;

    /// <summary>
    /// Whether the token needs refresh (expired or close to expiry)
    /// </summary>
    public bool NeedsRefresh => !string.IsNullOrEmpty(RefreshToken) && ExpiresAt <= DateTime.UtcNow.AddMinutes(5);
}

#endregion UserSession
