/*
 * Reports whether the app is currently running in the foreground.
 */
namespace Dorridex
{
    public interface IAppStatus
    {
        bool IsInForeground { get; }
    }
}
