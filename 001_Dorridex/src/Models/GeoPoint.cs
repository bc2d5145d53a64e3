namespace Dorridex.Models
{
    /// <summary>
    /// A position and, once reverse geocoded, the place it lies in.
    /// </summary>
    public class GeoPoint
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string City { get; set; }
        public string Locality { get; set; }
        public string Country { get; set; }
    }
}
