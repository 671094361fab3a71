/*
 * Schedules and cancels local notifications by handing each request to a singleton object of an
 * Android Java plugin class. The static methods reach the scene's singleton instance, which Awake
 * registers, and call protected instance methods. Each instance method looks up the plugin class
 * and its "Instance" object again on every call, then invokes one Java method on it. A request
 * carries a notification number, a title, a message and a delay in seconds.
 */
using UnityEngine;

using Twitchy;

public class NotificationManager : TwitchySingleton<NotificationManager>
{
    public enum NotificationNoEnum
    {
        Stamina = 1,
        PVCTicket = 2,
        EventKey = 3
    }
    
    /// <summary>
    /// Logs every argument before forwarding, so a request that never reaches the plugin still
    /// leaves a trace.
    /// </summary>
    static public void SendNotification(int notificationNo, string title, string msg, int secondsFromNow)
    {
        TwitchyDebug.Log("SendNotification notificationNo:" + notificationNo + " title:" + title + " msg:" + msg + " secondsFromNow:" + secondsFromNow);
        NotificationManager.instance.sendNotification(notificationNo, title, msg, secondsFromNow);
    }

    static public void StopNotifications()
    {
        NotificationManager.instance.stopNotifications();
    }

    static public void AskLocalNotificationPermission()
    {
        NotificationManager.instance.askLocalNotificationPermission();
    }

    protected void sendNotification(int _notificationNo, string _title, string _msg, int _secondsFromNow)
    {
        Debug.Log("NotificationManager: sendNotification");

        AndroidJavaClass notificationPluginClass = new AndroidJavaClass("com.twitchy.notification.NotificationPlugin");
        AndroidJavaObject notificationPluginObj = notificationPluginClass.CallStatic<AndroidJavaObject>("Instance");
        // Argument order must match the Java method's parameters: number, title, message, then
        // seconds from now.
        notificationPluginObj.Call("AcceptSendNotificationRequest", _notificationNo, _title, _msg, _secondsFromNow);
    }

    protected void stopNotifications()
    {
        AndroidJavaClass notificationPluginClass = new AndroidJavaClass("com.twitchy.notification.NotificationPlugin");
        AndroidJavaObject notificationPluginObj = notificationPluginClass.CallStatic<AndroidJavaObject>("Instance");
        notificationPluginObj.Call("AcceptCancelAllPendingNotificationRequest");
    }

    protected void askLocalNotificationPermission()
    { 
    }

    private void Awake()
    {
        // Must come before the permission request, because AskLocalNotificationPermission reaches
        // the object through the singleton instance.
        EstablishTwitchySingleton(this);

        AskLocalNotificationPermission();
    }
}
