/*
 * One package provider entry: an id and its provDesc text.
 */
namespace QuaneVel.Dto
{
    public class PackageProductDTO
    {
        public string id { get; set; }
        public string provDesc { get; set; }
    }
}
