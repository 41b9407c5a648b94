/*
 * Element with an id model and a name; every constructor creates an ElementIdModel, so ElementId
 * starts non-null, though its public setter can replace it.
 */
namespace BeldeRen.LandaZo.Revit.Addin.Core.Models
{
    public class ElementModel
    {
        public ElementModel()
        {
            ElementId = new ElementIdModel();
        }

        public ElementModel(int elementId)
        {
            ElementId = new ElementIdModel(elementId);
        }

        public ElementModel(int elementId, string name)
        {
            ElementId = new ElementIdModel(elementId);
            Name = name;
        }

        public ElementIdModel ElementId { get; set; }
        public string Name { get; set; }
    }
}
