// The host's part: builds in code what a Unity scene file would hold, registers the host app and the AR stand,
// and steps the engine's frames while the card is found, its model clicked and the card lost.
using System;
using System.IO;
using Assets.Script.CybeVan.Adapter;
using CybeVan.Core.Input;
using CybeVan.Host;
using CybeVan.Model;
using CybeVan.Scene;
using CybeVan.Track;
using UnityEngine;
using Vuforia;

/// <summary>
/// Builds by hand the object tree a scene would hold: an AR camera, and a card target with a scene
/// child and an animated model under it.
/// </summary>
static class Program
{
    static void Main()
    {
        // Application.persistentDataPath has no value until assigned, so it is given the system
        // temp folder before anything else runs.
        Application.persistentDataPath = Path.GetTempPath();

        GameObject arCamera = new GameObject("ARCamera");
        arCamera.AddComponent<Camera>();
        arCamera.AddComponent<VuforiaAbstractBehaviour>();

        GameObject card = new GameObject("card");
        // The card stays inactive while its components are added and configured, and is switched
        // on only after the host app and stand adapters are registered.
        card.SetActive(false);
        ImageTargetAbstractBehaviour target = card.AddComponent<ImageTargetAbstractBehaviour>();
        Engine.SetField(target, "trackableName", "card");
        card.AddComponent<ARHandle>();
        GameObject sceneObject = new GameObject("scene");
        sceneObject.transform.SetParent(card.transform);
        ARScene scene = sceneObject.AddComponent<ARScene>();
        GameObject modelObject = new GameObject("model");
        modelObject.transform.SetParent(sceneObject.transform);
        Animation animation = modelObject.AddComponent<Animation>();
        // Two clips, idle lasting 2 seconds and wave lasting 1 second; neither sets a wrap mode,
        // so both keep WrapMode.Default.
        animation.AddClip(new AnimationClip { name = "idle", length = 2 }, "idle");
        animation.AddClip(new AnimationClip { name = "wave", length = 1 }, "wave");
        ARModel model = modelObject.AddComponent<ARModel>();
        // Entry 0 of this collection is made the looping default and entry 1 the swap animation,
        // and then the collection is written into the model's animations field.
        AnimPlayControl.AnimPlayControlCollection animations =
            (AnimPlayControl.AnimPlayControlCollection)AnimPlayControl.AnimPlayControlCollection.CreateNewCollection(null, model);
        Engine.SetField(animations[0], "isDefaultAnimation", true);
        Engine.SetField(animations[0], "loopMode", WrapMode.Loop);
        Engine.SetField(animations[1], "isSwapAnimation", true);
        Engine.SetField(model, "animations", animations);
        Engine.SetField(model, "isSupportClickSwapAnimation", true);

        HostApp host = new HostApp();
        host.PackagePath = "package";
        SystemMessageHandle.RegAdapter(host);
        StandDevice stand = new StandDevice();
        ARStandInput.Instance.RegAdapter(stand);
        SystemMessageHandle.ResetAssetBundler();
        card.SetActive(true);
        // Each stage runs three frames of 1/30 s, 0.1 s in all, so state changes have frames to
        // take effect before anything is printed.
        step(3);

        // The tracking status is driven by hand, first TRACKED and later NOT_FOUND, in place of a
        // camera finding the card.
        target.OnTrackerUpdate(TrackableBehaviour.Status.TRACKED);
        step(3);
        Console.WriteLine("card found: open scene '" + openScene(card) + "', playing '" + model.AnimCollection.upPlayControl.AnimName + "'");

        // The position 640,360 is the centre of the default 1280 by 720 screen.
        stand.ClickObject(modelObject, new Vector2(640, 360));
        step(3);
        Console.WriteLine("model clicked: playing '" + model.AnimCollection.upPlayControl.AnimName + "'");

        target.OnTrackerUpdate(TrackableBehaviour.Status.NOT_FOUND);
        step(3);
        Console.WriteLine("card lost: open scene '" + openScene(card) + "', scene '" + scene.name + "' active: " + scene.IsActive);
    }

    static string openScene(GameObject card)
    {
        ARScene open = card.GetComponentInChildren<ARScene>();
        // Gives "none" when the card has no ARScene below it.
        return open == null ? "none" : open.name;
    }

    static void step(int frames)
    {
        // Each pass advances the engine by one 1/30 s frame.
        for (int i = 0; i < frames; i++)
            Engine.Step(1f / 30);
    }
}
