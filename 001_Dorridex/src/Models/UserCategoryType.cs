/*
 * Account tiers; Normal is first, so it is the zero default.
 */
namespace Dorridex.Models
{
    public enum UserCategoryType
    {
        Normal,
        Premium,
    }
}
