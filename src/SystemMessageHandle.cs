/*
 * Bridges the game and an external system through one static ISystemAdapter. RegAdapter stores the
 * adapter and hooks onRevMessage into its RevSystemMessage delegate, so incoming messages fan out
 * to two static events. Outgoing messages and PackagePath go through the stored adapter, and
 * before registration they do nothing or return null.
 */
using System;
using CybeVan.Core;
using CybeVan.Track;


namespace Assets.Script.CybeVan.Adapter
{
    //跟病毒母体交互接口
    public interface ISystemAdapter
    {
        void ResetAssetBundlerDown();

        string PackagePath { get; }
        void SendSystemMessage(string message);
        Action<int, string, object, string> RevSystemMessage { get; set; }
    }

    public static class SystemMessageHandle
    {
        public delegate void RevMessageDelegate(int i, string message);
        public static event RevMessageDelegate OnRevMessageBase;
        public static event Action<int, string, object> OnRevMessage;

        private static ISystemAdapter adapter;

        public static void RegAdapter(ISystemAdapter regAdapter)
        {
            adapter = regAdapter;
            // A null argument throws here, because the adapter is dereferenced to set its
            // delegate.
            adapter.RevSystemMessage = onRevMessage;
        }

        /// <summary>
        /// Reinitialises asset bundle downloading and the track result cache without touching the
        /// registered adapter.
        /// </summary>
        public static void ResetAssetBundler()
        {
            AssetBundleDownNew.InitComponent();
            TrackResultCache.Init();
        }

        private static void onRevMessage(int i, string s, object args, string data)
        {
            // Each event is raised only if it has subscribers; s reaches only OnRevMessage, and
            // data reaches only OnRevMessageBase.
            if (OnRevMessage != null)
            {
                OnRevMessage(i, s, args);
            }
            if (OnRevMessageBase != null)
                OnRevMessageBase(i, data);
        }

        public static void SendMessage(string message)
        {
            if (adapter!=null)
            adapter.SendSystemMessage(message);
        }

        public static string PackagePath
        {
            get
            {
                return adapter == null ? null : adapter.PackagePath;
            }
        }

    }
}
