/*
 * Holds one selectable family type with its display name, unique id, end type, material, gauge,
 * category, external file location and a System.Drawing.Bitmap icon. It converts implicitly to
 * DisplayableFamilyItem.
 */
using System.Drawing;

namespace BeldeRen.LandaZo.Revit.Addin.Core.Models
{
    /// <summary>
    /// Represents a type element in a Revit family that can be selected for replacement.
    /// Platform-neutral: uses System.Drawing.Bitmap for the icon image.
    /// </summary>
    public class SystemTypeItem
    {
        public string FamilyDisplayName { get; set; }
        public string UniqueId { get; set; }
        public string EndType { get; set; }
        public string Material { get; set; }
        public string Gauge { get; set; }
        public string Category { get; set; }
        public bool IsSelected { get; set; }
        public string ExternalFileLocation { get; set; }
        public Bitmap Image { get; set; }

        public SystemTypeItem(string familyDisplayName, string uniqueId, string endType, string material, string gauge, string category, Bitmap image, string externalFileLocation)
        {
            this.FamilyDisplayName = familyDisplayName;
            this.UniqueId = uniqueId;
            this.EndType = endType;
            this.Material = material;
            this.Gauge = gauge;
            this.Category = category;
            // Every new item starts unselected; the constructor has no parameter for selection.
            this.IsSelected = false;
            this.Image = image;
            this.ExternalFileLocation = externalFileLocation;
        }

        public override string ToString()
        {
            // Only the display name and unique id appear, as in "Family: Round Duct, Id: abc".
            return $"Family: {this.FamilyDisplayName}, Id: {this.UniqueId}";
        }

        /// <summary>
        /// The conversion is handed entirely to DisplayableFamilyItem.FromSystemTypeItem, so a
        /// SystemTypeItem can be passed wherever a DisplayableFamilyItem is expected.
        /// </summary>
        public static implicit operator DisplayableFamilyItem(SystemTypeItem item)
        {
            return DisplayableFamilyItem.FromSystemTypeItem(item);
        }
    }
}
