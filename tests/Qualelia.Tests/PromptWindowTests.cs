/*
 * The app's approval channel opens the approval window for a credential question, and the
 * window's Deny answers the approval gate's question; the env window wears the prompt styles; asked
 * while the app is not in front, a question also raises a system notice.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Qualelia.App.Session;
using Qualelia.App.ViewModels;
using Qualelia.App.Views;
using Qualelia.Core;
using Qualelia.Core.Approval;

namespace Qualelia.Tests;

public sealed class PromptWindowTests
{
    [Fact]
    public async Task The_approval_window_opens_for_a_credential_question_with_a_system_notice_while_the_app_is_not_in_front_and_Deny_answers_it()
    {
        var posted = new RecordingNotifications();
        var (window, answer) = await Headless.RunAsync(async () =>
        {
            var channel = new WindowApprovalChannel { Notices = new Qualelia.App.Notifications.RequestNotices(posted, TimeProvider.System, () => false) };
            var prompt = ApprovalPrompt.For("test", new EntryName("Work", "GitHub"), "password", "deploy the site", "tester");
            var asking = channel.AskAsync(prompt, CancellationToken.None).AsTask();
            await Task.Delay(50);
            var shown = channel.Showing;
            var model = (ApprovalViewModel)shown!.DataContext!;
            model.DenyCommand.Execute(null);
            return (shown.GetType().Name, await asking);
        });

        Assert.Equal(nameof(ApprovalWindow), window);
        Assert.Equal(ApprovalAnswer.Denied, answer);
        Assert.Equal([Qualelia.App.Notifications.SystemNotice.RequestWaiting], posted.Notices);
    }

    [Fact]
    public async Task The_env_window_wears_the_prompt_styles_with_its_buttons_side_by_side()
    {
        var orientation = await Headless.RunAsync(async () =>
        {
            var channel = new WindowApprovalChannel();
            var prompt = EnvReleasePrompt.For("test", "tester", new EnvResolved("web", "dev", EnvOutcome.Resolved), ["make"], "/tmp", []);
            var asking = channel.AskAsync(prompt, CancellationToken.None).AsTask();
            await Task.Delay(50);
            var orientation = ((StackPanel)channel.Showing!.FindControl<Button>("Deny")!.Parent!).Orientation;
            ((PromptViewModel)channel.Showing.DataContext!).DenyCommand.Execute(null);
            await asking;
            return orientation;
        });

        Assert.Equal(Orientation.Horizontal, orientation);
    }
}
