/*
 * Builds a serializable collection of EffectGeneralControl entries, either empty or with one entry
 * per event of an animation clip.
 */
using CybeVan.Core.Tool;
using System;
using UnityEngine;

namespace CybeVan.GeneralControl
{
    [Serializable]
    public class EffectCollectoin : ArrayTemplate<EffectGeneralControl>
    {
        public EffectCollectoin()
        {

        }

        public EffectCollectoin(AnimationClip clip)
        {
            // Entries follow the clip's event order, each keeping only the event's time.
            foreach (var _e in clip.events)
            {
                collection.Add(new EffectGeneralControl(_e.time));
            }
        }
    }
}
