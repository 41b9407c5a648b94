// Stand-in for the Revit host (not the product): documents, transactions, element collection and
// copying. Projects (.rvt), templates (.rte) and families (.rfa) are JSON files of the stand-in's own.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Newtonsoft.Json;

namespace Autodesk.Revit.DB
{
    public class Document
    {
        private readonly List<Element> _elements = new List<Element>();
        private readonly List<Action> _undo = new List<Action>();
        private long _nextId = 1000;

        internal Document(Application application) => Application = application;

        public Application Application { get; }
        public string Title { get; internal set; } = "Project1";
        public string PathName { get; internal set; } = string.Empty;
        public bool IsFamilyDocument { get; internal set; }
        public ProjectInfo ProjectInformation { get; private set; }
        /// <summary>
        /// In this stub the active view is the first view in the element list that is not a
        /// schedule. Revit returns the view the user actually has active.
        /// </summary>
        public View ActiveView => _elements.OfType<View>().FirstOrDefault(v => !(v is ViewSchedule));

        internal IEnumerable<Element> Elements => _elements;
        internal Transaction OpenTransaction { get; set; }
        internal int UndoCount => _undo.Count;

        private readonly Dictionary<string, ElementId> _parameterIds = new Dictionary<string, ElementId>();

        /// <summary>A built-in parameter's id is its enumeration value; other names get ids of their own.</summary>
        internal ElementId ParameterId(string name)
        {
            foreach (var pair in Parameters.BuiltInNames)
                if (pair.Value == name) return new ElementId((long)pair.Key);
            if (!_parameterIds.TryGetValue(name, out var id))
                _parameterIds[name] = id = new ElementId(500000L + _parameterIds.Count);
            return id;
        }

        internal string ParameterName(ElementId id)
        {
            if (Parameters.BuiltInNames.TryGetValue((BuiltInParameter)id.Value, out var name)) return name;
            return _parameterIds.FirstOrDefault(p => p.Value == id).Key;
        }

        public Element GetElement(ElementId id) => id == null ? null : _elements.FirstOrDefault(e => e.Id == id);

        public Element GetElement(string uniqueId) => _elements.FirstOrDefault(e => e.UniqueId == uniqueId);

        /// <summary>Every change goes through here: it needs a started transaction and can be undone.</summary>
        internal void Modify(Action apply, Action undo)
        {
            if (OpenTransaction == null)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("Modifying the document requires a started transaction.");
            apply();
            _undo.Add(undo);
        }

        internal void UndoTo(int count)
        {
            for (int i = _undo.Count - 1; i >= count; i--)
            {
                _undo[i]();
                _undo.RemoveAt(i);
            }
        }

        internal T Add<T>(T element, string name = null, string uniqueId = null) where T : Element
        {
            var id = new ElementId(_nextId++);
            element.Id = id;
            element.UniqueId = uniqueId ?? Guid.NewGuid().ToString();
            element.InitName(name);
            Modify(() => _elements.Add(element), () => { _elements.Remove(element); _nextId--; });
            return element;
        }

        public ICollection<ElementId> Delete(ElementId elementId)
        {
            // This stub removes only the given element and returns only its id, so instances of a
            // deleted type stay. Revit also deletes dependent elements and returns all of their
            // ids.
            var element = GetElement(elementId) ?? throw new Autodesk.Revit.Exceptions.ArgumentException("No element " + elementId + ".");
            var index = _elements.IndexOf(element);
            Modify(() => _elements.Remove(element), () => _elements.Insert(index, element));
            return new List<ElementId> { elementId };
        }

        public void Regenerate()
        {
            // This stub recomputes nothing and only checks for a started transaction, which Revit
            // also requires.
            if (OpenTransaction == null)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("Regenerate requires a started transaction.");
        }

        /// <summary>Loads the family in an .rfa file; false and null when a family of that name is loaded already.</summary>
        public bool LoadFamily(string filename, out Family family)
        {
            family = null;
            var file = JsonConvert.DeserializeObject<FamilyFile>(File.ReadAllText(filename));
            var name = string.IsNullOrEmpty(file.FamilyName) ? Path.GetFileNameWithoutExtension(filename) : file.FamilyName;
            if (_elements.OfType<Family>().Any(f => f.Name == name))
                return false;

            var loaded = Add(new Family(this) { Category = new Category(file.Category) }, name);
            foreach (var type in file.Types)
            {
                var symbol = Add(new FamilySymbol(this)
                {
                    Category = loaded.Category,
                    Family = loaded,
                    Values = new Dictionary<string, string>(type.Parameters),
                    InstanceDefaults = new Dictionary<string, string>(file.InstanceParameters)
                }, type.Name);
                symbol.InitActive(false);
            }
            family = loaded;
            return true;
        }

        /// <summary>One instance of the type, with the type's instance values.</summary>
        internal Element PlaceInstance(ElementType type)
        {
            Element instance = type is FamilySymbol ? new FamilyInstance(this) : new Element(this);
            instance.Category = type.Category;
            instance.TypeId = type.Id;
            instance.Values = new Dictionary<string, string>(type.InstanceDefaults);
            return Add(instance, type.Name);
        }

        public void SaveAs(string filepath)
        {
            var full = Path.GetFullPath(filepath);
            if (File.Exists(full))
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The file already exists: " + full);
            File.WriteAllText(full, JsonConvert.SerializeObject(ToFile(), Formatting.Indented));
            PathName = full;
            Title = Path.GetFileNameWithoutExtension(full);
        }

        public bool Close(bool saveModified = false)
        {
            // This stub ignores saveModified and writes nothing. It closes the active document too
            // and clears ActiveDocument. Revit saves when asked to and throws when asked to close
            // the active document.
            Application.Session.Documents.Remove(this);
            if (Application.Session.ActiveDocument == this)
                Application.Session.ActiveDocument = null;
            return true;
        }

        internal static Document Load(Application application, string path)
        {
            var full = Path.GetFullPath(path);
            if (!File.Exists(full))
                throw new Autodesk.Revit.Exceptions.FileNotFoundException("File not found: " + full);
            var file = JsonConvert.DeserializeObject<ProjectFile>(File.ReadAllText(full));
            var document = new Document(application)
            {
                PathName = full,
                Title = Path.GetFileNameWithoutExtension(full),
                IsFamilyDocument = string.Equals(Path.GetExtension(full), ".rfa", StringComparison.OrdinalIgnoreCase)
            };
            document.OpenTransaction = Transaction.Loading;
            document.ProjectInformation = document.Add(new ProjectInfo(document) { Number = file.ProjectNumber }, "Project Information");
            foreach (var record in file.Elements.Where(r => r.Kind == "family"))
                document.Add(new Family(document) { Category = new Category(record.Category) }, record.Name, record.UniqueId);
            foreach (var record in file.Elements.Where(r => r.Kind == "type" || r.Kind == "symbol"))
            {
                ElementType type = record.Kind == "symbol"
                    ? new FamilySymbol(document) { Family = document._elements.OfType<Family>().First(f => f.Name == record.Family) }
                    : new ElementType(document);
                type.Category = record.Category == null ? null : new Category(record.Category);
                type.Values = new Dictionary<string, string>(record.Parameters);
                type.InstanceDefaults = new Dictionary<string, string>(record.InstanceParameters);
                document.Add(type, record.Name, record.UniqueId);
                (type as FamilySymbol)?.InitActive(record.Active);
            }
            foreach (var record in file.Elements.Where(r => r.Kind == "instance"))
            {
                var type = (ElementType)document.GetElement(record.Type);
                var instance = document.PlaceInstance(type);
                instance.Values = new Dictionary<string, string>(record.Parameters);
                instance.UniqueId = record.UniqueId ?? instance.UniqueId;
            }
            foreach (var record in file.Elements.Where(r => r.Kind == "view"))
                document.Add(new View(document), record.Name, record.UniqueId);
            if (!document._elements.OfType<View>().Any())
                document.Add(new View(document), "Level 1");
            document._undo.Clear();
            document.OpenTransaction = null;
            return document;
        }

        private ProjectFile ToFile()
        {
            var file = new ProjectFile { ProjectNumber = ProjectInformation?.Number };
            foreach (var element in _elements)
            {
                var record = new ElementRecord { Name = element.Name, UniqueId = element.UniqueId, Category = element.Category?.Name, Parameters = element.Values };
                switch (element)
                {
                    case Family _: record.Kind = "family"; break;
                    case FamilySymbol symbol: record.Kind = "symbol"; record.Family = symbol.Family.Name; record.Active = symbol.IsActive; record.InstanceParameters = symbol.InstanceDefaults; break;
                    case ElementType type: record.Kind = "type"; record.InstanceParameters = type.InstanceDefaults; break;
                    case ViewSchedule _: case ProjectInfo _: continue;
                    case View _: record.Kind = "view"; break;
                    default: record.Kind = "instance"; record.Type = GetElement(element.TypeId)?.UniqueId; break;
                }
                file.Elements.Add(record);
            }
            return file;
        }
    }

    internal class ProjectFile
    {
        [JsonProperty("projectNumber")] public string ProjectNumber { get; set; }
        [JsonProperty("elements")] public List<ElementRecord> Elements { get; set; } = new List<ElementRecord>();
    }

    /// <summary>kind: family, symbol (a family's type), type (a system type), instance or view.</summary>
    internal class ElementRecord
    {
        [JsonProperty("kind")] public string Kind { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("uniqueId")] public string UniqueId { get; set; }
        [JsonProperty("category")] public string Category { get; set; }
        [JsonProperty("family")] public string Family { get; set; }
        [JsonProperty("type")] public string Type { get; set; }
        [JsonProperty("active")] public bool Active { get; set; }
        [JsonProperty("parameters")] public Dictionary<string, string> Parameters { get; set; } = new Dictionary<string, string>();
        [JsonProperty("instanceParameters")] public Dictionary<string, string> InstanceParameters { get; set; } = new Dictionary<string, string>();
    }

    internal class FamilyFile
    {
        [JsonProperty("familyName")] public string FamilyName { get; set; }
        [JsonProperty("category")] public string Category { get; set; }
        [JsonProperty("types")] public List<FamilyTypeRecord> Types { get; set; } = new List<FamilyTypeRecord>();
        [JsonProperty("instanceParameters")] public Dictionary<string, string> InstanceParameters { get; set; } = new Dictionary<string, string>();
    }

    internal class FamilyTypeRecord
    {
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("parameters")] public Dictionary<string, string> Parameters { get; set; } = new Dictionary<string, string>();
    }

    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed }

    public class Transaction : IDisposable
    {
        internal static readonly Transaction Loading = new Transaction();
        private readonly Document _document;
        private int _mark;
        private TransactionStatus _status = TransactionStatus.Uninitialized;

        private Transaction() { }

        public Transaction(Document document, string name)
        {
            _document = document;
            Name = name;
        }

        public string Name { get; }

        public TransactionStatus Start()
        {
            if (_document.OpenTransaction != null)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("Another transaction is already started.");
            _mark = _document.UndoCount;
            _document.OpenTransaction = this;
            return _status = TransactionStatus.Started;
        }

        public TransactionStatus Commit()
        {
            EnsureStarted();
            _document.OpenTransaction = null;
            return _status = TransactionStatus.Committed;
        }

        public TransactionStatus RollBack()
        {
            EnsureStarted();
            _document.UndoTo(_mark);
            _document.OpenTransaction = null;
            return _status = TransactionStatus.RolledBack;
        }

        public TransactionStatus GetStatus() => _status;

        private void EnsureStarted()
        {
            if (_status != TransactionStatus.Started)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has not been started.");
        }

        public void Dispose()
        {
            if (_status == TransactionStatus.Started) RollBack();
        }
    }

    public class TransactionGroup : IDisposable
    {
        private readonly Document _document;
        private int _mark;
        private TransactionStatus _status = TransactionStatus.Uninitialized;

        public TransactionGroup(Document document, string name)
        {
            _document = document;
            Name = name;
        }

        public string Name { get; }

        public TransactionStatus Start()
        {
            // None of Start, Assimilate or RollBack checks the status in this stub, so a group
            // that was never started can be rolled back. Revit throws when the group has not been
            // started.
            _mark = _document.UndoCount;
            return _status = TransactionStatus.Started;
        }

        public TransactionStatus Assimilate() => _status = TransactionStatus.Committed;

        public TransactionStatus RollBack()
        {
            _document.UndoTo(_mark);
            return _status = TransactionStatus.RolledBack;
        }

        public TransactionStatus GetStatus() => _status;

        public void Dispose()
        {
            if (_status == TransactionStatus.Started) RollBack();
        }
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> _elements;

        public FilteredElementCollector(Document document) => _elements = document.Elements.ToList();

        public FilteredElementCollector OfClass(Type type)
        {
            _elements = _elements.Where(type.IsInstanceOfType);
            return this;
        }

        public FilteredElementCollector WhereElementIsElementType()
        {
            _elements = _elements.Where(e => e is ElementType);
            return this;
        }

        /// <summary>
        /// With no filter applied, this stub enumerates every element of the document; Revit throws
        /// in that case.
        /// </summary>
        public IEnumerator<Element> GetEnumerator() => _elements.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ModelPath
    {
        internal ModelPath(string path) => Path = path;
        internal string Path { get; }
    }

    public static class ModelPathUtils
    {
        public static ModelPath ConvertUserVisiblePathToModelPath(string userVisiblePath) => new ModelPath(userVisiblePath);
    }

    public enum DetachFromCentralOption { DoNotDetach, DetachAndPreserveWorksets, DetachAndDiscardWorksets, ClearTransmittedSaveAsNewCentral }

    public enum WorksetConfigurationOption { OpenAllWorksets, CloseAllWorksets, OpenLastViewed }

    public class WorksetConfiguration
    {
        public WorksetConfiguration(WorksetConfigurationOption option) => Option = option;
        public WorksetConfigurationOption Option { get; }
    }

    public class OpenOptions
    {
        public DetachFromCentralOption DetachFromCentralOption { get; set; }
        internal WorksetConfiguration Worksets { get; private set; }
        public void SetOpenWorksetsConfiguration(WorksetConfiguration config) => Worksets = config;
    }

    public class Transform
    {
        private Transform() { }
        public static Transform Identity { get; } = new Transform();
    }

    public enum DuplicateTypeAction { Abort, UseDestinationTypes }

    public class DuplicateTypeNamesHandlerArgs
    {
        internal DuplicateTypeNamesHandlerArgs(IList<string> names) => Names = names;
        internal IList<string> Names { get; }
    }

    public interface IDuplicateTypeNamesHandler
    {
        DuplicateTypeAction OnDuplicateTypeNamesFound(DuplicateTypeNamesHandlerArgs args);
    }

    public class CopyPasteOptions
    {
        internal IDuplicateTypeNamesHandler Handler { get; private set; }
        public void SetDuplicateTypeNamesHandler(IDuplicateTypeNamesHandler handler) => Handler = handler;
    }

    public static class ElementTransformUtils
    {
        /// <summary>Copies element types into the destination with new ids; a type whose name is already there goes to the handler.</summary>
        public static ICollection<ElementId> CopyElements(Document sourceDocument, ICollection<ElementId> elementsToCopy, Document destinationDocument, Transform transform, CopyPasteOptions options)
        {
            // This stub accepts only element types and makes each copy a plain ElementType, so a
            // FamilySymbol arrives without its family and is no longer a FamilySymbol. The
            // transform is ignored. Revit copies elements of any kind and keeps their class.
            var sources = elementsToCopy.Select(id => sourceDocument.GetElement(id) as ElementType
                ?? throw new Autodesk.Revit.Exceptions.ArgumentException("Only element types can be copied: " + id)).ToList();
            var clashes = sources.Where(s => destinationDocument.Elements.OfType<ElementType>().Any(d => d.Name == s.Name)).ToList();
            if (clashes.Count > 0 && (options?.Handler?.OnDuplicateTypeNamesFound(new DuplicateTypeNamesHandlerArgs(clashes.Select(c => c.Name).ToList())) ?? DuplicateTypeAction.Abort) == DuplicateTypeAction.Abort)
                throw new Autodesk.Revit.Exceptions.OperationCanceledException("Copying was cancelled: duplicate type names.");

            var copied = new List<ElementId>();
            foreach (var source in sources)
            {
                var existing = destinationDocument.Elements.OfType<ElementType>().FirstOrDefault(d => d.Name == source.Name);
                if (existing != null)
                {
                    copied.Add(existing.Id);
                    continue;
                }
                var copy = destinationDocument.Add(new ElementType(destinationDocument)
                {
                    Category = source.Category,
                    Values = new Dictionary<string, string>(source.Values),
                    InstanceDefaults = new Dictionary<string, string>(source.InstanceDefaults)
                }, source.Name);
                copied.Add(copy.Id);
            }
            return copied;
        }
    }
}
