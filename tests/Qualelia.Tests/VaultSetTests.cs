/*
 * Exercises OpenVaults, the set of open vaults around the session in view. The tests open two
 * vaults and lock one or all, show each vault's items through the shell's sidebar, raise the
 * notice when something knocks on a locked vault's endpoint, and attach over the pipe once a vault
 * is served. Vaults builds the set: each added vault gets a new AppVaultSession in the same home
 * and an AppAuthority that shares the set's turns and pairings and is given the other vaults'
 * keys. RecordingNotifications stands in for system notices and queues each one posted.
 */
using System.IO.Pipes;
using Avalonia.Threading;
using Qualelia.App.Notifications;
using Qualelia.App.Session;
using Qualelia.App.ViewModels;
using Qualelia.Core;
using Qualelia.Core.Approval;
using Qualelia.Core.Internal;
using Qualelia.Core.Ipc;

namespace Qualelia.Tests;

/// <summary>Several vaults open at once, and the notice for a locked one that is asked for.</summary>
public class VaultSetTests : IDisposable
{
    /// <summary>
    /// Each test gets its own temporary home, which Dispose deletes recursively.
    /// </summary>
    private readonly string _home = Directory.CreateTempSubdirectory("qualelia-set-").FullName;

    /// <summary>
    /// Sets the static cheap key-derivation switch before any test in this class runs.
    /// </summary>
    static VaultSetTests() => TestKeyDerivation.Cheap = true;

    public void Dispose() => Directory.Delete(_home, true);

    private string Created(string name)
    {
        var path = Path.Combine(_home, name + ".kdbx");
        using var session = new AppVaultSession(_home);
        // Every vault here uses "right" as its password, given twice so the confirmation matches.
        Assert.Equal(VaultCreationOutcome.Created, session.Create(path, "right", "right", null, out _));
        return path;
    }

    /// <summary>The open vaults around <paramref name="inView"/>, served as the app serves them, a vault added opening in the same home; each vault's questions go to a channel from <paramref name="channel"/>, or to approval windows.</summary>
    internal static OpenVaults Vaults(AppVaultSession inView, Func<IApprovalChannel>? channel = null) =>
        new(inView, () => new AppVaultSession(inView.Home),
            (set, session) => new AppAuthority(session, null, channel ?? (() => new WindowApprovalChannel()), null, null, set.Turns, () => set.KeysBesides(session), set.Pairings));


    [Fact]
    public void TwoVaultsOpenAndOneLocksAlone()
    {
        var work = Created("Work");
        var home = Created("Home");
        var inView = new AppVaultSession(_home);
        using var vaults = Vaults(inView);
        // Add gives the home vault its own session, which the test then opens.
        var second = vaults.Add(home);
        // Both vaults were created with "right", so one set of key parts opens both.
        using (var parts = new VaultKeyParts("right"u8.ToArray(), null, null, null))
        {
            Assert.Equal(UnlockOutcome.Opened, inView.Open(work, parts, out _));
            Assert.Equal(UnlockOutcome.Opened, second.Session.Open(home, parts, out _));
        }
        Assert.Equal(2, vaults.Unlocked.Count);

        // LockAlone locks only the vault given; the one in view stays open.
        vaults.LockAlone(second);
        Assert.True(inView.IsUnlocked);
        Assert.False(second.Session.IsUnlocked);

        // LockAll with a Manual reason leaves no vault in Unlocked.
        vaults.LockAll(VaultLockReason.Manual);
        Assert.Empty(vaults.Unlocked);
    }


    [Fact]
    public async Task EachVaultsPlaceInTheSidebarShowsThatVaultsItems()
    {
        var work = Created("Work");
        var home = Created("Home");
        var titles = await Headless.Run(() =>
        {
            var inView = new AppVaultSession(_home);
            using var vaults = Vaults(inView);
            var second = vaults.Add(home);
            using (var parts = new VaultKeyParts("right"u8.ToArray(), null, null, null))
            {
                inView.Open(work, parts, out _);
                second.Session.Open(home, parts, out _);
            }
            using var shell = new ShellViewModel(inView);
            // Serve connects the shell to the set so its sidebar carries a place row for each
            // vault.
            shell.Serve(vaults);
            Dispatcher.UIThread.RunJobs();
            // No sidebar row has been picked yet, so this item goes into the window's own vault.
            shell.Items.Add(ItemTemplate.Login, "GitHub");
            string Pick(AppVaultSession vault)
            {
                // Selects the All row of the given vault, then reads the titles the entries page
                // shows for it.
                shell.SelectedSidebarRow = shell.SidebarRows.OfType<PlaceRow>().Single(row => row.Vault?.Session == vault && row.Place == ItemPlace.All);
                return string.Join(",", ((EntriesViewModel)shell.Content!).Rows.Select(row => row.Title));
            }
            var before = Pick(second.Session);
            // The second vault's All row is selected now, so this item goes into that vault.
            shell.Items.Add(ItemTemplate.Card, "Visa");
            var (picked, own) = (Pick(second.Session), Pick(inView));
            // The picked vault closed: the pages show the window's own again.
            Pick(second.Session);
            vaults.Close(second);
            // RunJobs lets the shell react to the close before its page is read.
            Dispatcher.UIThread.RunJobs();
            return (before, picked, own, string.Join(",", ((EntriesViewModel)shell.Content!).Rows.Select(row => row.Title)));
        });
        // The second vault starts empty and then holds only the card. The own vault holds only the
        // login, and its login is what shows after the close.
        Assert.Equal(("", "Visa", "GitHub", "GitHub"), titles);
    }


    [Fact]
    public async Task AKnockOnALockedVaultRaisesTheNotice()
    {
        var path = Created("Work");
        var notifications = new RecordingNotifications();
        await Headless.Run(() =>
        {
            var inView = new AppVaultSession(_home);
            var vaults = Vaults(inView);
            // Of the notice's arguments, only the notifications recorder is inspected afterwards.
            var notice = new LockedNotice(vaults, () => { }, TimeProvider.System, _ => { }, null, notifications);
            var unlock = new UnlockViewModel(inView);
            unlock.Offer(path);
            // Watch ties the notice to an unlock page that offers the locked Work vault, whose
            // endpoint the knock then reaches.
            notice.Watch(unlock);
            var name = LockedAppEndpoint.NameFor(VaultIdentity.Of(_home, path));
            // A request to the locked vault is hung up on, unanswered, and counts as a knock.
            Assert.Null(Task.Run(async () =>
            {
                // The endpoint must accept a connection within 5 s; a null client here ends the
                // test with an exception.
                await using var client = await ApproverClient.TryConnectAsync(name, TimeSpan.FromSeconds(5), CancellationToken.None);
                try
                {
                    return await client!.AttachAsync(new AttachRequest(path), CancellationToken.None);
                }
                catch (IOException)
                {
                    return null;
                }
            }).GetAwaiter().GetResult());
            // The notice is posted through the dispatcher, so jobs are run while waiting up to 5 s
            // for it.
            SpinWait.SpinUntil(() =>
            {
                Dispatcher.UIThread.RunJobs();
                return !notifications.Notices.IsEmpty;
            }, TimeSpan.FromSeconds(5));
            notice.Dispose();
            vaults.Dispose();
            return 0;
        });
        // One knock gives exactly one notice.
        Assert.Single(notifications.Notices);
    }


    [Fact]
    public async Task ThePipeAnswersAnAttachOnceTheVaultUnlocks()
    {
        var path = Created("Work");
        var inView = new AppVaultSession(_home);
        using var vaults = Vaults(inView);
        using (var parts = new VaultKeyParts("right"u8.ToArray(), null, null, null))
            Assert.Equal(UnlockOutcome.Opened, inView.Open(path, parts, out _));
        var authority = vaults.InView.Authority;
        // The authority starts serving after the unlock, so the test waits up to 10 s for the
        // Serving status.
        Assert.True(SpinWait.SpinUntil(() => authority.Status is AuthorityStatus.Serving, TimeSpan.FromSeconds(10)));

        // The pipe address comes from the Serving status itself, not from a name worked out by the
        // test.
        var name = ((AuthorityStatus.Serving)authority.Status).Address;
        await using var client = await ApproverClient.TryConnectAsync(name, TimeSpan.FromSeconds(5), CancellationToken.None);
        var attached = await client!.AttachAsync(new AttachRequest(path) { Client = new AttachClient("test", "1", "tester") }, CancellationToken.None);
        // The attach answer names the open session's lifetime id.
        Assert.Equal(inView.Lifetime!.Id, attached?.Session);
    }
}

/// <summary>Keeps each system notice posted, for the tests that look for one.</summary>
internal sealed class RecordingNotifications : ISystemNotifications
{
    /// <summary>
    /// Notices are queued in the order they are posted, and nothing here removes them.
    /// </summary>
    internal System.Collections.Concurrent.ConcurrentQueue<SystemNotice> Notices { get; } = new();

    public Task<IPostedNotice> PostAsync(SystemNotice notice, Action pressed)
    {
        Notices.Enqueue(notice);
        // The returned notice's Remove does nothing, and the pressed callback is never invoked.
        return Task.FromResult<IPostedNotice>(new Notice());
    }

    public void Dispose() { }

    private sealed class Notice : IPostedNotice
    {
        public void Remove() { }
    }
}
