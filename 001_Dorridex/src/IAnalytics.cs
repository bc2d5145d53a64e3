/*
 * Contract for recording a named analytics event with string dimensions.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dorridex
{
    public interface IAnalytics
    {
        Task TrackEventAsync(string name, IDictionary<string, string> dimensions);
    }
}
