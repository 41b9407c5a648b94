/*
 * Builds EventRecord payloads for three event kinds: family insertion, bill of material, and
 * creation from a template. Each builder returns null instead of throwing when a required input is
 * missing, so callers must check the result. All three take AnonymousId from the profile's UserId
 * and fill the environment and document sections the same way, with blank strings replaced by
 * "N/A" through GetValueOrDefault.
 */
using BeldeRen.LandaZo.Revit.Addin.Core.Helpers;

namespace BeldeRen.LandaZo.Revit.Addin.Core.Models
{
    public static class EventRecordBuilder
    {
        /// <summary>
        /// Also fills the selection and family sections; familyName, symbolName and addinVersion
        /// may be null or blank and then become "N/A".
        /// </summary>
        public static EventRecord BuildFamilyInsertedEvent(
            UserProfile userProfile,
            ComboSelection selection,
            FamilyItem familyItem,
            string familyName,
            string symbolName,
            DocumentInfo document,
            string addinVersion)
        {
            // These four are dereferenced below, so a null in any of them returns null rather than
            // an event.
            if (userProfile == null || selection == null || familyItem == null || document == null)
                return null;

            // Gauge is null only for Metric; any other unit system gets the gauge or "N/A", e.g.
            // Imperial with a blank gauge gives "N/A". Category comes from the family item, not
            // the selection.
            return new EventRecord
            {
                EventType = "family_inserted",
                AnonymousId = userProfile.UserId.ToString(),
                Environment = new EventEnvironment
                {
                    AddinVersion = GetValueOrDefault(addinVersion),
                    RevitVersion = GetValueOrDefault(document.RevitVersion)
                },
                Document = new EventDocument
                {
                    DocTitle = GetValueOrDefault(document.Title)
                },
                SelectionContext = new EventSelectionContext
                {
                    EndType = GetValueOrDefault(selection.EndType),
                    Material = GetValueOrDefault(selection.Material),
                    Gauge = selection.UnitSystem.Equals("Metric", System.StringComparison.OrdinalIgnoreCase)
                        ? null
                        : GetValueOrDefault(selection.Gauge),
                    Category = GetValueOrDefault(familyItem.Category),
                    BundleKey = BundleHelper.BuildBundleKey(selection)
                },
                Family = new EventFamily
                {
                    FamilyName = GetValueOrDefault(familyName),
                    SymbolName = GetValueOrDefault(symbolName)
                }
            };
        }

        /// <summary>
        /// Records only user, environment and document; SelectionContext, Family and Template stay
        /// null.
        /// </summary>
        public static EventRecord BuildBomEvent(
            UserProfile userProfile,
            DocumentInfo document,
            string addinVersion)
        {
            if (userProfile == null || document == null)
                return null;

            return new EventRecord
            {
                EventType = "bill_of_material",
                AnonymousId = userProfile.UserId.ToString(),
                Environment = new EventEnvironment
                {
                    AddinVersion = GetValueOrDefault(addinVersion),
                    RevitVersion = GetValueOrDefault(document.RevitVersion)
                },
                Document = new EventDocument
                {
                    DocTitle = GetValueOrDefault(document.Title)
                }
            };
        }

        /// <summary>
        /// The template key is required and copied as is, without the "N/A" substitution the other
        /// strings get.
        /// </summary>
        public static EventRecord BuildTemplateEvent(
            UserProfile userProfile,
            string templateKey,
            DocumentInfo document,
            string addinVersion)
        {
            if (userProfile == null || document == null || string.IsNullOrWhiteSpace(templateKey))
                return null;

            return new EventRecord
            {
                EventType = "create_from_template",
                AnonymousId = userProfile.UserId.ToString(),
                Template = new EventTemplate
                {
                    Key = templateKey
                },
                Environment = new EventEnvironment
                {
                    AddinVersion = GetValueOrDefault(addinVersion),
                    RevitVersion = GetValueOrDefault(document.RevitVersion)
                },
                Document = new EventDocument
                {
                    DocTitle = GetValueOrDefault(document.Title)
                }
            };
        }

        /// <summary>
        /// Treats null, empty and whitespace-only alike, e.g. "  " becomes "N/A".
        /// </summary>
        private static string GetValueOrDefault(string value)
        {
            return string.IsNullOrWhiteSpace(value) ? "N/A" : value;
        }
    }
}
