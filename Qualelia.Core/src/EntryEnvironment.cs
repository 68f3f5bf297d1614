/*
 * Lists the distinct project environments an entry is tagged as a member of. Each environment
 * carries the same approval flag, which comes from the agent rules and the entry's live-profile
 * tags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualelia.Core.Agents;

namespace Qualelia.Core;

public sealed record EntryEnvironment(string Project, string Environment, bool? ApprovalRequired)
{
	public static IReadOnlyList<EntryEnvironment> Read(Vault vault, EntryName entry, IAgentRules rules)
	{
		ArgumentNullException.ThrowIfNull(vault);
		ArgumentNullException.ThrowIfNull(entry);
		ArgumentNullException.ThrowIfNull(rules);
		IReadOnlyList<string> tags = vault.Tags(entry);
		// A null tag list gives null, while an entry with no member tags gives an empty list.
		if (tags == null) {
			return null;
		}
		List<ValueTuple<string, string>> places = (from tag in (from text in tags select ProjectTag.Read(text)).Where(delegate(ProjectTag tag) {
			return tag.Kind == ProjectTagKind.Member;
		})
			select new ValueTuple<string, string>(tag.Project, tag.Environment)).Distinct().ToList();
		if (places.Count == 0) {
			return Array.Empty<EntryEnvironment>();
		}
		// Approval is required unless project variables are allowed and no live tag applies; if
		// the rules can't be read, the flag stays null.
		bool? approvalRequired = rules.TryRead(out var read, out _) ? read.RuleFor(FieldCategory.ProjectVariable) != CategoryRule.Allow || EnvProfileNames.RequiresLiveApproval(tags) : null;
		List<EntryEnvironment> environments = new List<EntryEnvironment>();
		environments.AddRange(places.Select((ValueTuple<string, string> place) => new EntryEnvironment(place.Item1, place.Item2, approvalRequired)));
		return environments.AsReadOnly();
	}
}
