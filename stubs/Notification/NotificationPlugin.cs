// Stand-in for the Android local-notification plugin com.twitchy.notification.NotificationPlugin, reached through
// the AndroidJavaObject/AndroidJavaClass stand-in. It keeps the pending notifications as the device would: a new
// request replaces the pending one with the same number, and a cancel clears them all. Nothing is shown.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace TwitchyNotification
{
	public class ScheduledNotification
	{
		public int Number;
		public string Title, Message;
		public int SecondsFromNow;
		public DateTime Due;
	}

	public static class NotificationPlugin
	{
		static readonly List<ScheduledNotification> pending = new List<ScheduledNotification>();

		// The notifications waiting to be shown, and how many times the game cancelled them all.
		public static ScheduledNotification[] Pending { get { lock (pending) return pending.Where(n => n.Due > DateTime.UtcNow).ToArray(); } }
		public static int Cancels { get; private set; }

#pragma warning disable CA2255 // the handler is in place before any call reaches the bridge
		[ModuleInitializer]
		internal static void Register()
		{
			AndroidJavaObject.handlers["com.twitchy.notification.NotificationPlugin"] = Handle;
		}
#pragma warning restore CA2255

		static object Handle(AndroidJavaObject target, string method, object[] args)
		{
			switch (method)
			{
				case "Instance":
					return new AndroidJavaObject("com.twitchy.notification.NotificationPlugin");
				case "AcceptSendNotificationRequest":
					var n = new ScheduledNotification { Number = Convert.ToInt32(args[0]), Title = (string)args[1], Message = (string)args[2], SecondsFromNow = Convert.ToInt32(args[3]) };
					n.Due = DateTime.UtcNow.AddSeconds(n.SecondsFromNow);
					lock (pending) { pending.RemoveAll(p => p.Number == n.Number); pending.Add(n); }
					break;
				case "AcceptCancelAllPendingNotificationRequest":
					lock (pending) { pending.Clear(); Cancels++; }
					break;
			}
			return null;
		}
	}
}
