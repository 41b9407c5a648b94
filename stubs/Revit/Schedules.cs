// Stand-in for the Revit host (not the product): schedules as the BOM report builds and exports them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Autodesk.Revit.DB
{
    public enum ScheduleFieldType { Instance, ElementType, Count, StructuralMaterial }

    /// <summary>
    /// These are only six of Revit's filter types, and they are not in Revit's order, so from
    /// Contains on their numeric values differ from Revit's. The greater-than, less-than and
    /// has-value types are absent.
    /// </summary>
    public enum ScheduleFilterType { Equal, NotEqual, Contains, NotContains, BeginsWith, EndsWith }

    public enum ScheduleSortOrder { Ascending, Descending }

    public enum ExportColumnHeaders { None, OneRow, MultipleRows }

    public enum ExportTextQualifier { None, Quote, DoubleQuote }

    public class ViewScheduleExportOptions
    {
        public ExportColumnHeaders ColumnHeaders { get; set; } = ExportColumnHeaders.OneRow;
        public string FieldDelimiter { get; set; } = "\t";
        public ExportTextQualifier TextQualifier { get; set; } = ExportTextQualifier.DoubleQuote;
        public bool Title { get; set; } = true;
    }

    public class ScheduleFieldId
    {
        internal ScheduleFieldId(int value) => IntegerValue = value;
        public int IntegerValue { get; }
        public override bool Equals(object obj) => obj is ScheduleFieldId other && other.IntegerValue == IntegerValue;
        public override int GetHashCode() => IntegerValue;
    }

    public class SchedulableField
    {
        internal SchedulableField(ScheduleFieldType fieldType, ElementId parameterId, string name)
        {
            FieldType = fieldType;
            ParameterId = parameterId;
            Name = name;
        }

        public ScheduleFieldType FieldType { get; }
        public ElementId ParameterId { get; }
        internal string Name { get; }

        public string GetName(Document document) => Name;
    }

    public class ScheduleField
    {
        internal ScheduleField(ScheduleFieldId id, ScheduleFieldType fieldType, ElementId parameterId, string parameterName)
        {
            FieldId = id;
            FieldType = fieldType;
            ParameterId = parameterId;
            ParameterName = parameterName;
            ColumnHeading = parameterName;
        }

        public ScheduleFieldId FieldId { get; }
        public ScheduleFieldType FieldType { get; }
        public ElementId ParameterId { get; }
        internal string ParameterName { get; }
        public string ColumnHeading { get; set; }

        /// <summary>An instance field reads the element, a type field its type.</summary>
        internal string ValueOf(Element element)
        {
            var source = FieldType == ScheduleFieldType.ElementType ? element.Document.GetElement(element.TypeId) : element;
            return source != null && source.Values.TryGetValue(ParameterName, out var value) ? value ?? string.Empty : string.Empty;
        }
    }

    public class ScheduleFilter
    {
        public ScheduleFilter(ScheduleFieldId fieldId, ScheduleFilterType filterType, string value)
        {
            FieldId = fieldId;
            FilterType = filterType;
            Value = value ?? string.Empty;
        }

        public ScheduleFieldId FieldId { get; }
        public ScheduleFilterType FilterType { get; }
        public string Value { get; }

        internal bool Passes(string text)
        {
            var c = StringComparison.OrdinalIgnoreCase;
            switch (FilterType)
            {
                case ScheduleFilterType.Equal: return string.Equals(text, Value, c);
                case ScheduleFilterType.NotEqual: return !string.Equals(text, Value, c);
                case ScheduleFilterType.Contains: return text.IndexOf(Value, c) >= 0;
                case ScheduleFilterType.NotContains: return text.IndexOf(Value, c) < 0;
                case ScheduleFilterType.BeginsWith: return text.StartsWith(Value, c);
                default: return text.EndsWith(Value, c);
            }
        }
    }

    /// <summary>
    /// Rows never reads ShowHeader, ShowFooter or ShowBlankLine, so exports lack the group headers,
    /// footers and blank lines that Revit writes for them.
    /// </summary>
    public class ScheduleSortGroupField
    {
        public ScheduleSortGroupField(ScheduleFieldId fieldId) => FieldId = fieldId;
        public ScheduleFieldId FieldId { get; }
        public ScheduleSortOrder SortOrder { get; set; }
        public bool ShowHeader { get; set; }
        public bool ShowFooter { get; set; }
        public bool ShowBlankLine { get; set; }
    }

    public class ScheduleDefinition
    {
        private readonly ViewSchedule _schedule;
        private readonly List<ScheduleField> _fields = new List<ScheduleField>();
        private readonly List<ScheduleFilter> _filters = new List<ScheduleFilter>();
        private readonly List<ScheduleSortGroupField> _sorts = new List<ScheduleSortGroupField>();
        private bool _isItemized = true;
        private int _nextFieldId;

        internal ScheduleDefinition(ViewSchedule schedule, ElementId categoryId)
        {
            _schedule = schedule;
            CategoryId = categoryId;
        }

        public ElementId CategoryId { get; }
        private Document Document => _schedule.Document;

        public bool IsItemized
        {
            get => _isItemized;
            set { var old = _isItemized; Document.Modify(() => _isItemized = value, () => _isItemized = old); }
        }

        /// <summary>The elements the schedule lists: its category's, or every model element for a multi-category one.</summary>
        internal IEnumerable<Element> Scope =>
            Document.Elements.Where(e => e.IsModelElement && (CategoryId == ElementId.InvalidElementId || e.Category.Id == CategoryId));

        /// <summary>One field per parameter found on the elements in scope and on their types.</summary>
        public IList<SchedulableField> GetSchedulableFields()
        {
            var fields = new List<SchedulableField>();
            void AddFrom(IEnumerable<string> names, ScheduleFieldType type)
            {
                foreach (var name in names.Distinct())
                    if (!fields.Any(f => f.FieldType == type && f.Name == name))
                        fields.Add(new SchedulableField(type, Document.ParameterId(name), name));
            }
            // Fields come only from parameters that elements in scope and their types carry, so a
            // model with no element of the category gives an empty list; Revit lists the
            // category's parameters whether or not any element exists.
            foreach (var element in Scope.ToList())
            {
                AddFrom(element.Values.Keys, ScheduleFieldType.Instance);
                AddFrom(Document.GetElement(element.TypeId)?.Values.Keys ?? Enumerable.Empty<string>(), ScheduleFieldType.ElementType);
            }
            return fields;
        }

        public ScheduleField AddField(ScheduleFieldType fieldType)
        {
            if (fieldType != ScheduleFieldType.Count)
                throw new Autodesk.Revit.Exceptions.ArgumentsInconsistentException("A parameter is needed for this field type.");
            return Add(new ScheduleField(new ScheduleFieldId(_nextFieldId++), fieldType, ElementId.InvalidElementId, "Count"));
        }

        /// <summary>Built-in parameters can always be scheduled; other parameters only when an element in scope has them.</summary>
        public ScheduleField AddField(ScheduleFieldType fieldType, ElementId parameterId)
        {
            var name = Document.ParameterName(parameterId);
            var builtIn = Enum.IsDefined(typeof(BuiltInParameter), (int)parameterId.Value) && parameterId != ElementId.InvalidElementId;
            if (name == null || (!builtIn && !GetSchedulableFields().Any(f => f.ParameterId == parameterId)))
                throw new Autodesk.Revit.Exceptions.ArgumentsInconsistentException("The parameter cannot be scheduled: " + parameterId);
            return Add(new ScheduleField(new ScheduleFieldId(_nextFieldId++), fieldType, parameterId, name));
        }

        private ScheduleField Add(ScheduleField field)
        {
            Document.Modify(() => _fields.Add(field), () => _fields.Remove(field));
            return field;
        }

        public int GetFieldCount() => _fields.Count;

        public ScheduleField GetField(int index) => _fields[index];

        public void AddFilter(ScheduleFilter filter)
        {
            FieldOf(filter.FieldId);
            Document.Modify(() => _filters.Add(filter), () => _filters.Remove(filter));
        }

        public void AddSortGroupField(ScheduleSortGroupField sortGroupField)
        {
            FieldOf(sortGroupField.FieldId);
            Document.Modify(() => _sorts.Add(sortGroupField), () => _sorts.Remove(sortGroupField));
        }

        private ScheduleField FieldOf(ScheduleFieldId id) =>
            _fields.FirstOrDefault(f => f.FieldId.Equals(id)) ?? throw new Autodesk.Revit.Exceptions.ArgumentException("No such field in the schedule.");

        /// <summary>The rows: one per element when itemized, else one per distinct set of values with Count counting them.</summary>
        internal List<string[]> Rows()
        {
            var elements = Scope.Where(e => _filters.All(f => f.Passes(FieldOf(f.FieldId).ValueOf(e)))).OrderBy(e => e.Id.Value).ToList();
            IOrderedEnumerable<Element> sorted = elements.OrderBy(e => 0);
            foreach (var sort in _sorts)
            {
                var field = FieldOf(sort.FieldId);
                sorted = sort.SortOrder == ScheduleSortOrder.Ascending
                    ? sorted.ThenBy(e => field.ValueOf(e), StringComparer.OrdinalIgnoreCase)
                    : sorted.ThenByDescending(e => field.ValueOf(e), StringComparer.OrdinalIgnoreCase);
            }
            string[] Cells(Element e, int count) => _fields.Select(f => f.FieldType == ScheduleFieldType.Count ? count.ToString() : f.ValueOf(e)).ToArray();
            if (_isItemized)
                return sorted.Select(e => Cells(e, 1)).ToList();
            // Rows are grouped on every non-Count field; Revit, when not itemized, groups only on
            // the sort/group fields and leaves blank the cells whose values differ within a row.
            return sorted.GroupBy(e => string.Join("\u0001", _fields.Where(f => f.FieldType != ScheduleFieldType.Count).Select(f => f.ValueOf(e))))
                .Select(g => Cells(g.First(), g.Count())).ToList();
        }

        internal IEnumerable<string> Headings => _fields.Select(f => f.ColumnHeading);
    }

    public class ViewSchedule : View
    {
        private ViewSchedule(Document document) : base(document) { }

        public ScheduleDefinition Definition { get; private set; }

        /// <summary>A schedule of one category, or of every model category for InvalidElementId.</summary>
        public static ViewSchedule CreateSchedule(Document document, ElementId categoryId)
        {
            // Only the four duct categories and InvalidElementId are accepted; Revit accepts any
            // schedulable category.
            if (categoryId != ElementId.InvalidElementId && !Category.Known.Values.Any(c => new ElementId(c) == categoryId))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The category cannot be scheduled: " + categoryId);
            var schedule = new ViewSchedule(document);
            schedule.Definition = new ScheduleDefinition(schedule, categoryId);
            return document.Add(schedule, "Schedule " + (document.Elements.OfType<ViewSchedule>().Count() + 1));
        }

        /// <summary>Writes the schedule as delimited text: the headings row, then its rows.</summary>
        public void Export(string folder, string name, ViewScheduleExportOptions options)
        {
            var q = options.TextQualifier == ExportTextQualifier.DoubleQuote ? "\"" : options.TextQualifier == ExportTextQualifier.Quote ? "'" : "";
            string Line(IEnumerable<string> cells) => string.Join(options.FieldDelimiter, cells.Select(c => q + (q.Length > 0 ? c.Replace(q, q + q) : c) + q));
            var lines = new List<string>();
            if (options.Title) lines.Add(Line(new[] { Name }));
            if (options.ColumnHeaders != ExportColumnHeaders.None) lines.Add(Line(Definition.Headings));
            // Cells hold the stored parameter strings as they are, not values formatted in the
            // project's units as Revit exports them.
            lines.AddRange(Definition.Rows().Select(Line));
            File.WriteAllText(Path.Combine(folder, name), string.Join("\r\n", lines) + "\r\n", new UTF8Encoding(true));
        }
    }
}
