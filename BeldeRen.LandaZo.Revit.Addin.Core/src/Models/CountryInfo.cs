/*
 * Country entry; IsDefault is nullable, so a missing flag stays null rather than false.
 */
namespace BeldeRen.LandaZo.Revit.Addin.Core.Models
{
    public class CountryInfo
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Language { get; set; }
        public string UnitSystem { get; set; }
        public bool? IsDefault { get; set; }
    }
}
