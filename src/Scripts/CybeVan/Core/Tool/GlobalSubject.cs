/*
 * A static message bus. Handlers register on a channel keyed by a Type, optionally tied to one
 * sender. Notify calls each handler on that channel whose sender is null or is the same reference,
 * passing the sender, an int flag and the arguments. Remove both flags and deletes receivers,
 * because Notify walks a snapshot and would otherwise still call a handler that was removed during
 * the same notification.
 */
using System;
using System.Collections.Generic;

namespace CybeVan.Core.Tool
{
    /// <summary>
    /// 全局消息中心：按类型分通道，发送者可过滤
    /// </summary>
    public static class GlobalSubject
    {
        /// <summary>
        /// 消息标识的计数起点
        /// </summary>
        public static int MaxMessageFlagId = 0;

        private class Receiver
        {
            public object sender;
            public Action<object, int, object[]> handler;
            public bool removed;
        }

        /// <summary>
        /// A channel is created on its first registration and is never removed, even when it
        /// becomes empty.
        /// </summary>
        private static readonly Dictionary<Type, List<Receiver>> channels = new Dictionary<Type, List<Receiver>>();

        /// <summary>
        /// 注册消息接收，sender为空时接收所有发送者的消息
        /// </summary>
        /// <param name="isRepeat">false时同一处理函数不重复注册</param>
        public static void AddRev<T>(T sender, Action<object, int, object[]> handler, bool isRepeat = true)
        {
            // typeof(T) is the compile-time type, so a sender held in a base-class variable
            // notifies the base type's channel, not its runtime type's channel.
            addRev(typeof(T), sender, handler, isRepeat);
        }

        /// <summary>
        /// 注册指定类型通道的消息接收
        /// </summary>
        public static void AddRev(Type type, object sender, Action<object, int, object[]> handler)
        {
            addRev(type, sender, handler, true);
        }

        /// <summary>
        /// 移除消息接收
        /// </summary>
        public static void Remove<T>(Action<object, int, object[]> handler)
        {
            Remove(typeof(T), handler);
        }

        /// <summary>
        /// 移除指定类型通道的消息接收
        /// </summary>
        public static void Remove(Type type, Action<object, int, object[]> handler)
        {
            List<Receiver> receivers;
            if (!channels.TryGetValue(type, out receivers))
                return;
            // Every registration of this handler on the channel is removed, whatever sender it was
            // tied to.
            foreach (Receiver receiver in receivers.FindAll(o => o.handler.Equals(handler)))
            {
                receiver.removed = true;
                receivers.Remove(receiver);
            }
        }

        /// <summary>
        /// 发送消息
        /// </summary>
        public static void Notify<T>(T sender, int flag, params object[] args)
        {
            Notify(typeof(T), sender, flag, args);
        }

        /// <summary>
        /// 在指定类型通道发送消息
        /// </summary>
        public static void Notify(Type type, object sender, int flag, params object[] args)
        {
            List<Receiver> receivers;
            if (!channels.TryGetValue(type, out receivers))
                return;
            // Receivers added while handlers run are not called in this round; receivers removed
            // in the meantime are skipped through their flag.
            foreach (Receiver receiver in receivers.ToArray())
            {
                // Both sides are object, so == compares references: a value-type sender is boxed
                // separately at each call and never matches a specific registration.
                if (!receiver.removed && (receiver.sender == null || receiver.sender == sender))
                    receiver.handler(sender, flag, args);
            }
        }

        private static void addRev(Type type, object sender, Action<object, int, object[]> handler, bool isRepeat)
        {
            List<Receiver> receivers;
            if (!channels.TryGetValue(type, out receivers))
            {
                receivers = new List<Receiver>();
                channels.Add(type, receivers);
            }
            // With isRepeat false, a handler already on the channel is not added again, even when
            // it is tied to a different sender.
            if (!isRepeat && receivers.Exists(o => o.handler.Equals(handler)))
                return;
            Receiver receiver = new Receiver();
            receiver.sender = sender;
            receiver.handler = handler;
            receivers.Add(receiver);
        }
    }
}
