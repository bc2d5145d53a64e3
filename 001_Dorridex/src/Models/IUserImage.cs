/*
 * An image owned by a user, with its address, an active flag and an Id.
 */
using System;
using System.Runtime.CompilerServices;

namespace Dorridex.Models
{
    public interface IUserImage
    {
        Uri Url { get; }
        bool IsActive { get; set; }
        string Id { get; }
    }
}
