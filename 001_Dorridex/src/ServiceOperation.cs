/*
 * Runs an asynchronous network operation inside a common wrapper: it skips the work with a toast
 * when offline, shows a loading HUD on cellular-only connections or when forced, times the call
 * through Xamarin Insights tagged with the connection types, and turns any exception into an
 * Insights report plus a toast instead of rethrowing. The generic overload does the same but
 * returns the action's result, or defaultReturnValue when offline or on failure. Callers therefore
 * never see exceptions from the action and must treat the default value as the failure signal.
 */
namespace Dorridex
{
    using System;
    using System.Net;
    using System.Threading.Tasks;
    using Xamarin;
    using Xamarin.Forms;

    public static class ServiceOperation
    {
        static readonly IHudService hudService;

        static ServiceOperation()
        {
            // Resolved once for the class's lifetime, so a platform IHudService implementation
            // must be registered with DependencyService before ServiceOperation is first used.
            hudService = DependencyService.Get<IHudService>();
        }

        public static async Task ExecuteAsync(string operationId, Func<Task> action, string hud = "Loading", bool forceHud = false)
        {
            // These flags carry the outcome from try and catch into finally, which handles HUD
            // dismissal, error toasts and timing in one place.
            bool didCreateHud = false;
            bool didFail = false;
            bool isWeb = false;
            ITrackHandle trackHandle = null;
            try
            {
                if (Connectivity.IsConnected)
                {
                    if (Connectivity.IsCellularOnly || forceHud)
                    {
                        didCreateHud = true;
                        hudService.ShowLoading(hud);
                    }

                    // Timing starts after the HUD is shown and only when online, so offline calls
                    // record no timing event.
                    trackHandle = Insights.TrackTime(operationId);
                    trackHandle.Data["ConnectionTypes"] = Connectivity.ConnectionTypes;
                    trackHandle.Start();

                    await action();
                }
                else
                {
                    hudService.ShowToast("No network connection");
                }
            }
            catch (Exception ex)
            {
                didFail = true;
                // Only a WebException gets the network-error toast; any other exception gets the
                // generic message.
                isWeb |= ex is WebException;
                Insights.Report(ex); 
            }
            finally
            {
                if (didCreateHud)
                {
                    hudService.DismissLoading();
                }

                if (didFail)
                {
                    if (isWeb)
                    {
                        hudService.ShowToast("Network connection error");
                    }
                    else
                    {
                        hudService.ShowToast("Oops ...\nSomething went wrong");
                    }
                }

                if (trackHandle != null)
                {
                    // Set before Stop so the recorded event carries whether the action threw.
                    trackHandle.Data["Result"] = didFail ? "Failure" : "Success";
                    trackHandle.Stop();
                }
            }
        }

        public static async Task<T> ExecuteAsync<T>(
            string operationId, 
            Func<Task<T>> action, 
            string hud = "Loading", 
            T defaultReturnValue = default(T), 
            bool forceHud = false)
        {
            bool didCreateHud = false;
            bool didFail = false;
            bool isWeb = false;
            ITrackHandle trackHandle = null;
            try
            {
                if (Connectivity.IsConnected)
                {
                    if (Connectivity.IsCellularOnly || forceHud)
                    {
                        didCreateHud = true;
                        hudService.ShowLoading(hud);
                    }

                    trackHandle = Insights.TrackTime(operationId);
                    trackHandle.Data["ConnectionTypes"] = Connectivity.ConnectionTypes;
                    trackHandle.Start();

                    // The awaited result reaches the caller only after finally has dismissed the
                    // HUD and stopped the timer.
                    return await action();
                }
                else
                {
                    hudService.ShowToast("No network connection");
                    return defaultReturnValue;
                }
            }
            catch (Exception ex)
            {
                didFail = true;
                isWeb |= ex is WebException;
                Insights.Report(ex);
                return defaultReturnValue;
            }
            finally
            {
                if (didCreateHud)
                {
                    hudService.DismissLoading();
                }

                if (didFail)
                {
                    if (isWeb)
                    {
                        hudService.ShowToast("Network connection error");
                    }
                    else
                    {
                        hudService.ShowToast("Oops ...\nSomething went wrong");
                    }
                }

                if (trackHandle != null)
                {
                    trackHandle.Data["Result"] = didFail ? "Failure" : "Success";
                    trackHandle.Stop();
                }
            }
        }
    }
}
