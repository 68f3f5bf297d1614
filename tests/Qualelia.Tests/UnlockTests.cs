/*
 * Drives unlocking through UnlockViewModel and AppVaultSession over vaults made in a temporary
 * home for each test. It covers creating with a confirmed password, wrong and right passwords, a
 * dropped key file, idle locking on a clock the test moves, restoring a backup, the recent list on
 * the start screen, Ctrl+L from the shell, and the pipe endpoint a locked vault listens on.
 * Created makes each vault through its own session and disposes that session before returning, so
 * the screen under test meets a closed vault.
 */
using System.IO.Pipes;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Threading;
using Qualelia.App.Session;
using Qualelia.App.ViewModels;
using Qualelia.App.Views;
using Qualelia.Core;
using Qualelia.Core.Audit;
using Qualelia.Core.Internal;
using Qualelia.Core.Recent;

namespace Qualelia.Tests;

/// <summary>The start screen, the vault session and the shell: unlock, create, restore and lock.</summary>
public class UnlockTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own temporary home. Dispose deletes it recursively, vaults and
    /// backups included.
    /// </summary>
    private readonly string _home = Directory.CreateTempSubdirectory("qualelia-unlock-").FullName;

    /// <summary>
    /// Sets the static TestKeyDerivation.Cheap switch before any test in this class runs. Being
    /// static, it stays set for the rest of the process.
    /// </summary>
    static UnlockTests() => TestKeyDerivation.Cheap = true;

    public void Dispose() => Directory.Delete(_home, true);

    private string VaultPath(string name = "Work") => Path.Combine(_home, name + ".kdbx");

    /// <summary>A vault made through the session, then locked, so a screen can open it.</summary>
    private string Created(string password = "right", string name = "Work", string? keyfile = null)
    {
        using var session = new AppVaultSession(_home);
        // Passing the password twice fills both the password and its confirmation, so creation
        // here never fails on a mismatch.
        Assert.Equal(VaultCreationOutcome.Created, session.Create(VaultPath(name), password, password, keyfile, out _));
        return VaultPath(name);
    }

    /// <summary>
    /// Feeds text one character at a time through a per-keystroke method, the way the view model
    /// takes typing, instead of setting a whole property.
    /// </summary>
    private static void Type(Action<char> type, string text)
    {
        foreach (var c in text) type(c);
    }

    [Fact]
    public async Task CreatingAVaultRefusesAnEmptyOrUnconfirmedPasswordAndOpensIt()
    {
        using var session = new AppVaultSession(_home);
        using var unlock = new UnlockViewModel(session);
        unlock.StartCreate(VaultPath());

        // With nothing typed, creation stops at the empty-password check.
        await unlock.CreateCommand.ExecuteAsync(null);
        Assert.Equal("Type a password for the new vault.", unlock.Error);

        Type(unlock.TypeNew, "secret");
        // The confirmation differs from "secret" only in its last letter, so the next attempt
        // gives the mismatch message and writes no file.
        Type(unlock.TypeConfirm, "secrex");
        await unlock.CreateCommand.ExecuteAsync(null);
        Assert.Equal("The two passwords don't match. Type the same password twice.", unlock.Error);
        Assert.False(File.Exists(VaultPath()));

        // One backspace removes the 'x', and 't' makes the confirmation "secret", which matches.
        // The third attempt then creates the vault and opens it in the session.
        unlock.BackspaceConfirm();
        unlock.TypeConfirm('t');
        await unlock.CreateCommand.ExecuteAsync(null);
        Assert.Null(unlock.Error);
        Assert.True(session.IsUnlocked);
        Assert.Equal(VaultPath(), session.VaultPath);
    }

    [Fact]
    public async Task AWrongPasswordIsRefusedAndSaidAndTheRightOneUnlocks()
    {
        var path = Created();
        using var session = new AppVaultSession(_home);
        using var unlock = new UnlockViewModel(session);
        unlock.Offer(path);

        Type(unlock.Type, "wrong");
        await unlock.UnlockCommand.ExecuteAsync(null);
        Assert.False(session.IsUnlocked);
        Assert.Equal("That password doesn't open this vault. Check it and try again.", unlock.Error);

        // The wrong characters stay in the field until cleared; typing "right" on top of them
        // would give "wrongright".
        unlock.ClearPassword();
        Type(unlock.Type, "right");
        await unlock.UnlockCommand.ExecuteAsync(null);
        Assert.True(session.IsUnlocked);
        Assert.Null(unlock.Error);
    }

    [Fact]
    public async Task AKeyFileUnlocksWithThePasswordAndItsAbsenceIsRefused()
    {
        var keyfile = Path.Combine(_home, "work.key");
        File.WriteAllBytes(keyfile, System.Security.Cryptography.RandomNumberGenerator.GetBytes(32));
        var path = Created(keyfile: keyfile);
        using var session = new AppVaultSession(_home);
        using var unlock = new UnlockViewModel(session);
        unlock.Offer(path);
        Type(unlock.Type, "right");

        // The vault was created with the key file, so the right password alone does not open it.
        await unlock.UnlockCommand.ExecuteAsync(null);
        Assert.False(session.IsUnlocked);

        // TakeDrop returns true when it accepts the dropped path as the key file. The next unlock
        // combines that file with the password already typed.
        Assert.True(unlock.TakeDrop(keyfile));
        await unlock.UnlockCommand.ExecuteAsync(null);
        Assert.True(session.IsUnlocked);
    }

    [Fact]
    public void TheVaultLocksAfterTheIdleTimeoutAndNotBefore()
    {
        // StoppedClock stands still until the test adds to Now, so idle time is exact.
        var clock = new StoppedClock();
        var path = Created();
        using var session = new AppVaultSession(_home, TimeSpan.FromMinutes(5), clock);
        VaultLockReason? locked = null;
        session.Locked += (_, reason) => locked = reason;
        // Opens through the session directly with key parts, bypassing the view model.
        using (var parts = new VaultKeyParts("right"u8.ToArray(), null, null, null))
            Assert.Equal(UnlockOutcome.Opened, session.Open(path, parts, out _));

        // At 4 of the 5 idle minutes, Reevaluate leaves the vault open.
        clock.Now += TimeSpan.FromMinutes(4);
        session.Reevaluate();
        Assert.True(session.IsUnlocked);

        // Touch at minute 4 restarts the idle span. Five more minutes reach the 5-minute timeout
        // at minute 9, and Reevaluate locks with reason Idle.
        session.Touch();
        clock.Now += TimeSpan.FromMinutes(5);
        session.Reevaluate();
        Assert.False(session.IsUnlocked);
        Assert.Equal(VaultLockReason.Idle, locked);
    }

    [Fact]
    public async Task ABackupIsCheckedThenRestoredOverItsVaultWhichIsKept()
    {
        var path = Created();
        // Backups sit in a Work.backups folder beside the vault. The TargetPath assertion checks
        // that StartRestore maps Work-1.kdbx back to Work.kdbx.
        var backups = Directory.CreateDirectory(Path.Combine(_home, "Work.backups")).FullName;
        var backup = Path.Combine(backups, "Work-1.kdbx");
        File.Copy(path, backup);
        // Overwriting the vault with plain text lets the last assertion find the replaced content
        // among the vault's backups after the restore.
        File.WriteAllText(path, "not the vault any more");
        using var session = new AppVaultSession(_home);
        using var unlock = new UnlockViewModel(session);
        unlock.StartRestore(backup);
        Assert.Equal(path, unlock.Restore!.TargetPath);

        Type(unlock.Restore.Type, "wrong");
        // The check comes before the restore: a wrong password leaves IsChecked false and sets the
        // backup-specific error.
        await unlock.Restore.CheckCommand.ExecuteAsync(null);
        Assert.False(unlock.Restore.IsChecked);
        Assert.Equal("That password doesn't open this backup.", unlock.Error);

        unlock.Restore.ClearPassword();
        Type(unlock.Restore.Type, "right");
        await unlock.Restore.CheckCommand.ExecuteAsync(null);
        Assert.True(unlock.Restore.IsChecked);
        await unlock.Restore.RestoreCommand.ExecuteAsync(null);

        Assert.True(session.IsUnlocked);
        Assert.Equal(path, session.VaultPath);
        Assert.Contains(session.Unlocked!.ReadBackups(), kept => File.ReadAllText(kept.Backup.Path) == "not the vault any more");
    }

    [Fact]
    public async Task TheStartScreenListsRecentVaults()
    {
        // Two vaults are saved to the recent list in this order, and the list box must show them
        // in the same order.
        RecentVaults.Save(QualeliaHome.RecentPath(_home), [new RecentVault(Created(name: "Work")), new RecentVault(Created(name: "Home"))]);
        var listed = await Headless.Run(() =>
        {
            var session = new AppVaultSession(_home);
            var view = new UnlockView { DataContext = new UnlockViewModel(session) };
            var window = new Window { Content = view };
            window.Show();
            // RunJobs runs queued dispatcher work so the bindings fill the list before it is read.
            Dispatcher.UIThread.RunJobs();
            var names = view.FindControl<ListBox>("RecentList")!.Items.OfType<RecentVaultItem>().Select(item => item.DisplayName).ToList();
            window.Close();
            session.Dispose();
            return names;
        });
        Assert.Equal(["Work", "Home"], listed);
    }

    [Fact]
    public async Task LockNowFromTheKeyboardGoesBackToTheLockedPage()
    {
        var path = Created();
        var shown = await Headless.Run(() =>
        {
            var inView = new AppVaultSession(_home);
            var window = new MainWindow();
            // One factory serves both the window's start page and the shell's UnlockFor, so the
            // shell can build an unlock page for the session once it locks.
            UnlockViewModel UnlockFor(AppVaultSession session) => new(session);
            window.Join(inView, UnlockFor(inView), new ShellViewModel(inView) { UnlockFor = UnlockFor });
            window.Show();
            using (var parts = new VaultKeyParts("right"u8.ToArray(), null, null, null))
                inView.Open(path, parts, out _);
            Dispatcher.UIThread.RunJobs();
            var open = window.FindControl<ContentControl>("Screen")!.Content;
            // Sends Ctrl+L through the headless input API, as a keyboard would.
            window.KeyPress(Key.L, RawInputModifiers.Control, PhysicalKey.L, "l");
            // The session lets the vault go before it raises Locked, which the screen follows: wait for the screen.
            SpinWait.SpinUntil(() => { Dispatcher.UIThread.RunJobs(); return window.FindControl<ContentControl>("Screen")!.Content is UnlockView; }, TimeSpan.FromSeconds(5));
            var locked = window.FindControl<ContentControl>("Screen")!.Content;
            window.Close();
            inView.Dispose();
            return (open, locked);
        });
        Assert.IsType<ShellView>(shown.open);
        Assert.IsType<UnlockView>(shown.locked);
    }

    [Fact]
    public void AKnockOnALockedVaultsEndpointIsHeard()
    {
        // The pipe name comes from the vault's identity in this home. No vault file is created,
        // because only the endpoint is exercised.
        var name = LockedAppEndpoint.NameFor(VaultIdentity.Of(_home, VaultPath()));
        var knocks = 0;
        // The second callback fails the test with whatever reason the listener reports.
        using (LockedAppEndpoint.Listen(name, () => Interlocked.Increment(ref knocks), reason => Assert.Fail(reason)))
        {
            // Connecting and then disposing the client is the whole knock; nothing is written to
            // the pipe.
            using (var knock = new NamedPipeClientStream(".", name, PipeDirection.InOut))
                knock.Connect(5000);
            // The count is raised on another thread, hence Interlocked and Volatile.Read. One
            // connection must give exactly one knock.
            SpinWait.SpinUntil(() => Volatile.Read(ref knocks) > 0, TimeSpan.FromSeconds(5));
        }
        Assert.Equal(1, knocks);
    }

    /// <summary>
    /// A TimeProvider whose UTC time stands at the Unix epoch until a test moves Now. Only
    /// GetUtcNow is overridden.
    /// </summary>
    private sealed class StoppedClock : TimeProvider
    {
        internal DateTimeOffset Now { get; set; } = DateTimeOffset.UnixEpoch;

        public override DateTimeOffset GetUtcNow() => Now;
    }
}
