// Stand-in for Simple Android Notifications (Assets.SimpleAndroidNotifications.NotificationManager,
// NotificationIcon): scheduled notifications are kept in a list and logged; CancelAll empties it.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
	public enum NotificationIcon
	{
		Bell,
		Clock,
		Event,
		Message,
		Star
	}

	public class ScheduledNotification
	{
		public int Id;
		public TimeSpan Delay;
		public string Title;
		public string Message;
		public NotificationIcon Icon;
	}

	public static class NotificationManager
	{
		public static readonly List<ScheduledNotification> Scheduled = new List<ScheduledNotification>();

		/// <summary>
		/// The colour argument is neither stored nor used here, unlike the real call, which uses it
		/// to tint the small icon.
		/// </summary>
		public static int SendWithAppIcon(int id, TimeSpan delay, string title, string message, Color smallIconColor, NotificationIcon smallIcon)
		{
			Scheduled.Add(new ScheduledNotification { Id = id, Delay = delay, Title = title, Message = message, Icon = smallIcon });
			Debug.Log("[Notifications] Scheduled " + id + " in " + delay + " (" + smallIcon + "): " + title + " - " + message);
			return id;
		}

		public static void CancelAll()
		{
			Debug.Log("[Notifications] CancelAll (" + Scheduled.Count + " cancelled)");
			Scheduled.Clear();
		}
	}
}
