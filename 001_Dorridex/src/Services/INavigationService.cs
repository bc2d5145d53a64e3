/*
 * Extends Forms INavigation with one operation that takes two page types, named as the first and
 * last pages to keep on the stack.
 */
using System;

using Xamarin.Forms;

namespace Dorridex.Services
{
	public interface INavigationService : INavigation
	{
        void NotificationPageRemoveFromNavigationStack(Type firstpagetokeep, 
                                                       Type lastpagetokeep);
	}
}
