/*
 * Holds one of a FamilyItem or a SystemTypeItem. The private constructor means instances come only
 * from the two factories, each leaving the other side null, and both Match overloads dispatch to
 * the callback for whichever side is set.
 */
using System;

namespace BeldeRen.LandaZo.Revit.Addin.Core.Models
{

    public class DisplayableFamilyItem
    {
        private readonly FamilyItem _familyItem;
        private readonly SystemTypeItem _systemTypeItem;
        
        /// <summary>
        /// Passing null yields an item with both sides null, on which either Match throws
        /// InvalidOperationException.
        /// </summary>
        public static DisplayableFamilyItem FromFamilyItem(FamilyItem familyItem)
        {
            return new DisplayableFamilyItem(familyItem, null);
        }
        
        public static DisplayableFamilyItem FromSystemTypeItem(SystemTypeItem systemTypeItem)
        {
            return new DisplayableFamilyItem(null, systemTypeItem);
        }

        // Pattern matching replacement for discriminated unions
        public T Match<T>(Func<FamilyItem, T> onFamilyItem, Func<SystemTypeItem, T> onSystemTypeItem)
        {
            // The family side is checked first; with both sides null, neither callback runs and
            // the throw below is reached.
            if (_familyItem != null)
                return onFamilyItem(_familyItem);
            if (_systemTypeItem != null)
                return onSystemTypeItem(_systemTypeItem);
            
            throw new InvalidOperationException("DisplayableFamilyItem is in an invalid state.");
        }
        
        /// <summary>
        /// Same dispatch as the generic overload, for callbacks that return nothing.
        /// </summary>
        public void Match(Action<FamilyItem> onFamilyItem, Action<SystemTypeItem> onSystemTypeItem)
        {
            if (_familyItem != null)
                onFamilyItem(_familyItem);
            else if (_systemTypeItem != null)
                onSystemTypeItem(_systemTypeItem);
            else
                throw new InvalidOperationException("DisplayableFamilyItem is in an invalid state.");
        }

        private DisplayableFamilyItem(FamilyItem familyItem, SystemTypeItem systemTypeItem)
        {
            _familyItem = familyItem;
            _systemTypeItem = systemTypeItem;
        }
    }
}
