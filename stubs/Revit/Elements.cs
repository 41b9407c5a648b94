// Stand-in for the Revit host (not the product): ids, elements and the enumerations the add-in names.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// These category numbers belong to this stub and differ from Revit's own BuiltInCategory
    /// values, as do the BuiltInParameter numbers below.
    /// </summary>
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_DuctCurves = -1001,
        OST_DuctFitting = -1002,
        OST_DuctAccessory = -1003,
        OST_FlexDuctCurves = -1004
    }

    public enum BuiltInParameter
    {
        INVALID = -1,
        ALL_MODEL_MANUFACTURER = -2001,
        ALL_MODEL_URL = -2002,
        RBS_CURVE_DIAMETER_PARAM = -2003,
        CURVE_ELEM_LENGTH = -2004
    }

    public class ElementId : IEquatable<ElementId>
    {
        public ElementId(int id) : this((long)id) { }
        public ElementId(long id) => Value = id;
        public ElementId(BuiltInCategory category) : this((long)category) { }

        public static ElementId InvalidElementId => new ElementId(-1L);

        public long Value { get; }
        public int IntegerValue => (int)Value;

        public bool Equals(ElementId other) => other is not null && other.Value == Value;
        public override bool Equals(object obj) => Equals(obj as ElementId);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString();
        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    }

    public class Category
    {
        internal static readonly Dictionary<string, BuiltInCategory> Known = new Dictionary<string, BuiltInCategory>
        {
            ["Ducts"] = BuiltInCategory.OST_DuctCurves,
            ["Duct Fittings"] = BuiltInCategory.OST_DuctFitting,
            ["Duct Accessories"] = BuiltInCategory.OST_DuctAccessory,
            ["Flex Ducts"] = BuiltInCategory.OST_FlexDuctCurves
        };

        internal Category(string name)
        {
            Name = name;
            Id = new ElementId(Known.TryGetValue(name, out var bic) ? bic : BuiltInCategory.INVALID);
        }

        public string Name { get; }
        public ElementId Id { get; }
    }

    /// <summary>Parameters are kept by name; the scheduled built-in ones have fixed names.</summary>
    internal static class Parameters
    {
        internal static readonly Dictionary<BuiltInParameter, string> BuiltInNames = new Dictionary<BuiltInParameter, string>
        {
            [BuiltInParameter.ALL_MODEL_MANUFACTURER] = "Manufacturer",
            [BuiltInParameter.ALL_MODEL_URL] = "URL",
            [BuiltInParameter.RBS_CURVE_DIAMETER_PARAM] = "Diameter",
            [BuiltInParameter.CURVE_ELEM_LENGTH] = "Length"
        };
    }

    public class Element
    {
        private string _name;

        internal Element(Document document) => Document = document;

        public Document Document { get; }
        public ElementId Id { get; internal set; }
        public string UniqueId { get; internal set; }
        public Category Category { get; internal set; }
        internal ElementId TypeId { get; set; } = ElementId.InvalidElementId;
        internal Dictionary<string, string> Values { get; set; } = new Dictionary<string, string>();

        public virtual string Name
        {
            get => _name;
            set
            {
                var old = _name;
                Document.Modify(() => _name = value, () => _name = old);
            }
        }

        internal void InitName(string name) => _name = name;

        public ElementId GetTypeId() => TypeId;

        /// <summary>A model element is a placed instance with a category.</summary>
        internal virtual bool IsModelElement => Category != null;
    }

    public class ElementType : Element
    {
        internal ElementType(Document document) : base(document) { }

        /// <summary>Values a placed instance of this type starts with.</summary>
        internal Dictionary<string, string> InstanceDefaults { get; set; } = new Dictionary<string, string>();

        internal override bool IsModelElement => false;

        /// <summary>
        /// Returns a blank bitmap of the requested size, at least 1×1; Revit returns the type's
        /// actual preview image.
        /// </summary>
        public Bitmap GetPreviewImage(Size size) => new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height));
    }

    public class FamilySymbol : ElementType
    {
        private bool _isActive;

        internal FamilySymbol(Document document) : base(document) { }

        public Family Family { get; internal set; }

        public bool IsActive => _isActive;

        internal void InitActive(bool active) => _isActive = active;

        public void Activate()
        {
            if (_isActive) return;
            Document.Modify(() => _isActive = true, () => _isActive = false);
        }
    }

    public class Family : Element
    {
        internal Family(Document document) : base(document) { }

        internal override bool IsModelElement => false;

        public ISet<ElementId> GetFamilySymbolIds() =>
            new HashSet<ElementId>(Document.Elements.OfType<FamilySymbol>().Where(s => s.Family == this).Select(s => s.Id));
    }

    public class FamilyInstance : Element
    {
        internal FamilyInstance(Document document) : base(document) { }

        public FamilySymbol Symbol => Document.GetElement(TypeId) as FamilySymbol;
    }

    public class View : Element
    {
        internal View(Document document) : base(document) { }

        internal override bool IsModelElement => false;
    }

    public class ProjectInfo : Element
    {
        internal ProjectInfo(Document document) : base(document) { }

        internal override bool IsModelElement => false;

        /// <summary>
        /// The setter writes the value directly, unlike Name, so it is never undone and works
        /// outside a transaction; Revit refuses this change unless a transaction is open.
        /// </summary>
        public string Number { get; set; }
    }
}
