/*
 * Declares three scene selection modes and a contract that picks one ARScene from a list by mode
 * and show count.
 */
using System.Collections.Generic;
using CybeVan.Scene;

namespace CybeVan.Track
{
    public enum ARSceneSelectMode
    {
        Normal,
        Random,
        Sequence,
    }

    public interface IARSceneSelect
    {
        ARScene GetScene(List<ARScene> scenes, ARSceneSelectMode selectMode, int showCount);
    }
}
