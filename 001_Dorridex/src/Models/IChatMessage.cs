/*
 * A chat message between two users with a settable read flag; whether the current user sent it can
 * only be read.
 */
using System.Runtime.CompilerServices;

namespace Dorridex.Models
{
    public interface IChatMessage
    {
        IUser From { get; set; }
        IUser To { get; set; }
        bool IsRead { get; set; }
        string Message { get ; set ; }
        bool IsSentByCurrentUser { get; }
    }
}
