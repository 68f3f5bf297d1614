/*
 * Reports sign-in state as a health finding by reading the account store under the resolved home.
 * A readable account gives Ok with its email. A missing file gives a Note suggesting login, and a
 * file that exists but does not read gives a Note that points at the file.
 */
using System.IO;

namespace Qualelia.Core.Health;

/// <summary>
/// Whether this computer is signed in to an account, read with
/// <see cref="Account.AccountStore.ReadAsIs"/>.
/// </summary>
public static class AccountReading {
    const string _subject = "account";

    public static HealthFinding Read(string home) {
        var store = new Account.AccountStore(Audit.QualeliaHome.Resolve(home));

        if (store.ReadAsIs() is { } account) {
            return new(HealthArea.Account, _subject, HealthStatus.Ok, $"signed in as {account.Email}");
        }

        // This is checked only after ReadAsIs returns null, to tell a computer that never signed
        // in from one with an unreadable file.
        if (!File.Exists(store.Path)) {
            return new(HealthArea.Account, _subject, HealthStatus.Note,
                "not signed in; share links on qualelia.example need a free qualelia account") {
                Fix = "run `qualelia account login`",
            };
        }

        return new(HealthArea.Account, _subject, HealthStatus.Note,
            "account.json does not read as a sign-in, so this computer is signed out") {
            Where = store.Path,
            Fix = "run `qualelia account login`, which replaces it",
        };
    }
}
