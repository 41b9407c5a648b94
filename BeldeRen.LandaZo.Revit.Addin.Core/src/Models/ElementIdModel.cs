/*
 * Pairs an integer value with an optional string id; the parameterless constructor leaves 0 and
 * null, and both stay settable.
 */
namespace BeldeRen.LandaZo.Revit.Addin.Core.Models
{
    public class ElementIdModel
    {
        public ElementIdModel()
        {
        }

        public ElementIdModel(int integerValue, string id = null)
        {
            IntegerValue = integerValue;
            Id = id;
        }

        public int IntegerValue { get; set; }
        public string Id { get; set; }
    }
}
