/*
 * TryParse trims the text and strips a leading jdbc: prefix. It sends a known scheme before :// to
 * FromUrl and any other text containing = to FromPairs; anything else gives null. FromUrl splits a
 * URL into login, hosts, path and query, decodes percent escapes, and moves SQL Server's database
 * option into Database. A SQL Server URL with no login and a semicolon goes to FromPairs with its
 * host passed in. FromPairs reads the pairs tokenized by Pairs, maps known keys onto the fields,
 * keeps unknown pairs verbatim as Options and refuses a result with no host.
 */
using System.Text;

namespace Qualelia.Core;

/// <summary>
/// The login a database client opens the first window with, read out of the connection string a manager
/// copied to the clipboard.
/// </summary>
/// <remarks>
/// Managers store these as ADO.NET strings, libpq URLs and JDBC URLs. Only the login fields, the database
/// and the remaining options are read here.
/// </remarks>
public sealed record DatabaseConnection(
    string Host,
    string Port,
    string Username,
    string Password,
    string Database,
    string Options)
{
    public static DatabaseConnection? TryParse(string? text)
    {
        // Null or blank text becomes empty, which has neither :// nor = and so yields null.
        string value = text?.Trim() ?? string.Empty;

        // A JDBC URL is "jdbc:" in front of the URL the driver reads - the scheme being looked for is
        // the one after it.
        if (value.StartsWith("jdbc:", StringComparison.OrdinalIgnoreCase))
            value = value[5..];

        // scheme > 0 needs at least one character before ://, so text starting with :// is read as
        // pairs instead.
        int scheme = value.IndexOf("://", StringComparison.Ordinal);

        if (scheme > 0)
        {
            string vendor = value[..scheme].ToLowerInvariant();

            return !_urlSchemes.Contains(vendor) ? null : FromUrl(vendor, value[(scheme + 3)..]);
        }

        // Anything else with a key and a value is read as a connection string written field by field.
        return value.Contains('=', StringComparison.Ordinal) ? FromPairs(value, null) : null;
    }

    private static DatabaseConnection? FromUrl(string scheme, string rest)
    {
        bool sqlServer = scheme is "sqlserver" or "mssql";

        // The driver's own knobs ride after the question mark, so the login ends at the last "@"
        // before the first raw one.
        int query = rest.IndexOf('?', StringComparison.Ordinal);
        // SQL Server's options start at its first ";", so its login also ends before that.
        int semicolon = sqlServer ? rest.IndexOf(';', StringComparison.Ordinal) : -1;

        if (semicolon >= 0 && (query < 0 || semicolon < query))
            query = semicolon;

        // In "u:p@ss@h/db?x=a@b" the last "@" before "?" is the one after "ss", so the password is
        // "p@ss" and the "@" in the query is left alone.
        int at = (query < 0 ? rest : rest[..query]).LastIndexOf('@');
        // With no "@" the login is empty, and at + 1 is 0, so hostPart is the whole rest.
        string authority = at < 0 ? string.Empty : rest[..at];

        string hostPart = rest[(at + 1)..];

        if (sqlServer && at < 0)
        {
            // "sqlserver://server:1433;database=Orders": with no login written at all, the semicolon
            // after the host starts the same option list every other SQL Server string uses.
            int split = hostPart.IndexOf(';', StringComparison.Ordinal);

            if (split > 0)
                return FromPairs(hostPart[(split + 1)..], hostPart[..split]);
        }

        // The host list ends at the first /, ? or #, and what follows is path, query and fragment.
        int authorityEnd = hostPart.IndexOfAny(['/', '?', '#']);
        string authorityText = authorityEnd < 0 ? hostPart : hostPart[..authorityEnd];
        string path = authorityEnd < 0 ? string.Empty : hostPart[authorityEnd..];

        int fragment = path.IndexOf('#', StringComparison.Ordinal);
        path = fragment < 0 ? path : path[..fragment];

        int queryIndex = path.IndexOf('?', StringComparison.Ordinal);
        // Leading slashes are dropped, so "/app" gives database "app"; a URL with no path gives an
        // empty database.
        string databasePart = (queryIndex < 0 ? path : path[..queryIndex]).TrimStart('/');
        string options = queryIndex < 0 ? string.Empty : path[(queryIndex + 1)..];

        // The first colon separates user from password, so an unescaped colon can appear in the
        // password but not in the user name.
        int colon = authority.IndexOf(':', StringComparison.Ordinal);
        string user = Decode(colon < 0 ? authority : authority[..colon]);
        string password = colon < 0 ? string.Empty : Decode(authority[(colon + 1)..]);

        (string host, string port) = SplitHosts(authorityText);

        if (host.Length == 0)
            return null;

        string database = Decode(databasePart);

        if (sqlServer)
        {
            // A SQL Server URL writes the instance in the path and the database as an option.
            if (database.Length > 0)
                host += "\\" + database;

            (database, options) = TakeOption(options, "database");
        }

        return new DatabaseConnection(host, port, user, password, database, options);
    }

    // "host:port" - with brackets when the host is an address. A list of hosts is handed to the driver
    // as it was written: Postgres multi-host and MongoDB replica sets resolve it themselves.
    private static (string Host, string Port) SplitHosts(string authority)
    {
        // Any comma means a host list, which is returned whole and decoded with no port split off,
        // e.g. "h1:5432,h2:5432".
        if (authority.Contains(',', StringComparison.Ordinal))
            return (Decode(authority), string.Empty);

        if (authority.StartsWith('['))
        {
            int close = authority.IndexOf(']', StringComparison.Ordinal);

            // An unclosed bracket yields an empty host, which both callers refuse.
            if (close < 0)
                return (string.Empty, string.Empty);

            string rest = authority[(close + 1)..];

            // "[::1]:5432" gives host "::1" and port "5432"; text after "]" that does not start
            // with ":" is dropped.
            return (Decode(authority[1..close]), rest.StartsWith(':') ? rest[1..] : string.Empty);
        }

        // The last colon splits off the port, with no check that it is numeric.
        int at = authority.LastIndexOf(':');

        return at < 0 ? (Decode(authority), string.Empty) : (Decode(authority[..at]), authority[(at + 1)..]);
    }

    /// <summary>
    /// Removes every pair with this name, compared without case, from an &amp;-separated query and
    /// returns the decoded value of the last one; other pairs keep their text and order, including
    /// pairs with no "=".
    /// </summary>
    private static (string Value, string Remaining) TakeOption(string options, string name)
    {
        string value = string.Empty;
        List<string> rest = [];

        foreach (string part in options.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            int equals = part.IndexOf('=', StringComparison.Ordinal);

            if (equals > 0 && part[..equals].Equals(name, StringComparison.OrdinalIgnoreCase))
                value = Decode(part[(equals + 1)..]);
            else
                rest.Add(part);
        }

        return (value, string.Join('&', rest));
    }

    // Connection strings written field by field: Server, Data Source, Host and Address, Port, User ID
    // and User, Password and Pwd, Database, Initial Catalog and DatabaseName.
    private static DatabaseConnection? FromPairs(string text, string? server)
    {
        string host = string.Empty, port = string.Empty, user = string.Empty, password = string.Empty, database = string.Empty;
        List<string> rest = [];

        // A host taken from a SQL Server URL is set first, so a Server key among the pairs still
        // overrides it.
        if (server != null)
            (host, port) = SqlServerHost(server);

        foreach ((string key, string value, string verbatim) in Pairs(text))
        {
            // Keys are trimmed and lowercased, so "User ID" and " user id " match.
            string name = key.Trim().ToLowerInvariant();

            if (_hostKeys.Contains(name))
            {
                (string parsedHost, string parsedPort) = SqlServerHost(value);
                host = parsedHost;

                // A host value with no port of its own keeps any port set earlier, whether from
                // the URL or from a Port key before it.
                if (parsedPort.Length > 0)
                    port = parsedPort;
            }
            else if (_portKeys.Contains(name))
                port = value;
            else if (_userKeys.Contains(name))
                user = value;
            else if (_passwordKeys.Contains(name))
                password = value;
            else if (_databaseKeys.Contains(name))
                database = value;
            else if (name.Length > 0)
                rest.Add(verbatim);
            else
                return null;
        }

        // A host is required; a string of only a user and password gives null.
        return host.Length == 0 ? null : new DatabaseConnection(host, port, user, password, database, string.Join(';', rest));
    }

    // The host part of a "Server=" value: "tcp:host,port", "host\instance", or a bare address.
    private static (string Host, string Port) SqlServerHost(string server)
    {
        string value = server.Trim();

        // Each protocol prefix is checked in order, so "tcp:host" and "np:host" both lose their
        // prefix.
        foreach (string protocol in new[] { "tcp:", "np:", "lpc:" })
        {
            if (value.StartsWith(protocol, StringComparison.OrdinalIgnoreCase))
                value = value[protocol.Length..];
        }

        // "tcp:db,1433" gives host "db" and port "1433"; a comma followed by a non-numeric part is
        // not taken as a port.
        int comma = value.LastIndexOf(',');

        if (comma >= 0)
        {
            string port = value[(comma + 1)..].Trim();

            if (port.Length > 0 && port.All(char.IsAsciiDigit))
                return (value[..comma].Trim().Trim('[', ']'), port);
        }

        // Without brackets, only a single colon can mark a port: none means a plain host, and more
        // means a bare IPv6 address.
        if (!value.StartsWith('[') && !value.Contains(',', StringComparison.Ordinal) && value.Count(character => character == ':') != 1)
            return (value, string.Empty);

        // What reaches this line is a bracketed address, a comma list or a single-colon
        // "host:port", e.g. "db:5432" gives port "5432".
        return SplitHosts(value);
    }

    /// <summary>
    /// Yields each key, its unquoted value and the trimmed text of the whole pair; a quoted value
    /// may hold ";" and doubles its quote to include one, so Password='a''b;c' gives a'b;c.
    /// </summary>
    private static IEnumerable<(string Key, string Value, string Verbatim)> Pairs(string text)
    {
        int at = 0;

        while (at < text.Length)
        {
            int start = at;
            int equals = text.IndexOf('=', at);

            if (equals < 0)
            {
                // A text that ends where a key should begin has no login to find - and no key, so the
                // empty name takes it to the branch that refuses the whole string.
                if (text[at..].Trim().Length > 0)
                    yield return (string.Empty, string.Empty, string.Empty);

                yield break;
            }

            string key = text[at..equals];
            at = equals + 1;

            // Only spaces after "=" are skipped, so the quote check sees the first real character.
            while (at < text.Length && text[at] == ' ')
                at++;

            StringBuilder value = new();
            bool quoted = at < text.Length && (text[at] is '"' or '\'');

            if (quoted)
            {
                char quote = text[at++];

                while (at < text.Length)
                {
                    if (text[at] == quote)
                    {
                        if (at + 1 < text.Length && text[at + 1] == quote)
                        {
                            value.Append(quote);
                            at += 2;
                        }
                        else
                        {
                            at++;
                            break;
                        }
                    }
                    else
                        value.Append(text[at++]);
                }

                // After the closing quote, anything up to the next ";" is ignored.
                int semicolon = text.IndexOf(';', at);
                at = semicolon < 0 ? text.Length : semicolon;
            }
            else
            {
                int semicolon = text.IndexOf(';', at);
                // An unquoted value runs to the next ";" and is trimmed; the key keeps its spaces
                // until FromPairs trims it.
                value.Append((semicolon < 0 ? text[at..] : text[at..semicolon]).Trim());
                at = semicolon < 0 ? text.Length : semicolon;
            }

            // Verbatim runs from the key's start to the separator, so it keeps the quotes as
            // written.
            yield return (key, value.ToString(), text[start..at].Trim());
            // Steps past the ";" that ended the pair.
            at++;

            // Blanks and empty entries between pairs are skipped.
            while (at < text.Length && text[at] is ' ' or ';')
                at++;
        }
    }

    // The URL schemes whose login is read; a URL with any other scheme is not taken.
    private static readonly string[] _urlSchemes =
    {
        "postgres", "postgresql", "mysql", "mariadb", "mongodb", "mongodb+srv", "redis", "rediss", "sqlserver", "mssql"
    };

    /// <summary>
    /// All keys are lowercase, to match the lowered name in FromPairs.
    /// </summary>
    private static readonly string[] _hostKeys = { "server", "data source", "datasource", "host", "address", "addr", "network address" };
    private static readonly string[] _portKeys = { "port" };
    private static readonly string[] _userKeys = { "user id", "userid", "user", "uid", "username", "user name" };
    private static readonly string[] _passwordKeys = { "password", "pwd" };
    private static readonly string[] _databaseKeys = { "database", "initial catalog", "databasename", "dbname" };

    /// <summary>
    /// Turns percent escapes into characters; "+" stays "+".
    /// </summary>
    private static string Decode(string part) => Uri.UnescapeDataString(part);
}
