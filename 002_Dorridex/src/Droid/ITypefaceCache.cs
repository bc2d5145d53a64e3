/*
 * Defines a string-keyed store for Android typefaces: store, remove and retrieve.
 */
using Android.Graphics;

namespace Dorridex.Droid
{
    public interface ITypefaceCache
    {
        void StoreTypeface(string key, Typeface typeface);

        void RemoveTypeface(string key);

        Typeface RetrieveTypeface(string key);
    }
}
