/*
 * Defines the fixed catalogue of kinds the add chooser offers and what each new item starts with.
 * All sets the order. Common and Kept are copied from All when the type initialises, so reordering
 * All changes both lists. Each choice maps its Template, through switches, to an item kind, the
 * built-in fields to show, preset custom fields and an optional tag.
 */
using Qualelia.Core;

namespace Qualelia.App.ViewModels;

/// <summary>One kind in the add chooser: its template, its label and its catalogue glyph.</summary>
internal sealed record TemplateChoice(ItemTemplate Template, string Label, string Icon)
{
  /// <summary>
  /// Of looks choices up in this list with First, so a template missing here makes Of throw. Common
  /// takes the first five entries, so their position also decides what the unopened chooser shows.
  /// </summary>
  internal static IReadOnlyList<TemplateChoice> All { get; } =
  [
    new TemplateChoice(ItemTemplate.Login, "Login", "globe"),
    new TemplateChoice(ItemTemplate.ApiKey, "API key", "key"),
    new TemplateChoice(ItemTemplate.Environment, "Environment", "braces"),
    new TemplateChoice(ItemTemplate.Card, "Card", "credit-card"),
    new TemplateChoice(ItemTemplate.Note, "Note", "file-text"),
    new TemplateChoice(ItemTemplate.Identity, "Identity", "id-card"),
    new TemplateChoice(ItemTemplate.SshKey, "SSH key", "key-square"),
    new TemplateChoice(ItemTemplate.Server, "Server", "server"),
    new TemplateChoice(ItemTemplate.Database, "Database", "database"),
    new TemplateChoice(ItemTemplate.Wifi, "Wi-Fi", "wifi"),
    new TemplateChoice(ItemTemplate.Blank, "Blank item", "plus"),
  ];

  /// <summary>What the chooser shows unopened: the first five kinds.</summary>
  internal static IReadOnlyList<TemplateChoice> Common { get; } = [.. All.Take(5)];

  /// <summary>The kinds qualelia can store and show, in their catalogue order: every entry but the blank
  /// item, which is an entry shape rather than a kind. What a filter chip lists, so a chip's label, glyph,
  /// and values share this order.</summary>
  internal static IReadOnlyList<TemplateChoice> Kept { get; } = [.. All.Where(choice => choice.Kind != ItemKind.None)];

  internal static TemplateChoice Of(ItemTemplate template) => All.First(choice => choice.Template == template);

  /// <summary>This choice's entry kind; none for the blank item.</summary>
  internal ItemKind Kind => Template switch
  {
    ItemTemplate.Login => ItemKind.Login,
    ItemTemplate.ApiKey => ItemKind.ApiKey,
    ItemTemplate.Environment => ItemKind.Environment,
    ItemTemplate.Card => ItemKind.Card,
    ItemTemplate.Note => ItemKind.SecureNote,
    ItemTemplate.Identity => ItemKind.Identity,
    ItemTemplate.SshKey => ItemKind.SshKey,
    ItemTemplate.Server => ItemKind.Server,
    ItemTemplate.Database => ItemKind.Database,
    ItemTemplate.Wifi => ItemKind.Wifi,
    _ => ItemKind.None,
  };

  /// <summary>
  /// Card, Identity, SshKey and Blank show no built-in fields. The first three rely on CustomFields
  /// instead, and Blank starts with neither.
  /// </summary>
  internal IReadOnlyList<NewItemField> Fields => Template switch
  {
    ItemTemplate.Login => [NewItemField.Username, NewItemField.Password, NewItemField.Url, NewItemField.OneTimeCode],
    ItemTemplate.ApiKey => [NewItemField.Url],
    ItemTemplate.Environment => [NewItemField.Tags],
    ItemTemplate.Note => [NewItemField.Notes],
    ItemTemplate.Server or ItemTemplate.Database =>
      [NewItemField.Username, NewItemField.Password, NewItemField.OneTimeCode],
    ItemTemplate.Wifi => [NewItemField.Password],
    _ => [],
  };

  /// <summary>Preset fields: starter rows beyond the name, carried as custom fields and renameable.</summary>
  internal IReadOnlyList<PresetField> CustomFields => Template switch
  {
    ItemTemplate.Card => [new PresetField("Cardholder name", false), new PresetField("Number", true),
                          new PresetField("Expiration date", false), new PresetField("Security code", true)],
    ItemTemplate.Identity =>
      [new PresetField("First name", false), new PresetField("Last name", false),
       new PresetField("Email", false), new PresetField("Phone", false), new PresetField("Passport number", true)],
    ItemTemplate.SshKey => [new PresetField("Private key", true), new PresetField("Public key", false)],
    ItemTemplate.Wifi => [new PresetField("Network name", false)],
    ItemTemplate.Database => [new PresetField("Port", false), new PresetField("Database", false)],
    _ => [],
  };

  /// <summary>
  /// Only Card and Identity get a tag, and Card's tag reads "Credit Card" rather than its label.
  /// Every other template yields null.
  /// </summary>
  internal string? Tag => Template switch
  {
    ItemTemplate.Card => "Credit Card",
    ItemTemplate.Identity => "Identity",
    _ => null
  };

  /// <summary>The label as a menu item, with an ellipsis because choosing it asks for more.</summary>
  internal string MenuLabel => Label + "…";

  /// <summary>
  /// Returns the bare Label, without the ellipsis that MenuLabel adds.
  /// </summary>
  public override string ToString() => Label;
}
