/*
 * Reports which Argon2 library derives vault keys. Read asks KeePassInterop for the library it
 * bound, places the bundled file name beside the executable, and passes both to Finding, which
 * decides from the given values alone. A bound library is Ok. Without one, no bundled file gives a
 * Note to install libargon2, and a bundled file gives Fix, worded by whether the file exists.
 */
using System;
using System.IO;
using Qualelia.Core.Internal;

namespace Qualelia.Core.Health;

/// <summary>
/// Which Argon2 library this qualelia derives vault keys with, and what to do
/// when there is none.
/// </summary>
static class Argon2Reading {
    const string _subject = "argon2";

    const string _slower = "so unlocking and saving take longer";

    internal static HealthFinding Read() {
        var bound = KeePassInterop.DeriveArgon2Once();
        // When BundledFileName is null, carried stays null and present is false.
        var carried = NativeArgon2.BundledFileName is { } file ? Path.Combine(AppContext.BaseDirectory, file) : null;
        return Finding(bound, carried, present: carried is not null && File.Exists(carried));
    }

    internal static HealthFinding Finding(string? bound, string? carried, bool present) {
        if (bound is not null) {
            // When a bundled file exists, only the file name of bound appears in the text and the
            // full value goes in Where. Otherwise bound is quoted as the system's library.
            return carried is not null
                ? Said(HealthStatus.Ok, $"this qualelia derives vault keys with {Path.GetFileName(bound)}", bound)
                : Said(HealthStatus.Ok, $"this qualelia derives vault keys with the system's {bound}");
        }

        if (carried is null) {
            return Said(HealthStatus.Note, $"no libargon2 is installed, {_slower}", fix: "install your distribution's libargon2 package");
        }

        var file = Path.GetFileName(carried);
        return present
            ? Said(HealthStatus.Fix, $"{file} beside this qualelia did not work, {_slower}", carried, "reinstall qualelia")
            : Said(HealthStatus.Fix, $"{file} is not beside this qualelia, {_slower}", carried, $"keep {file} beside qualelia");
    }

    static HealthFinding Said(HealthStatus status, string says, string? where = null, string? fix = null) =>
        new(HealthArea.Argon2, _subject, status, says) { Where = where, Fix = fix };
}
