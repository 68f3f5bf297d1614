/*
 * Exposes each piece of localized interface text as a static property that looks up a key of the
 * same spelling in the embedded Strings resources every time it is read. Every getter passes its
 * literal key and the current UI culture to the one shared ResourceManager held in Manager. That
 * manager searches the resources for that culture, then falls back through the parent cultures to
 * the neutral resources. Nothing is cached here, so a change to CultureInfo.CurrentUICulture shows
 * on the next read of any property. Manager is the only state, and reads can happen in any order
 * because each one stands alone.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using System.Reflection;
using System.Resources;

namespace Qualelia.App.Resources
{
    /// <summary>
    /// A static holder with no instances and no per-property state. Every member reaches its text
    /// through Manager, so that one property is the only thing that must be set up before any
    /// string can be read.
    /// </summary>
    public static class Strings
    {
        /// <summary>
        /// Loads the embedded resource whose base name is "Qualelia.App.Resources.Strings" from the
        /// assembly that defines this class; satellite assemblies for other cultures are found
        /// relative to that same assembly. The initializer runs once, before the first property
        /// read. The setter is internal, so code in this assembly can swap in another
        /// ResourceManager, and every getter uses it on its next read because none keeps its own
        /// reference. ResourceManager keeps the resource sets it has loaded, so repeated reads do
        /// not reload them.
        /// </summary>
        internal static ResourceManager Manager { get; set; } = new global::System.Resources.ResourceManager("Qualelia.App.Resources.Strings", typeof(Qualelia.App.Resources.Strings).Assembly);

        /// <summary>
        /// Every property below has this same shape: a literal key goes unchanged to
        /// Manager.GetString together with the current UI culture. The key is a separate string
        /// from the property name, so renaming the property leaves the key as it was, and changing
        /// only the key breaks the lookup. GetString matches keys case-sensitively by default and
        /// returns null when no culture in the fallback chain holds the key.
        /// </summary>
        public static string ANameIsUpTo64CharactersWithNoQuoteOrSlash
        {
            // There is no backing field behind this property, so nothing is kept between reads and
            // every access runs the lookup again through whatever Manager holds at that moment.
            get
            {
                // CurrentUICulture is read at the moment of each call, from the calling context.
                // The same property read under two different UI cultures can therefore return two
                // different texts.
                return Manager.GetString("ANameIsUpTo64CharactersWithNoQuoteOrSlash", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// This key and the next one share the same long prefix and differ only in their
        /// six-character suffix. Each is its own resource entry, and the resources must carry both
        /// spelled exactly as written here.
        /// </summary>
        public static string AProjectIsTheItemsInYourX4fbb7f
        {
            // The getter body is the only code here, and the class has no setter and no argument,
            // so callers cannot pass a culture; the text always follows CurrentUICulture.
            get
            {
                // Manager must be non-null when this runs. Setting the internal property to null
                // makes this line, and every other getter, throw NullReferenceException.
                return Manager.GetString("AProjectIsTheItemsInYourX4fbb7f", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The partner of the key above. A lookup under one suffix never falls back to the other;
        /// it returns whatever the resources hold for this exact key, or null.
        /// </summary>
        public static string AProjectIsTheItemsInYourX9f49b8
        {
            // The shape is the same as the getter above. Only the literal key differs, and that
            // literal alone decides which entry is read.
            get
            {
                // When no resource set can be found for any culture, including the neutral one,
                // GetString throws MissingManifestResourceException rather than returning null.
                return Manager.GetString("AProjectIsTheItemsInYourX9f49b8", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A plain lookup with no arguments. Any text a caller wants to build around it is added by
        /// that caller, not by this getter.
        /// </summary>
        public static string ARecordDoesntMatch
        {
            // Reading this property has no side effects beyond the resource set that
            // ResourceManager may load on the first lookup for a culture.
            get
            {
                // The "Doesnt" spelling, with no apostrophe, is part of the key, and the resource
                // entry must use the same letters.
                return Manager.GetString("ARecordDoesntMatch", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A long key that reads as a whole sentence. Its entry is found only by this exact letter
        /// sequence.
        /// </summary>
        public static string ASyncToolKeptThisCopyBecauseTwoDevicesSavedAtOnce
        {
            // As with every getter here, the culture is read when the property is accessed, not
            // when the class is initialized.
            get
            {
                // If the stored value under this key is not a string, GetString throws
                // InvalidOperationException instead of returning text.
                return Manager.GetString("ASyncToolKeptThisCopyBecauseTwoDevicesSavedAtOnce", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The six-character suffix is part of the key. No shorter key with the same prefix exists
        /// in this class, yet the resource entry still has to be named with the suffix included.
        /// </summary>
        public static string ATokenLetsAScriptOrCIX41bca7
        {
            // Reading this property does not touch any token or script. It only asks Manager for
            // text.
            get
            {
                // The "CI" in capitals and the suffix are both part of the key. A resource named
                // "AtokenLets…" with different case would not match.
                return Manager.GetString("ATokenLetsAScriptOrCIX41bca7", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// This key names text only. Nothing here checks whether another tool is running.
        /// </summary>
        public static string AToolAlreadyRunningKeepsItsVault
        {
            get
            {
                // The returned string is whatever the resources hold. It may be null, so a caller
                // that concatenates or measures it must allow for that.
                return Manager.GetString("AToolAlreadyRunningKeepsItsVault", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A key phrased as a sentence. Its length has no effect on the lookup.
        /// </summary>
        public static string AVaultIsAnEncryptedFile
        {
            get
            {
                // No encryption happens here. The getter returns stored text for the key
                // "AVaultIsAnEncryptedFile".
                return Manager.GetString("AVaultIsAnEncryptedFile", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The product name inside the key is just part of the name. The getter inserts no product
        /// name of its own.
        /// </summary>
        public static string AboutQualelia
        {
            get
            {
                // Each read goes through Manager, so text for this key can change between reads if
                // CurrentUICulture changes.
                return Manager.GetString("AboutQualelia", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// AboutQualelia above and this key are two separate entries, even if a culture gives them
        /// the same text.
        /// </summary>
        public static string AboutWindowTitle
        {
            get
            {
                // A title key read like any other. Any window that shows it must read the property
                // again to pick up a culture change.
                return Manager.GetString("AboutWindowTitle", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// One-word keys such as this one go through the same lookup as the long sentence-like
        /// keys; key length makes no difference to GetString.
        /// </summary>
        public static string Account
        {
            // The same lookup as every other property: one key, the current UI culture, and
            // fallback to parent cultures.
            get
            {
                // "Account" and "AllAccounts" are separate entries. Reading this one never returns
                // the other's text.
                return Manager.GetString("Account", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// One-word key; the match is case-sensitive, so the entry must be spelled "Action" with a
        /// capital A.
        /// </summary>
        public static string Action
        {
            get
            {
                // Returns null when no culture in the chain holds "Action". The getter supplies no
                // default.
                return Manager.GetString("Action", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Activity, ActivityCheckedNoRecordsYet and ActivityCheckedOneRecordWasEdited are three
        /// unrelated entries as far as the lookup goes.
        /// </summary>
        public static string Activity
        {
            get
            {
                // A plain read; nothing about any activity log is read or counted here.
                return Manager.GetString("Activity", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// This key and the next one name two separate entries. This class never chooses between
        /// them; it only returns the text for whichever key a caller reads.
        /// </summary>
        public static string ActivityCheckedNoRecordsYet
        {
            // The key contains no count. Which of the two ActivityChecked keys is shown is up to
            // the caller.
            get
            {
                // The culture used is the one current at this call, which can differ from the
                // culture used for a neighbouring read.
                return Manager.GetString("ActivityCheckedNoRecordsYet", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Read independently of the key above. If the current culture lacks this entry, the
        /// fallback finds it in a parent culture, so a partly translated set can mix languages
        /// between neighbouring strings.
        /// </summary>
        public static string ActivityCheckedOneRecordWasEdited
        {
            // Each ActivityChecked key resolves on its own, so one can come from a specific
            // culture and the other from the neutral set.
            get
            {
                // "One" in the key is a word, not a number that this code reads.
                return Manager.GetString("ActivityCheckedOneRecordWasEdited", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A single-word key read through Manager. No formatting is applied to the result.
        /// </summary>
        public static string Actor
        {
            get
            {
                // If this entry exists only in the neutral resources, every UI culture receives
                // the neutral text.
                return Manager.GetString("Actor", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The two words in the key are joined with no separator. The resource entry must be named
        /// the same way.
        /// </summary>
        public static string ActualSize
        {
            get
            {
                // No size is measured; the getter only returns the stored text for "ActualSize".
                return Manager.GetString("ActualSize", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// This key, AddField and AddFieldLabel below are three distinct entries. Reading one never
        /// gives the text of another, even if their texts happen to match in some language.
        /// </summary>
        public static string AddAField
        {
            // The "A" between "Add" and "Field" is part of the key and separates it from AddField.
            get
            {
                // Reading this never consults AddField or AddFieldLabel, even when this entry is
                // absent.
                return Manager.GetString("AddAField", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The stage names in the key are part of its spelling only. No stage is created or listed
        /// here.
        /// </summary>
        public static string AddAStageSuchAsStagingOrProd
        {
            get
            {
                // Returns the stored text for this exact key under the current UI culture, or
                // null.
                return Manager.GetString("AddAStageSuchAsStagingOrProd", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The capitals inside "YubiKey" must match the resource entry letter for letter.
        /// </summary>
        public static string AddAYubiKey
        {
            get
            {
                // No hardware is queried here. This is a text lookup only.
                return Manager.GetString("AddAYubiKey", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// This key and AddAttachmentLabel right after it are looked up separately, so each needs
        /// its own entry in every culture that translates it.
        /// </summary>
        public static string AddAttachment
        {
            // AddAttachment and AddAttachmentLabel may hold different texts in one culture and the
            // same text in another. The code does not care.
            get
            {
                // Returns null if no culture in the fallback chain defines "AddAttachment".
                return Manager.GetString("AddAttachment", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The "Label" ending is part of the key. Dropping it would read AddAttachment instead.
        /// </summary>
        public static string AddAttachmentLabel
        {
            get
            {
                // A plain lookup; callers bind or display the result themselves.
                return Manager.GetString("AddAttachmentLabel", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A distinct key from AddAFieldabove and AddFieldLabel next, so removing any one of the
        /// three from the resources affects only its own property.
        /// </summary>
        public static string AddField
        {
            // A short key with no article, distinct from AddAField. The two are resolved
            // independently.
            get
            {
                // Case-sensitive match: "Addfield" in the resources would not satisfy this lookup.
                return Manager.GetString("AddField", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The "Label" ending is part of the key, so the resource entry must carry it too;
        /// GetString does no trimming or partial matching.
        /// </summary>
        public static string AddFieldLabel
        {
            // Any trailing punctuation in the label comes from the stored text, not from this
            // getter.
            get
            {
                // The same culture rule as elsewhere: the UI culture at the moment of the read.
                return Manager.GetString("AddFieldLabel", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The contraction "It" and "For" both sit inside the key. The entry must be named
        /// "AddItForMe" exactly.
        /// </summary>
        public static string AddItForMe
        {
            get
            {
                // No item is added here. The property only returns text.
                return Manager.GetString("AddItForMe", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "AddItem" and "NewItem" are different entries; renaming one does not affect the other.
        /// </summary>
        public static string AddItem
        {
            get
            {
                // Returns the stored text unchanged, or null when the key is absent from every
                // culture in the chain.
                return Manager.GetString("AddItem", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Spelled with "OneTime" as a single run of words. The resource entry must match that
        /// spelling letter for letter, because the match is case-sensitive.
        /// </summary>
        public static string AddOneTimeCode
        {
            // "AddOneTimeCode" and "OneTimeCode" are two keys. Neither is derived from the other.
            get
            {
                // A plain lookup without arguments.
                return Manager.GetString("AddOneTimeCode", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// AddStage and AddStageLabel are separate entries, each needing its own translation.
        /// </summary>
        public static string AddStage
        {
            get
            {
                // Returns the text for "AddStage" under the current UI culture.
                return Manager.GetString("AddStage", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The "Label" ending keeps this entry apart from AddStage.
        /// </summary>
        public static string AddStageLabel
        {
            get
            {
                // Nothing is appended to the stored text.
                return Manager.GetString("AddStageLabel", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// AddTag, ChangeTag, RemoveTag and RestoreTag are four separate lookups.
        /// </summary>
        public static string AddTag
        {
            get
            {
                // The tag itself is not part of the lookup; any tag name is added by the caller.
                return Manager.GetString("AddTag", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Items" in the key has no apostrophe. The resource name must match it exactly.
        /// </summary>
        public static string AddToAnItemsField
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("AddToAnItemsField", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// AddToFavorites and RemoveFromFavorites are independent entries. Toggling between them is
        /// the caller's choice.
        /// </summary>
        public static string AddToFavorites
        {
            get
            {
                // A read under the current UI culture with fallback to parent cultures.
                return Manager.GetString("AddToFavorites", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// AddToItem and AddToAnItemsField are separate keys despite sharing their opening words.
        /// </summary>
        public static string AddToItem
        {
            get
            {
                // Plain lookup; nothing is added to any item.
                return Manager.GetString("AddToItem", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// AddToVault and AddVaultLabel are different keys, with the words in a different order.
        /// </summary>
        public static string AddToVault
        {
            get
            {
                // Returns the stored text for "AddToVault".
                return Manager.GetString("AddToVault", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// This key and AddValueReplaceValue next are unrelated entries, though one name is the
        /// start of the other; keys are compared whole, never by prefix.
        /// </summary>
        public static string AddValue
        {
            // When both AddValue and AddValueReplaceValue are read, they come from two entries
            // that may resolve in different cultures.
            get
            {
                // The word "Value" here is a literal part of the key, not a value the getter fills
                // in.
                return Manager.GetString("AddValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" appears twice in this key. Both are literal letters, and the getter performs no
        /// substitution.
        /// </summary>
        public static string AddValueReplaceValue
        {
            get
            {
                // If the stored text holds placeholders, they come back untouched and any filling
                // is left to the caller.
                return Manager.GetString("AddValueReplaceValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// AddVariable and NewVariableName are separate entries.
        /// </summary>
        public static string AddVariable
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("AddVariable", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "AddVaultLabel" differs from AddToVault in both wording and ending; each must exist
        /// under its own name.
        /// </summary>
        public static string AddVaultLabel
        {
            get
            {
                // Looked up under the current UI culture.
                return Manager.GetString("AddVaultLabel", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// AgentAccess and Agents are separate keys sharing the word "Agent".
        /// </summary>
        public static string AgentAccess
        {
            get
            {
                // A plain text lookup; no access rule is read here.
                return Manager.GetString("AgentAccess", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// AgentSettingsLabel is not the same key as Settings or SettingsLabel.
        /// </summary>
        public static string AgentSettingsLabel
        {
            get
            {
                // The "Label" ending is part of the key.
                return Manager.GetString("AgentSettingsLabel", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The plural "Agents" is a different key from any singular form, and no singular key is
        /// read here.
        /// </summary>
        public static string Agents
        {
            get
            {
                // Returns the stored text for "Agents".
                return Manager.GetString("Agents", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A long key built from a whole phrase. Its length has no limit that matters to
        /// ResourceManager, but every letter must match the resource entry.
        /// </summary>
        public static string AgentsAlwaysSeeAnItemsTitleGroupTagsAndURL
        {
            // No item, title, group, tag or address is read here. The words only name the entry.
            get
            {
                // "URL" at the end is in capitals. A lowercase "Url" would name a different entry.
                return Manager.GetString("AgentsAlwaysSeeAnItemsTitleGroupTagsAndURL", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// This key describes a rule in words only. The getter applies no rule.
        /// </summary>
        public static string AgentsAreAskedEveryTimeForAProtectedStage
        {
            get
            {
                // Returns the text or null under the current UI culture.
                return Manager.GetString("AgentsAreAskedEveryTimeForAProtectedStage", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The apostrophes are dropped in "Cant" and "Its" inside the key, and the resource entry
        /// must be spelled the same way.
        /// </summary>
        public static string AgentsCantReachThisVaultSoItsConnectionsCantChange
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("AgentsCantReachThisVaultSoItsConnectionsCantChange", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A long key distinct from AgentsSeeHostsAndReferences below, though both mention hosts
        /// and references.
        /// </summary>
        public static string AgentsSeeAnItemsHostFieldAndWhichItemsItReferences
        {
            get
            {
                // Returns the stored text for this full key.
                return Manager.GetString("AgentsSeeAnItemsHostFieldAndWhichItemsItReferences", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The shorter of the two host-and-reference keys. It is not a prefix lookup of the longer
        /// one.
        /// </summary>
        public static string AgentsSeeHostsAndReferences
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("AgentsSeeHostsAndReferences", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// AgentsSeeUsernames, CanSeeUsernames and ShowUsernamesToAgents are three independent
        /// entries.
        /// </summary>
        public static string AgentsSeeUsernames
        {
            get
            {
                // Looked up under the current UI culture.
                return Manager.GetString("AgentsSeeUsernames", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The key is a sentence; nothing is shared between agents by this code.
        /// </summary>
        public static string AgentsWithTheSameNameShareRules
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("AgentsWithTheSameNameShareRules", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Agree and the three Agreeing keys below are four separate entries.
        /// </summary>
        public static string Agree
        {
            get
            {
                // A one-word key read through Manager.
                return Manager.GetString("Agree", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Each Agreeing key is read separately, so their texts can resolve in different cultures
        /// when translations are partial.
        /// </summary>
        public static string AgreeingMakesTheShareLink
        {
            get
            {
                // No link is made here. Only text is returned.
                return Manager.GetString("AgreeingMakesTheShareLink", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "AgreeingSendsYourSignInLink".
        /// </summary>
        public static string AgreeingSendsYourSignInLink
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("AgreeingSendsYourSignInLink", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Nothing is switched on by this read. The key only names text.
        /// </summary>
        public static string AgreeingTurnsCrashReportsOn
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("AgreeingTurnsCrashReportsOn", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// This key and the three that follow (AllAccounts, AllItems, AllVaults) are separate
        /// entries; none of them is derived from "All" at run time.
        /// </summary>
        public static string All
        {
            // "All" is the shortest of the All-prefixed keys, and its lookup is whole-key like
            // every other.
            get
            {
                // Returns the stored text for "All" under the current UI culture.
                return Manager.GetString("All", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A separate entry from Account and from All.
        /// </summary>
        public static string AllAccounts
        {
            get
            {
                // Plain lookup; no accounts are enumerated.
                return Manager.GetString("AllAccounts", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// AllItems and Items are different keys.
        /// </summary>
        public static string AllItems
        { 
            get
            {
                // Returns the stored text for "AllItems".
                return Manager.GetString("AllItems", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// AllVaults, Vaults and RecentVaults are three unrelated entries for the lookup.
        /// </summary>
        public static string AllVaults
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("AllVaults", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// This key and Allowed, AllowedByRule, AllowedOnce and AlwaysAllowed below are five
        /// independent lookups, each resolved through the same fallback chain.
        /// </summary>
        public static string Allow
        {
            // Allow, AllowWithoutAsking and the Allowed keys are all separate; none is formed from
            // "Allow" at run time.
            get
            {
                // No permission is granted here. The getter only reads text.
                return Manager.GetString("Allow", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A key spelled as one run of words. The resource entry must match it.
        /// </summary>
        public static string AllowWithoutAsking
        {
            get
            {
                // Returns the stored text for "AllowWithoutAsking".
                return Manager.GetString("AllowWithoutAsking", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A separate entry from Allow above. Where a culture translates one and not the other,
        /// each falls back on its own.
        /// </summary>
        public static string Allowed
        { 
            // The past tense makes this a different key from Allow.
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("Allowed", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "AllowedByRule" is separate from "Rules" and "RulesPrecedence".
        /// </summary>
        public static string AllowedByRule
        {
            get
            {
                // Looked up under the current UI culture.
                return Manager.GetString("AllowedByRule", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// AllowedOnce and AlwaysAllowed are separate entries. The getter knows nothing about how
        /// often something was allowed.
        /// </summary>
        public static string AllowedOnce
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("AllowedOnce", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The "Value" ending is part of the key. No value is inserted by this getter.
        /// </summary>
        public static string AlsoChangesValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("AlsoChangesValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// AlsoOnValue and AlsoChangesValue share a prefix but are looked up whole and separately.
        /// </summary>
        public static string AlsoOnValue
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("AlsoOnValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A distinct key from Allowed and AllowedOnce.
        /// </summary>
        public static string AlwaysAllowed
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("AlwaysAllowed", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// AlwaysAnswers and AnsweringAgents are different entries.
        /// </summary>
        public static string AlwaysAnswers
        {
            get
            {
                // Returns the stored text for "AlwaysAnswers".
                return Manager.GetString("AlwaysAnswers", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Devices" and "Werent" are written without apostrophes inside the key.
        /// </summary>
        public static string AnotherDevicesChangesWerentMerged
        {
            get
            {
                // No merge is attempted here; the getter returns text.
                return Manager.GetString("AnotherDevicesChangesWerentMerged", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A sentence-like key; no program or extension is inspected.
        /// </summary>
        public static string AnotherProgramAnswersItsExtension
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("AnotherProgramAnswersItsExtension", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A long key with apostrophes dropped ("Wasnt"). The entry must be spelled the same way.
        /// </summary>
        public static string AnotherProgramSavedThisVaultSoItWasntStrengthened
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("AnotherProgramSavedThisVaultSoItWasntStrengthened", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from Agents and AlwaysAnswers.
        /// </summary>
        public static string AnsweringAgents
        {
            get
            {
                // Returns the stored text for "AnsweringAgents".
                return Manager.GetString("AnsweringAgents", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Api" is written with only its first letter capital, unlike keys such as "URL" and
        /// "TOTP" that are all capitals.
        /// </summary>
        public static string ApiKeys
        {
            get
            {
                // Returns the stored text for "ApiKeys".
                return Manager.GetString("ApiKeys", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A one-word key read through Manager.
        /// </summary>
        public static string Apply
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("Apply", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No approval is checked here; only text is read.
        /// </summary>
        public static string ApprovalRequired
        {
            get
            {
                // Looked up under the current UI culture.
                return Manager.GetString("ApprovalRequired", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// This key and AskEveryTime just below are two entries read in the same way; the getter
        /// never joins or shortens keys.
        /// </summary>
        public static string Ask
        {
            // "Ask" is the shorter of two keys, and the longer one is not read as a fallback.
            get
            {
                // Returns the stored text for "Ask".
                return Manager.GetString("Ask", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from Ask and from AgentsAreAskedEveryTimeForAProtectedStage.
        /// </summary>
        public static string AskEveryTime
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("AskEveryTime", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The suffix keeps this key apart from any other with the same wording at its start. The
        /// resources must spell it out in full.
        /// </summary>
        public static string AskTheShareServerHowManyViewsXbaa6a2
        {
            // No server is contacted by this getter; it only reads the stored text.
            get
            {
                // The suffix after "Views" belongs to the key and must be kept in the resources.
                return Manager.GetString("AskTheShareServerHowManyViewsXbaa6a2", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A sentence-like key; nothing is sent from here.
        /// </summary>
        public static string AskWhoeverSentItForANewLink
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("AskWhoeverSentItForANewLink", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The number inside the key is only part of its name. Nothing in this getter checks a
        /// length or counts characters; it returns the stored text as it is.
        /// </summary>
        public static string AtLeast20CharactersSuchAsSixGeneratedWords
        {
            // The digits "20" sit inside the key and are matched as characters like any others.
            get
            {
                // Returns the stored text for the full key, digits included.
                return Manager.GetString("AtLeast20CharactersSuchAsSixGeneratedWords", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Attachment is separate from AddAttachment and RemoveAttachment.
        /// </summary>
        public static string Attachment
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("Attachment", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Back" and "BackToValue" are two keys. Neither falls back to the other.
        /// </summary>
        public static string Back
        {
            get
            {
                // Returns the stored text for "Back".
                return Manager.GetString("Back", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" is literal key text here. The getter inserts nothing.
        /// </summary>
        public static string BackToValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("BackToValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Backups and LearnMoreAboutBackups are separate entries.
        /// </summary>
        public static string Backups
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("Backups", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Block is a separate key from Denied and from the Allow keys.
        /// </summary>
        public static string Block
        {
            get
            {
                // Returns the stored text for "Block".
                return Manager.GetString("Block", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A key of four words run together; the resource entry must match.
        /// </summary>
        public static string BringAllToFront
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("BringAllToFront", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Browser, Browsers and YourBrowser are three separate entries.
        /// </summary>
        public static string Browser
        {
            get
            {
                // Returns the stored text for "Browser".
                return Manager.GetString("Browser", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The getter does no platform or feature check; the words only name the entry.
        /// </summary>
        public static string BrowserFillIsNotAvailableHere
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("BrowserFillIsNotAvailableHere", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The plural key is resolved independently of the singular one.
        /// </summary>
        public static string Browsers
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("Browsers", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// CanSee and the three longer CanSee keys are separate lookups.
        /// </summary>
        public static string CanSee
        {
            get
            {
                // Returns the stored text for "CanSee".
                return Manager.GetString("CanSee", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Distinct from AgentsSeeHostsAndReferences and HostsAndReferences.
        /// </summary>
        public static string CanSeeHostsAndReferences
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("CanSeeHostsAndReferences", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// CanSeeUsernames and CanSeeUsernamesOnRequest share a prefix but not an entry.
        /// </summary>
        public static string CanSeeUsernames
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("CanSeeUsernames", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The longer key is not built from CanSeeUsernames at run time.
        /// </summary>
        public static string CanSeeUsernamesOnRequest
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("CanSeeUsernamesOnRequest", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A common word read through the same manager as every other key. There is no fallback to
        /// built-in platform text for it; if the entry is missing everywhere, the result is null.
        /// </summary>
        public static string Cancel
        {
            // The key is spelled with one capital, "Cancel", and case must match.
            get
            {
                // Returns the stored text for "Cancel" under the current UI culture.
                return Manager.GetString("Cancel", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Cant" in the key has no apostrophe. Nothing is read from disk here.
        /// </summary>
        public static string CantRead
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("CantRead", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A one-word plural key.
        /// </summary>
        public static string Cards
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("Cards", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// ChangeEllipsis further down is a different key. Which of the two a caller shows is
        /// decided outside this class.
        /// </summary>
        public static string Change
        {
            // "Change" is the shortest of the many Change-prefixed keys and is matched whole.
            get
            {
                // Returns the stored text for "Change".
                return Manager.GetString("Change", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from VaultAccess and AgentAccess.
        /// </summary>
        public static string ChangeAccess
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ChangeAccess", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// ChangeDefaults and UseTheDefaults are unrelated entries for the lookup.
        /// </summary>
        public static string ChangeDefaults
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("ChangeDefaults", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The "Ellipsis" ending is part of the key. This getter adds no characters of its own; any
        /// trailing dots come from the stored text.
        /// </summary>
        public static string ChangeEllipsis
        {
            // Any trailing dots come from the stored text, so a translation decides its own
            // punctuation.
            get
            {
                // Returns the stored text for "ChangeEllipsis".
                return Manager.GetString("ChangeEllipsis", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// ChangeFolderLabel and ChooseFolderLabel are two keys.
        /// </summary>
        public static string ChangeFolderLabel
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ChangeFolderLabel", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A separate key from EachKindsDefault and VariesByKind.
        /// </summary>
        public static string ChangeKind
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("ChangeKind", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// ChangeLabel is not Change with a suffix added at run time; it is its own entry.
        /// </summary>
        public static string ChangeLabel
        {
            get
            {
                // Returns the stored text for "ChangeLabel".
                return Manager.GetString("ChangeLabel", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// ChangePasswordLabel and NewPassword are separate entries.
        /// </summary>
        public static string ChangePasswordLabel
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ChangePasswordLabel", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// One of four Tag-action keys, each read on its own.
        /// </summary>
        public static string ChangeTag
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ChangeTag", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "ChangeToValue" and "ChangeValue" differ by "To", and each names its own entry.
        /// </summary>
        public static string ChangeToValue
        {
            get
            {
                // Returns the stored text unchanged; any value is supplied by the caller.
                return Manager.GetString("ChangeToValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "ChangeValue"; nothing is substituted here.
        /// </summary>
        public static string ChangeValue
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("ChangeValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No unlock method is changed here. The key only names text.
        /// </summary>
        public static string ChangeWhatUnlocksThisVault
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ChangeWhatUnlocksThisVault", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Past tense "Changed" keeps this entry apart from ChangeValue.
        /// </summary>
        public static string ChangedValue
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("ChangedValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from AnotherDevicesChangesWerentMerged.
        /// </summary>
        public static string ChangesFromAnotherDevice
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ChangesFromAnotherDevice", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A one-word key; no progress state is tracked here.
        /// </summary>
        public static string Changing
        {
            get
            {
                // Returns the stored text for "Changing".
                return Manager.GetString("Changing", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Characters, Digits, Letters, Symbols and Words are each separate entries.
        /// </summary>
        public static string Characters
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Characters", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The three CheckForUpdates keys are separate entries that share a prefix.
        /// </summary>
        public static string CheckForUpdatesAutomatically
        {
            get
            {
                // No update check is started here; the getter returns text.
                return Manager.GetString("CheckForUpdatesAutomatically", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The "Help" ending names a separate entry.
        /// </summary>
        public static string CheckForUpdatesHelp
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("CheckForUpdatesHelp", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Distinct from CheckNow and CheckingForUpdates.
        /// </summary>
        public static string CheckForUpdatesNow
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("CheckForUpdatesNow", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No log is read or checked here.
        /// </summary>
        public static string CheckLogIntegrity
        {
            get
            {
                // Returns the stored text for "CheckLogIntegrity".
                return Manager.GetString("CheckLogIntegrity", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// CheckNow and CheckForUpdatesNow are unrelated entries for the lookup.
        /// </summary>
        public static string CheckNow
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("CheckNow", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// CheckStatus and CheckingStatus differ in tense and are separate keys.
        /// </summary>
        public static string CheckStatus
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("CheckStatus", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// CheckThisBackup and CheckingThisBackup are looked up independently.
        /// </summary>
        public static string CheckThisBackup
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("CheckThisBackup", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A long sentence-like key. The getter makes no change to anything.
        /// </summary>
        public static string CheckedOnThisComputerNothingChangesUntilYouChoose
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("CheckedOnThisComputerNothingChangesUntilYouChoose", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Checking" forms are separate keys from their "Check" counterparts.
        /// </summary>
        public static string CheckingForUpdates
        {
            get
            {
                // Returns the stored text for "CheckingForUpdates".
                return Manager.GetString("CheckingForUpdates", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text or null for "CheckingStatus".
        /// </summary>
        public static string CheckingStatus
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("CheckingStatus", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No link is checked here; the key only names text.
        /// </summary>
        public static string CheckingTheLink
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("CheckingTheLink", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from CheckThisBackup; each needs its own translation.
        /// </summary>
        public static string CheckingThisBackup
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("CheckingThisBackup", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Choose is the shortest Choose-prefixed key and is matched whole.
        /// </summary>
        public static string Choose
        {
            get
            {
                // Returns the stored text for "Choose".
                return Manager.GetString("Choose", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// This key and ChooseAKeyFile and ChooseKeyFile below are separate entries, the last two
        /// differing only by the "A" in the middle.
        /// </summary>
        public static string ChooseAFileToAttach
        {
            // No file picker is opened here; only text is read.
            get
            {
                // Returns the stored text.
                return Manager.GetString("ChooseAFileToAttach", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Differs from ChooseKeyFile only by one letter "A" within the key. Both must exist in the
        /// resources under exactly these spellings.
        /// </summary>
        public static string ChooseAKeyFile
        {
            // The article "A" is matched as a character of the key like any other.
            get
            {
                // Returns the stored text for "ChooseAKeyFile", never that of ChooseKeyFile.
                return Manager.GetString("ChooseAKeyFile", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "AnItem" is run together in the key; the entry must match.
        /// </summary>
        public static string ChooseAnItemToSeeItHere
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("ChooseAnItemToSeeItHere", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from ChooseAFileToAttach.
        /// </summary>
        public static string ChooseAnotherFile
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ChooseAnotherFile", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The "Label" ending keeps this separate from any unlabelled form.
        /// </summary>
        public static string ChooseFolderLabel
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ChooseFolderLabel", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The shorter partner of ChooseAKeyFile; the two are never merged.
        /// </summary>
        public static string ChooseKeyFile
        {
            get
            {
                // Returns the stored text for "ChooseKeyFile".
                return Manager.GetString("ChooseKeyFile", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Items" without an apostrophe is part of the key.
        /// </summary>
        public static string ChooseShareInAnItemsMenuToMakeOne
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("ChooseShareInAnItemsMenuToMakeOne", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No folder is chosen here; the getter returns text.
        /// </summary>
        public static string ChooseTheFolderThisProjectLivesIn
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ChooseTheFolderThisProjectLivesIn", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Env" in the key is three letters with only the first capital; case must match.
        /// </summary>
        public static string ChooseTheFolderWithTheEnv
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("ChooseTheFolderWithTheEnv", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from ChooseTheFolderThisProjectLivesIn despite similar wording.
        /// </summary>
        public static string ChooseTheProjectsDirectory
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ChooseTheProjectsDirectory", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// ClearMenu, ClearNow and ClearSearch are three entries.
        /// </summary>
        public static string ClearMenu
        {
            get
            {
                // Returns the stored text for "ClearMenu".
                return Manager.GetString("ClearMenu", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Nothing is cleared here; the getter reads text.
        /// </summary>
        public static string ClearNow
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("ClearNow", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "ClearSearch".
        /// </summary>
        public static string ClearSearch
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ClearSearch", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from ClearNow and TheClipboardClearsItself.
        /// </summary>
        public static string ClearTheClipboardNow
        {
            get
            {
                // No clipboard is touched by this getter.
                return Manager.GetString("ClearTheClipboardNow", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The key ends in a capital S right after "Value". Because GetString matches
        /// case-sensitively by default, a resource entry spelled with a lowercase s would not be
        /// found.
        /// </summary>
        public static string ClearsInValueS
        {
            // As written, the key ends "ValueS", so "Value" and the final "S" are both literal
            // parts of the name.
            get
            {
                // Returns the stored text unchanged; any value is filled in by the caller.
                return Manager.GetString("ClearsInValueS", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Close is separate from CloseWindow and CloseVault.
        /// </summary>
        public static string Close
        {
            get
            {
                // Returns the stored text for "Close".
                return Manager.GetString("Close", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No share is closed here; the key only names text.
        /// </summary>
        public static string CloseTheOpenShareFirst
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("CloseTheOpenShareFirst", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from Dismiss and Close.
        /// </summary>
        public static string CloseThisMessage
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("CloseThisMessage", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No vault is closed by this read.
        /// </summary>
        public static string CloseVault
        {
            get
            {
                // Returns the stored text for "CloseVault".
                return Manager.GetString("CloseVault", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "CloseWindow".
        /// </summary>
        public static string CloseWindow
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("CloseWindow", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The key states a behaviour in words only; the getter does not affect whether anything
        /// keeps running.
        /// </summary>
        public static string ClosingTheWindowKeepsQualeliaRunning
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ClosingTheWindowKeepsQualeliaRunning", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A sentence-like key read like the others.
        /// </summary>
        public static string ComesBackAtTheTopLevel
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("ComesBackAtTheTopLevel", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// ConfigurationCopied and CopyTheConfiguration are separate entries.
        /// </summary>
        public static string ConfigurationCopied
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ConfigurationCopied", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Confirm and the ConfirmMasterPassword keys are separate lookups.
        /// </summary>
        public static string Confirm
        {
            get
            {
                // Returns the stored text for "Confirm".
                return Manager.GetString("Confirm", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// ConfirmMasterPassword and ConfirmNewMasterPassword differ only by "New" and are separate
        /// entries.
        /// </summary>
        public static string ConfirmMasterPassword
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ConfirmMasterPassword", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Neither this key nor ConfirmMasterPassword stands in for the other.
        /// </summary>
        public static string ConfirmNewMasterPassword
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("ConfirmNewMasterPassword", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" is literal key text. Nothing is removed here.
        /// </summary>
        public static string ConfirmRemovingThePairingValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("ConfirmRemovingThePairingValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// This key and ConnectAnAIToolEllipsis next are two entries. The upper-case "AI" in both
        /// must match the resource names exactly.
        /// </summary>
        public static string ConnectAnAITool
        {
            // No connection is made here; the getter returns text.
            get
            {
                // Returns the stored text for "ConnectAnAITool".
                return Manager.GetString("ConnectAnAITool", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The same wording as the key above plus "Ellipsis"; it is looked up whole, never by
        /// trimming to the shorter key.
        /// </summary>
        public static string ConnectAnAIToolEllipsis
        {
            // Any trailing dots shown to the user come from the stored text.
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("ConnectAnAIToolEllipsis", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// ConnectLabel and Connected are separate entries.
        /// </summary>
        public static string ConnectLabel
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ConnectLabel", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A status word; this getter reads no connection state.
        /// </summary>
        public static string Connected
        {
            get
            {
                // Returns the stored text for "Connected".
                return Manager.GetString("Connected", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Connection, ConnectionString and ConnectionStringNotRead are three entries.
        /// </summary>
        public static string Connection
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Connection", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No connection string is parsed here.
        /// </summary>
        public static string ConnectionString
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("ConnectionString", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The longer key is not built from ConnectionString at run time.
        /// </summary>
        public static string ConnectionStringNotRead
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ConnectionStringNotRead", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// ConvertCaption and ConvertedValue are separate entries.
        /// </summary>
        public static string ConvertCaption
        {
            get
            {
                // Returns the stored text for "ConvertCaption".
                return Manager.GetString("ConvertCaption", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" is literal key text; nothing is substituted.
        /// </summary>
        public static string ConvertedValue
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ConvertedValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Copied and ValueCopied are separate keys.
        /// </summary>
        public static string Copied
        {
            get
            {
                // Returns the stored text for "Copied".
                return Manager.GetString("Copied", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Copy" is the shortest of the many Copy-prefixed keys and is matched whole.
        /// </summary>
        public static string Copy
        {
            get
            {
                // Nothing is copied by this getter.
                return Manager.GetString("Copy", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "DotEnv" is spelled out as a word inside the key.
        /// </summary>
        public static string CopyAsDotEnv
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("CopyAsDotEnv", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from Diagnostics.
        /// </summary>
        public static string CopyDiagnostics
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("CopyDiagnostics", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// CopyGroupValue, CopyIntoThisGroup and CopyThisGroup are three entries.
        /// </summary>
        public static string CopyGroupValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("CopyGroupValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "CopyIntoThisGroup".
        /// </summary>
        public static string CopyIntoThisGroup
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("CopyIntoThisGroup", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from PasteIntoValue.
        /// </summary>
        public static string CopyIntoValue
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("CopyIntoValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A sentence-like key read the same way as a one-word key; the getter neither shortens nor
        /// formats what it returns.
        /// </summary>
        public static string CopyItNowQualeliaDoesntKeepTheKey
        {
            // The getter keeps no key of any kind; the words only name the entry.
            get
            {
                // Returns the stored text.
                return Manager.GetString("CopyItNowQualeliaDoesntKeepTheKey", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "KeePass" keeps a capital P in the middle; the entry must match.
        /// </summary>
        public static string CopyKeePassId
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("CopyKeePassId", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No hash is computed here.
        /// </summary>
        public static string CopyLatestHash
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("CopyLatestHash", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// CopyLink and CreateAndCopyLink are separate entries.
        /// </summary>
        public static string CopyLink
        {
            get
            {
                // Returns the stored text for "CopyLink".
                return Manager.GetString("CopyLink", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// CopyMenu and CopyValueMenu are separate keys.
        /// </summary>
        public static string CopyMenu
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("CopyMenu", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Singular and plural forms are separate keys; this getter picks neither by count.
        /// </summary>
        public static string CopyOneProtectedValue
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("CopyOneProtectedValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// CopyPassword, CopyThePassword and CopyThisRevisionsPassword are three entries.
        /// </summary>
        public static string CopyPassword
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("CopyPassword", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The plural partner of CopyOneProtectedValue, read on its own.
        /// </summary>
        public static string CopyProtectedValues
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("CopyProtectedValues", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// CopyReference and CopyReferences differ by a final "s" and are separate entries.
        /// </summary>
        public static string CopyReference
        {
            get
            {
                // Returns the stored text for "CopyReference".
                return Manager.GetString("CopyReference", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for the plural key.
        /// </summary>
        public static string CopyReferences
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("CopyReferences", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No command is run here.
        /// </summary>
        public static string CopyRunCommand
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("CopyRunCommand", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// CopySetupPrompt and SetupPromptCopied are separate entries.
        /// </summary>
        public static string CopySetupPrompt
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("CopySetupPrompt", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "CopyTheConfiguration".
        /// </summary>
        public static string CopyTheConfiguration
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("CopyTheConfiguration", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The article "The" makes this a different key from CopyPassword.
        /// </summary>
        public static string CopyThePassword
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("CopyThePassword", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from ShellHook and ShellHookNoteValue.
        /// </summary>
        public static string CopyTheShellHookLine
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("CopyTheShellHookLine", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "TOTP" is in capitals inside this key as well; case must match.
        /// </summary>
        public static string CopyTheTOTPCode
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("CopyTheTOTPCode", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A long key separate from TheClipboardClearsItself, though it ends with the same words.
        /// </summary>
        public static string CopyTheValueTheClipboardClearsItself
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("CopyTheValueTheClipboardClearsItself", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "CopyThisGroup".
        /// </summary>
        public static string CopyThisGroup
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("CopyThisGroup", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Revisions" is written without an apostrophe in the key.
        /// </summary>
        public static string CopyThisRevisionsPassword
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("CopyThisRevisionsPassword", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Two long keys can share their opening words, as this one does with others starting
        /// "Copy", without any effect on each other's lookups.
        /// </summary>
        public static string CopyThisTokenNowQualeliaCantShowItAgain
        {
            // The getter holds no token; the key is just text.
            get
            {
                // Returns the stored text.
                return Manager.GetString("CopyThisTokenNowQualeliaCantShowItAgain", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from CopyThisTokenNowQualeliaCantShowItAgain.
        /// </summary>
        public static string CopyToken
        {
            get
            {
                // Returns the stored text for "CopyToken".
                return Manager.GetString("CopyToken", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Url" here has only its first letter in capitals, unlike the key "URL"; they are
        /// different entries.
        /// </summary>
        public static string CopyUrl
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("CopyUrl", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from Username and Usernames.
        /// </summary>
        public static string CopyUsername
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("CopyUsername", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// CopyValue, CopyValueMenu and CopyValues are three entries.
        /// </summary>
        public static string CopyValue
        {
            get
            {
                // Returns the stored text for "CopyValue".
                return Manager.GetString("CopyValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "CopyValueMenu".
        /// </summary>
        public static string CopyValueMenu
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("CopyValueMenu", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The plural form is looked up on its own.
        /// </summary>
        public static string CopyValues
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("CopyValues", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// CrashReports and SendCrashReports are separate entries.
        /// </summary>
        public static string CrashReports
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("CrashReports", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Create is the shortest Create-prefixed key.
        /// </summary>
        public static string Create
        {
            get
            {
                // Returns the stored text for "Create".
                return Manager.GetString("Create", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// CreateAQualeliaVault, CreateAVault and CreateVault are three entries.
        /// </summary>
        public static string CreateAQualeliaVault
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("CreateAQualeliaVault", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "CreateAVault".
        /// </summary>
        public static string CreateAVault
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("CreateAVault", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No link is made here.
        /// </summary>
        public static string CreateAndCopyLink
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("CreateAndCopyLink", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from SaveANewKeyFile.
        /// </summary>
        public static string CreateKeyFile
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("CreateKeyFile", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// CreateLabel and Create are different entries.
        /// </summary>
        public static string CreateLabel
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("CreateLabel", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// CreateToken and NewToken are separate keys.
        /// </summary>
        public static string CreateToken
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("CreateToken", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "CreateVault".
        /// </summary>
        public static string CreateVault
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("CreateVault", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Created and CreatingVault are separate keys.
        /// </summary>
        public static string Created
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("Created", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// CreatingLink and CreatingVault are read independently.
        /// </summary>
        public static string CreatingLink
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("CreatingLink", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "CreatingVault".
        /// </summary>
        public static string CreatingVault
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("CreatingVault", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from MasterPassword and NewMasterPassword.
        /// </summary>
        public static string CurrentMasterPassword
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("CurrentMasterPassword", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from Field and EditFields.
        /// </summary>
        public static string CustomFields
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("CustomFields", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Cut, Copy and Paste are three separate entries.
        /// </summary>
        public static string Cut
        {
            get
            {
                // Returns the stored text for "Cut".
                return Manager.GetString("Cut", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A status word; no file is checked.
        /// </summary>
        public static string Damaged
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Damaged", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// DatabasePlace, ServerPlace and OtherPlace are separate entries.
        /// </summary>
        public static string DatabasePlace
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("DatabasePlace", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from Modified.
        /// </summary>
        public static string DateModified
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("DateModified", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// This key, DayToday and DaysAgo are read separately from the LogDay and Time keys further
        /// down; similar wording in a name does not link entries.
        /// </summary>
        public static string DayOneAgo
        {
            // The getter reads no date; "One" is part of the key.
            get
            {
                // Returns the stored text for "DayOneAgo".
                return Manager.GetString("DayOneAgo", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// DayToday and LogDayToday are separate entries that may hold the same text.
        /// </summary>
        public static string DayToday
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("DayToday", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The plural "Days" makes this a different key from DayOneAgo above; the getter never
        /// picks between them by number.
        /// </summary>
        public static string DaysAgo
        {
            // The plural key has its own entry and its own translations.
            get
            {
                // Returns the stored text unchanged; any number is placed by the caller.
                return Manager.GetString("DaysAgo", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A status word; nothing is decrypted here.
        /// </summary>
        public static string Decrypted
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Decrypted", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A key of four words run together; no setting is read.
        /// </summary>
        public static string DefaultFollowsSettingsAgents
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("DefaultFollowsSettingsAgents", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Delete is the shortest Delete-prefixed key.
        /// </summary>
        public static string Delete
        {
            get
            {
                // Nothing is deleted by this getter.
                return Manager.GetString("Delete", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// This key and DeleteAccountEllipsis next are distinct entries, each needing its own
        /// translation in every culture that has one.
        /// </summary>
        public static string DeleteAccount
        {
            // Nothing is deleted here; only text is returned.
            get
            {
                // Returns the stored text for "DeleteAccount".
                return Manager.GetString("DeleteAccount", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The "Ellipsis" ending is part of the key; trailing dots come from the stored text.
        /// </summary>
        public static string DeleteAccountEllipsis
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("DeleteAccountEllipsis", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// DeleteEnvironment, DeleteEnvironmentLabel and DeleteEnvironmentValue are three entries.
        /// </summary>
        public static string DeleteEnvironment
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("DeleteEnvironment", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for the labelled form.
        /// </summary>
        public static string DeleteEnvironmentLabel
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("DeleteEnvironmentLabel", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" is literal key text here.
        /// </summary>
        public static string DeleteEnvironmentValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("DeleteEnvironmentValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from Delete and EmptyTrash.
        /// </summary>
        public static string DeleteForGood
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("DeleteForGood", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// DeleteReport and DeleteThisReportItWontBeSent are separate entries.
        /// </summary>
        public static string DeleteReport
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("DeleteReport", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Wont" is written without its apostrophe inside the key.
        /// </summary>
        public static string DeleteThisReportItWontBeSent
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("DeleteThisReportItWontBeSent", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from ClearNow and LockNow.
        /// </summary>
        public static string DeleteValueNow
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("DeleteValueNow", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from DeleteAccount.
        /// </summary>
        public static string DeleteYourQualeliaAccount
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("DeleteYourQualeliaAccount", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Deleted, DeletedFrom and DeletedItems are three entries.
        /// </summary>
        public static string Deleted
        {
            get
            {
                // Returns the stored text for "Deleted".
                return Manager.GetString("Deleted", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Past-tense partner of DeleteEnvironmentValue, read on its own.
        /// </summary>
        public static string DeletedEnvironmentValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("DeletedEnvironmentValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "DeletedFrom".
        /// </summary>
        public static string DeletedFrom
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("DeletedFrom", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from Trash and TrashIsEmpty.
        /// </summary>
        public static string DeletedItems
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("DeletedItems", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Denied and Block are separate entries.
        /// </summary>
        public static string Denied
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Denied", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from CopyDiagnostics.
        /// </summary>
        public static string Diagnostics
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Diagnostics", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// One of the character-class keys, each read alone.
        /// </summary>
        public static string Digits
        {
            get
            {
                // Returns the stored text for "Digits".
                return Manager.GetString("Digits", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Discard and Dismiss are separate entries.
        /// </summary>
        public static string Discard
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("Discard", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Disconnect, DisconnectLabel and DisconnectValue are three entries.
        /// </summary>
        public static string Disconnect
        {
            get
            {
                // No connection is closed here.
                return Manager.GetString("Disconnect", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for the labelled form.
        /// </summary>
        public static string DisconnectLabel
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("DisconnectLabel", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" is literal key text.
        /// </summary>
        public static string DisconnectValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("DisconnectValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Dismiss, DismissValue and Dismissed are separate entries.
        /// </summary>
        public static string Dismiss
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Dismiss", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "DismissValue"; nothing is inserted.
        /// </summary>
        public static string DismissValue
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("DismissValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// This key sits between the Dismiss keys, out of alphabetical order; property order has no
        /// effect on the lookup.
        /// </summary>
        public static string NewSincePrefixFormat
        {
            get
            {
                // The getter does no formatting despite "Format" in the key. Any placeholders in
                // the stored text come back as they are.
                return Manager.GetString("NewSincePrefixFormat", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "Dismissed".
        /// </summary>
        public static string Dismissed
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("Dismissed", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A one-word key read through Manager.
        /// </summary>
        public static string Done
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("Done", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No git repository is inspected; the key only names text.
        /// </summary>
        public static string DotEnvIsTrackedByGit
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("DotEnvIsTrackedByGit", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Nothing is downloaded by this getter.
        /// </summary>
        public static string DownloadingQualeliaValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("DownloadingQualeliaValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "Duplicate".
        /// </summary>
        public static string Duplicate
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("Duplicate", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The key spells "EXPIRES" in capitals and adds "Capitals". Expires further down is a
        /// different entry, and the two are not matched to each other under any letter case.
        /// </summary>
        public static string EXPIRESCapitals
        {
            // Any capital letters in what the user sees come from the stored text. The getter
            // changes no case.
            get
            {
                // Returns the stored text for "EXPIRESCapitals".
                return Manager.GetString("EXPIRESCapitals", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A long key; no rule is applied here.
        /// </summary>
        public static string EachKindOfValueIsAskedAllowedOrBlocked
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("EachKindOfValueIsAskedAllowedOrBlocked", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Kinds" has no apostrophe inside the key.
        /// </summary>
        public static string EachKindsDefault
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("EachKindsDefault", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// One of the longest keys; its length has no effect on the lookup.
        /// </summary>
        public static string EachReleaseIsRecordedInTheLogAndYouCanSetAskAgainHere
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("EachReleaseIsRecordedInTheLogAndYouCanSetAskAgainHere", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Another key with a six-character suffix; the suffix exists only in the name, and the
        /// resources must use it unchanged.
        /// </summary>
        public static string EachValueBecomesAProtectedFieldNamedX966a34
        {
            // No field is created here; the getter returns text.
            get
            {
                // Returns the stored text for the suffixed key.
                return Manager.GetString("EachValueBecomesAProtectedFieldNamedX966a34", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from History and Revision.
        /// </summary>
        public static string EarlierVersions
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("EarlierVersions", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Edit, EditFields, EditFieldsLabel, EditItemSheet and EditMenu are separate entries.
        /// </summary>
        public static string Edit
        {
            get
            {
                // Returns the stored text for "Edit".
                return Manager.GetString("Edit", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "EditFields".
        /// </summary>
        public static string EditFields
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("EditFields", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The "Label" ending names its own entry.
        /// </summary>
        public static string EditFieldsLabel
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("EditFieldsLabel", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "EditItemSheet".
        /// </summary>
        public static string EditItemSheet
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("EditItemSheet", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from Edit.
        /// </summary>
        public static string EditMenu
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("EditMenu", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Edited and Modified are separate entries.
        /// </summary>
        public static string Edited
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Edited", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Email and EmailExample are separate entries.
        /// </summary>
        public static string Email
        {
            get
            {
                // Returns the stored text for "Email".
                return Manager.GetString("Email", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Any sample address lives only in the stored text; none is built here.
        /// </summary>
        public static string EmailExample
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("EmailExample", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A key named "Empty", which is unrelated to string.Empty; it returns the stored text, or
        /// null if absent.
        /// </summary>
        public static string Empty
        {
            get
            {
                // Returns the stored text for the key "Empty".
                return Manager.GetString("Empty", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from TrashIsEmpty.
        /// </summary>
        public static string EmptyTrash
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("EmptyTrash", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The suffix makes this key unique. If the resource entry is renamed without it, this
        /// property returns null in every culture.
        /// </summary>
        public static string EndToEndEncryptedTheKeyLivesX3e20ff
        {
            // Nothing is encrypted here; the words only name the entry.
            get
            {
                // Returns the stored text.
                return Manager.GetString("EndToEndEncryptedTheKeyLivesX3e20ff", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// EnterAName and GiveItAName are separate entries.
        /// </summary>
        public static string EnterAName
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("EnterAName", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from Scope and TokenScope.
        /// </summary>
        public static string EnterAScope
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("EnterAScope", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// EnterFullScreen and ExitFullScreen are looked up independently.
        /// </summary>
        public static string EnterFullScreen
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("EnterFullScreen", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Environments and EnvironmentsList are separate entries.
        /// </summary>
        public static string Environments
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Environments", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "EnvironmentsList".
        /// </summary>
        public static string EnvironmentsList
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("EnvironmentsList", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A sentence-like key; no agent is informed by this read.
        /// </summary>
        public static string EveryAgentWillSeeEachItemsUsername
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("EveryAgentWillSeeEachItemsUsername", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Agents" without an apostrophe is part of the key.
        /// </summary>
        public static string EveryAgentsSearchesWillShowHostsAndReferences
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("EveryAgentsSearchesWillShowHostsAndReferences", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Example keys hold sample text; nothing here creates an item.
        /// </summary>
        public static string ExampleItemTitle
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ExampleItemTitle", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "ExampleProjectDirectory".
        /// </summary>
        public static string ExampleProjectDirectory
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ExampleProjectDirectory", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "ExampleUsername".
        /// </summary>
        public static string ExampleUsername
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ExampleUsername", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "ExampleWebAddress"; no address is checked.
        /// </summary>
        public static string ExampleWebAddress
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("ExampleWebAddress", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The partner of EnterFullScreen, read on its own.
        /// </summary>
        public static string ExitFullScreen
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ExitFullScreen", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// ExpiredValue and ExpiresValue differ in tense and are separate entries.
        /// </summary>
        public static string ExpiredValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("ExpiredValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A separate key from EXPIRESCapitals above. A case-insensitive lookup is not used here,
        /// so the two never collide.
        /// </summary>
        public static string Expires
        {
            // A plain key in mixed case, read separately from every other Expires key.
            get
            {
                // Returns the stored text for "Expires".
                return Manager.GetString("Expires", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" is literal key text.
        /// </summary>
        public static string ExpiresValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("ExpiresValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The first of four ExpiryReminder keys (fourteen days, off, seven days, thirty days).
        /// Each is its own entry, and the number in each name is not read by this code.
        /// </summary>
        public static string ExpiryReminderFourteenDays
        {
            // The number word "Fourteen" is matched as letters; no count of days is computed.
            get
            {
                // Returns the stored text.
                return Manager.GetString("ExpiryReminderFourteenDays", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Read the same way as the other three reminder keys; nothing here maps a setting value to
        /// a key.
        /// </summary>
        public static string ExpiryReminderOff
        {
            // "Off" at the end of the key does not switch anything off.
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("ExpiryReminderOff", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "ExpiryReminderSevenDays".
        /// </summary>
        public static string ExpiryReminderSevenDays
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ExpiryReminderSevenDays", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "ExpiryReminderThirtyDays".
        /// </summary>
        public static string ExpiryReminderThirtyDays
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ExpiryReminderThirtyDays", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Export and ExportLabel are separate entries.
        /// </summary>
        public static string Export
        {
            get
            {
                // Nothing is exported by this getter.
                return Manager.GetString("Export", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// ExportAnEncryptedCopy and ExportAnEncryptedCopyOfThisVault share a prefix but not an
        /// entry.
        /// </summary>
        public static string ExportAnEncryptedCopy
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ExportAnEncryptedCopy", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The longer key is read whole, not built from the shorter.
        /// </summary>
        public static string ExportAnEncryptedCopyOfThisVault
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("ExportAnEncryptedCopyOfThisVault", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// ExportEnvQualelia and ExportEnvQualeliaLabel are separate entries.
        /// </summary>
        public static string ExportEnvQualelia
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ExportEnvQualelia", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for the labelled form.
        /// </summary>
        public static string ExportEnvQualeliaLabel
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ExportEnvQualeliaLabel", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "ExportLabel".
        /// </summary>
        public static string ExportLabel
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ExportLabel", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// ExtensionInstalled and ExtensionNotInstalled are separate entries; the getter checks no
        /// extension.
        /// </summary>
        public static string ExtensionInstalled
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ExtensionInstalled", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from NotInstalled.
        /// </summary>
        public static string ExtensionNotInstalled
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("ExtensionNotInstalled", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from NoFavoritesYet.
        /// </summary>
        public static string Favorites
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Favorites", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Field, FieldName, FieldToAdd and FieldValue are four entries.
        /// </summary>
        public static string Field
        {
            get
            {
                // Returns the stored text for "Field".
                return Manager.GetString("Field", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "FieldName".
        /// </summary>
        public static string FieldName
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("FieldName", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "FieldToAdd".
        /// </summary>
        public static string FieldToAdd
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("FieldToAdd", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" is literal key text here.
        /// </summary>
        public static string FieldValue
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("FieldValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A key named "File", which is unrelated to System.IO.File.
        /// </summary>
        public static string File
        {
            get
            {
                // Returns the stored text for "File".
                return Manager.GetString("File", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from File.
        /// </summary>
        public static string FileMenu
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("FileMenu", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No browser is filled from here; only text is read.
        /// </summary>
        public static string FillsInYourBrowser
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("FillsInYourBrowser", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// FindAnItem and FindMenu are separate entries.
        /// </summary>
        public static string FindAnItem
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("FindAnItem", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "FindMenu".
        /// </summary>
        public static string FindMenu
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("FindMenu", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Folder and ProjectFolder are separate entries.
        /// </summary>
        public static string Folder
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Folder", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" is literal key text; no stage is read.
        /// </summary>
        public static string FolderUsesStageValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("FolderUsesStageValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A sentence-like key; nothing is sent or kept here.
        /// </summary>
        public static string ForYourListOnlyNeverSent
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("ForYourListOnlyNeverSent", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Trailing dots come from the stored text.
        /// </summary>
        public static string ForgetEllipsis
        {
            get
            {
                // Returns the stored text for "ForgetEllipsis".
                return Manager.GetString("ForgetEllipsis", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A long key with a suffix. Only the full spelling, suffix included, finds the entry.
        /// </summary>
        public static string ForgetEveryRecentVaultTheVaultsThemselvesX0c96fb
        {
            // Nothing is forgotten by this read; the key only names text.
            get
            {
                // Returns the stored text.
                return Manager.GetString("ForgetEveryRecentVaultTheVaultsThemselvesX0c96fb", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from RecentVaults and ForgetThemAll.
        /// </summary>
        public static string ForgetRecentVaults
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ForgetRecentVaults", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "ForgetThemAll".
        /// </summary>
        public static string ForgetThemAll
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ForgetThemAll", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from the suffixed Forget key above despite similar wording.
        /// </summary>
        public static string ForgetsWhichVaultsOpenedHereNotTheVaults
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("ForgetsWhichVaultsOpenedHereNotTheVaults", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// This key and FoundDotEnvWithValue next are two entries. The "One" in this name is part
        /// of the key, not a count the getter reads.
        /// </summary>
        public static string FoundDotEnvWithOneValue
        {
            // No file is read here; the key only names text.
            get
            {
                // Returns the stored text for "FoundDotEnvWithOneValue".
                return Manager.GetString("FoundDotEnvWithOneValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Looked up on its own; when a caller needs the text for a single item rather than
        /// several, it must read the key above instead.
        /// </summary>
        public static string FoundDotEnvWithValue
        {
            // "Value" is literal key text.
            get
            {
                // Returns the stored text unchanged; any count is placed by the caller.
                return Manager.GetString("FoundDotEnvWithValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A sentence-like key; nothing on the computer is searched.
        /// </summary>
        public static string FoundOnThisComputer
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("FoundOnThisComputer", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" ends the key as literal text.
        /// </summary>
        public static string FragileKeyFileWarningValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("FragileKeyFileWarningValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The suffix is part of the key; the words before it say nothing about what the suffix
        /// holds.
        /// </summary>
        public static string FreeSoftwareUnderTheGNUAfferoGeneralXba93e5
        {
            // "GNU" is in capitals inside the key; case must match.
            get
            {
                // Returns the stored text.
                return Manager.GetString("FreeSoftwareUnderTheGNUAfferoGeneralXba93e5", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "FromValue" is distinct from ShareFromValue.
        /// </summary>
        public static string FromValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("FromValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A one-word key.
        /// </summary>
        public static string General
        {
            get
            {
                // Returns the stored text for "General".
                return Manager.GetString("General", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Generate is the shortest Generate-prefixed key.
        /// </summary>
        public static string Generate
        {
            get
            {
                // Nothing is generated by this getter.
                return Manager.GetString("Generate", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// GenerateANewPassword and GenerateANewPasswordLabel are separate entries.
        /// </summary>
        public static string GenerateANewPassword
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("GenerateANewPassword", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The "Label" ending names its own entry.
        /// </summary>
        public static string GenerateANewPasswordLabel
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("GenerateANewPasswordLabel", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from GeneratePassword by the article "A".
        /// </summary>
        public static string GenerateAPassword
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("GenerateAPassword", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "GenerateAValue".
        /// </summary>
        public static string GenerateAValue
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("GenerateAValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "GenerateAnother".
        /// </summary>
        public static string GenerateAnother
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("GenerateAnother", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// GeneratePasswordXf22f07 right below is a different entry; one does not stand in for the
        /// other when either is missing.
        /// </summary>
        public static string GeneratePassword
        {
            // Returns the stored text for the plain key, never the suffixed one.
            get
            {
                // A plain lookup under the current UI culture.
                return Manager.GetString("GeneratePassword", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Carries a suffix that separates it from GeneratePassword above. Both are plain lookups
        /// with no arguments.
        /// </summary>
        public static string GeneratePasswordXf22f07
        {
            // The suffix is matched as characters like the rest of the key.
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("GeneratePasswordXf22f07", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from GenerateAValue.
        /// </summary>
        public static string GenerateValueLabel
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("GenerateValueLabel", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No git command is run here.
        /// </summary>
        public static string GitCouldNotBeAsked
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("GitCouldNotBeAsked", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from EnterAName.
        /// </summary>
        public static string GiveItAName
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("GiveItAName", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" is literal key text.
        /// </summary>
        public static string GoesInValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("GoesInValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Group and GroupToCopyInto are separate entries.
        /// </summary>
        public static string Group
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Group", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "GroupToCopyInto".
        /// </summary>
        public static string GroupToCopyInto
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("GroupToCopyInto", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from QualeliaHelp.
        /// </summary>
        public static string HelpMenu
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("HelpMenu", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Read the same way on every platform; this getter does not check the running operating
        /// system before returning the text.
        /// </summary>
        public static string HiddenFilesLinux
        {
            // The name carries a platform word, yet the lookup itself is platform-independent.
            get
            {
                // Returns the stored text for "HiddenFilesLinux".
                return Manager.GetString("HiddenFilesLinux", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Hide, HideQualelia, HideOthers and HideSidebar are four entries.
        /// </summary>
        public static string Hide
        {
            get
            {
                // Returns the stored text for "Hide".
                return Manager.GetString("Hide", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// This key sits before HideOthers, out of alphabetical order. Property order changes
        /// nothing about lookups.
        /// </summary>
        public static string HideQualelia
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("HideQualelia", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "HideOthers".
        /// </summary>
        public static string HideOthers
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("HideOthers", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// HideSidebar and ShowSidebar are separate entries.
        /// </summary>
        public static string HideSidebar
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("HideSidebar", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// History and ShowHistory are separate entries.
        /// </summary>
        public static string History
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("History", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from HostsAndReferences.
        /// </summary>
        public static string Host
        {
            get
            {
                // Returns the stored text for "Host".
                return Manager.GetString("Host", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "HostsAndReferences".
        /// </summary>
        public static string HostsAndReferences
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("HostsAndReferences", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Nothing is imported by this getter.
        /// </summary>
        public static string ImportADotEnvFile
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ImportADotEnvFile", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "KeePass" keeps its inner capital P.
        /// </summary>
        public static string ImportAKeePassDatabase
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("ImportAKeePassDatabase", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from ImportAndKeepTheFile.
        /// </summary>
        public static string ImportAndConvertToReferences
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ImportAndConvertToReferences", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "ImportAndKeepTheFile".
        /// </summary>
        public static string ImportAndKeepTheFile
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ImportAndKeepTheFile", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Apps" has no apostrophe inside the key.
        /// </summary>
        public static string ImportAnotherAppsExport
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ImportAnotherAppsExport", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from ImportADotEnvFile.
        /// </summary>
        public static string ImportEnvLabel
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("ImportEnvLabel", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" is literal key text.
        /// </summary>
        public static string ImportFileValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("ImportFileValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// ImportFromAnotherApp and ImportFromAnotherAppLabel are separate entries.
        /// </summary>
        public static string ImportFromAnotherApp
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ImportFromAnotherApp", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for the labelled form.
        /// </summary>
        public static string ImportFromAnotherAppLabel
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ImportFromAnotherAppLabel", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from ChooseFolderLabel.
        /// </summary>
        public static string ImportFromFolderLabel
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ImportFromFolderLabel", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Imported and ImportedKeepingFileValue are separate entries.
        /// </summary>
        public static string Imported
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Imported", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" is literal key text.
        /// </summary>
        public static string ImportedKeepingFileValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("ImportedKeepingFileValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from NKeysInTheNotesOfValue.
        /// </summary>
        public static string InTheNotesOfValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("InTheNotesOfValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No vault is added here; the key only names text.
        /// </summary>
        public static string IncludingVaultsYouAddLater
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("IncludingVaultsYouAddLater", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A suffixed key like the others; its entry must be kept under this exact name when the
        /// resources are edited.
        /// </summary>
        public static string ItHoldsYourPasswordsUnencryptedAndQualeliaXdcf75b
        {
            // The getter holds no passwords; the words only name the entry.
            get
            {
                // Returns the stored text.
                return Manager.GetString("ItHoldsYourPasswordsUnencryptedAndQualeliaXdcf75b", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Item, ItemMenu and Items are separate entries.
        /// </summary>
        public static string Item
        {
            get
            {
                // Returns the stored text for "Item".
                return Manager.GetString("Item", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "ItemMenu".
        /// </summary>
        public static string ItemMenu
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ItemMenu", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from AllItems.
        /// </summary>
        public static string Items
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("Items", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// ItemsInEachStage and ItemsInEachStageLabel are separate entries.
        /// </summary>
        public static string ItemsInEachStage
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ItemsInEachStage", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for the labelled form.
        /// </summary>
        public static string ItemsInEachStageLabel
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ItemsInEachStageLabel", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "ItemsYouCanAdd".
        /// </summary>
        public static string ItemsYouCanAdd
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ItemsYouCanAdd", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "ID" is in capitals here, unlike "Id" in CopyKeePassId; each key is matched as written.
        /// </summary>
        public static string KeePassItemID
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("KeePassItemID", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "XCs" and "Xc" appear in two keys with different case; each entry must match its own
        /// spelling.
        /// </summary>
        public static string KeePassXCsDatabases
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("KeePassXCsDatabases", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from KeePassXCsDatabases; only the exact case finds it.
        /// </summary>
        public static string KeePassXcLastOpened
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("KeePassXcLastOpened", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A sentence-like key; no copy is made.
        /// </summary>
        public static string KeepACopyOnAnotherDisk
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("KeepACopyOnAnotherDisk", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// KeepActivityFor and KeepActivityForHelp are separate entries.
        /// </summary>
        public static string KeepActivityFor
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("KeepActivityFor", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for the help form.
        /// </summary>
        public static string KeepActivityForHelp
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("KeepActivityForHelp", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from KeepBoth.
        /// </summary>
        public static string KeepAsItIs
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("KeepAsItIs", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// KeepBoth and the suffixed KeepBoth key are separate entries.
        /// </summary>
        public static string KeepBoth
        {
            get
            {
                // Returns the stored text for "KeepBoth".
                return Manager.GetString("KeepBoth", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The suffix is part of the key. Keys are matched whole, so a resource named only with the
        /// words before it would not be found.
        /// </summary>
        public static string KeepBothLandsEachBesideYoursUnderX77358f
        {
            // No file is placed anywhere by this read.
            get
            {
                // Returns the stored text.
                return Manager.GetString("KeepBothLandsEachBesideYoursUnderX77358f", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// This key and KeepInTray next are both readable on any platform; the getter does no
        /// platform check.
        /// </summary>
        public static string KeepInMenuBar
        {
            // The getter cannot tell which of this pair fits the running system; the caller
            // decides.
            get
            {
                // Returns the stored text for "KeepInMenuBar".
                return Manager.GetString("KeepInMenuBar", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "KeepInTray".
        /// </summary>
        public static string KeepInTray
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("KeepInTray", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A one-word key read through Manager; no key of any other kind is involved.
        /// </summary>
        public static string Key
        {
            get
            {
                // Returns the stored text for "Key".
                return Manager.GetString("Key", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Argon2" is matched as characters; nothing is derived here.
        /// </summary>
        public static string KeyDerivationArgon2Value
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("KeyDerivationArgon2Value", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" is literal key text.
        /// </summary>
        public static string KeyDerivationNowAndAfterValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("KeyDerivationNowAndAfterValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// This key, KeyFileLabel and KeyFileLower are three entries. "Lower" is part of the third
        /// key's name; this code does not change letter case.
        /// </summary>
        public static string KeyFile
        {
            // No key file is opened here.
            get
            {
                // Returns the stored text for "KeyFile".
                return Manager.GetString("KeyFile", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The "Label" ending names a separate entry.
        /// </summary>
        public static string KeyFileLabel
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("KeyFileLabel", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The "Lower" ending names a separate entry. Any lowercasing is already in the stored
        /// text; the getter returns it as found.
        /// </summary>
        public static string KeyFileLower
        {
            // ToLower is not called here; the text comes back as stored.
            get
            {
                // Returns the stored text for "KeyFileLower".
                return Manager.GetString("KeyFileLower", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from Menu and ItemMenu.
        /// </summary>
        public static string KeyMenu
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("KeyMenu", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// This group of Qualelia keys sits out of alphabetical order, between KeyMenu and
        /// KeysLeftInNotes. Property order has no effect on lookups, so it can stay where it is or
        /// move.
        /// </summary>
        public static string QualeliaAccount
        {
            // Separate from Account and AllAccounts.
            get
            {
                // Returns the stored text for "QualeliaAccount".
                return Manager.GetString("QualeliaAccount", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "AITools" is run together in the key; case must match.
        /// </summary>
        public static string QualeliaCantChangeAIToolsConnectionsHere
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("QualeliaCantChangeAIToolsConnectionsHere", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No settings are read here despite the wording.
        /// </summary>
        public static string QualeliaCantReadItsAgentSettings
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("QualeliaCantReadItsAgentSettings", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No record is checked by this getter.
        /// </summary>
        public static string QualeliaCantVouchForThisRecord
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("QualeliaCantVouchForThisRecord", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Nothing is written to any log here.
        /// </summary>
        public static string QualeliaCantWriteItsAuditLog
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("QualeliaCantWriteItsAuditLog", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Hasnt" is written without its apostrophe.
        /// </summary>
        public static string QualeliaHasntOpenedThisFileBefore
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("QualeliaHasntOpenedThisFileBefore", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from HelpMenu.
        /// </summary>
        public static string QualeliaHelp
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("QualeliaHelp", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from SetByQualeliaHome.
        /// </summary>
        public static string QualeliaHome
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("QualeliaHome", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from QualeliaCantReadItsAgentSettings.
        /// </summary>
        public static string QualeliaIgnoresItsAgentSettings
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("QualeliaIgnoresItsAgentSettings", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No terminal is opened.
        /// </summary>
        public static string QualeliaInATerminal
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("QualeliaInATerminal", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The getter refuses nothing; it returns text.
        /// </summary>
        public static string QualeliaIsRefusingEveryAgentRequest
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("QualeliaIsRefusingEveryAgentRequest", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No version is compared here.
        /// </summary>
        public static string QualeliaIsUpToDate
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("QualeliaIsUpToDate", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A sentence-like key read as a single unit.
        /// </summary>
        public static string QualeliaMovedTurnOnAgain
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("QualeliaMovedTurnOnAgain", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A suffixed key. The getter only returns text; it does not itself check any web address.
        /// </summary>
        public static string QualeliaOpensOnlyWebAddressesStartingHttpX58cb44
        {
            // The key ends with a suffix after "Http". The suffix must stay in the resource name.
            get
            {
                // Returns the stored text.
                return Manager.GetString("QualeliaOpensOnlyWebAddressesStartingHttpX58cb44", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Nothing is run here.
        /// </summary>
        public static string QualeliaRunAndYourShellUseThisStageHere
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("QualeliaRunAndYourShellUseThisStageHere", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" is literal key text; no update is checked.
        /// </summary>
        public static string QualeliaValueIsAvailable
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("QualeliaValueIsAvailable", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from Version; nothing reads the assembly version here.
        /// </summary>
        public static string QualeliaVersionValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("QualeliaVersionValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The suffix keeps this key unique among the keys that start with "Qualelia". The entry
        /// must be named with it.
        /// </summary>
        public static string QualeliaWasAskedToOpenThisFileX50ed11
        {
            // No file is opened by this getter.
            get
            {
                // Returns the stored text.
                return Manager.GetString("QualeliaWasAskedToOpenThisFileX50ed11", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The shorter partner of the suffixed KeysLeftInNotes key.
        /// </summary>
        public static string KeysLeftInNotes
        {
            get
            {
                // Returns the stored text for "KeysLeftInNotes".
                return Manager.GetString("KeysLeftInNotes", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// This key and KeysLeftInNotes above are separate entries; the longer one is not built by
        /// adding words to the shorter.
        /// </summary>
        public static string KeysLeftInNotesPasswordsThatAreXc4a5b0
        {
            // No notes are scanned here.
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("KeysLeftInNotesPasswordsThatAreXc4a5b0", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from TimeInUse.
        /// </summary>
        public static string LastUsed
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("LastUsed", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// LearnMore and the four LearnMoreAbout keys are five separate entries.
        /// </summary>
        public static string LearnMore
        {
            get
            {
                // Returns the stored text for "LearnMore".
                return Manager.GetString("LearnMore", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "LearnMoreAboutBackups".
        /// </summary>
        public static string LearnMoreAboutBackups
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("LearnMoreAboutBackups", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "LearnMoreAboutProjects".
        /// </summary>
        public static string LearnMoreAboutProjects
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("LearnMoreAboutProjects", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "LearnMoreAboutRecommendations".
        /// </summary>
        public static string LearnMoreAboutRecommendations
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("LearnMoreAboutRecommendations", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "LearnMoreAboutTokenScopes".
        /// </summary>
        public static string LearnMoreAboutTokenScopes
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("LearnMoreAboutTokenScopes", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// LeaveOutLookalikes and LookalikesTip are separate entries.
        /// </summary>
        public static string LeaveOutLookalikes
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("LeaveOutLookalikes", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A key named "Length", unrelated to string.Length.
        /// </summary>
        public static string Length
        {
            get
            {
                // Returns the stored text for "Length".
                return Manager.GetString("Length", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from OneMinute and TimeJustNow.
        /// </summary>
        public static string LessThanAMinute
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("LessThanAMinute", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// One of the character-class keys, read alone.
        /// </summary>
        public static string Letters
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Letters", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" is literal key text.
        /// </summary>
        public static string LineValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("LineValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Link and ShareLink are separate entries.
        /// </summary>
        public static string Link
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Link", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "LinkItInSettings".
        /// </summary>
        public static string LinkItInSettings
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("LinkItInSettings", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from ShellHook; nothing is linked here.
        /// </summary>
        public static string LinkQualeliaBeforeTheShellHook
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("LinkQualeliaBeforeTheShellHook", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// LinkTheQualeliaCommand and its Ellipsis form are separate entries.
        /// </summary>
        public static string LinkTheQualeliaCommand
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("LinkTheQualeliaCommand", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Trailing dots come from the stored text.
        /// </summary>
        public static string LinkTheQualeliaCommandEllipsis
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("LinkTheQualeliaCommandEllipsis", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Cant" has no apostrophe inside the key.
        /// </summary>
        public static string LinksCantBeShownAgain
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("LinksCantBeShownAgain", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A suffixed key. The resource entry must carry the suffix after "Menu".
        /// </summary>
        public static string LinksYouMadeFromAnItemsMenuXfaa446
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("LinksYouMadeFromAnItemsMenuXfaa446", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Trailing dots come from the stored text.
        /// </summary>
        public static string LocateEllipsis
        {
            get
            {
                // Returns the stored text for "LocateEllipsis".
                return Manager.GetString("LocateEllipsis", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from LocksAfterThisLongWithoutAKeyOrClick.
        /// </summary>
        public static string LockAfter
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("LockAfter", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Nothing is locked or opened here.
        /// </summary>
        public static string LockAndOpen
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("LockAndOpen", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// LockLabel, LockNow and LockThisVault are separate entries.
        /// </summary>
        public static string LockLabel
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("LockLabel", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "LockNow".
        /// </summary>
        public static string LockNow
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("LockNow", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "LockThisVault".
        /// </summary>
        public static string LockThisVault
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("LockThisVault", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from LocksWhenTheWindowIsMinimized.
        /// </summary>
        public static string LockWhenMinimized
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("LockWhenMinimized", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Locked, LockedVault and Locking are separate entries.
        /// </summary>
        public static string Locked
        {
            get
            {
                // Returns the stored text for "Locked".
                return Manager.GetString("Locked", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "LockedVault".
        /// </summary>
        public static string LockedVault
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("LockedVault", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "Locking".
        /// </summary>
        public static string Locking
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("Locking", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No timer is read here.
        /// </summary>
        public static string LocksAfterThisLongWithoutAKeyOrClick
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("LocksAfterThisLongWithoutAKeyOrClick", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for this sentence-like key.
        /// </summary>
        public static string LocksWhenTheWindowIsMinimized
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("LocksWhenTheWindowIsMinimized", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// LogDayToday, LogDayUndated and LogDayYesterday are three entries apart from DayToday and
        /// Today, though some may share their wording.
        /// </summary>
        public static string LogDayToday
        {
            // No log is read; the key only names text.
            get
            {
                // Returns the stored text for "LogDayToday".
                return Manager.GetString("LogDayToday", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "LogDayUndated".
        /// </summary>
        public static string LogDayUndated
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("LogDayUndated", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from DayOneAgo.
        /// </summary>
        public static string LogDayYesterday
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("LogDayYesterday", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The first of four LogKept keys. The durations in the names are only part of the key;
        /// this code never turns them into time spans.
        /// </summary>
        public static string LogKeptForever
        {
            // "Forever" is a word in the key, not a setting read here.
            get
            {
                // Returns the stored text.
                return Manager.GetString("LogKeptForever", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from N90Days.
        /// </summary>
        public static string LogKeptNinetyDays
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("LogKeptNinetyDays", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "LogKeptOneYear".
        /// </summary>
        public static string LogKeptOneYear
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("LogKeptOneYear", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "LogKeptTwoYears".
        /// </summary>
        public static string LogKeptTwoYears
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("LogKeptTwoYears", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Login and Logins are separate entries; "Login" is also distinct from OpenAtLogin.
        /// </summary>
        public static string Login
        {
            get
            {
                // Returns the stored text for "Login".
                return Manager.GetString("Login", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for the plural key.
        /// </summary>
        public static string Logins
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("Logins", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from LeaveOutLookalikes.
        /// </summary>
        public static string LookalikesTip
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("LookalikesTip", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Nothing is searched on the computer here.
        /// </summary>
        public static string LookingForAIToolsOnThisComputer
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("LookingForAIToolsOnThisComputer", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A suffixed key; the words in the name describe nothing that this getter checks.
        /// </summary>
        public static string LowercaseLettersDigitsAndDashesSuchAsX8d843c
        {
            // No input is checked against these characters here.
            get
            {
                // Returns the stored text.
                return Manager.GetString("LowercaseLettersDigitsAndDashesSuchAsX8d843c", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No group is mapped by this read.
        /// </summary>
        public static string MapGroupsIntoThisVault
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("MapGroupsIntoThisVault", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" is literal key text.
        /// </summary>
        public static string MarkedValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("MarkedValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from CurrentMasterPassword and NewMasterPassword.
        /// </summary>
        public static string MasterPassword
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("MasterPassword", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Maximize and Minimize are separate entries.
        /// </summary>
        public static string Maximize
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Maximize", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Nothing is run here.
        /// </summary>
        public static string MayRunCommands
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("MayRunCommands", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from ShowTheMenu.
        /// </summary>
        public static string Menu
        {
            get
            {
                // Returns the stored text for "Menu".
                return Manager.GetString("Menu", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Merge and ReviewAndMerge are separate entries.
        /// </summary>
        public static string Merge
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Merge", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "Minimize".
        /// </summary>
        public static string Minimize
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("Minimize", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A status word stored as text; the getter does not report resource absence through it.
        /// </summary>
        public static string Missing
        {
            get
            {
                // Returns the stored text for "Missing".
                return Manager.GetString("Missing", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" is literal key text.
        /// </summary>
        public static string MissingInValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("MissingInValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Modified and ModifiedValue are separate entries.
        /// </summary>
        public static string Modified
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Modified", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "ModifiedValue" unchanged.
        /// </summary>
        public static string ModifiedValue
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ModifiedValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "MoreActions".
        /// </summary>
        public static string MoreActions
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("MoreActions", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The "Label" ending is part of the key.
        /// </summary>
        public static string MoreTemplatesLabel
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("MoreTemplatesLabel", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Move is the shortest Move-prefixed key.
        /// </summary>
        public static string Move
        {
            get
            {
                // Nothing is moved by this getter.
                return Manager.GetString("Move", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "DotEnv" is spelled out inside the key.
        /// </summary>
        public static string MoveIgnoresDotEnv
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("MoveIgnoresDotEnv", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from Move and MoveSelected.
        /// </summary>
        public static string MoveIntoQualeliaLabel
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("MoveIntoQualeliaLabel", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// MoveKeepsReferences and MoveWritesReferences are separate entries.
        /// </summary>
        public static string MoveKeepsReferences
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("MoveKeepsReferences", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "MoveSelected".
        /// </summary>
        public static string MoveSelected
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("MoveSelected", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// MoveTheKeysOfValueToAStage and MoveTheKeysOfValueToFields differ only in their last
        /// words.
        /// </summary>
        public static string MoveTheKeysOfValueToAStage
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("MoveTheKeysOfValueToAStage", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for the Fields form, not the Stage form.
        /// </summary>
        public static string MoveTheKeysOfValueToFields
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("MoveTheKeysOfValueToFields", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// MoveToFields and MoveToStage are separate entries.
        /// </summary>
        public static string MoveToFields
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("MoveToFields", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "MoveToStage".
        /// </summary>
        public static string MoveToStage
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("MoveToStage", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "MoveWritesReferences".
        /// </summary>
        public static string MoveWritesReferences
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("MoveWritesReferences", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" appears twice in the key as literal text.
        /// </summary>
        public static string MovedValueIntoValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("MovedValueIntoValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The key itself begins with "N", so the resource entry must be named "N30Days", not
        /// "30Days". The number is never read as a duration here.
        /// </summary>
        public static string N30Days
        {
            // The C# name and the resource key are spelled the same way, so "N30Days" is the name
            // to keep in the resources.
            get
            {
                // Returns the stored text for "N30Days".
                return Manager.GetString("N30Days", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Same rule as N30Days: the leading "N" belongs to the key, and the entry must carry it.
        /// </summary>
        public static string N7Days
        { 
            // Separate from ExpiryReminderSevenDays.
            get
            {
                // Returns the stored text.
                return Manager.GetString("N7Days", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The third of the N-prefixed day keys, looked up exactly like the others.
        /// </summary>
        public static string N90Days
        {
            // Separate from LogKeptNinetyDays, though both mention ninety days.
            get
            {
                // Returns the stored text.
                return Manager.GetString("N90Days", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The key spells "NAME" in capitals and adds "Capitals". Name, further down, is a separate
        /// entry, and the two are never matched to each other.
        /// </summary>
        public static string NAMECapitals
        {
            // Any capitals on screen come from the stored text.
            get
            {
                // Returns the stored text for "NAMECapitals".
                return Manager.GetString("NAMECapitals", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The leading "N" here is part of the key's wording, as with N30Days; the getter reads no
        /// count.
        /// </summary>
        public static string NKeysInTheNotesOfValue
        {
            // "N" and "Value" are literal parts of the key.
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("NKeysInTheNotesOfValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A plain key distinct from NAMECapitals above; case-sensitive matching keeps the two
        /// apart.
        /// </summary>
        public static string Name
        {
            // Separate from FieldName, NewName and ProjectName.
            get
            {
                // Returns the stored text for "Name".
                return Manager.GetString("Name", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "NeedsReview".
        /// </summary>
        public static string NeedsReview
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("NeedsReview", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// New is the shortest New-prefixed key.
        /// </summary>
        public static string New
        {
            get
            {
                // Returns the stored text for "New".
                return Manager.GetString("New", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "NewEnvironmentOrImport".
        /// </summary>
        public static string NewEnvironmentOrImport
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("NewEnvironmentOrImport", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// NewItem, NewItemAddsOneHere, NewItemByType, NewItemFromTemplateLabel and NewItemLabel
        /// are five entries.
        /// </summary>
        public static string NewItem
        {
            get
            {
                // Returns the stored text for "NewItem".
                return Manager.GetString("NewItem", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "NewItemAddsOneHere".
        /// </summary>
        public static string NewItemAddsOneHere
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("NewItemAddsOneHere", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "NewItemByType".
        /// </summary>
        public static string NewItemByType
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("NewItemByType", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The "Label" ending is part of the key.
        /// </summary>
        public static string NewItemFromTemplateLabel
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("NewItemFromTemplateLabel", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from NewItem.
        /// </summary>
        public static string NewItemLabel
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("NewItemLabel", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from SetANewMasterPassword.
        /// </summary>
        public static string NewMasterPassword
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("NewMasterPassword", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from Name.
        /// </summary>
        public static string NewName
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("NewName", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from GenerateANewPassword.
        /// </summary>
        public static string NewPassword
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("NewPassword", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// NewProject and NewProjectLabel are separate entries.
        /// </summary>
        public static string NewProject
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("NewProject", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for the labelled form.
        /// </summary>
        public static string NewProjectLabel
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("NewProjectLabel", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// NewStage and NewStageLabel are separate entries.
        /// </summary>
        public static string NewStage
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("NewStage", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for the labelled form.
        /// </summary>
        public static string NewStageLabel
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("NewStageLabel", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// NewToken and NewTokenLabel are separate entries.
        /// </summary>
        public static string NewToken
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("NewToken", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for the labelled form.
        /// </summary>
        public static string NewTokenLabel
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("NewTokenLabel", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" is literal key text.
        /// </summary>
        public static string NewValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("NewValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// NewVariableName, NewVariableNameTip and NewVariableValue are three entries.
        /// </summary>
        public static string NewVariableName
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("NewVariableName", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for the tip form.
        /// </summary>
        public static string NewVariableNameTip
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("NewVariableNameTip", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "NewVariableValue".
        /// </summary>
        public static string NewVariableValue
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("NewVariableValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from CreateVault.
        /// </summary>
        public static string NewVault
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("NewVault", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A one-word key; Yes is a separate entry.
        /// </summary>
        public static string No
        {
            get
            {
                // Returns the stored text for "No".
                return Manager.GetString("No", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "AITools" is run together; case must match.
        /// </summary>
        public static string NoAIToolsConnected
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("NoAIToolsConnected", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "NoActivityYet".
        /// </summary>
        public static string NoActivityYet
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("NoActivityYet", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "NoCopiesYet".
        /// </summary>
        public static string NoCopiesYet
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("NoCopiesYet", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "NoEnvironmentMatches".
        /// </summary>
        public static string NoEnvironmentMatches
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("NoEnvironmentMatches", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from Favorites.
        /// </summary>
        public static string NoFavoritesYet
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("NoFavoritesYet", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No folder is looked for here.
        /// </summary>
        public static string NoFolderOnThisComputer
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("NoFolderOnThisComputer", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from KeyFile and StopUsingAKeyFile.
        /// </summary>
        public static string NoKeyFile
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("NoKeyFile", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A suffixed key. Only the exact spelling with its suffix finds the entry.
        /// </summary>
        public static string NoKeysFoundInNotesNoWeakX50d3ee
        {
            // No notes are searched here.
            get
            {
                // Returns the stored text.
                return Manager.GetString("NoKeysFoundInNotesNoWeakX50d3ee", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "NoLinksYet".
        /// </summary>
        public static string NoLinksYet
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("NoLinksYet", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No defaults are applied here.
        /// </summary>
        public static string NoNameSoItUsesTheDefaults
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("NoNameSoItUsesTheDefaults", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" is literal key text.
        /// </summary>
        public static string NoNewLinkValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("NoNewLinkValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from NoProjectsYet.
        /// </summary>
        public static string NoProjectYetCreateOneInEnvironments
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("NoProjectYetCreateOneInEnvironments", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "NoProjectsYet".
        /// </summary>
        public static string NoProjectsYet
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("NoProjectsYet", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "NoSharedItemsYet".
        /// </summary>
        public static string NoSharedItemsYet
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("NoSharedItemsYet", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "NoTokensYet".
        /// </summary>
        public static string NoTokensYet
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("NoTokensYet", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" is literal key text.
        /// </summary>
        public static string NoVariablesInValueYet
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("NoVariablesInValueYet", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from UnlockWithoutAYubiKey.
        /// </summary>
        public static string NoYubiKey
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("NoYubiKey", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// This key and NoneWord next are two entries. Which one a caller uses is decided outside
        /// this class.
        /// </summary>
        public static string None
        {
            // The returned text can be null like any other; it is not an empty marker chosen by
            // this code.
            get
            {
                // Returns the stored text for "None".
                return Manager.GetString("None", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A separate key from None above; "Word" is part of its name, so the resources must hold
        /// it under this spelling.
        /// </summary>
        public static string NoneWord
        {
            // The "Word" ending keeps this entry apart from None.
            get
            {
                // Returns the stored text for "NoneWord".
                return Manager.GetString("NoneWord", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from UpdatesNotCheckedYet.
        /// </summary>
        public static string NotCheckedYet
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("NotCheckedYet", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A status word; nothing is checked here.
        /// </summary>
        public static string NotEncrypted
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("NotEncrypted", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from ExtensionNotInstalled.
        /// </summary>
        public static string NotInstalled
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("NotInstalled", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "NotNow".
        /// </summary>
        public static string NotNow
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("NotNow", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The suffix is part of the key, and the getter returns the stored text without change.
        /// </summary>
        public static string NotStoredSendItAnotherWayThanXdd068f
        {
            // Nothing is sent by this getter.
            get
            {
                // Returns the stored text for the suffixed key.
                return Manager.GetString("NotStoredSendItAnotherWayThanXdd068f", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from InTheNotesOfValue.
        /// </summary>
        public static string Notes
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Notes", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A sentence-like key read as one unit.
        /// </summary>
        public static string NothingHasAskedQualeliaForAValueYet
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("NothingHasAskedQualeliaForAValueYet", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No filter is applied here.
        /// </summary>
        public static string NothingInThisLogMatchesThisFilter
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("NothingInThisLogMatchesThisFilter", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// NothingIsSavedInItYet and NothingSavedYet are separate entries.
        /// </summary>
        public static string NothingIsSavedInItYet
        { 
            get
            {
                // Returns the stored text.
                return Manager.GetString("NothingIsSavedInItYet", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "NothingSavedYet".
        /// </summary>
        public static string NothingSavedYet
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("NothingSavedYet", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Off and On are separate entries.
        /// </summary>
        public static string Off
        {
            get
            {
                // Returns the stored text for "Off".
                return Manager.GetString("Off", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "Older".
        /// </summary>
        public static string Older
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("Older", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A two-letter key, matched as written.
        /// </summary>
        public static string On
        {
            get
            {
                // Returns the stored text for "On".
                return Manager.GetString("On", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// OnThisMac and OnThisPc are separate entries, and the getter does not detect the
        /// platform.
        /// </summary>
        public static string OnThisMac
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("OnThisMac", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Pc" has only its first letter in capitals here.
        /// </summary>
        public static string OnThisPc
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("OnThisPc", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No log line is read here.
        /// </summary>
        public static string OneLineOfThisLogCouldNotBeRead
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("OneLineOfThisLogCouldNotBeRead", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// This key and LessThanAMinute, ValueMinutes and TimeMinutesAgoShort elsewhere are all
        /// independent entries.
        /// </summary>
        public static string OneMinute
        {
            // "One" is a word in the key, not a number read here.
            get
            {
                // Returns the stored text for "OneMinute".
                return Manager.GetString("OneMinute", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from Stage and Stages.
        /// </summary>
        public static string OneStage
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("OneStage", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from AddOneTimeCode and SignInCode.
        /// </summary>
        public static string OneTimeCode
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("OneTimeCode", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for this sentence-like key.
        /// </summary>
        public static string OneTimeCodesAndAttachmentsStay
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("OneTimeCodesAndAttachmentsStay", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "OnlyThese".
        /// </summary>
        public static string OnlyThese
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("OnlyThese", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Open is the shortest Open-prefixed key.
        /// </summary>
        public static string Open
        {
            get
            {
                // Returns the stored text for "Open".
                return Manager.GetString("Open", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// OpenAQualeliaVault, OpenAVault and OpenVault are three entries.
        /// </summary>
        public static string OpenAQualeliaVault
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("OpenAQualeliaVault", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "OpenAVault".
        /// </summary>
        public static string OpenAVault
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("OpenAVault", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Its" has no apostrophe inside the key.
        /// </summary>
        public static string OpenAsItsOwnVault
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("OpenAsItsOwnVault", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No login item is set here.
        /// </summary>
        public static string OpenAtLogin
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("OpenAtLogin", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "OpenInQualelia".
        /// </summary>
        public static string OpenInQualelia
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("OpenInQualelia", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "OpenItem".
        /// </summary>
        public static string OpenItem
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("OpenItem", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from RecentVaults.
        /// </summary>
        public static string OpenRecent
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("OpenRecent", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from ShareLinkToOpen.
        /// </summary>
        public static string OpenShareLink
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("OpenShareLink", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" inside the key is literal text; no address is inserted.
        /// </summary>
        public static string OpenTheLinkWeSentToValueOnThisComputer
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("OpenTheLinkWeSentToValueOnThisComputer", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Url" has only its first letter in capitals, like CopyUrl.
        /// </summary>
        public static string OpenUrl
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("OpenUrl", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "OpenVault".
        /// </summary>
        public static string OpenVault
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("OpenVault", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "OpenedItOnAnotherComputer".
        /// </summary>
        public static string OpenedItOnAnotherComputer
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("OpenedItOnAnotherComputer", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No link is opened here.
        /// </summary>
        public static string OpeningTheLink
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("OpeningTheLink", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// This key and OpensValueTimesExpiresInValue next are two entries. The getter never works
        /// out how many times something opens; it returns the text for the key it is given.
        /// </summary>
        public static string OpensOnceExpiresInValue
        {
            // "Value" is literal text in the key name.
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("OpensOnceExpiresInValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Looked up independently of the key above; neither is a fallback for the other.
        /// </summary>
        public static string OpensValueTimesExpiresInValue
        {
            // "Value" appears twice as literal text in the key.
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("OpensValueTimesExpiresInValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A suffixed key; keep its entry named exactly as written here.
        /// </summary>
        public static string OptionalOneYouHaveOrANewX7bc1a7
        {
            // Returns the stored text for the suffixed key; nothing is created here.
            get
            {
                // A plain lookup.
                return Manager.GetString("OptionalOneYouHaveOrANewX7bc1a7", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Otpauth" is written with only its first letter in capitals.
        /// </summary>
        public static string OptionalTheSetupKeyOrOtpauthLink
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("OptionalTheSetupKeyOrOtpauthLink", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from ConnectAnAITool.
        /// </summary>
        public static string OtherAITool
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("OtherAITool", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// One of the Place keys, read alone.
        /// </summary>
        public static string OtherPlace
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("OtherPlace", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No pairing is done here.
        /// </summary>
        public static string PairInTheExtension
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("PairInTheExtension", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from Browsers.
        /// </summary>
        public static string PairedBrowsers
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("PairedBrowsers", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Passphrase, Password and PasswordForThisFile are separate entries.
        /// </summary>
        public static string Passphrase
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Passphrase", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "Password".
        /// </summary>
        public static string Password
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("Password", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "PasswordForThisFile".
        /// </summary>
        public static string PasswordForThisFile
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("PasswordForThisFile", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from StrengthenedThisVaultsPasswordProtection.
        /// </summary>
        public static string PasswordProtection
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("PasswordProtection", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Paste is the shortest Paste-prefixed key.
        /// </summary>
        public static string Paste
        {
            get
            {
                // Nothing is pasted by this getter.
                return Manager.GetString("Paste", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No connection string is parsed here.
        /// </summary>
        public static string PasteAConnectionStringToFillTheFields
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("PasteAConnectionStringToFillTheFields", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// PasteAdds, PasteReplaces and PasteUnchanged are separate entries.
        /// </summary>
        public static string PasteAdds
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("PasteAdds", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "DotEnv" is spelled out and followed by "Label".
        /// </summary>
        public static string PasteDotEnvLabel
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("PasteDotEnvLabel", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from PastedIntoValue by tense.
        /// </summary>
        public static string PasteIntoValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("PasteIntoValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "AITools" and "Mcp" keep the case shown here; the entry must match.
        /// </summary>
        public static string PasteItIntoYourAIToolsMcpConfiguration
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("PasteItIntoYourAIToolsMcpConfiguration", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "PasteReplaces".
        /// </summary>
        public static string PasteReplaces
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("PasteReplaces", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No prefix is checked here.
        /// </summary>
        public static string PasteReservedPrefix
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("PasteReservedPrefix", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "PasteStandardName".
        /// </summary>
        public static string PasteStandardName
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("PasteStandardName", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "PasteUnchanged".
        /// </summary>
        public static string PasteUnchanged
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("PasteUnchanged", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" is literal key text.
        /// </summary>
        public static string PastedIntoValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("PastedIntoValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Trailing dots come from the stored text.
        /// </summary>
        public static string PerKindEllipsis
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("PerKindEllipsis", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from each single Place key.
        /// </summary>
        public static string Places
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Places", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// This key and the next share their wording and differ only in the suffix. Each suffix
        /// names a different entry.
        /// </summary>
        public static string PlugInAYubiKeyWhoseSlotIsX754e43
        {
            // No hardware is queried here.
            get
            {
                // Returns the stored text for this suffix only.
                return Manager.GetString("PlugInAYubiKeyWhoseSlotIsX754e43", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The partner of the key above. If one of the two is missing in the resources, the other
        /// does not fill in for it.
        /// </summary>
        public static string PlugInAYubiKeyWhoseSlotIsX7a5557
        {
            // The suffix is the only part of the name that differs from its partner.
            get
            {
                // Returns the stored text.
                return Manager.GetString("PlugInAYubiKeyWhoseSlotIsX7a5557", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Project, ProjectFolder, ProjectName and ProjectTagsDropped are four entries.
        /// </summary>
        public static string Project
        {
            get
            {
                // Returns the stored text for "Project".
                return Manager.GetString("Project", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "ProjectFolder".
        /// </summary>
        public static string ProjectFolder
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ProjectFolder", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "ProjectName".
        /// </summary>
        public static string ProjectName
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ProjectName", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No tags are dropped here.
        /// </summary>
        public static string ProjectTagsDropped
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ProjectTagsDropped", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// ProtectField, ProtectThisField and ProtectValue are three entries.
        /// </summary>
        public static string ProtectField
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ProtectField", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "ProtectThisField".
        /// </summary>
        public static string ProtectThisField
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ProtectThisField", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "ProtectValue".
        /// </summary>
        public static string ProtectValue
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ProtectValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// QuickSearch, QuickSearchHint and QuickSearchResults are three entries.
        /// </summary>
        public static string QuickSearch
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("QuickSearch", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for the hint form.
        /// </summary>
        public static string QuickSearchHint
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("QuickSearchHint", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for the results form.
        /// </summary>
        public static string QuickSearchResults
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("QuickSearchResults", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Quit and QuitQualelia are separate entries.
        /// </summary>
        public static string Quit
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Quit", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Nothing quits because of this read.
        /// </summary>
        public static string QuitQualelia
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("QuitQualelia", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Star" is spelled as a word in the key.
        /// </summary>
        public static string ReadProjectStageKeyOrStarForTheWholeSet
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ReadProjectStageKeyOrStarForTheWholeSet", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No log is read here.
        /// </summary>
        public static string ReadTheLogAgain
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ReadTheLogAgain", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from TermsOfUse.
        /// </summary>
        public static string ReadTheTerms
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ReadTheTerms", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from OpenRecent.
        /// </summary>
        public static string RecentVaults
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("RecentVaults", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "Recipient".
        /// </summary>
        public static string Recipient
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("Recipient", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Redo and Undo are separate entries.
        /// </summary>
        public static string Redo
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Redo", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// ReduceTransparency and ReduceTransparencyHelp are separate entries.
        /// </summary>
        public static string ReduceTransparency
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ReduceTransparency", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for the help form.
        /// </summary>
        public static string ReduceTransparencyHelp
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ReduceTransparencyHelp", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from DotEnvIsTrackedByGit.
        /// </summary>
        public static string ReferenceFileIsIgnoredByGit
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ReferenceFileIsIgnoredByGit", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Refresh and Reload are separate entries.
        /// </summary>
        public static string Refresh
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Refresh", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "Reload"; no resources are reloaded by it.
        /// </summary>
        public static string Reload
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("Reload", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// RemindMeBeforeAnItemExpires and its Help form are separate entries.
        /// </summary>
        public static string RemindMeBeforeAnItemExpires
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("RemindMeBeforeAnItemExpires", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for the help form.
        /// </summary>
        public static string RemindMeBeforeAnItemExpiresHelp
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("RemindMeBeforeAnItemExpiresHelp", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Remove is the shortest Remove-prefixed key.
        /// </summary>
        public static string Remove
        {
            get
            {
                // Nothing is removed by this getter.
                return Manager.GetString("Remove", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "RemoveAttachment".
        /// </summary>
        public static string RemoveAttachment
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("RemoveAttachment", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "RemoveConnectionString".
        /// </summary>
        public static string RemoveConnectionString
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("RemoveConnectionString", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "RemoveField".
        /// </summary>
        public static string RemoveField
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("RemoveField", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The partner of AddToFavorites, read on its own.
        /// </summary>
        public static string RemoveFromFavorites
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("RemoveFromFavorites", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "RemoveFromList".
        /// </summary>
        public static string RemoveFromList
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("RemoveFromList", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "RemoveKey".
        /// </summary>
        public static string RemoveKey
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("RemoveKey", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// RemovePairing and RemoveThePairingValue are separate entries.
        /// </summary>
        public static string RemovePairing
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("RemovePairing", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// One of the four Tag-action keys.
        /// </summary>
        public static string RemoveTag
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("RemoveTag", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// RemoveTheOneTimeCode and RemoveTheOneTimeCodeFromThisItem share a prefix but not an
        /// entry.
        /// </summary>
        public static string RemoveTheOneTimeCode
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("RemoveTheOneTimeCode", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The longer key is read whole.
        /// </summary>
        public static string RemoveTheOneTimeCodeFromThisItem
        {
            get
            {
                // Returns the stored text or null.
                return Manager.GetString("RemoveTheOneTimeCodeFromThisItem", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" is literal key text.
        /// </summary>
        public static string RemoveThePairingValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("RemoveThePairingValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "RemoveValue" unchanged.
        /// </summary>
        public static string RemoveValue
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("RemoveValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Rename and the Rename-prefixed keys are separate entries.
        /// </summary>
        public static string Rename
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Rename", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// RenameEnvironment and RenameEnvironmentLabel are separate entries.
        /// </summary>
        public static string RenameEnvironment
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("RenameEnvironment", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for the labelled form.
        /// </summary>
        public static string RenameEnvironmentLabel
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("RenameEnvironmentLabel", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from RenameEnvironmentLabel.
        /// </summary>
        public static string RenameStageLabel
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("RenameStageLabel", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" is literal key text.
        /// </summary>
        public static string RenamedEnvironmentValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("RenamedEnvironmentValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Nothing is repaired here.
        /// </summary>
        public static string RepairLabel
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("RepairLabel", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Replace and ReplaceX64ca19 name two entries.
        /// </summary>
        public static string Replace
        {
            get
            {
                // Returns the stored text for "Replace".
                return Manager.GetString("Replace", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A long suffixed key. Keys are compared in full, so the suffix cannot be dropped in the
        /// resources.
        /// </summary>
        public static string ReplaceAWeakOrReusedPasswordOnX22ee0c
        {
            // No password is replaced here.
            get
            {
                // Returns the stored text.
                return Manager.GetString("ReplaceAWeakOrReusedPasswordOnX22ee0c", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "ReplaceAnItemBeforeItExpires".
        /// </summary>
        public static string ReplaceAnItemBeforeItExpires
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ReplaceAnItemBeforeItExpires", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The "Label" ending is part of the key.
        /// </summary>
        public static string ReplaceAttachmentLabel
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ReplaceAttachmentLabel", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Count" and "Value" are literal parts of the key; nothing is counted.
        /// </summary>
        public static string ReplaceCountValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("ReplaceCountValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from RemoveTheOneTimeCode.
        /// </summary>
        public static string ReplaceTheOneTimeCode
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ReplaceTheOneTimeCode", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "ReplaceTheOtherQualelia".
        /// </summary>
        public static string ReplaceTheOtherQualelia
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ReplaceTheOtherQualelia", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The "Label" ending is part of the key.
        /// </summary>
        public static string ReplaceValueLabel
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ReplaceValueLabel", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Differs from Replace above only by its suffix. They are separate entries and may hold
        /// different text.
        /// </summary>
        public static string ReplaceX64ca19
        {
            // The suffix is matched as characters like the rest of the key.
            get
            {
                // Returns the stored text for this exact key.
                return Manager.GetString("ReplaceX64ca19", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "ReportAProblem".
        /// </summary>
        public static string ReportAProblem
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ReportAProblem", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No passphrase is required by this read.
        /// </summary>
        public static string RequireAPassphraseSentSeparately
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("RequireAPassphraseSentSeparately", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No order is reset here.
        /// </summary>
        public static string ResetListOrder
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ResetListOrder", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Nothing restarts because of this read.
        /// </summary>
        public static string RestartingQualelia
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("RestartingQualelia", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Restore is the shortest Restore-prefixed key.
        /// </summary>
        public static string Restore
        {
            get
            {
                // Returns the stored text for "Restore".
                return Manager.GetString("Restore", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// RestoreABackup and RestoreABackupLabel are separate entries.
        /// </summary>
        public static string RestoreABackup
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("RestoreABackup", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for the labelled form.
        /// </summary>
        public static string RestoreABackupLabel
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("RestoreABackupLabel", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// One of the four Tag-action keys.
        /// </summary>
        public static string RestoreTag
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("RestoreTag", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "RestoreThisRevision".
        /// </summary>
        public static string RestoreThisRevision
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("RestoreThisRevision", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" is literal key text.
        /// </summary>
        public static string RestoreValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("RestoreValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from Maximize.
        /// </summary>
        public static string RestoreWindowSize
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("RestoreWindowSize", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from TokenResult.
        /// </summary>
        public static string Result
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Result", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "Reveal".
        /// </summary>
        public static string Reveal
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("Reveal", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// ReviewAgain and ReviewValueAgain are separate entries.
        /// </summary>
        public static string ReviewAgain
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ReviewAgain", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from Merge.
        /// </summary>
        public static string ReviewAndMerge
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ReviewAndMerge", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" is literal key text.
        /// </summary>
        public static string ReviewValueAgain
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("ReviewValueAgain", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from EarlierVersions.
        /// </summary>
        public static string Revision
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Revision", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Revoke, RevokeEllipsis, RevokeLink, RevokeToken and RevokeValue are separate entries.
        /// </summary>
        public static string Revoke
        {
            get
            {
                // Returns the stored text for "Revoke".
                return Manager.GetString("Revoke", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Trailing dots come from the stored text.
        /// </summary>
        public static string RevokeEllipsis
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("RevokeEllipsis", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "RevokeLink".
        /// </summary>
        public static string RevokeLink
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("RevokeLink", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Nothing is revoked by this read.
        /// </summary>
        public static string RevokeTheLinkItStopsWorking
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("RevokeTheLinkItStopsWorking", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "RevokeToken".
        /// </summary>
        public static string RevokeToken
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("RevokeToken", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" is literal key text.
        /// </summary>
        public static string RevokeValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("RevokeValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Rotate and Rotated are separate entries.
        /// </summary>
        public static string Rotate
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Rotate", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// RotateValuePassword and RotateValuePasswordOnValue share a prefix but not an entry.
        /// </summary>
        public static string RotateValuePassword
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("RotateValuePassword", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The longer key is read whole.
        /// </summary>
        public static string RotateValuePasswordOnValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("RotateValuePasswordOnValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "Rotated".
        /// </summary>
        public static string Rotated
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("Rotated", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Rules and RulesPrecedence are separate entries.
        /// </summary>
        public static string Rules
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Rules", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No precedence is worked out here.
        /// </summary>
        public static string RulesPrecedence
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("RulesPrecedence", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A long key; no command is copied.
        /// </summary>
        public static string RunCommandCopiedButATerminalCantFindQualelia
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("RunCommandCopiedButATerminalCantFindQualelia", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Running and RunningIn are separate entries.
        /// </summary>
        public static string Running
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Running", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "RunningIn".
        /// </summary>
        public static string RunningIn
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("RunningIn", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The key spells "SCOPE" in capitals and adds "Capitals"; Scope, further down, is a
        /// different entry.
        /// </summary>
        public static string SCOPECapitals
        {
            // The capitals in the key are matched exactly; on-screen case comes from the stored
            // text.
            get
            {
                // Returns the stored text for "SCOPECapitals".
                return Manager.GetString("SCOPECapitals", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" is literal key text.
        /// </summary>
        public static string SameAsValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("SameAsValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Save is the shortest Save-prefixed key.
        /// </summary>
        public static string Save
        {
            get
            {
                // Nothing is saved by this getter.
                return Manager.GetString("Save", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "SaveACopyOfTheAttachment".
        /// </summary>
        public static string SaveACopyOfTheAttachment
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("SaveACopyOfTheAttachment", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from ExportAnEncryptedCopy.
        /// </summary>
        public static string SaveACopyToAFile
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("SaveACopyToAFile", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from CreateKeyFile.
        /// </summary>
        public static string SaveANewKeyFile
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("SaveANewKeyFile", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The "Label" ending is part of the key.
        /// </summary>
        public static string SaveAttachmentLabel
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("SaveAttachmentLabel", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Trailing dots come from the stored text.
        /// </summary>
        public static string SaveEllipsis
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("SaveEllipsis", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "SaveIn".
        /// </summary>
        public static string SaveIn
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("SaveIn", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Whats" has no apostrophe inside the key.
        /// </summary>
        public static string SaveWhatsOpenHere
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("SaveWhatsOpenHere", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// This key, SavedVariableInValue and SavedVariablesInValue are three entries. The "One"
        /// and the plural are part of their names; this code chooses none of them by count.
        /// </summary>
        public static string SavedOneVariableInValue
        {
            // "One" is a literal word in the key name.
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("SavedOneVariableInValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The singular key without "One", separate from both neighbours.
        /// </summary>
        public static string SavedVariableInValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("SavedVariableInValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The plural "Variables" makes this a different key from the singular one above, with no
        /// link between them at lookup time.
        /// </summary>
        public static string SavedVariablesInValue
        {
            // Any count the text needs is inserted by the caller, not here.
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("SavedVariablesInValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A plain key kept apart from SCOPECapitals by its letter case, which matters because
        /// GetString is case-sensitive by default.
        /// </summary>
        public static string Scope
        {
            // Separate from TokenScope and EnterAScope.
            get
            {
                // Returns the stored text for "Scope".
                return Manager.GetString("Scope", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No stage is checked here.
        /// </summary>
        public static string ScopeNamesNoProtectedStageHere
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ScopeNamesNoProtectedStageHere", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The shorter partner of ScopeOfAWholeSetExample.
        /// </summary>
        public static string ScopeOfAWholeSet
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ScopeOfAWholeSet", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// This key and ScopeOfAWholeSet above are separate entries; the "Example" ending is part
        /// of the name.
        /// </summary>
        public static string ScopeOfAWholeSetExample
        {
            // No example is built here; the text is stored as is.
            get
            {
                // Returns the stored text.
                return Manager.GetString("ScopeOfAWholeSetExample", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// ScopeOfOneKey and ScopeOfOneKeyExample are separate entries.
        /// </summary>
        public static string ScopeOfOneKey
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ScopeOfOneKey", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for the example form.
        /// </summary>
        public static string ScopeOfOneKeyExample
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ScopeOfOneKeyExample", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from NewToken.
        /// </summary>
        public static string ScopedTokens
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ScopedTokens", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Search and the Search-prefixed keys are separate entries.
        /// </summary>
        public static string Search
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Search", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "SearchEnvironments".
        /// </summary>
        public static string SearchEnvironments
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("SearchEnvironments", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// SearchFromAnyApp and its Help form are separate entries.
        /// </summary>
        public static string SearchFromAnyApp
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("SearchFromAnyApp", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for the help form.
        /// </summary>
        public static string SearchFromAnyAppHelp
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("SearchFromAnyAppHelp", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No timer is read here.
        /// </summary>
        public static string SecondsUntilTheNextCode
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("SecondsUntilTheNextCode", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "Security".
        /// </summary>
        public static string Security
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("Security", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// SelectAll and SelectValue are separate entries.
        /// </summary>
        public static string SelectAll
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("SelectAll", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" is literal key text.
        /// </summary>
        public static string SelectValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("SelectValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Nothing is sent by this read.
        /// </summary>
        public static string SendAgain
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("SendAgain", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from CrashReports and AgreeingTurnsCrashReportsOn.
        /// </summary>
        public static string SendCrashReports
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("SendCrashReports", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from AgreeingSendsYourSignInLink.
        /// </summary>
        public static string SendSignInLink
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("SendSignInLink", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A sentence-like key; nothing is sent.
        /// </summary>
        public static string SendsWhatFailedNeverAnythingFromYourVault
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("SendsWhatFailedNeverAnythingFromYourVault", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A key named "Separator"; the getter does not split or join anything.
        /// </summary>
        public static string Separator
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Separator", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The suffix keeps this key unique. The getter does no checking of its own; it only
        /// returns text.
        /// </summary>
        public static string ServedFromAnEarlierApprovalUnderAXde6ddd
        {
            // No approval is looked up here.
            get
            {
                // Returns the stored text.
                return Manager.GetString("ServedFromAnEarlierApprovalUnderAXde6ddd", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// One of the Place keys, read alone.
        /// </summary>
        public static string ServerPlace
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ServerPlace", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from NewMasterPassword.
        /// </summary>
        public static string SetANewMasterPassword
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("SetANewMasterPassword", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" appears twice as literal key text.
        /// </summary>
        public static string SetAValueForValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("SetAValueForValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No environment variable is read here.
        /// </summary>
        public static string SetByQualeliaHome
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("SetByQualeliaHome", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "SetItUpByHand".
        /// </summary>
        public static string SetItUpByHand
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("SetItUpByHand", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" is literal key text.
        /// </summary>
        public static string SetValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("SetValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Settings, SettingsLabel, SettingsScreens and SettingsSections are four entries.
        /// </summary>
        public static string Settings
        {
            get
            {
                // Returns the stored text for "Settings".
                return Manager.GetString("Settings", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for the labelled form.
        /// </summary>
        public static string SettingsLabel
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("SettingsLabel", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "SettingsScreens".
        /// </summary>
        public static string SettingsScreens
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("SettingsScreens", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "SettingsSections".
        /// </summary>
        public static string SettingsSections
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("SettingsSections", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from OptionalTheSetupKeyOrOtpauthLink.
        /// </summary>
        public static string SetupKeyOrOtpauthLink
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("SetupKeyOrOtpauthLink", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// SetupPromptCopied, SetupPromptForToolValue, SetupPromptHelp and SetupPromptText are four
        /// entries.
        /// </summary>
        public static string SetupPromptCopied
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("SetupPromptCopied", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" is literal key text.
        /// </summary>
        public static string SetupPromptForToolValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("SetupPromptForToolValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for the help form.
        /// </summary>
        public static string SetupPromptHelp
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("SetupPromptHelp", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The prompt text lives only in the resources; the getter returns it unchanged.
        /// </summary>
        public static string SetupPromptText
        { 
            get
            {
                // Returns the stored text for "SetupPromptText".
                return Manager.GetString("SetupPromptText", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Share is the shortest of the many Share-prefixed keys.
        /// </summary>
        public static string Share
        {
            get
            {
                // Returns the stored text for "Share".
                return Manager.GetString("Share", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "ShareALink".
        /// </summary>
        public static string ShareALink
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ShareALink", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// ShareAddedFieldValueToValue and ShareAddedItemValueToValue differ by one word.
        /// </summary>
        public static string ShareAddedFieldValueToValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("ShareAddedFieldValueToValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for the Item form unchanged.
        /// </summary>
        public static string ShareAddedItemValueToValue
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ShareAddedItemValueToValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The "Skipped" ending names a separate entry.
        /// </summary>
        public static string ShareAddedItemValueToValueSkipped
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("ShareAddedItemValueToValueSkipped", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No share is closed here.
        /// </summary>
        public static string ShareClosedByTheLock
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ShareClosedByTheLock", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" is literal key text.
        /// </summary>
        public static string ShareExpiresInValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("ShareExpiresInValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// ShareFromHostValue and ShareFromValue are separate entries.
        /// </summary>
        public static string ShareFromHostValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("ShareFromHostValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "ShareFromValue" unchanged.
        /// </summary>
        public static string ShareFromValue
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ShareFromValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// ShareLink, ShareLinkPasteHint, ShareLinkToOpen and ShareLinks are separate entries.
        /// </summary>
        public static string ShareLink
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ShareLink", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for the hint form.
        /// </summary>
        public static string ShareLinkPasteHint
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ShareLinkPasteHint", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "ShareLinkToOpen".
        /// </summary>
        public static string ShareLinkToOpen
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ShareLinkToOpen", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "ShareLinks".
        /// </summary>
        public static string ShareLinks
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ShareLinks", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "ShareLinksAccountExplanation".
        /// </summary>
        public static string ShareLinksAccountExplanation
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ShareLinksAccountExplanation", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No account is checked here.
        /// </summary>
        public static string ShareLinksNeedAFreeQualeliaAccount
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ShareLinksNeedAFreeQualeliaAccount", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "ShareNotOpenedYet".
        /// </summary>
        public static string ShareNotOpenedYet
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ShareNotOpenedYet", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" appears twice as literal key text.
        /// </summary>
        public static string ShareOpenedByValueOnValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("ShareOpenedByValueOnValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "ShareOpenedLastView".
        /// </summary>
        public static string ShareOpenedLastView
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ShareOpenedLastView", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" is literal key text.
        /// </summary>
        public static string ShareOpenedNotSignedInOnValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("ShareOpenedNotSignedInOnValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// This key and ShareOpenedValueMore next are two entries; no count is read or compared
        /// here.
        /// </summary>
        public static string ShareOpenedOneMore
        {
            // "One" is a literal word in the key.
            get
            {
                // Returns the stored text for "ShareOpenedOneMore".
                return Manager.GetString("ShareOpenedOneMore", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" is literal key text; any number is placed by the caller.
        /// </summary>
        public static string ShareOpenedValueMore
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("ShareOpenedValueMore", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" is literal key text.
        /// </summary>
        public static string ShareOpeningTellsThemAsValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("ShareOpeningTellsThemAsValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "ShareOpeningTellsThemItWasOpened".
        /// </summary>
        public static string ShareOpeningTellsThemItWasOpened
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ShareOpeningTellsThemItWasOpened", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// This key and ShareOpensValueMoreTimes next are separate lookups, chosen by the caller.
        /// </summary>
        public static string ShareOpensOnce
        {
            // "Once" is a literal word in the key.
            get
            {
                // Returns the stored text for "ShareOpensOnce".
                return Manager.GetString("ShareOpensOnce", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" is literal key text; no count is read.
        /// </summary>
        public static string ShareOpensValueMoreTimes
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("ShareOpensValueMoreTimes", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" is literal key text.
        /// </summary>
        public static string ShareReplacesValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("ShareReplacesValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from SignInLinkExpired.
        /// </summary>
        public static string ShareSignInExpired
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ShareSignInExpired", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "ShareThisItem".
        /// </summary>
        public static string ShareThisItem
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ShareThisItem", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Shared, SharedWithMe and SharedWithYou are separate entries.
        /// </summary>
        public static string Shared
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Shared", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// SharedNameActivity and SharedNameNothingTells are separate entries.
        /// </summary>
        public static string SharedNameActivity
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("SharedNameActivity", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "SharedNameNothingTells".
        /// </summary>
        public static string SharedNameNothingTells
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("SharedNameNothingTells", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "SharedWithMe".
        /// </summary>
        public static string SharedWithMe
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("SharedWithMe", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "SharedWithYou".
        /// </summary>
        public static string SharedWithYou
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("SharedWithYou", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// ShellHook and ShellHookNoteValue are separate entries.
        /// </summary>
        public static string ShellHook
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ShellHook", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" is literal key text.
        /// </summary>
        public static string ShellHookNoteValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("ShellHookNoteValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Show is a prefix of many keys; ShowAll is read whole.
        /// </summary>
        public static string ShowAll
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ShowAll", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "ShowBrowserLookups".
        /// </summary>
        public static string ShowBrowserLookups
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ShowBrowserLookups", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// ShowEachKey and ShowEachKeyInValue are separate entries.
        /// </summary>
        public static string ShowEachKey
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ShowEachKey", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for the longer key unchanged.
        /// </summary>
        public static string ShowEachKeyInValue
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ShowEachKeyInValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from History.
        /// </summary>
        public static string ShowHistory
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ShowHistory", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from CanSeeHostsAndReferences.
        /// </summary>
        public static string ShowHostsAndReferencesToAgents
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ShowHostsAndReferencesToAgents", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// ShowPrompt, ShowThePrompt and ShowThePromptFromValue are three entries.
        /// </summary>
        public static string ShowPrompt
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ShowPrompt", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The partner of HideSidebar, read on its own.
        /// </summary>
        public static string ShowSidebar
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ShowSidebar", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "ShowTheMenu".
        /// </summary>
        public static string ShowTheMenu
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ShowTheMenu", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "ShowThePrompt".
        /// </summary>
        public static string ShowThePrompt
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ShowThePrompt", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" is literal key text.
        /// </summary>
        public static string ShowThePromptFromValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("ShowThePromptFromValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from CanSeeUsernames.
        /// </summary>
        public static string ShowUsernamesToAgents
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ShowUsernamesToAgents", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from OneTimeCode.
        /// </summary>
        public static string SignInCode
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("SignInCode", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from ShareSignInExpired and TheSignInLinkExpiredSendAnother.
        /// </summary>
        public static string SignInLinkExpired
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("SignInLinkExpired", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "SignInStartedElsewhere".
        /// </summary>
        public static string SignInStartedElsewhere
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("SignInStartedElsewhere", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// SignOut and the SignOut-prefixed keys are separate entries.
        /// </summary>
        public static string SignOut
        {
            get
            {
                // Nothing signs out because of this read.
                return Manager.GetString("SignOut", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" is literal key text.
        /// </summary>
        public static string SignOutEveryComputerSignedInAsValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("SignOutEveryComputerSignedInAsValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// SignOutOfEveryComputer and its Ellipsis form are separate entries.
        /// </summary>
        public static string SignOutOfEveryComputer
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("SignOutOfEveryComputer", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Trailing dots come from the stored text.
        /// </summary>
        public static string SignOutOfEveryComputerEllipsis
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("SignOutOfEveryComputerEllipsis", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// SignedInAsValue and SignedInAsValueSinceValue share a prefix but not an entry.
        /// </summary>
        public static string SignedInAsValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("SignedInAsValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" appears twice as literal key text.
        /// </summary>
        public static string SignedInAsValueSinceValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("SignedInAsValueSinceValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// SignedOut and SignedOutOfEveryComputer are separate entries.
        /// </summary>
        public static string SignedOut
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("SignedOut", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "SignedOutOfEveryComputer".
        /// </summary>
        public static string SignedOutOfEveryComputer
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("SignedOutOfEveryComputer", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "SkipThem".
        /// </summary>
        public static string SkipThem
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("SkipThem", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// This key and Slot2 next are two fixed entries; the slot number is part of each name and
        /// is not passed to the lookup.
        /// </summary>
        public static string Slot1
        {
            // No slot is read from any device here.
            get
            {
                // Returns the stored text for "Slot1".
                return Manager.GetString("Slot1", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The digit at the end is the only difference from Slot1.
        /// </summary>
        public static string Slot2
        {
            get
            {
                // Returns the stored text for "Slot2".
                return Manager.GetString("Slot2", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No list is sorted here.
        /// </summary>
        public static string SortThisList
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("SortThisList", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "SourceCode".
        /// </summary>
        public static string SourceCode
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("SourceCode", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Stage, StageInThisFolder, StageLabel, StageName, Stages and StagesValue are separate
        /// entries.
        /// </summary>
        public static string Stage
        {
            get
            {
                // Returns the stored text for "Stage".
                return Manager.GetString("Stage", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "StageInThisFolder".
        /// </summary>
        public static string StageInThisFolder
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("StageInThisFolder", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The "Label" ending is part of the key.
        /// </summary>
        public static string StageLabel
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("StageLabel", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "StageName".
        /// </summary>
        public static string StageName
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("StageName", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The plural key is separate from Stage.
        /// </summary>
        public static string Stages
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Stages", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" is literal key text.
        /// </summary>
        public static string StagesValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("StagesValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The getter starts nothing and locks nothing.
        /// </summary>
        public static string StartsLockedWithNoWindow
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("StartsLockedWithNoWindow", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// StopUsingAKeyFile and StopUsingTheYubiKey are separate entries.
        /// </summary>
        public static string StopUsingAKeyFile
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("StopUsingAKeyFile", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "StopUsingTheYubiKey".
        /// </summary>
        public static string StopUsingTheYubiKey
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("StopUsingTheYubiKey", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from StopUsingTheYubiKey.
        /// </summary>
        public static string StopWaitingForTheYubiKey
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("StopWaitingForTheYubiKey", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The first of three strength keys (Fair, Strong, Weak). This code does not judge any
        /// password; it only returns the text stored under each key.
        /// </summary>
        public static string StrengthFair
        {
            // The three strength keys may appear side by side, but each is read separately.
            get
            {
                // Returns the stored text for "StrengthFair".
                return Manager.GetString("StrengthFair", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "StrengthStrong".
        /// </summary>
        public static string StrengthStrong
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("StrengthStrong", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "StrengthWeak".
        /// </summary>
        public static string StrengthWeak
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("StrengthWeak", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Strengthen and the Strengthen-prefixed keys are separate entries.
        /// </summary>
        public static string Strengthen
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Strengthen", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Vaults" has no apostrophe inside the key.
        /// </summary>
        public static string StrengthenedThisVaultsPasswordProtection
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("StrengthenedThisVaultsPasswordProtection", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Qualelias" has no apostrophe inside the key.
        /// </summary>
        public static string StrengtheningSavesTheVaultWithQualeliasSettings
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("StrengtheningSavesTheVaultWithQualeliasSettings", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// StrongPassword and StrongPasswordExplanation are separate entries.
        /// </summary>
        public static string StrongPassword
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("StrongPassword", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for the explanation form.
        /// </summary>
        public static string StrongPasswordExplanation
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("StrongPasswordExplanation", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// One of the character-class keys, read alone.
        /// </summary>
        public static string Symbols
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Symbols", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// An all-capitals key. It must be spelled in capitals in the resources as well, because
        /// matching is case-sensitive by default.
        /// </summary>
        public static string TOKEN
        {
            // Separate from TokenName, TokenResult and TokenScope.
            get
            {
                // Returns the stored text for "TOKEN".
                return Manager.GetString("TOKEN", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Another all-capitals key; it is distinct from TheTOTPCode and CopyTheTOTPCode, which
        /// hold their own entries.
        /// </summary>
        public static string TOTP
        {
            // No code is generated here; the key only names text.
            get
            {
                // Returns the stored text for "TOTP".
                return Manager.GetString("TOTP", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A suffixed key; the resource entry has to keep the suffix.
        /// </summary>
        public static string TagAnItemFromYourVaultIntoX85a64e
        {
            // No item is tagged here.
            get
            {
                // Returns the stored text.
                return Manager.GetString("TagAnItemFromYourVaultIntoX85a64e", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from ProjectTagsDropped.
        /// </summary>
        public static string Tags
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Tags", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// TakeOutOfThisStage and TakeThisItemOutOfTheStage are separate entries.
        /// </summary>
        public static string TakeOutOfThisStage
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("TakeOutOfThisStage", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for the longer key.
        /// </summary>
        public static string TakeThisItemOutOfTheStage
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("TakeThisItemOutOfTheStage", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from ReadTheTerms.
        /// </summary>
        public static string TermsOfUse
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("TermsOfUse", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No link is tested here.
        /// </summary>
        public static string ThatIsNotAShareLink
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ThatIsNotAShareLink", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No vault is searched here.
        /// </summary>
        public static string ThatItemIsNotInThisVaultAnyMore
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ThatItemIsNotInThisVaultAnyMore", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The suffix separates this key from any other with the same opening words. The getter
        /// does not talk to any hardware key; it only reads text.
        /// </summary>
        public static string TheCheckAsksTheYubiKeyTheUnlockX4a39c1
        {
            // Returns the stored text for the suffixed key.
            get
            {
                // A plain lookup.
                return Manager.GetString("TheCheckAsksTheYubiKeyTheUnlockX4a39c1", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from the longer CopyTheValueTheClipboardClearsItself.
        /// </summary>
        public static string TheClipboardClearsItself
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("TheClipboardClearsItself", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// This key sits before TheLinkCouldNotBeCopied, out of alphabetical order; lookups do not
        /// depend on order.
        /// </summary>
        public static string TheQualeliaWindow
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("TheQualeliaWindow", CultureInfo.CurrentUICulture);
            }
        }
        
        /// <summary>
        /// Nothing is copied by this read.
        /// </summary>
        public static string TheLinkCouldNotBeCopied
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("TheLinkCouldNotBeCopied", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A suffixed key looked up like the rest; its entry must keep this exact spelling.
        /// </summary>
        public static string TheNameAProjectReadsItUnderX9a2ebe
        {
            // No project is read here.
            get
            {
                // Returns the stored text.
                return Manager.GetString("TheNameAProjectReadsItUnderX9a2ebe", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// ThePassword and ThePasswordAsAnObject are separate entries.
        /// </summary>
        public static string ThePassword
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ThePassword", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for the longer key.
        /// </summary>
        public static string ThePasswordAsAnObject
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ThePasswordAsAnObject", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// TheShortcutOpens and TheShortcutOpensHelp are separate entries.
        /// </summary>
        public static string TheShortcutOpens
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("TheShortcutOpens", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for the help form.
        /// </summary>
        public static string TheShortcutOpensHelp
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("TheShortcutOpensHelp", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from SignInLinkExpired.
        /// </summary>
        public static string TheSignInLinkExpiredSendAnother
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("TheSignInLinkExpiredSendAnother", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from TOTP and CopyTheTOTPCode.
        /// </summary>
        public static string TheTOTPCode
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("TheTOTPCode", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from TheToken forms elsewhere and from TOKEN.
        /// </summary>
        public static string TheTokenAsAnObject
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("TheTokenAsAnObject", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "TheValueToSave".
        /// </summary>
        public static string TheValueToSave
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("TheValueToSave", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The suffix is part of the key. Nothing here saves anything; it only returns the stored
        /// text.
        /// </summary>
        public static string TheVaultIsSavedOnceTheKeyX6aa2e0
        {
            // Returns the stored text for the suffixed key.
            get
            {
                // A plain lookup.
                return Manager.GetString("TheVaultIsSavedOnceTheKeyX6aa2e0", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A one-word key; no theme is read.
        /// </summary>
        public static string Theme
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Theme", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "TheseRulesApplyToEachOne".
        /// </summary>
        public static string TheseRulesApplyToEachOne
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("TheseRulesApplyToEachOne", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from OnThisMac and OnThisPc.
        /// </summary>
        public static string ThisComputer
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ThisComputer", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No update is attempted here.
        /// </summary>
        public static string ThisCopyCannotUpdateItself
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ThisCopyCannotUpdateItself", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No desktop setting is read here.
        /// </summary>
        public static string ThisDesktopReportsNoLightOrDark
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ThisDesktopReportsNoLightOrDark", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "ThisLinkNeedsItsPassphrase".
        /// </summary>
        public static string ThisLinkNeedsItsPassphrase
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ThisLinkNeedsItsPassphrase", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// This key and the two that follow (Lock, Quit) are three separate entries that share
        /// their opening words; each must exist on its own.
        /// </summary>
        public static string ThisLinkWontOpenAgainCloseAnyway
        {
            // "Wont" has no apostrophe inside the key.
            get
            {
                // Returns the stored text for the Close form.
                return Manager.GetString("ThisLinkWontOpenAgainCloseAnyway", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for the Lock form.
        /// </summary>
        public static string ThisLinkWontOpenAgainLockAnyway
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ThisLinkWontOpenAgainLockAnyway", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for the Quit form.
        /// </summary>
        public static string ThisLinkWontOpenAgainQuitAnyway
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ThisLinkWontOpenAgainQuitAnyway", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from Vault.
        /// </summary>
        public static string ThisVault
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ThisVault", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No vault setting is read here.
        /// </summary>
        public static string ThisVaultProtectsItsPasswordWithOlderSettings
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ThisVaultProtectsItsPasswordWithOlderSettings", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from Today.
        /// </summary>
        public static string ThisWeek
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ThisWeek", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A suffixed key; as with every key here, a wrong spelling gives null instead of an error.
        /// </summary>
        public static string ThroughAnAgentOrATokenAXbc5a7a
        {
            // Returns the stored text for the suffixed key.
            get
            {
                // A plain lookup.
                return Manager.GetString("ThroughAnAgentOrATokenAXbc5a7a", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Time and the Time-prefixed keys are separate entries.
        /// </summary>
        public static string Time
        {
            get
            {
                // Returns the stored text for "Time".
                return Manager.GetString("Time", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// TimeDaysAgoShort, TimeHoursAgoShort, TimeMinutesAgoShort, TimeJustNow and TimeNever are
        /// independent entries. This code works out no time span; it only returns text.
        /// </summary>
        public static string TimeDaysAgoShort
        {
            // "Short" is a literal ending of the key.
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("TimeDaysAgoShort", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "TimeHoursAgoShort" unchanged.
        /// </summary>
        public static string TimeHoursAgoShort
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("TimeHoursAgoShort", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from LastUsed.
        /// </summary>
        public static string TimeInUse
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("TimeInUse", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "TimeJustNow".
        /// </summary>
        public static string TimeJustNow
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("TimeJustNow", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "TimeMinutesAgoShort" unchanged.
        /// </summary>
        public static string TimeMinutesAgoShort
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("TimeMinutesAgoShort", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Looked up like the other Time keys; "Never" is part of the key, not a value the getter
        /// tests.
        /// </summary>
        public static string TimeNever
        {
            // Returns the stored text for "TimeNever".
            get
            {
                // A plain lookup.
                return Manager.GetString("TimeNever", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from ExampleItemTitle and AboutWindowTitle.
        /// </summary>
        public static string Title
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Title", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from DayToday and LogDayToday.
        /// </summary>
        public static string Today
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Today", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// TokenName, TokenResult and TokenScope are three entries.
        /// </summary>
        public static string TokenName
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("TokenName", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "TokenResult".
        /// </summary>
        public static string TokenResult
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("TokenResult", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "TokenScope".
        /// </summary>
        public static string TokenScope
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("TokenScope", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No device is waited on here.
        /// </summary>
        public static string TouchYourYubiKey
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("TouchYourYubiKey", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Trash and TrashIsEmpty are separate entries.
        /// </summary>
        public static string Trash
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Trash", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "TrashIsEmpty".
        /// </summary>
        public static string TrashIsEmpty
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("TrashIsEmpty", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Nothing is retried by this read.
        /// </summary>
        public static string TryAgain
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("TryAgain", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "TurnOnForThisBrowser".
        /// </summary>
        public static string TurnOnForThisBrowser
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("TurnOnForThisBrowser", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for this sentence-like key.
        /// </summary>
        public static string TurnTheSwitchOffHereToStopIt
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("TurnTheSwitchOffHereToStopIt", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// An all-capitals key that must match the resource entry letter for letter.
        /// </summary>
        public static string URL
        {
            // Separate from CopyUrl and OpenUrl, which spell it "Url".
            get
            {
                // Returns the stored text for "URL".
                return Manager.GetString("URL", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from PasteUnchanged.
        /// </summary>
        public static string Unchanged
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Unchanged", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The partner of Redo, read on its own.
        /// </summary>
        public static string Undo
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Undo", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Cant" has no apostrophe inside the key.
        /// </summary>
        public static string UnknownWhileAgentsCantReachTheVault
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("UnknownWhileAgentsCantReachTheVault", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Unlock and the Unlock-prefixed keys are separate entries.
        /// </summary>
        public static string Unlock
        {
            get
            {
                // Nothing is unlocked by this read.
                return Manager.GetString("Unlock", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "UnlockToFinishSigningIn".
        /// </summary>
        public static string UnlockToFinishSigningIn
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("UnlockToFinishSigningIn", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "UnlockToOpenTheShareLink".
        /// </summary>
        public static string UnlockToOpenTheShareLink
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("UnlockToOpenTheShareLink", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// UnlockWithAKeyFileToo and UnlockWithoutAKeyFile are separate entries.
        /// </summary>
        public static string UnlockWithAKeyFileToo
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("UnlockWithAKeyFileToo", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// UnlockWithAYubiKeyToo and UnlockWithoutAYubiKey are separate entries.
        /// </summary>
        public static string UnlockWithAYubiKeyToo
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("UnlockWithAYubiKeyToo", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Id" has only its first letter in capitals here; the getter does not check the platform.
        /// </summary>
        public static string UnlockWithTouchId
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("UnlockWithTouchId", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The getter does not check the platform before returning this text.
        /// </summary>
        public static string UnlockWithWindowsHello
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("UnlockWithWindowsHello", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "UnlockWithoutAKeyFile".
        /// </summary>
        public static string UnlockWithoutAKeyFile
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("UnlockWithoutAKeyFile", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "UnlockWithoutAYubiKey".
        /// </summary>
        public static string UnlockWithoutAYubiKey
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("UnlockWithoutAYubiKey", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from Unlock.
        /// </summary>
        public static string Unlocking
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Unlocking", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Unpair, UnpairEllipsis and UnpairValue are three entries.
        /// </summary>
        public static string Unpair
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Unpair", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Trailing dots come from the stored text.
        /// </summary>
        public static string UnpairEllipsis
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("UnpairEllipsis", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" is literal key text.
        /// </summary>
        public static string UnpairValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("UnpairValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from the UpdateRefused keys.
        /// </summary>
        public static string UpdateCheckFailed
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("UpdateCheckFailed", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// This key and UpdateReferencesValue next are separate entries. The getter never decides
        /// between singular and plural.
        /// </summary>
        public static string UpdateOneReferenceValue
        {
            // "One" is a literal word in the key.
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("UpdateOneReferenceValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" is literal key text.
        /// </summary>
        public static string UpdateReferencesValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("UpdateReferencesValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The first of eight UpdateRefused keys. Each is its own entry; this code checks no
        /// update, signature or checksum, and only returns the text for the key.
        /// </summary>
        public static string UpdateRefusedCannotReplace
        {
            // The ending after "UpdateRefused" is the only difference between these eight keys.
            get
            {
                // Returns the stored text.
                return Manager.GetString("UpdateRefusedCannotReplace", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "UpdateRefusedChecksum".
        /// </summary>
        public static string UpdateRefusedChecksum
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("UpdateRefusedChecksum", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "UpdateRefusedNotNewer".
        /// </summary>
        public static string UpdateRefusedNotNewer
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("UpdateRefusedNotNewer", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "UpdateRefusedNotarization".
        /// </summary>
        public static string UpdateRefusedNotarization
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("UpdateRefusedNotarization", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "UpdateRefusedPublisher".
        /// </summary>
        public static string UpdateRefusedPublisher
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("UpdateRefusedPublisher", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "UpdateRefusedSignature".
        /// </summary>
        public static string UpdateRefusedSignature
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("UpdateRefusedSignature", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "UpdateRefusedUnreachable".
        /// </summary>
        public static string UpdateRefusedUnreachable
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("UpdateRefusedUnreachable", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The last of the UpdateRefused keys, read exactly like the others.
        /// </summary>
        public static string UpdateRefusedUnsignedCopy
        {
            // Returns the stored text for "UpdateRefusedUnsignedCopy".
            get
            {
                // A plain lookup.
                return Manager.GetString("UpdateRefusedUnsignedCopy", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" is literal key text.
        /// </summary>
        public static string UpdateToValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("UpdateToValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Updates and UpdatesNotCheckedYet are separate entries.
        /// </summary>
        public static string Updates
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Updates", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "UpdatesNotCheckedYet".
        /// </summary>
        public static string UpdatesNotCheckedYet
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("UpdatesNotCheckedYet", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from AddAYubiKey.
        /// </summary>
        public static string UseAYubiKey
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("UseAYubiKey", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from MasterPassword.
        /// </summary>
        public static string UseMasterPassword
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("UseMasterPassword", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// UseTheDefault and UseTheDefaults differ by a final "s" and are separate entries.
        /// </summary>
        public static string UseTheDefault
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("UseTheDefault", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for the plural key.
        /// </summary>
        public static string UseTheDefaults
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("UseTheDefaults", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// A suffixed key; the resources must keep the suffix for the lookup to succeed.
        /// </summary>
        public static string UseThisVaultForAgentsAndTheXb47c9a
        {
            // Returns the stored text for the suffixed key.
            get
            {
                // A plain lookup.
                return Manager.GetString("UseThisVaultForAgentsAndTheXb47c9a", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Username and Usernames are separate entries.
        /// </summary>
        public static string Username
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Username", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for the plural key.
        /// </summary>
        public static string Usernames
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("Usernames", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The key is just "Value". The many other keys that end in "Value" are unrelated entries
        /// and never fall back to this one.
        /// </summary>
        public static string Value
        {
            // A key named "Value", which is unrelated to the implicit setter parameter; this
            // property has only a getter.
            get
            {
                // Returns the stored text for "Value".
                return Manager.GetString("Value", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" appears three times as literal key text.
        /// </summary>
        public static string ValueAddsValueToValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("ValueAddsValueToValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "ValueAndValue" unchanged.
        /// </summary>
        public static string ValueAndValue
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ValueAndValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "ValueChangedElsewhere".
        /// </summary>
        public static string ValueChangedElsewhere
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ValueChangedElsewhere", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from Copied.
        /// </summary>
        public static string ValueCopied
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("ValueCopied", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// This key, ValueHours and ValueMinutes are three entries. No unit is worked out here; the
        /// caller picks the key.
        /// </summary>
        public static string ValueDays
        {
            // No duration is computed; any number is placed by the caller.
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("ValueDays", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from UseTheDefault.
        /// </summary>
        public static string ValueDefault
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("ValueDefault", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" appears twice as literal key text.
        /// </summary>
        public static string ValueHasNoVariablesToAddToValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("ValueHasNoVariablesToAddToValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "ValueHours" unchanged.
        /// </summary>
        public static string ValueHours
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ValueHours", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" appears three times as literal key text.
        /// </summary>
        public static string ValueJoinsValueWithValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("ValueJoinsValueWithValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "ValueMinutes" unchanged.
        /// </summary>
        public static string ValueMinutes
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ValueMinutes", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from Value and CopyValues.
        /// </summary>
        public static string Values
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Values", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No stage name is checked here.
        /// </summary>
        public static string ValuesTagValueIsntAStageName
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("ValuesTagValueIsntAStageName", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from EachKindsDefault.
        /// </summary>
        public static string VariesByKind
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("VariesByKind", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Vault and the Vault-prefixed keys are separate entries.
        /// </summary>
        public static string Vault
        {
            get
            {
                // Returns the stored text for "Vault".
                return Manager.GetString("Vault", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "VaultAccess".
        /// </summary>
        public static string VaultAccess
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("VaultAccess", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "CLI" is in capitals; case must match.
        /// </summary>
        public static string VaultForAgentsAndTheCLI
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("VaultForAgentsAndTheCLI", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The "Label" ending is part of the key.
        /// </summary>
        public static string VaultLabel
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("VaultLabel", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from AllVaults.
        /// </summary>
        public static string Vaults
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Vaults", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// VaultsThisToolCanReach and VaultsValueCanReach are separate entries.
        /// </summary>
        public static string VaultsThisToolCanReach
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("VaultsThisToolCanReach", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" is literal key text.
        /// </summary>
        public static string VaultsValueCanReach
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("VaultsValueCanReach", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Nothing is verified here.
        /// </summary>
        public static string VerifyingQualeliaValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("VerifyingQualeliaValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from QualeliaVersionValue.
        /// </summary>
        public static string Version
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Version", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// View, ViewMenu, ViewTheReportValue and Views are separate entries.
        /// </summary>
        public static string View
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("View", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "ViewMenu".
        /// </summary>
        public static string ViewMenu
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ViewMenu", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" is literal key text.
        /// </summary>
        public static string ViewTheReportValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("ViewTheReportValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "Views".
        /// </summary>
        public static string Views
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("Views", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" is literal key text.
        /// </summary>
        public static string WaitingExpiresInValue
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("WaitingExpiresInValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "WantsValue" unchanged.
        /// </summary>
        public static string WantsValue
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("WantsValue", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// What and WhatToShare are separate entries.
        /// </summary>
        public static string What
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("What", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "WhatToShare".
        /// </summary>
        public static string WhatToShare
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("WhatToShare", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for this sentence-like key.
        /// </summary>
        public static string WhatYouTypedHasNotBeenSaved
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("WhatYouTypedHasNotBeenSaved", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Whats" has no apostrophe inside the key.
        /// </summary>
        public static string WhatsAVault
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("WhatsAVault", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// WhenItAsks and WhenValueAsks are separate entries.
        /// </summary>
        public static string WhenItAsks
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("WhenItAsks", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// "Value" is literal key text.
        /// </summary>
        public static string WhenValueAsks
        {
            get
            {
                // Returns the stored text unchanged.
                return Manager.GetString("WhenValueAsks", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Where and the Where-prefixed keys are separate entries.
        /// </summary>
        public static string Where
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Where", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "WhereEachItemLands".
        /// </summary>
        public static string WhereEachItemLands
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("WhereEachItemLands", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "WhereValueGoes" unchanged.
        /// </summary>
        public static string WhereValueGoes
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("WhereValueGoes", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "WholeItem".
        /// </summary>
        public static string WholeItem
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("WholeItem", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Window and WindowMenu are separate entries.
        /// </summary>
        public static string Window
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Window", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "WindowMenu".
        /// </summary>
        public static string WindowMenu
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("WindowMenu", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// One of the character-class keys, read alone.
        /// </summary>
        public static string Words
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Words", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// This key and No further up are two plain entries, each resolved through the culture
        /// fallback on its own.
        /// </summary>
        public static string Yes
        {
            // A three-letter key matched as written.
            get
            {
                // Returns the stored text for "Yes".
                return Manager.GetString("Yes", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "You".
        /// </summary>
        public static string You
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("You", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from ShareLinksNeedAFreeQualeliaAccount.
        /// </summary>
        public static string YourAccountMakesShareLinks
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("YourAccountMakesShareLinks", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Separate from Browser.
        /// </summary>
        public static string YourBrowser
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("YourBrowser", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// No device is asked for anything here.
        /// </summary>
        public static string YourHardwareKeyAsksForATouchWhenItSaves
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("YourHardwareKeyAsksForATouchWhenItSaves", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Nothing is deleted by this read.
        /// </summary>
        public static string YourQualeliaAccountWasDeleted
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("YourQualeliaAccountWasDeleted", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// YubiKey and YubiKeyLabel are separate entries.
        /// </summary>
        public static string YubiKey
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("YubiKey", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The "Label" ending is part of the key.
        /// </summary>
        public static string YubiKeyLabel
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("YubiKeyLabel", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Zoom, ZoomIn and ZoomOut are three separate entries.
        /// </summary>
        public static string Zoom
        {
            get
            {
                // Returns the stored text.
                return Manager.GetString("Zoom", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Returns the stored text for "ZoomIn".
        /// </summary>
        public static string ZoomIn
        {
            get
            {
                // A plain lookup.
                return Manager.GetString("ZoomIn", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// The last property in the class. A new string needs both a property of this same shape
        /// and a resource entry under exactly the same key.
        /// </summary>
        public static string ZoomOut
        {
            // The partner of ZoomIn, read on its own.
            get
            {
                // Returns the stored text for "ZoomOut" under the current UI culture.
                return Manager.GetString("ZoomOut", CultureInfo.CurrentUICulture);
            }
        }
    }
}
