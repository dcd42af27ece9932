/*
 * One longitude/latitude pair; both default to zero.
 */
namespace WeltaVex.Contractor.Shape
{
    public sealed class MapPoint
    {
        public double Longitude = 0;
        public double Latitude = 0;
    }
}
