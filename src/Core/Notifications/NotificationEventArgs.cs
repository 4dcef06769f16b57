/*
 * Carries one Notification object to the handlers of a notification event, through a public field.
 */
using System;

namespace GalsaNia.BW.Game.Core.Notifications
{
    public class NotificationEventArgs : EventArgs
    {
        public Notification Notification;

        public NotificationEventArgs(Notification notification)
        {
            this.Notification = notification;
        }
    }
}
