/*
 * Profile data for a user: identity, email, first name, age, gender, category, city, locality,
 * country, a local-profile flag and language. Id and ImageUrl can only be read.
 */
using System;
using System.Runtime.CompilerServices;

namespace Dorridex.Models
{
    public interface IUser
    {
        string Id { get; }
        string Email { get; set; }
        /// <summary>
        /// Write-only: a password can be set through this interface but never read back.
        /// </summary>
        string Password { set; }
        string FirstName { get; set; }
        int Age { get; set; }
        GenderType Gender { get; set; }
        UserCategoryType Category { get; set; }
        Uri ImageUrl { get; }
        bool IsActive { get; set; }
        string City { get; set; }
        string Locality { get; set; }
        string Country { get; set; }
        bool IsLocalProfile { get; set; }
        string Language { get; set; }
    }
}
