/*
 * A challenge sent from one user to another, with its creation time and read flags for recipient
 * and sender.
 */
using System;
using System.Runtime.CompilerServices;

namespace Dorridex.Models
{
    public interface IUserChallenge
    {
        string Id { get; }
        IChallenge Challenge { get; set; }
        IUser FromUser { get; set; } 
        IUser ToUser { get; set; }
        DateTime CreationDate { get; }
        /// <summary>
        /// The answer address, the answered state and the creation date can only be read; only the
        /// challenge, users and read flags are settable.
        /// </summary>
        Uri Answer { get; }
        bool IsAnswered { get; }
        bool IsChallengeReadByRecipient { get; set; }
        bool IsAnswerReadBySender { get; set; }
    }
}
