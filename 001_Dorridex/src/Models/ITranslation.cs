/*
 * A term and its translation for one language, grouped by a family string, with an Id that can
 * only be read.
 */
using System.Runtime.CompilerServices;

namespace Dorridex.Models
{
    public interface ITranslation
    {
        string Id { get; }
        string Language { get; set; }
        string Term { get; set; }
        string TermTranslation { get; set; }
        string Family { get; set; }
    }
}
