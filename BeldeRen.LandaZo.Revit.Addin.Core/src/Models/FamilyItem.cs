namespace BeldeRen.LandaZo.Revit.Addin.Core.Models
{
    public class FamilyItem
    {
        // Path or URI to the item's image resource (may be null)
        public string ImageSourcePath { get; set; }
        /// <summary>
        /// Image path, endType, material, gauge and category may all be null; only the name and
        /// file path are required.
        /// </summary>
        public string FamilyDisplayName { get; set; } // Display Name for UI (Base Name)
        public string FilePath { get; set; } // Path to the family file

        // Filterable properties (nullable)
        public string EndType { get; set; }
        public string Material { get; set; }
        public string Gauge { get; set; }
        public string Category { get; set; } // e.g., "Duct Fitting", "Duct Accessory"

        // Selection state for multi-insert
        public bool IsSelected { get; set; } = false;

        public FamilyItem(string familyDisplayName, string filePath, string imageSourcePath,
            string endType, string material, string gauge, string category)
        {
            // Throws for null, but empty strings are accepted.
            FamilyDisplayName = familyDisplayName ?? throw new System.ArgumentNullException(nameof(familyDisplayName));
            FilePath = filePath ?? throw new System.ArgumentNullException(nameof(filePath));
            ImageSourcePath = imageSourcePath; // Retain provided image source (may be null)
            EndType = endType;
            Material = material;
            Gauge = gauge;
            Category = category;
            IsSelected = false;
        }

        public override string ToString() => $"Family: {FamilyDisplayName}, File: {FilePath}";

        /// <summary>
        /// Lets a FamilyItem be passed wherever a DisplayableFamilyItem is expected. A null item
        /// yields a wrapper whose Match throws.
        /// </summary>
        public static implicit operator DisplayableFamilyItem(FamilyItem item)
        {
            return DisplayableFamilyItem.FromFamilyItem(item);
        }
    }
}
