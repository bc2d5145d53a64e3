/*
 * Pairs a user with another user enabled for chat, plus an active flag and an unread-message flag.
 */
using System.Runtime.CompilerServices;

namespace Dorridex.Models
{
    public interface IChatEnabledUser
    {
        IUser User { get; set; }
        IUser UserEnabled { get; set; }
        bool IsActive { get; set; }
        bool NewMessageToRead { get; set; }
    }
}
