/*
 * Product variants, with implicit values 0 to 3 in declared order.
 */
namespace FenvaTix.Base.Student.Util
{
    public enum ProductType
    {
        FenvaTix,
        SteigEin,
        VideoStreet,
        FahrPraxis
    }
}
