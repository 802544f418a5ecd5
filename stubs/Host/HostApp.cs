// Stand-in for the host app that embeds Unity: it keeps the messages CybeVan sends it and delivers the messages
// its user gives it (the voice recogniser's words, the lock). It answers nothing by itself. It is not the host app.
using System;
using System.Collections.Generic;
using Assets.Script.CybeVan.Adapter;

namespace CybeVan.Host
{
    public class HostApp : ISystemAdapter
    {
        private readonly List<string> sent = new List<string>();

        public string PackagePath { get; set; }

        public Action<int, string, object, string> RevSystemMessage { get; set; }

        /// <summary>
        /// The messages CybeVan has sent, in order.
        /// </summary>
        public IList<string> Sent
        {
            get { return sent; }
        }

        public void SendSystemMessage(string message)
        {
            sent.Add(message);
        }

        /// <summary>
        /// Delivers a message from the host to CybeVan.
        /// </summary>
        public void Deliver(int what, string text, object args, string data)
        {
            if (RevSystemMessage != null)
                RevSystemMessage(what, text, args, data);
        }

        public void ResetAssetBundlerDown()
        {
            SystemMessageHandle.ResetAssetBundler();
        }
    }
}
