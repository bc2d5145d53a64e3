/*
 * A challenge with from and to labels, active, already-asked and selected flags, and a weight.
 * ChallengeStateToUser can only be read, so callers change it through the flags, never directly.
 */
using System.Runtime.CompilerServices;

namespace Dorridex.Models
{
    public interface IChallenge
    {
        string Id { get; }
        string FromLabel { get; set; }
        string ToLabel { get; set; }
        bool IsActive { get; set; }
        bool IsAlreadyAsked { get; set; }
        bool IsSelected { get; set; }
        ChallengeStateToUserType ChallengeStateToUser { get; }
        int Weight { get; set; }
    }
}
