using System.IO.Pipes;
using Avalonia.Threading;
using Qualelia.App.Notifications;
using Qualelia.App.Session;
using Qualelia.App.ViewModels;
using Qualelia.Core;
using Qualelia.Core.Internal;

namespace Qualelia.Tests;

/// <summary>Several vaults open at once, and the notice for a locked one that is asked for.</summary>
public class VaultSetTests : IDisposable
{
    private readonly string _home = Directory.CreateTempSubdirectory("qualelia-set-").FullName;

    static VaultSetTests() => TestKeyDerivation.Cheap = true;

    public void Dispose() => Directory.Delete(_home, true);

    private string Created(string name)
    {
        var path = Path.Combine(_home, name + ".kdbx");
        using var session = new AppVaultSession(_home);
        Assert.Equal(VaultCreationOutcome.Created, session.Create(path, "right", "right", null, out _));
        return path;
    }

    private OpenVaults Vaults(AppVaultSession inView) =>
        new(inView, () => new AppVaultSession(_home),
            (set, session) => new AppAuthority(session, null, () => new WindowApprovalChannel(), null, null, set.Turns, () => set.KeysBesides(session), set.Pairings));


    [Fact]
    public void TwoVaultsOpenAndOneLocksAlone()
    {
        var work = Created("Work");
        var home = Created("Home");
        var inView = new AppVaultSession(_home);
        using var vaults = Vaults(inView);
        var second = vaults.Add(home);
        using (var parts = new VaultKeyParts("right"u8.ToArray(), null, null, null))
        {
            Assert.Equal(UnlockOutcome.Opened, inView.Open(work, parts, out _));
            Assert.Equal(UnlockOutcome.Opened, second.Session.Open(home, parts, out _));
        }
        Assert.Equal(2, vaults.Unlocked.Count);

        vaults.LockAlone(second);
        Assert.True(inView.IsUnlocked);
        Assert.False(second.Session.IsUnlocked);

        vaults.LockAll(VaultLockReason.Manual);
        Assert.Empty(vaults.Unlocked);
    }


    [Fact]
    public async Task AKnockOnALockedVaultRaisesTheNotice()
    {
        var path = Created("Work");
        var notifications = new CountingNotifications();
        await Headless.Run(() =>
        {
            var inView = new AppVaultSession(_home);
            var vaults = Vaults(inView);
            var notice = new LockedNotice(vaults, () => { }, TimeProvider.System, _ => { }, null, notifications);
            var unlock = new UnlockViewModel(inView);
            unlock.Offer(path);
            notice.Watch(unlock);
            var name = LockedAppEndpoint.NameFor(VaultIdentity.Of(_home, path));
            using (var knock = new NamedPipeClientStream(".", name, PipeDirection.InOut))
                knock.Connect(5000);
            SpinWait.SpinUntil(() =>
            {
                Dispatcher.UIThread.RunJobs();
                return notifications.Posted > 0;
            }, TimeSpan.FromSeconds(5));
            notice.Dispose();
            vaults.Dispose();
            return 0;
        });
        Assert.Equal(1, notifications.Posted);
    }


    private sealed class CountingNotifications : ISystemNotifications
    {
        internal int Posted;

        public Task<IPostedNotice> PostAsync(SystemNotice notice, Action pressed)
        {
            Interlocked.Increment(ref Posted);
            return Task.FromResult<IPostedNotice>(new Posted());
        }

        public void Dispose() { }

        private sealed class Posted : IPostedNotice
        {
            public void Remove() { }
        }
    }
}
