/*
 * Decides whether an engine.save request may be put to a person, returning the first problem
 * found, or null. A request addresses either an item path with a field, or a project, environment
 * and key, and never both.
 */
using Qualelia.Core.Agents;
using Qualelia.Core.Ipc;

namespace Qualelia.Core.Approval;

public static class SaveRequestRules
{
	public const string Password = "password";

	/// <summary>
	/// The reason an <c>engine.save</c> request can be refused, if it can.
	/// </summary>
	/// <remarks>
	/// <para>
	/// This is the whole of what a save may ask for at this boundary, because it is the whole of what a
	/// person is ever shown. The prompt names an entry and a field and the reason means nothing without
	/// them, so every name it cannot read is refused here instead.
	/// </para>
	/// <para>
	/// There is no wildcard field, and <c>attachment</c> is not one of the names this accepts.
	/// </para>
	/// <para>
	/// Reserved-name problems are shaped exactly like unsupported field names so an agent cannot use this as
	/// a probe for the canonical field lists.
	/// </para>
	/// </remarks>
	public static CredentialRequestProblem? Check(SaveRequest request)
	{
		ArgumentNullException.ThrowIfNull(request);

		bool byPath = request.Item.Length > 0 || request.Field.Length > 0;
		bool byLocation = request.Project.Length > 0 || request.Environment.Length > 0 || request.Key.Length > 0;

		// This is true when parts of both forms are given, or when nothing at all is.
		if (byPath == byLocation)
		{
			return new CredentialRequestProblem(
				"item", "names an item and a field, or an environment, a stage and a key, and not both");
		}

		if (byLocation)
		{
			if (request.Project.Length > 0 && request.Environment.Length > 0 && request.Key.Length > 0)
			{
				return CredentialRequestRules.Check("project", Password, request.Reason)?.ByName();
			}

			// A request with a key but no project, for example, reaches here and is refused.
			return new CredentialRequestProblem(
				"project", "goes with an environment and a key");
		}

		// Password is passed as the field, so this call checks the item and the reason; the
		// requested field is checked below.
		var problem = CredentialRequestRules.Check(request.Item, Password, request.Reason);
		if (problem is not null)
		{
			return problem.ByName();
		}

		if (EntryHandle.Classify(request.Item) != EntryAddressKind.Path)
		{
			return new CredentialRequestProblem(
				"item", "is the item's path, such as work/github");
		}

		// The field must be exactly "password", compared ordinally, or an agent custom name that
		// is not a passkey field.
		if (!string.Equals(request.Field, Password, StringComparison.Ordinal)
			&& (!CredentialFields.IsAgentCustom(request.Field) || FieldCategories.IsPasskey(request.Field)))
		{
			return new CredentialRequestProblem(
				"field", "is password or a custom field's name");
		}

		return null;
	}
}
