/*
 * Keeps the set of image targets currently being tracked, updated from find and lost notifications
 * that GlobalSubject delivers once Init has registered the handler. When a new target is found, it
 * is added and every cached target, the new one included, is told that another target appeared.
 * When a cached target is lost, it is removed and the remaining targets are told. It also records
 * the last found and last lost handles, plus a static ImageLock flag that system messages switch
 * on and off.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CybeVan.Core.Tool;

namespace CybeVan.Track
{
    public class TrackResultCache : SingletionUnity3d<TrackResultCache>
    {
        /// <summary>
        /// A HashSet stores each handle once, even when the same handle is reported found
        /// repeatedly.
        /// </summary>
        private HashSet<ARHandle> caches = new HashSet<ARHandle>();
        public static bool ImageLock = false;

        /// <summary>
        /// 判断当前是不是多图识别
        /// </summary>
        public bool IsMultiImageTarget
        {
            get { return caches.Count > 1; }
        }

        /// <summary>
        /// 判断当前识别图片组理是否存在该识别卡
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        public bool IsContainImageTarget(ARHandle handle)
        {
            return caches.Contains(handle);
        }

        /// <summary>
        /// 判断当前识别图片组理是否存在该识别卡
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool IsContainImageTarget(string name)
        {
            foreach (var item in caches)
            {
                if (item.TrackImageName == name)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 获取最后一个被发现的识别卡
        /// </summary>
        public ARHandle LastFindImageTarget { get; private set; }

        /// <summary>
        /// 获取最后一个被丢失的识别卡
        /// </summary>
        public ARHandle LastLostImageTarget { get; private set; }

        public static void Init()
        {
            GlobalSubject.AddRev<ARHandle>(null, SingletionUnity3d<TrackResultCache>.Instance.trackImageTargetChanged, false);
            Assets.Script.CybeVan.Adapter.SystemMessageHandle.OnRevMessage += GetSystemMessage;
        }

        private static void GetSystemMessage(int i, string s, object arg3)
        {
            // Message 1036 sets the lock and 1037 clears it; any other code leaves it unchanged.
            if (i == 1036)
            {
                ImageLock = true;
            }
            else if (i == 1037)
            {
                ImageLock = false;
            }
        }

        private void trackImageTargetChanged(object o, int i, object[] arg3)
        {
            var arh = (ARHandle)o;

            if (i == ARHandle.NotifyFlagFindTrackImage)
            {
                this.LastFindImageTarget = arh;

                // A repeated find for a cached handle still updates LastFindImageTarget but sends
                // no notifications.
                if (caches.Contains(arh))
                    return;

                caches.Add(arh);

                foreach (var item in caches)
                {
                    item.FindOtherImageTarget();
                }
            }

            if (i == ARHandle.NotifyFlagLostTrackImage)
            {
                this.LastLostImageTarget = arh;

                // Remove returns false for a handle that was never cached, so that lost event
                // notifies nobody.
                if (caches.Remove(arh))
                {
                    foreach (var item in caches)
                    {
                        item.LostOtherImageTarget();
                    }
                }
            }
        }
    }
}
