/*
 * Builds four schedule definitions, for straight ducts, duct fittings, duct accessories and flex
 * ducts, each as a new ScheduleConfiguration holding a name from ScheduleNames, a category string,
 * an ordered field list, a set of filters and a list of grouping levels. Each field points either
 * at a custom parameter by name or at a built-in parameter, and carries a type, instance or count
 * role. Filters and groups refer to fields by FieldName text, and in each configuration every name
 * they use also appears in its Fields list. GetAllConfigurations calls the four builders; they
 * share no state, so call order does not matter.
 */
using System;
using System.Collections.Generic;
using BeldeRen.LandaZo.Revit.Addin.Core.Constants;
using BeldeRen.LandaZo.Revit.Addin.Core.Enums;

namespace BeldeRen.LandaZo.Revit.Addin.Core.Models
{
    /// <summary>
    /// Predefined schedule configurations for BeldeRen Ducting products
    /// </summary>
    public static class ScheduleConfigurations
    {
        /// <summary>
        /// Gets the BeldeRen Ducts schedule configuration
        /// </summary>
        public static ScheduleConfiguration GetDuctsConfiguration()
        {
            // Straight ducts are narrowed by category alone plus the Manufacturer filter, so no
            // Model exclusions are needed here. The Manufacturer value must be spelled "Belderen
            // Ducting" exactly as it appears on the type. A differently cased or spelled value
            // drops every row, because the filter is an Equals test. The grouping fields, Model,
            // Description, Diameter and Length, must each also appear in Fields above, since
            // groups refer to columns by FieldName. Model and Description lead the column list so
            // that the header groups match the first columns shown.
            return new ScheduleConfiguration
            {
                Name = ScheduleNames.Ducts,
                Category = "OST_DuctCurves",
                Fields =
                {
                    new ScheduleFieldConfig { FieldName = "Model", IsCustomParameter = true, CustomParameterName = "Model", FieldType = ScheduleFieldType.Type },
                    new ScheduleFieldConfig { FieldName = "Description", IsCustomParameter = true, CustomParameterName = "Description", FieldType = ScheduleFieldType.Type },
                    new ScheduleFieldConfig { FieldName = "Count", IsCustomParameter = true, CustomParameterName = "Count", FieldType = ScheduleFieldType.Count },
                    new ScheduleFieldConfig { FieldName = "Item Name", IsCustomParameter = true, CustomParameterName = "Item Name", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Item Id", IsCustomParameter = true, CustomParameterName = "Item Id", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Item Description", IsCustomParameter = true, CustomParameterName = "Item Description", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Diameter", BuiltInParameter = "RBS_CURVE_DIAMETER_PARAM", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "A End Type", IsCustomParameter = true, CustomParameterName = "A End Type", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Material", IsCustomParameter = true, CustomParameterName = "Material", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Material Thickness", IsCustomParameter = true, CustomParameterName = "Material Thickness", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Item Weight", IsCustomParameter = true, CustomParameterName = "Item Weight", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Length", IsCustomParameter = true, CustomParameterName = "Length", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Manufacturer", BuiltInParameter = "ALL_MODEL_MANUFACTURER", FieldType = ScheduleFieldType.Type },
                    new ScheduleFieldConfig { FieldName = "Brand", IsCustomParameter = true, CustomParameterName = "Brand", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Product Page URL", IsCustomParameter = true, CustomParameterName = "Product Page URL", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Product Page URL 2", IsCustomParameter = true, CustomParameterName = "Product Page URL 2", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Product Page URL 3", IsCustomParameter = true, CustomParameterName = "Product Page URL 3", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "URL", BuiltInParameter = "ALL_MODEL_URL", FieldType = ScheduleFieldType.Type },
                    new ScheduleFieldConfig { FieldName = "Product data url", IsCustomParameter = true, CustomParameterName = "Product data url", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Product data url 2", IsCustomParameter = true, CustomParameterName = "Product data url 2", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Product data url 3", IsCustomParameter = true, CustomParameterName = "Product data url 3", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "z_End Type Index", IsCustomParameter = true, CustomParameterName = "z_End Type Index", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "z_Material Index", IsCustomParameter = true, CustomParameterName = "z_Material Index", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "z_Type Index", IsCustomParameter = true, CustomParameterName = "z_Type Index", FieldType = ScheduleFieldType.Instance }
                },
                Filters =
                {
                    new ScheduleFilterConfig { FieldName = "Manufacturer", FilterType =  FilterType.Equals, Value = "Belderen Ducting" }
                },
                Grouping =
                {
                    new ScheduleGroupConfig { FieldName = "Model", IsHeader = true, SortOrder = SortOrder.Ascending, ItemizeEveryInstance = true, BlankLine = true },
                    new ScheduleGroupConfig { FieldName = "Description", IsHeader = true, SortOrder = SortOrder.Ascending, BlankLine = true },
                    new ScheduleGroupConfig { FieldName = "Diameter", IsSubGroup = true, SortOrder = SortOrder.Ascending },
                    new ScheduleGroupConfig { FieldName = "Length", IsSubGroup = true, SortOrder = SortOrder.Ascending }
                }
            };
        }

        /// <summary>
        /// Gets the BeldeRen Duct Fittings schedule configuration
        /// </summary>
        public static ScheduleConfiguration GetDuctFittingsConfiguration()
        {
            // Fittings are drawn from the multi-category source, so the category gives no
            // narrowing. Every Belderen item that passes the Manufacturer filter is a candidate,
            // and only the NotEquals filters on Model keep ducts and accessory-type items out. The
            // excluded Model values are Accessories, Ducts, Dampers, Diverter Valves and
            // HoseClamps. Any Model value missing from this list shows up as a fitting. The Model
            // values checked here must match the item parameter text exactly, because each filter
            // is an equality test against a fixed string. This schedule groups first by Brand and
            // then by Model, unlike the straight-duct and flex schedules, which lead with Model
            // and Description.
            return new ScheduleConfiguration
            {
                Name = ScheduleNames.DuctFittings,
                Category = "OST_MultiCategory",
                Fields =
                {
                    new ScheduleFieldConfig { FieldName = "Count", IsCustomParameter = true, CustomParameterName = "Count", FieldType = ScheduleFieldType.Count },
                    new ScheduleFieldConfig { FieldName = "Item Name", IsCustomParameter = true, CustomParameterName = "Item Name", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Item Id", IsCustomParameter = true, CustomParameterName = "Item Id", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Item Description", IsCustomParameter = true, CustomParameterName = "Item Description", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Material", IsCustomParameter = true, CustomParameterName = "Material", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Material Thickness", IsCustomParameter = true, CustomParameterName = "Material Thickness", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "A Diameter", IsCustomParameter = true, CustomParameterName = "A Diameter", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "A End Type", IsCustomParameter = true, CustomParameterName = "A End Type", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "B Diameter", IsCustomParameter = true, CustomParameterName = "B Diameter", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "B End Type", IsCustomParameter = true, CustomParameterName = "B End Type", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "C Diameter", IsCustomParameter = true, CustomParameterName = "C Diameter", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "C End Type", IsCustomParameter = true, CustomParameterName = "C End Type", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "D Diameter", IsCustomParameter = true, CustomParameterName = "D Diameter", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "D End Type", IsCustomParameter = true, CustomParameterName = "D End Type", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Angle", IsCustomParameter = true, CustomParameterName = "Angle", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "CLR", IsCustomParameter = true, CustomParameterName = "CLR", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Length", IsCustomParameter = true, CustomParameterName = "Length", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Item Weight", IsCustomParameter = true, CustomParameterName = "Item Weight", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Manufacturer", BuiltInParameter = "ALL_MODEL_MANUFACTURER", FieldType = ScheduleFieldType.Type },
                    new ScheduleFieldConfig { FieldName = "Brand", IsCustomParameter = true, CustomParameterName = "Brand", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Product Page URL", IsCustomParameter = true, CustomParameterName = "Product Page URL", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Product Page URL 2", IsCustomParameter = true, CustomParameterName = "Product Page URL 2", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Product Page URL 3", IsCustomParameter = true, CustomParameterName = "Product Page URL 3", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Product Page URL 4", IsCustomParameter = true, CustomParameterName = "Product Page URL 4", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Product Page URL 5", IsCustomParameter = true, CustomParameterName = "Product Page URL 5", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "URL", BuiltInParameter = "ALL_MODEL_URL", FieldType = ScheduleFieldType.Type },
                    new ScheduleFieldConfig { FieldName = "Product data url", IsCustomParameter = true, CustomParameterName = "Product data url", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Product data url 2", IsCustomParameter = true, CustomParameterName = "Product data url 2", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Product data url 3", IsCustomParameter = true, CustomParameterName = "Product data url 3", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Product data url 4", IsCustomParameter = true, CustomParameterName = "Product data url 4", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Product data url 5", IsCustomParameter = true, CustomParameterName = "Product data url 5", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "OmniClass Number", IsCustomParameter = true, CustomParameterName = "OmniClass Number", FieldType = ScheduleFieldType.Type },
                    new ScheduleFieldConfig { FieldName = "OmniClass Title", IsCustomParameter = true, CustomParameterName = "OmniClass Title", FieldType = ScheduleFieldType.Type },
                    new ScheduleFieldConfig { FieldName = "Description", IsCustomParameter = true, CustomParameterName = "Description", FieldType = ScheduleFieldType.Type },
                    new ScheduleFieldConfig { FieldName = "Model", IsCustomParameter = true, CustomParameterName = "Model", FieldType = ScheduleFieldType.Type }
                },
                Filters =
                {
                    new ScheduleFilterConfig { FieldName = "Manufacturer", FilterType =  FilterType.Equals, Value = "Belderen Ducting" },
                    new ScheduleFilterConfig { FieldName = "Model", FilterType =  FilterType.NotEquals, Value = "Accessories" },
                    new ScheduleFilterConfig { FieldName = "Model", FilterType =  FilterType.NotEquals, Value = "Ducts" },
                    new ScheduleFilterConfig { FieldName = "Model", FilterType =  FilterType.NotEquals, Value = "Dampers" },
                    new ScheduleFilterConfig { FieldName = "Model", FilterType =  FilterType.NotEquals, Value = "Diverter Valves" },
                    new ScheduleFilterConfig { FieldName = "Model", FilterType =  FilterType.NotEquals, Value = "HoseClamps" }
                },
                Grouping =
                {
                    new ScheduleGroupConfig { FieldName = "Brand", IsHeader = true, SortOrder = SortOrder.Ascending, BlankLine = true },
                    new ScheduleGroupConfig { FieldName = "Model", IsHeader = true, SortOrder = SortOrder.Ascending, BlankLine = true },
                    new ScheduleGroupConfig { FieldName = "Item Description", IsSubGroup = true, SortOrder = SortOrder.Ascending },
                    new ScheduleGroupConfig { FieldName = "Item Name", IsSubGroup = true, SortOrder = SortOrder.Ascending }
                }
            };
        }

        /// <summary>
        /// Gets the BeldeRen Duct Accessories schedule configuration
        /// </summary>
        public static ScheduleConfiguration GetDuctAccessoriesConfiguration()
        {
            // Accessories use the same multi-category source, Manufacturer filter and grouping as
            // fittings, and many of the same fields, so the two schedules are split only by their
            // Model exclusion lists. This one drops Bends, Adapters, Branches, Ducts, DuctClips
            // and HoseClamps. For example, an item with Model Dampers passes all six tests here
            // but fails a NotEquals test in the fittings schedule, so it lands only here, while an
            // item with Model Bends goes the other way. Ducts and HoseClamps are excluded from
            // both, DuctClips only from this one, and any Model value named in neither list
            // appears in both schedules.
            return new ScheduleConfiguration
            {
                Name = ScheduleNames.DuctAccessories,
                Category = "OST_MultiCategory",
                Fields =
                {
                    new ScheduleFieldConfig { FieldName = "Count", IsCustomParameter = true, CustomParameterName = "Count", FieldType = ScheduleFieldType.Count },
                    new ScheduleFieldConfig { FieldName = "Item Name", IsCustomParameter = true, CustomParameterName = "Item Name", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Item Id", IsCustomParameter = true, CustomParameterName = "Item Id", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Item Description", IsCustomParameter = true, CustomParameterName = "Item Description", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Material", IsCustomParameter = true, CustomParameterName = "Material", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Material Thickness", IsCustomParameter = true, CustomParameterName = "Material Thickness", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "A Diameter", IsCustomParameter = true, CustomParameterName = "A Diameter", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "A End Type", IsCustomParameter = true, CustomParameterName = "A End Type", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Angle", IsCustomParameter = true, CustomParameterName = "Angle", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Length", IsCustomParameter = true, CustomParameterName = "Length", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Height", IsCustomParameter = true, CustomParameterName = "Height", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Width", IsCustomParameter = true, CustomParameterName = "Width", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Voltage", IsCustomParameter = true, CustomParameterName = "Voltage", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Item Weight", IsCustomParameter = true, CustomParameterName = "Item Weight", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Manufacturer", BuiltInParameter = "ALL_MODEL_MANUFACTURER", FieldType = ScheduleFieldType.Type },
                    new ScheduleFieldConfig { FieldName = "Brand", IsCustomParameter = true, CustomParameterName = "Brand", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Product Page URL", IsCustomParameter = true, CustomParameterName = "Product Page URL", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "URL", BuiltInParameter = "ALL_MODEL_URL", FieldType = ScheduleFieldType.Type },
                    new ScheduleFieldConfig { FieldName = "Product data url", IsCustomParameter = true, CustomParameterName = "Product data url", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "OmniClass Number", IsCustomParameter = true, CustomParameterName = "OmniClass Number", FieldType = ScheduleFieldType.Type },
                    new ScheduleFieldConfig { FieldName = "OmniClass Title", IsCustomParameter = true, CustomParameterName = "OmniClass Title", FieldType = ScheduleFieldType.Type },
                    new ScheduleFieldConfig { FieldName = "Model", IsCustomParameter = true, CustomParameterName = "Model", FieldType = ScheduleFieldType.Type },
                    new ScheduleFieldConfig { FieldName = "Description", IsCustomParameter = true, CustomParameterName = "Description", FieldType = ScheduleFieldType.Type }
                },
                Filters =
                {
                    new ScheduleFilterConfig { FieldName = "Manufacturer", FilterType = FilterType.Equals, Value = "Belderen Ducting" },
                    new ScheduleFilterConfig { FieldName = "Model", FilterType = FilterType.NotEquals, Value = "Bends" },
                    new ScheduleFilterConfig { FieldName = "Model", FilterType = FilterType.NotEquals, Value = "Adapters" },
                    new ScheduleFilterConfig { FieldName = "Model", FilterType = FilterType.NotEquals, Value = "Branches" },
                    new ScheduleFilterConfig { FieldName = "Model", FilterType = FilterType.NotEquals, Value = "Ducts" },
                    new ScheduleFilterConfig { FieldName = "Model", FilterType = FilterType.NotEquals, Value = "DuctClips" },
                    new ScheduleFilterConfig { FieldName = "Model", FilterType = FilterType.NotEquals, Value = "HoseClamps" }
                },
                Grouping =
                {
                    new ScheduleGroupConfig { FieldName = "Brand", IsHeader = true, SortOrder = SortOrder.Ascending, BlankLine = true },
                    new ScheduleGroupConfig { FieldName = "Model", IsHeader = true, SortOrder = SortOrder.Ascending, BlankLine = true },
                    new ScheduleGroupConfig { FieldName = "Item Description", IsSubGroup = true, SortOrder = SortOrder.Ascending },
                    new ScheduleGroupConfig { FieldName = "Item Name", IsSubGroup = true, SortOrder = SortOrder.Ascending }
                }
            };
        }

        /// <summary>
        /// Gets the BeldeRen Flex Ducts schedule configuration
        /// </summary>
        public static ScheduleConfiguration GetFlexDuctsConfiguration()
        {
            // Flex ducts reuse the straight-duct layout: the same header and subgroup order by
            // Model, Description, Diameter and Length. Diameter again comes from the built-in
            // curve diameter parameter, and the fields match the straight-duct list except that
            // z_End Type Index is left out. Unlike straight ducts, a second filter requires Item
            // Description to contain the text Hose, so an item must pass both filters. An item
            // described as Insulated Hose 100 is kept, while one described as Flexible duct is
            // dropped even with the right Manufacturer. Because Contains is a substring test, Hose
            // anywhere in the text is enough.
            return new ScheduleConfiguration
            {
                Name = ScheduleNames.FlexDucts,
                Category = "OST_FlexDuctCurves",
                Fields =
                {
                    new ScheduleFieldConfig { FieldName = "Model", IsCustomParameter = true, CustomParameterName = "Model", FieldType = ScheduleFieldType.Type },
                    new ScheduleFieldConfig { FieldName = "Description", IsCustomParameter = true, CustomParameterName = "Description", FieldType = ScheduleFieldType.Type },
                    new ScheduleFieldConfig { FieldName = "Count", IsCustomParameter = true, CustomParameterName = "Count", FieldType = ScheduleFieldType.Count },
                    new ScheduleFieldConfig { FieldName = "Item Name", IsCustomParameter = true, CustomParameterName = "Item Name", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Item Id", IsCustomParameter = true, CustomParameterName = "Item Id", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Item Description", IsCustomParameter = true, CustomParameterName = "Item Description", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Diameter", BuiltInParameter = "RBS_CURVE_DIAMETER_PARAM", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "A End Type", IsCustomParameter = true, CustomParameterName = "A End Type", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Material", IsCustomParameter = true, CustomParameterName = "Material", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Material Thickness", IsCustomParameter = true, CustomParameterName = "Material Thickness", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Item Weight", IsCustomParameter = true, CustomParameterName = "Item Weight", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Length", IsCustomParameter = true, CustomParameterName = "Length", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Manufacturer", BuiltInParameter = "ALL_MODEL_MANUFACTURER", FieldType = ScheduleFieldType.Type },
                    new ScheduleFieldConfig { FieldName = "Brand", IsCustomParameter = true, CustomParameterName = "Brand", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Product Page URL", IsCustomParameter = true, CustomParameterName = "Product Page URL", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Product Page URL 2", IsCustomParameter = true, CustomParameterName = "Product Page URL 2", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Product Page URL 3", IsCustomParameter = true, CustomParameterName = "Product Page URL 3", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "URL", BuiltInParameter = "ALL_MODEL_URL", FieldType = ScheduleFieldType.Type },
                    new ScheduleFieldConfig { FieldName = "Product data url", IsCustomParameter = true, CustomParameterName = "Product data url", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Product data url 2", IsCustomParameter = true, CustomParameterName = "Product data url 2", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "Product data url 3", IsCustomParameter = true, CustomParameterName = "Product data url 3", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "z_Material Index", IsCustomParameter = true, CustomParameterName = "z_Material Index", FieldType = ScheduleFieldType.Instance },
                    new ScheduleFieldConfig { FieldName = "z_Type Index", IsCustomParameter = true, CustomParameterName = "z_Type Index", FieldType = ScheduleFieldType.Instance }
                },
                Filters =
                {
                    new ScheduleFilterConfig { FieldName = "Manufacturer", FilterType =  FilterType.Equals, Value = "Belderen Ducting" },
                    new ScheduleFilterConfig { FieldName = "Item Description", FilterType = FilterType.Contains, Value = "Hose" }
                },
                Grouping =
                {
                    new ScheduleGroupConfig { FieldName = "Model", IsHeader = true, SortOrder = SortOrder.Ascending, ItemizeEveryInstance = true, BlankLine = true },
                    new ScheduleGroupConfig { FieldName = "Description", IsHeader = true, SortOrder = SortOrder.Ascending, BlankLine = true },
                    new ScheduleGroupConfig { FieldName = "Diameter", IsSubGroup = true, SortOrder = SortOrder.Ascending },
                    new ScheduleGroupConfig { FieldName = "Length", IsSubGroup = true, SortOrder = SortOrder.Ascending }
                }
            };
        }

        /// <summary>
        /// Gets all available schedule configurations
        /// </summary>
        public static List<ScheduleConfiguration> GetAllConfigurations()
        {
            // Returns a new four-entry list in the order ducts, fittings, accessories, flex ducts,
            // and callers that iterate it see the configurations in that order. Each builder
            // constructs its configuration from scratch on every call, so editing a returned
            // configuration or list does not change what the next call returns. A builder added to
            // this class is left out of this list until it is also listed here.
            return new List<ScheduleConfiguration>
            {
                GetDuctsConfiguration(),
                GetDuctFittingsConfiguration(), 
                GetDuctAccessoriesConfiguration(),
                GetFlexDuctsConfiguration()
            };
        }
    }
}
