/*
 * Gender of a user; Undefined is first, so it is the zero default.
 */
namespace Dorridex.Models
{
    public enum GenderType
    {
        Undefined,
        Man,
        Woman,
    }
}
