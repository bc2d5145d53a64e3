/*
 * Four display states built from two facts: whether a challenge is selected and whether it was
 * already asked.
 */
namespace Dorridex.Models
{
    public enum ChallengeStateToUserType
    {
        Unselected,
        Selected,
        UnselectedAsked,
        SelectedAsked,
    }
}
