/*
 * The flow a view was opened from: a new profile, an existing profile, or a challenge.
 */
namespace Dorridex.Views
{
    public enum ViewFromType
    {
        FromNewProfile, 
        FromExistingProfile, 
        FromChallenge
    }
}
