// Env projects through the Core's own classes: a project with two stages and its variables, a
// .env file imported into a stage, a malformed or repeated key refused, the stages compared, a
// variable removed, and a malformed project tag found.
using Qualelia.Core;
using Qualelia.Core.Internal;
using Qualelia.Core.Ownership;

namespace Qualelia.Tests;

/// <summary>
/// Each test gets a vault created directly through the Core, with an EnvStore over it and no app
/// session.
/// </summary>
public sealed class EnvTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("qualelia-env-").FullName;
    private readonly Vault _vault;
    private readonly EnvStore _store;

    public EnvTests()
    {
        TestKeyDerivation.Cheap = true;
        var path = Path.Combine(_dir, "v.kdbx");
        using var claim = VaultClaim.Take(Path.Combine(_dir, "home"), path, OwnerKind.DesktopApp);
        // The outcome is not asserted. A missing vault throws with the failure text instead.
        VaultCreation.TryCreate(claim, path, "pw", "pw", null, out var vault, out var failure);
        _vault = vault ?? throw new InvalidOperationException(failure);
        _store = new EnvStore(_vault);
    }

    public void Dispose()
    {
        _vault.Dispose();
        Directory.Delete(_dir, true);
    }

    /// <summary>
    /// Plans the given variables into project web at the given stage and applies the plan, with the
    /// store's message as the assertion message.
    /// </summary>
    private void Write(string stage, params EnvVariable[] variables) =>
        Assert.True(_store.TryApply(_store.Plan("web", stage, variables, null), out var message), message);

    [Fact]
    public void ProjectWithTwoStagesListsItsVariables()
    {
        Write("dev", new EnvVariable("API_URL", "http://localhost"), new EnvVariable("DEBUG", "1"));
        Write("prod", new EnvVariable("API_URL", "https://example.org"));
        _vault.Save();

        var project = Assert.Single(ProjectCatalog.Read(_vault).Projects);
        Assert.Equal("web", project.Name);
        Assert.Equal(["dev", "prod"], project.Environments.Select(stage => stage.Name));
        // Prod, the second stage, reports itself as protected.
        Assert.True(project.Environments[1].IsProtected);
        var dev = EnvResolution.List(_vault, "web", "dev");
        Assert.Equal(EnvOutcome.Resolved, dev.Outcome);
        Assert.Equal([new EnvVariable("API_URL", "http://localhost"), new EnvVariable("DEBUG", "1")], dev.Variables);
        // Each variable resolves from the stage's home entry for web and dev.
        Assert.All(dev.Sources, source => Assert.Equal(EnvStore.HomeEntry("web", "dev"), source.Entry));

        // Planning DEBUG again on an existing stage is a replacement and does not make the home
        // entry again.
        var again = _store.Plan("web", "dev", [new("DEBUG", "2")], null);
        Assert.Equal(EnvWriteChange.Replaces, Assert.Single(again.Keys).Change);
        Assert.False(again.CreatesHome);
    }

    [Fact]
    public void DotEnvFileImportsIntoAStage()
    {
        var file = Path.Combine(_dir, ".env");
        // One comment line, one export-prefixed quoted value, and one value with an inline
        // comment.
        File.WriteAllText(file, "# local\nexport DB_URL=\"postgres://db/app\"\nTOKEN=abc # old\n");
        Assert.True(DotEnvFile.TryRead(file, out var bytes, out _, out _));
        Assert.True(DotEnv.TryDecode(bytes, out var text, out _));

        // Staging does not exist yet, so the plan creates its home entry.
        var plan = EnvImport.PlanText(_store, "web", "staging", text);
        Assert.Null(plan.Refusal);
        Assert.Equal([EnvPasteChange.New, EnvPasteChange.New], plan.Rows.Select(row => row.Change));
        // Of the three lines, only the inline comment produces a note.
        Assert.Equal(DotEnvNoteKind.InlineCommentRemoved, Assert.Single(plan.Notes).Kind);
        Assert.True(plan.Write.CreatesHome);
        Assert.True(_store.TryApply(plan.Write, out var message), message);

        // The export prefix and quotes are dropped, and TOKEN keeps only abc.
        Assert.Equal([new EnvVariable("DB_URL", "postgres://db/app"), new EnvVariable("TOKEN", "abc")],
            EnvResolution.List(_vault, "web", "staging").Variables);
    }

    [Fact]
    public void RepeatedOrMalformedKeyIsRefusedWithItsMessage()
    {
        // Four lines give four rows in order. Line numbers in reasons count from 1.
        var plan = EnvImport.PlanText(_store, "web", "dev", "A=1\nA=2\n9BAD=x\nno equals\n");
        Assert.True(plan.RefusesAny);
        // Only the second A is refused; the first is accepted as new.
        Assert.Equal(EnvPasteChange.New, plan.Rows[0].Change);
        Assert.Equal("A is given again (first on line 1)", plan.Rows[1].Reason);
        Assert.Contains("is not a variable name", plan.Rows[2].Reason);
        Assert.Equal("line 4 has no '='", plan.Rows[3].Reason);
    }

    [Fact]
    public void StagesCompare()
    {
        Write("dev", new EnvVariable("API_URL", "http://localhost"), new EnvVariable("SHARED", "same"));
        Write("prod", new EnvVariable("SHARED", "same"), new EnvVariable("SENTRY", "on"));

        var matrix = EnvMatrix.Build(_vault, "web", TimeProvider.System);
        var lines = EnvDiff.Compare(matrix, "dev", "prod");
        Assert.Contains(new EnvDiffLine("API_URL", EnvDiffKind.Missing, "prod", null), lines);
        Assert.Contains(new EnvDiffLine("SENTRY", EnvDiffKind.Missing, "dev", null), lines);
        Assert.Contains(new EnvDiffLine("SHARED", EnvDiffKind.SameValue, "dev", "prod"), lines);
    }

    [Fact]
    public void VariableIsRemoved()
    {
        Write("dev", new EnvVariable("API_URL", "http://localhost"), new EnvVariable("DEBUG", "1"));

        var removal = _store.Remove("web", "dev", "DEBUG", null);
        Assert.Equal(EnvRemoveOutcome.FieldRemoved, removal.Outcome);
        Assert.Equal(["API_URL"], EnvResolution.List(_vault, "web", "dev").Variables.Select(variable => variable.Key));
        // Removing the same key again matches nothing.
        Assert.Equal(EnvRemoveOutcome.NothingMatched, _store.Remove("web", "dev", "DEBUG", null).Outcome);
    }

    [Fact]
    public void MalformedProjectTagIsFound()
    {
        // The tag has a fourth part after project and stage, and it is reported as a problem.
        _vault.CreateEntry(new VaultEntry { Title = "Db", GroupPath = "Web" }, [new("DB_PASS", "x")], ["env:web:prod:old"]);

        var problem = Assert.Single(ProjectCatalog.Read(_vault).Problems);
        Assert.Equal("env:web:prod:old", problem.Tag);
        Assert.True(problem.Protects);
    }
}
