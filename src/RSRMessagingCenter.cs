/*
 * Provides typed publish/subscribe channels over Xamarin.Forms MessagingCenter. Each channel is an
 * instance holding its own message key, and the static class exposes one shared instance for each
 * app-wide event (auth alerts, user data syncing state, blob download state).
 */
using System;
using RapidServiceRequest.Common;
using RapidServiceRequest.Data;

using Xamarin.Forms;

namespace RapidServiceRequest
{
	public static class RSRMessagingCenter
	{
        public static readonly RSRMessagingCenterObservable<MessageWithTitle> AuthAlerts = new RSRMessagingCenterObservable<MessageWithTitle>();
        public static readonly RSRMessagingCenterObservable<UserDataSyncingState> UserDataSyncing = new RSRMessagingCenterObservable<UserDataSyncingState>();
        public static readonly RSRMessagingCenterObservable<BlobDownloadInfo> BlobDownloadStateChanged = new RSRMessagingCenterObservable<BlobDownloadInfo>();
    }

    public class RSRMessagingCenterObservable<TArgs>
    {
        private readonly string messagingKey;

        public RSRMessagingCenterObservable()
        {
            // A fresh GUID per instance keeps channels apart even when two of them carry the same
            // TArgs.
            messagingKey = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// MessagingCenter matches messages by key plus sender and argument types; the callback
        /// fixes the sender type to object, matching the object sender that
        /// NotifyObservableSubscribers passes to Send.
        /// </summary>
        public void AddObservableSubscriber(object subscriber, Action<object ,TArgs> callback)
        {
            MessagingCenter.Subscribe(subscriber, messagingKey, callback);
        }

        public void RemoveObservableSubscriber(object subscriber)
        {
            // The explicit <object, TArgs> must match the types Subscribe inferred, or the
            // subscription is not found.
            MessagingCenter.Unsubscribe<object, TArgs>(subscriber, messagingKey);
        }

        public void NotifyObservableSubscribers(object sender ,TArgs args)
        {
            MessagingCenter.Send(sender, messagingKey, args);
        }
    }
}
