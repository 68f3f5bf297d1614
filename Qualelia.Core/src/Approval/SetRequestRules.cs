/*
 * Checks a cred.set batch before the person is asked about it. A batch must have two to four
 * items, none may name the attachment field, each must pass the shared credential checks with the
 * one reason, and no item may be given twice.
 */
using System.Linq;
using Qualelia.Core.Ipc;

namespace Qualelia.Core.Approval;

public static class SetRequestRules
{
	public const int MinimumFields = 2;

	public const int MaximumFields = 4;

	/// <summary>
	/// The reason a <c>cred.set</c> request can be refused, if it can.
	/// </summary>
	/// <returns><see langword="null"/> if the request may go on to be asked about.</returns>
	public static CredentialRequestProblem? Check(IReadOnlyList<SetItem> items, string reason)
	{
		ArgumentNullException.ThrowIfNull(items);
		ArgumentNullException.ThrowIfNull(reason);

		// One item or five are refused; two, three and four pass.
		if (items.Count is < MinimumFields or > MaximumFields)
		{
			return new CredentialRequestProblem(
				nameof(items), $"must name {MinimumFields} to {MaximumFields} fields");
		}

		foreach (var item in items)
		{
			// An attachment is not a field a batch may ask about; it has its own request.
			if (string.Equals(item.Field, "attachment", StringComparison.Ordinal))
			{
				return new CredentialRequestProblem(
					"field", "must not be an attachment; ask for one with request_attachment");
			}

			var problem = CredentialRequestRules.Check(item.Entry, item.Field, null, reason);
			if (problem is not null)
			{
				return problem.ByName();
			}
		}

		// Duplicates are judged by SetItem's own equality, and only after every item has passed,
		// so a per-item problem is reported first.
		return items.Count != items.Distinct().Count()
			? new CredentialRequestProblem(nameof(items), "must name each field once")
			: null;
	}
}
