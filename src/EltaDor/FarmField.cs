/*
 * Describes a farm field by name, area in hectares and crop details; the three constructors differ
 * only in whether a name and an area are given, and every other text starts empty.
 */
namespace EltaDor
{
    public class FarmField
    {
        public string Name { get; set; }
        public double Hectares { get; set; }

        public string Crop { get; set; }
        public string CropVariety { get; set; }
        public string CropYear { get; set; }

        public FarmField()
        {
            Name = string.Empty;
            // double.MinValue means no area is known yet; only the two-argument constructor or the
            // setter gives a real value.
            Hectares = double.MinValue;

            Crop = string.Empty;
            CropVariety = string.Empty;
            CropYear = string.Empty;
        }

        public FarmField(string nameString)
        {
            Name = nameString;
            Hectares = double.MinValue;
            Crop = string.Empty;
            CropVariety = string.Empty;
            CropYear = string.Empty;
        }

        public FarmField(string nameString, double hectareDouble)
        {
            Name = nameString;
            Hectares = hectareDouble;
            Crop = string.Empty;
            CropVariety = string.Empty;
            CropYear = string.Empty;
        }
    }
}
