/*
 * Builds four Revit schedule views, one per configuration from ScheduleConfigurations. Each
 * configuration names a category, fields, filters and sort/group fields. For each one, a schedule
 * with the same name (ignoring case) is deleted and a new one is created. Fields are added first,
 * and each added field's parameter id is recorded under its configured name. Filters and grouping
 * then find their field through that map, falling back to the column heading. Nearly every step
 * catches its own exceptions and reports an empty string or false, so a schedule can be left with
 * only some of its fields, filters or groups. Deleting, creating and regenerating change the
 * document, which the Revit API allows only inside an open transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces;
using BeldeRen.LandaZo.Revit.Addin.Core.Models;

namespace BeldeRen.LandaZo.Revit.Addin.Adapter
{
    /// <summary>
    /// Service class for creating BOM (Bill of Materials) schedules in Revit for ducts, fittings, accessories, and flexible ducts
    /// </summary>
    public class ScheduleService : IScheduleService
    {
        #region Interface Implementation

        /// <summary>
        /// Interface method: Creates all BOM schedules (Ducts, Fittings, Accessories, FlexDucts)
        /// </summary>
        /// <param name="document">The Revit document to create schedules for</param>
        /// <returns>List of created schedule names</returns>
        public IEnumerable<string> CreateAllSchedules(object document)
        {
            // A non-Document argument gives an empty list, not null.
            var createdSchedules = new List<string>();
            
            if (document is not Document doc)
            {
                return createdSchedules;
            }
            
            try
            {
                // The four calls run in array order, which is also the order of the results. A
                // configuration getter runs outside CreateScheduleFromConfiguration's try, so if
                // it throws, the exception leaves this method and later schedules are not built.
                // Schedules already created stay in the document.
                var scheduleResults = new[]
                {
                    CreateDuctsSchedule(document),
                    CreateDuctFittingsSchedule(document),
                    CreateDuctAccessoriesSchedule(document),
                    CreateFlexDuctsSchedule(document)
                };

                foreach (var result in scheduleResults)
                {
                    if (!string.IsNullOrEmpty(result))
                    {
                        createdSchedules.Add(result);
                    }
                }
            }
            catch (Exception)
            {
                // Exceptions are rethrown unchanged; the catch only marks where failures leave
                // this method.
                throw;
            }

            // Entries are the ToString of each new schedule's ElementId. Failed schedules, which
            // return empty strings, are left out.
            return createdSchedules;
        }

        /// <summary>
        /// Creates the ducts BOM schedule
        /// </summary>
        private string CreateDuctsSchedule(object document)
        {
            // Each Create…Schedule method differs only in which configuration it fetches; all
            // building is shared in CreateScheduleFromConfiguration.
            var ductsConfig = ScheduleConfigurations.GetDuctsConfiguration();
            return CreateScheduleFromConfiguration(document, ductsConfig);
        }

        /// <summary>
        /// Creates the duct fittings BOM schedule
        /// </summary>
        private string CreateDuctFittingsSchedule(object document)
        {
            var ductFittingsConfig = ScheduleConfigurations.GetDuctFittingsConfiguration();
            return CreateScheduleFromConfiguration(document, ductFittingsConfig);
        }

        /// <summary>
        /// Creates the duct accessories BOM schedule
        /// </summary>
        private string CreateDuctAccessoriesSchedule(object document)
        {
            var ductAccessoriesConfig = ScheduleConfigurations.GetDuctAccessoriesConfiguration();
            return CreateScheduleFromConfiguration(document, ductAccessoriesConfig);
        }

        /// <summary>
        /// Creates the flex ducts BOM schedule
        /// </summary>
        private string CreateFlexDuctsSchedule(object document)
        {
            var flexDuctsConfig = ScheduleConfigurations.GetFlexDuctsConfiguration();
            return CreateScheduleFromConfiguration(document, flexDuctsConfig);
        }

        /// <summary>
        /// Checks if a schedule with the specified name already exists
        /// </summary>
        public bool ScheduleExists(object document, string scheduleName)
        {
            try
            {
                // This and GetExistingSchedule each scan every schedule in the document, so
                // checking and then fetching costs two full scans.
                var existingSchedule = GetExistingSchedule(document, scheduleName);
                return existingSchedule != null;
            }
            catch 
            {
                // Any lookup failure is treated as "does not exist".
                return false;
            }
        }

        /// <summary>
        /// Gets an existing schedule by name if it exists
        /// </summary>
        public object? GetExistingSchedule(object document, string scheduleName)
        {
            try
            {
                if (document is not Document doc) return null;
                
                var collector = new FilteredElementCollector(doc);
                // Matching ignores case, so "Ducts" and "DUCTS" are the same name. Only the first
                // match in collector order is returned.
                return collector.OfClass(typeof(ViewSchedule))
                               .Cast<ViewSchedule>()
                               .FirstOrDefault(s => s.Name.Equals(scheduleName, StringComparison.OrdinalIgnoreCase));
            }
            catch 
            {
                return null;
            }
        }

        /// <summary>
        /// Unified method to create a schedule from configuration with table data grouping
        /// </summary>
        private string CreateScheduleFromConfiguration(object document, ScheduleConfiguration config)
        {
            try
            {
                // Name and Category must be non-blank. Nothing is created or deleted when they are
                // not.
                if (config == null || string.IsNullOrWhiteSpace(config.Name) || string.IsNullOrWhiteSpace(config.Category))
                {
                    return string.Empty;
                }

                if (document is not Document doc) return string.Empty;

                // Check if schedule already exists
                if (ScheduleExists(document, config.Name))
                {
                    // Only the first schedule with this name is deleted, and a failed delete is
                    // ignored. If a schedule with the name remains, assigning the name below can
                    // throw, and the outer catch then returns an empty string.
                    var existingSchedule = GetExistingSchedule(document, config.Name);
                    if (existingSchedule is ViewSchedule existingViewSchedule)
                    {
                        try
                        {
                            doc.Delete(existingViewSchedule.Id);
                        }
                        catch (Exception)
                        {
                            // Continue anyway
                        }
                    }
                }

                // Create new schedule
                ViewSchedule? schedule = null;
                
                // In the Revit API, an invalid category id passed to CreateSchedule creates a
                // multi-category schedule.
                if (config.Category == "OST_MultiCategory")
                {
                    schedule = ViewSchedule.CreateSchedule(doc, ElementId.InvalidElementId);
                }
                else
                {
                    // Only four category strings are mapped. Any other category returns empty
                    // here, after an existing schedule of the same name may already have been
                    // deleted.
                    var builtInCategory = ConvertStringToBuiltInCategory(config.Category);
                    if (builtInCategory == BuiltInCategory.INVALID)
                    {
                        return string.Empty;
                    }
                    schedule = ViewSchedule.CreateSchedule(doc, new ElementId(builtInCategory));
                }
                
                if (schedule == null)
                {
                    return string.Empty;
                }

                // Set name
                schedule.Name = config.Name;

                // Add fields and get the ElementIds of successfully added parameters
                var addedFieldParameterIds = AddFieldsToSchedule(schedule, config.Fields);
                
                // Add filters using the successfully added fields
                AddFiltersToSchedule(schedule, config.Filters, addedFieldParameterIds);
                
                // Add grouping using the correct field IDs
                AddGroupingToSchedule(schedule, config.Grouping, addedFieldParameterIds);

                // Itemize every instance if any grouping field asks for it
                bool shouldItemize = config.Grouping.Any(g => g.ItemizeEveryInstance);
                
                try
                {
                    // Itemizing is on when at least one grouping entry asks for it, and off
                    // otherwise. A failure to set it leaves the schedule's default in place.
                    schedule.Definition.IsItemized = shouldItemize;
                }
                catch (Exception)
                {
                    // Continue anyway
                }

                // Final regenerate
                doc.Regenerate();

                // The new schedule's element id, as text, is the success value.
                return schedule.Id.ToString();
            }
            catch (Exception)
            {
                // A failure after CreateSchedule returns empty but does not remove the schedule
                // already created in the document.
                return string.Empty;
            }
        }

        /// <summary>
        /// Converts string category to BuiltInCategory
        /// </summary>
        private BuiltInCategory ConvertStringToBuiltInCategory(string categoryString)
        {
            // Matching is exact and case-sensitive; any other string gives INVALID.
            return categoryString switch
            {
                "OST_DuctCurves" => BuiltInCategory.OST_DuctCurves,
                "OST_DuctFitting" => BuiltInCategory.OST_DuctFitting,
                "OST_DuctAccessory" => BuiltInCategory.OST_DuctAccessory,
                "OST_FlexDuctCurves" => BuiltInCategory.OST_FlexDuctCurves,
                _ => BuiltInCategory.INVALID
            };
        }

        /// <summary>
        /// Converts custom ScheduleFieldType to Revit ScheduleFieldType
        /// </summary>
        private ScheduleFieldType ConvertToRevitScheduleFieldType(BeldeRen.LandaZo.Revit.Addin.Core.Enums.ScheduleFieldType fieldType)
        {
            // Material maps to StructuralMaterial. Unknown values fall back to Instance rather
            // than failing.
            return fieldType switch
            {
                BeldeRen.LandaZo.Revit.Addin.Core.Enums.ScheduleFieldType.Type => ScheduleFieldType.ElementType,
                BeldeRen.LandaZo.Revit.Addin.Core.Enums.ScheduleFieldType.Instance => ScheduleFieldType.Instance,
                BeldeRen.LandaZo.Revit.Addin.Core.Enums.ScheduleFieldType.Count => ScheduleFieldType.Count,
                BeldeRen.LandaZo.Revit.Addin.Core.Enums.ScheduleFieldType.Material => ScheduleFieldType.StructuralMaterial,
                _ => ScheduleFieldType.Instance
            };
        }

        /// <summary>
        /// Converts string parameter to BuiltInParameter
        /// </summary>
        private BuiltInParameter ConvertStringToBuiltInParameter(string parameterString)
        {
            // Only these four names resolve. Any other gives INVALID, and the field is then
            // skipped without error.
            return parameterString switch
            {
                "ALL_MODEL_MANUFACTURER" => BuiltInParameter.ALL_MODEL_MANUFACTURER,
                "ALL_MODEL_URL" => BuiltInParameter.ALL_MODEL_URL,
                "RBS_CURVE_DIAMETER_PARAM" => BuiltInParameter.RBS_CURVE_DIAMETER_PARAM,
                "CURVE_ELEM_LENGTH" => BuiltInParameter.CURVE_ELEM_LENGTH,
                _ => BuiltInParameter.INVALID
            };
        }

        /// <summary>
        /// Adds fields to schedule and returns a dictionary mapping field names to their actual ParameterIds
        /// </summary>
        private Dictionary<string, ElementId> AddFieldsToSchedule(ViewSchedule schedule, List<ScheduleFieldConfig> fieldConfigs)
        {
            // Keys are configured field names. A later config with the same FieldName overwrites
            // the earlier entry. Fields that fail are simply absent, because the bool results are
            // not checked.
            var addedFieldParameterIds = new Dictionary<string, ElementId>();
            
            foreach (var fieldConfig in fieldConfigs)
            {
                AddFieldToSchedule(schedule, fieldConfig, addedFieldParameterIds);
            }
            
            return addedFieldParameterIds;
        }

        /// <summary>
        /// Adds a single field to schedule and tracks its ParameterId
        /// </summary>
        private bool AddFieldToSchedule(ViewSchedule schedule, ScheduleFieldConfig fieldConfig, Dictionary<string, ElementId> addedFieldParameterIds)
        {
            try
            {
                ScheduleField? scheduleField = null;
                
                // Count fields take no parameter. They are recorded with InvalidElementId so their
                // name is still present in the map for filters and grouping.
                if (fieldConfig.FieldType == BeldeRen.LandaZo.Revit.Addin.Core.Enums.ScheduleFieldType.Count)
                {
                    scheduleField = schedule.Definition.AddField(ScheduleFieldType.Count);
                    if (scheduleField != null)
                    {
                        scheduleField.ColumnHeading = fieldConfig.FieldName;
                        addedFieldParameterIds[fieldConfig.FieldName] = ElementId.InvalidElementId;
                        return true;
                    }
                    return false;
                }
                
                // A custom parameter is found by display name among the schedule's schedulable
                // fields. If nothing matches, the field is skipped.
                if (fieldConfig.IsCustomParameter)
                {
                    var revitFieldType = ConvertToRevitScheduleFieldType(fieldConfig.FieldType);
                    var parameterId = FindCustomParameterElementId(schedule, fieldConfig.CustomParameterName);
                    
                    if (parameterId != null && parameterId != ElementId.InvalidElementId)
                    {
                        scheduleField = schedule.Definition.AddField(revitFieldType, parameterId);
                        if (scheduleField != null)
                        {
                            scheduleField.ColumnHeading = fieldConfig.FieldName;
                            addedFieldParameterIds[fieldConfig.FieldName] = parameterId;
                            return true;
                        }
                    }
                    return false;
                }
                else
                {
                    var builtInParameter = ConvertStringToBuiltInParameter(fieldConfig.BuiltInParameter);
                    if (builtInParameter != BuiltInParameter.INVALID)
                    {
                        var revitFieldType = ConvertToRevitScheduleFieldType(fieldConfig.FieldType);
                        // The BuiltInParameter enum value is used directly as the parameter's
                        // element id.
                        var parameterId = new ElementId((long)builtInParameter);
                        
                        scheduleField = schedule.Definition.AddField(revitFieldType, parameterId);
                        if (scheduleField != null)
                        {
                            scheduleField.ColumnHeading = fieldConfig.FieldName;
                            addedFieldParameterIds[fieldConfig.FieldName] = parameterId;
                            return true;
                        }
                    }
                    return false;
                }
            }
            catch (Autodesk.Revit.Exceptions.ArgumentsInconsistentException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Finds a schedule field by its column heading name
        /// </summary>
        private ScheduleField? FindScheduleFieldByName(ViewSchedule schedule, string fieldName)
        {
            try
            {
                // The configured FieldName was written to ColumnHeading when each field was added,
                // so matching headings finds fields added here. The first match in field order
                // wins.
                int totalFieldCount = schedule.Definition.GetFieldCount();
                
                for (int i = 0; i < totalFieldCount; i++)
                {
                    var field = GetScheduleFieldAtIndex(schedule, i);
                    if (field?.ColumnHeading?.Equals(fieldName, StringComparison.OrdinalIgnoreCase) == true)
                    {
                        return field;
                    }
                }
                
                return null;
            }
            catch 
            {
                return null;
            }
        }

        /// <summary>
        /// Gets a schedule field at a specific index
        /// </summary>
        private ScheduleField? GetScheduleFieldAtIndex(ViewSchedule schedule, int index)
        {
            try
            {
                // Valid indexes run from 0 to GetFieldCount() - 1. Any failure gives null, so
                // callers skip that index.
                return schedule.Definition.GetField(index);
            }
            catch 
            {
                return null;
            }
        }

        /// <summary>
        /// Finds schedule field by ParameterId
        /// </summary>
        private ScheduleField? FindScheduleFieldByParameterId(ViewSchedule schedule, ElementId parameterId)
        {
            try
            {
                var fieldCount = schedule.Definition.GetFieldCount();
                for (int i = 0; i < fieldCount; i++)
                {
                    var field = GetScheduleFieldAtIndex(schedule, i);
                    // The first field with an equal ParameterId wins. If two fields share a
                    // parameter, the earlier one is returned. An InvalidElementId recorded for a
                    // Count field matches the first field whose ParameterId is invalid.
                    if (field?.ParameterId?.Equals(parameterId) == true)
                    {
                        return field;
                    }
                }

                return null;
            }
            catch 
            {
                return null;
            }
        }

        /// <summary>
        /// Adds filters to schedule using the actual field ParameterIds
        /// </summary>
        private void AddFiltersToSchedule(ViewSchedule schedule, List<ScheduleFilterConfig> filterConfigs, Dictionary<string, ElementId> fieldParameterIds)
        {
            foreach (var filterConfig in filterConfigs)
            {
                AddFilterToSchedule(schedule, filterConfig, fieldParameterIds);
            }
        }

        /// <summary>
        /// Adds a single filter to schedule using the actual ParameterId from our tracking
        /// </summary>
        private bool AddFilterToSchedule(ViewSchedule schedule, ScheduleFilterConfig filterConfig, Dictionary<string, ElementId> fieldParameterIds)
        {
            try
            {
                ScheduleField? field = null;
                
                // The lookup is by recorded parameter id first, then by heading. A filter on a
                // field that was never added fails at both steps and returns false.
                if (fieldParameterIds.ContainsKey(filterConfig.FieldName))
                {
                    var fieldParameterId = fieldParameterIds[filterConfig.FieldName];
                    field = FindScheduleFieldByParameterId(schedule, fieldParameterId);
                }
                
                if (field == null)
                {
                    field = FindScheduleFieldByName(schedule, filterConfig.FieldName);
                }
                
                if (field == null)
                {
                    return false;
                }

                // Filter types without a mapping return false and add nothing.
                ScheduleFilterType? filterType = filterConfig.FilterType switch
                {
                    BeldeRen.LandaZo.Revit.Addin.Core.Enums.FilterType.Equals => ScheduleFilterType.Equal,
                    BeldeRen.LandaZo.Revit.Addin.Core.Enums.FilterType.NotEquals => ScheduleFilterType.NotEqual,
                    BeldeRen.LandaZo.Revit.Addin.Core.Enums.FilterType.Contains => ScheduleFilterType.Contains,
                    BeldeRen.LandaZo.Revit.Addin.Core.Enums.FilterType.NotContains => ScheduleFilterType.NotContains,
                    BeldeRen.LandaZo.Revit.Addin.Core.Enums.FilterType.BeginsWith => ScheduleFilterType.BeginsWith,
                    BeldeRen.LandaZo.Revit.Addin.Core.Enums.FilterType.EndsWith => ScheduleFilterType.EndsWith,
                    _ => null
                };

                if (filterType == null)
                {
                    return false;
                }
                // The configured value is passed as given. If the constructor or AddFilter rejects
                // it, or the filter type for the field, the catch reports false.
                var filter = new ScheduleFilter(field.FieldId, filterType.Value, filterConfig.Value);
                schedule.Definition.AddFilter(filter);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Adds grouping and sorting to schedule using the actual ParameterIds
        /// </summary>
        private void AddGroupingToSchedule(ViewSchedule schedule, List<ScheduleGroupConfig> groupConfigs, Dictionary<string, ElementId> fieldParameterIds)
        {
            foreach (var groupConfig in groupConfigs)
            {
                AddSingleGroupingToSchedule(schedule, groupConfig, fieldParameterIds);
            }
        }

        /// <summary>
        /// Adds a single grouping configuration using the actual ParameterId
        /// </summary>
        private bool AddSingleGroupingToSchedule(ViewSchedule schedule, ScheduleGroupConfig groupConfig, Dictionary<string, ElementId> fieldParameterIds)
        {
            try
            {
                ScheduleField? field = null;
                
                if (fieldParameterIds.ContainsKey(groupConfig.FieldName))
                {
                    var fieldParameterId = fieldParameterIds[groupConfig.FieldName];
                    field = FindScheduleFieldByParameterId(schedule, fieldParameterId);
                }
                
                if (field == null)
                {
                    field = FindScheduleFieldByName(schedule, groupConfig.FieldName);
                }
                
                if (field == null)
                {
                    return false;
                }

                // Any SortOrder other than Ascending becomes Descending.
                var sortGroupField = new ScheduleSortGroupField(field.FieldId)
                {
                    ShowHeader = groupConfig.IsHeader,
                    ShowFooter = groupConfig.IsFooter,
                    SortOrder = groupConfig.SortOrder == BeldeRen.LandaZo.Revit.Addin.Core.Enums.SortOrder.Ascending ? 
                               ScheduleSortOrder.Ascending : ScheduleSortOrder.Descending
                };

                // ShowBlankLine is only ever turned on here. When BlankLine is false, the field
                // keeps its default.
                if (groupConfig.BlankLine)
                {
                    sortGroupField.ShowBlankLine = true;
                }

                // Each call appends, so the order of the grouping configs sets sort priority, with
                // the first as the outermost level.
                schedule.Definition.AddSortGroupField(sortGroupField);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Finds the ElementId for a custom parameter by searching schedulable fields
        /// </summary>
        private ElementId FindCustomParameterElementId(ViewSchedule schedule, string parameterName)
        {
            try
            {
                var doc = schedule.Document;
                // Schedulable fields are those Revit offers for this schedule's category.
                var schedulableFields = schedule.Definition.GetSchedulableFields();
                
                foreach (var schedulableField in schedulableFields)
                {
                    var parameterId = GetParameterIdFromSchedulableField(schedulableField, doc, parameterName);
                    // The first schedulable field whose name matches is used, even if later ones
                    // also match.
                    if (parameterId != ElementId.InvalidElementId)
                    {
                        return parameterId;
                    }
                }
                
                return ElementId.InvalidElementId;
            }
            catch (Exception)
            {
                return ElementId.InvalidElementId;
            }
        }

        /// <summary>
        /// Gets ParameterId from schedulable field by comparing names
        /// </summary>
        private ElementId GetParameterIdFromSchedulableField(SchedulableField schedulableField, Document doc, string parameterName)
        {
            try
            {
                string? fieldName = schedulableField.GetName(doc);
                // Names are compared ignoring case. A null or empty name never matches.
                if (!string.IsNullOrEmpty(fieldName) && fieldName.Equals(parameterName, StringComparison.OrdinalIgnoreCase))
                {
                    return schedulableField.ParameterId;
                }
                
                return ElementId.InvalidElementId;
            }
            catch (Exception)
            {
                // An exception while reading one field's name counts as no match, so the search
                // moves on to the next field.
                return ElementId.InvalidElementId;
            }
        }

        #endregion
    }
}
