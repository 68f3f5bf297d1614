/*
 * Builds a Polly pipeline that reruns an action at once while a predicate accepts its outcome,
 * calling a callback before each rerun.
 */
using Polly;
using Polly.Retry;

namespace Qualelia.Core.Internal;

/// <summary>
/// Retry pipeline that retries without delay on the calling thread and reports the number of each
/// upcoming attempt.
/// </summary>
internal static class Retries
{
    internal static ResiliencePipeline OnThisThread(int attempts, Func<Outcome<object>, bool> again, Action<int> wait)
    {
        // Zero or one attempt needs no retries. Otherwise retries are attempts minus one, so 3
        // attempts gives 2 retries and at most 3 runs.
        if (attempts <= 1) return ResiliencePipeline.Empty;

        return new ResiliencePipelineBuilder().AddRetry(new RetryStrategyOptions
        {
            ShouldHandle = args => ValueTask.FromResult(again(args.Outcome)),
            MaxRetryAttempts = attempts - 1,
            Delay = TimeSpan.Zero,
            OnRetry = args => { wait(args.AttemptNumber + 1); return ValueTask.CompletedTask; }
        }).Build();
    }
}
