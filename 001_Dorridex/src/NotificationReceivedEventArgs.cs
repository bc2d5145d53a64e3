/*
 * Carries the kind of a received notification and, optionally, the sending user; both are set in
 * the constructor and cannot be changed from outside the class.
 */
namespace Dorridex
{
    using System;

    public class NotificationReceivedEventArgs : EventArgs
    {
        public NotificationReceivedEventArgs(NotificationType notificationType, string fromUser = null)
        {
            this.NotificationType = notificationType;
            this.FromUser = fromUser;
        }

        public NotificationType NotificationType { get; private set; }

        public string FromUser { get; private set; }
    }
}
