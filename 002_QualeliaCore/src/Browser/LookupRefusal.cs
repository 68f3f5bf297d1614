namespace Qualelia.Core.Browser;

/// <summary>Why a page's address was not one to look logins up for.</summary>
public enum LookupRefusal
{
    None,

    /// <summary>Not an http or https page.</summary>
    NotAWebPage,

    /// <summary>The host is not plain ASCII (or its punycode).</summary>
    NotAscii,

    /// <summary>The address carries a user name or password.</summary>
    UserInfo,

    /// <summary>The page asks through HTTP authentication, which a login form does not fill.</summary>
    HttpAuthentication,

    /// <summary>The host is a public suffix, which no one site owns.</summary>
    PublicSuffix,
}
