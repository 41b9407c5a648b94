/*
 * Wraps one family or system-type entry for binding in a list, holding its display name, file
 * path, category, preview image and a selection flag. Each of these raises change notifications
 * through the base SetProperty. FromDisplayable builds the constructor arguments by matching the
 * wrapped record as either a loaded family or a system type. It keeps the record so Unwrap can
 * hand it back. The constructor also stores a normalized copy of the display name in
 * DisplayNameNorm.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Media;
using BeldeRen.LandaZo.Revit.Addin.Core.Models;
using BeldeRen.LandaZo.Revit.Addin.Forms.Helpers;

namespace BeldeRen.LandaZo.Revit.Addin.Forms.ViewModels
{
    /// <summary>
    /// ViewModel for a single family item, used for binding.
    /// Unwraps FamilyItem or SystemTypeItem from DisplayableFamilyItem record.
    /// </summary>
    public class FamilyItemViewModel : ViewModelBase
    {
        private ImageSource _imageSource;
        public ImageSource ImageSource
        {
            get => _imageSource;
            set
            {
                // Uses object.Equals, so assigning the same image again raises no notification.
                if (Equals(_imageSource, value))
                    return;
                SetProperty(ref _imageSource, value);
            }
        }

        private string _familyDisplayName;
        public string FamilyDisplayName
        {
            get => _familyDisplayName;
            set
            {
                // Ordinal comparison, so a change only in letter case still counts as a change and
                // raises PropertyChanged.
                if (string.Equals(_familyDisplayName, value, StringComparison.Ordinal))
                    return;
                SetProperty(ref _familyDisplayName, value);
            }
        }

        private string _filePath;
        public string FilePath
        {
            get => _filePath;
            set
            {
                if (string.Equals(_filePath, value, StringComparison.Ordinal))
                    return;
                SetProperty(ref _filePath, value);
            }
        }

        private string _category;
        public string Category
        {
            get => _category;
            set
            {
                if (string.Equals(_category, value, StringComparison.Ordinal))
                    return;
                SetProperty(ref _category, value);
            }
        }

        private string _displayNameNorm;
        /// <summary>
        /// Lowercased, whitespace-collapsed form of the display name. The private setter is only
        /// called from the constructor, so later changes to FamilyDisplayName do not update it.
        /// </summary>
        public string DisplayNameNorm
        {
            get => _displayNameNorm;
            private set
            {
                if (string.Equals(_displayNameNorm, value, StringComparison.Ordinal))
                    return;
                SetProperty(ref _displayNameNorm, value);
            }
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                    return;
                SetProperty(ref _isSelected, value);
            }
        }

        /// <summary>
        /// The record given at construction; it is null when the plain constructor is used without
        /// it, and then Unwrap returns null.
        /// </summary>
        private readonly DisplayableFamilyItem _displayableFamilyItem;

        public FamilyItemViewModel(string familyDisplayName, string filePath, ImageSource imageSource, string category, DisplayableFamilyItem displayableFamilyItem = null)
        {
            FamilyDisplayName = familyDisplayName;
            FilePath = filePath;
            ImageSource = imageSource;
            Category = category;
            _displayableFamilyItem = displayableFamilyItem;
            IsSelected = false;
            // Derived once from the constructor argument; see Normalize for the exact
            // transformation.
            DisplayNameNorm = Normalize(familyDisplayName);
        }

        public static FamilyItemViewModel FromDisplayable(DisplayableFamilyItem displayableFamilyItem)
        {
            // Match calls exactly one of the two lambdas, depending on which case the record
            // holds. Family entries load their preview from an image path. System types have no
            // file, so FilePath becomes empty, and their image is converted only when present,
            // otherwise ImageSource stays null.
            return displayableFamilyItem.Match(
                family => new FamilyItemViewModel(
                    family.FamilyDisplayName,
                    family.FilePath,
                    ImageHelper.LoadImageFromPath(family.ImageSourcePath),
                    family.Category,
                    displayableFamilyItem),
                system => new FamilyItemViewModel(
                    system.FamilyDisplayName,
                    string.Empty,
                    system.Image != null ? ImageHelper.ToBitmapImage(system.Image) : null,
                    system.Category,
                    displayableFamilyItem));
        }

        /// <summary>
        /// Returns the original DisplayableFamilyItem for use in transactions.
        /// </summary>
        public DisplayableFamilyItem Unwrap() => _displayableFamilyItem;

        /// <summary>
        /// Example: "  Wall  Basic\tType " lowers to "  wall  basic\ttype ", the regex turns each
        /// whitespace run into one space giving " wall basic type ", and Trim gives "wall basic
        /// type". Null, empty or whitespace-only input returns an empty string.
        /// </summary>
        private static string Normalize(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return string.Empty;
            var lowered = value.ToLowerInvariant();
            var cleaned = Regex.Replace(lowered, @"\s+", " ");
            return cleaned.Trim();
        }
    }
}
