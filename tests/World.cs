/*
 * Builds the world each test runs in, as a Unity scene and the host app would. The constructor
 * undoes what an earlier World left behind (a tracking handler, engine and lock state, the temp
 * data folder), registers the host and stand adapters, and creates the camera and a state object.
 * Tests then make cards with Card, fill them through the static builders, and drive tracking with
 * Show, Found and Lost. Each of these advances time through Step in 0.1-second engine ticks.
 * Package writes a card package and waits for a worker thread to cache it, and Playing and
 * Sounding report what is running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Assets.Script.CybeVan.Adapter;
using CybeVan.Core;
using CybeVan.Core.Input;
using CybeVan.Core.Tool;
using CybeVan.GeneralControl;
using CybeVan.Host;
using CybeVan.Model;
using CybeVan.Scene;
using CybeVan.Track;
using UnityEngine;
using UnityEngine.Events;
using Vuforia;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CybeVan.Tests
{
    /// <summary>
    /// What a Unity scene file and the host hold for a test: the AR camera five units before the cards,
    /// the host app and the stand registered; cards are built inactive and activated once their fields are set.
    /// </summary>
    public class World
    {
        /// <summary>
        /// Registered with SystemMessageHandle in the constructor; PackagePath is set relative to
        /// the data path.
        /// </summary>
        public readonly HostApp Host = new HostApp();
        public readonly StandDevice Stand = new StandDevice();
        public readonly Camera Camera;

        public World()
        {
            // TrackResultCache never removes its handler: take the last one's out, as a fresh process would have none.
            GlobalSubject.Remove<ARHandle>((Action<object, int, object[]>)Delegate.CreateDelegate(
                typeof(Action<object, int, object[]>), TrackResultCache.Instance, "trackImageTargetChanged"));
            // Reset comes before anything below registers or creates objects, so those land in the
            // fresh engine state.
            Engine.Reset();
            TrackResultCache.ImageLock = false;
            ARStandInput.Instance.Stop = false;
            // The shared temp folder is wiped, and each World then writes under a new GUID
            // subfolder, so no test reads another's package files.
            string data = Path.Combine(Path.GetTempPath(), "cybevan-tests");
            if (Directory.Exists(data))
                Directory.Delete(data, true);
            Application.persistentDataPath = Path.Combine(data, Guid.NewGuid().ToString("N"));
            Host.PackagePath = "package";
            SystemMessageHandle.RegAdapter(Host);
            ARStandInput.Instance.RegAdapter(Stand);
            // At z = -5, the camera faces cards left at the origin from five units away.
            GameObject camera = new GameObject("ARCamera");
            camera.transform.localPosition = new Vector3(0, 0, -5);
            Camera = camera.AddComponent<Camera>();
            camera.AddComponent<VuforiaAbstractBehaviour>();
            // The state object holds global state, and it is reset on creation so values set by
            // earlier tests do not carry over.
            new GameObject("state").AddComponent<ARMonoBehaviour>().ReSetSGlobaltateInt();
            SystemMessageHandle.ResetAssetBundler();
        }

        /// <summary>
        /// Give tuse as true to get an ARHandleTuSe card in place of the usual ARHandle.
        /// </summary>
        public ImageTargetAbstractBehaviour Card(string name, bool tuse = false)
        {
            GameObject card = new GameObject(name);
            card.SetActive(false);
            ImageTargetAbstractBehaviour target = card.AddComponent<ImageTargetAbstractBehaviour>();
            // trackableName is set through Engine.SetField, since the card's name is kept in that
            // field.
            Set(target, "trackableName", name);
            if (tuse)
                card.AddComponent<ARHandleTuSe>();
            else
                card.AddComponent<ARHandle>();
            return target;
        }

        /// <summary>
        /// The card's fields are set: it wakes, then the tracker finds it.
        /// </summary>
        public void Show(ImageTargetAbstractBehaviour card)
        {
            card.gameObject.SetActive(true);
            Found(card);
        }

        /// <summary>
        /// Found gives the card's handlers three 0.1-second ticks to react, and Lost gives them
        /// one.
        /// </summary>
        public void Found(ImageTargetAbstractBehaviour card)
        {
            card.OnTrackerUpdate(TrackableBehaviour.Status.TRACKED);
            Step(0.3f);
        }

        public void Lost(ImageTargetAbstractBehaviour card)
        {
            card.OnTrackerUpdate(TrackableBehaviour.Status.NOT_FOUND);
            Step(0.1f);
        }

        /// <summary>
        /// Writes the package of card "card": its bundle with prefab SceneA, depending on another bundle of the given size;
        /// then the other targets given.
        /// </summary>
        public void Package(string dependency, int dependencySize, string targets = "")
        {
            // The layout is package/configs.xml, package/bundles/card.bundle, and the dependency
            // file at the path given, relative to package.
            string package = Path.Combine(Application.persistentDataPath, "package");
            Directory.CreateDirectory(Path.Combine(package, "bundles"));
            File.WriteAllText(Path.Combine(package, "configs.xml"), "<configs><targets><target><targetName>card</targetName>"
                + "<augmentationPath>bundles/Card.bundle</augmentationPath><prefab>SceneA</prefab>"
                + "<depends><depend>" + dependency + "</depend></depends></target>" + targets + "</targets></configs>");
            File.WriteAllText(Path.Combine(package, "bundles", "card.bundle"), "SceneA\n");
            // The dependency file holds "Shared" and a newline, padded with dependencySize spaces;
            // for example, a size of 100 gives a 107-character file.
            File.WriteAllText(Path.Combine(package, dependency), "Shared\n" + new string(' ', dependencySize));
            // The asset bundler is reset after the files are written, so it reads this package
            // rather than any earlier state.
            SystemMessageHandle.ResetAssetBundler();
            Step(0.1f);
            // configs.xml is read on a worker thread: wait for its two bundles.
            IDictionary caches = (IDictionary)typeof(AssetBundleDownNew).GetField("caches", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(AssetBundleDownNew.Instance);
            // The wait polls every 50 ms for at most 200 rounds, roughly 10 seconds, then goes on
            // even if fewer than two bundles arrived.
            for (int i = 0; i < 200 && caches.Count < 2; i++)
                Thread.Sleep(50);
            Thread.Sleep(100);
        }

        public static ARScene Scene(Component card, string name)
        {
            return Child(card.gameObject, name).AddComponent<ARScene>();
        }

        /// <summary>
        /// A model with an Animation of the given clips (one second each), its controls made as the editor makes them; the first is its default.
        /// </summary>
        public static ARModel Model(Component parent, string name, params AnimationClip[] clips)
        {
            GameObject go = Child(parent.gameObject, name);
            Animation animation = go.AddComponent<Animation>();
            foreach (AnimationClip clip in clips)
                animation.AddClip(clip, clip.name);
            ARModel model = go.AddComponent<ARModel>();
            if (clips.Length > 0)
            {
                // The control collection is built from the model, and its Animation clips must
                // already be added for that.
                object animations = AnimPlayControl.AnimPlayControlCollection.CreateNewCollection(null, model);
                Set(model, "animations", animations);
                // The model's indexer looks up the control of the first clip by name and marks it
                // as the default.
                Set(model[clips[0].name], "isDefaultAnimation", true);
            }
            return model;
        }

        public static ARModel Model(Component parent, string name, params string[] clips)
        {
            // Each name becomes a one-second clip through Clip.
            return Model(parent, name, Array.ConvertAll(clips, o => Clip(o)));
        }

        public static AnimationClip Clip(string name)
        {
            return new AnimationClip { name = name, length = 1 };
        }

        public static AudioClip Audio(string name)
        {
            return new AudioClip { name = name, length = 10 };
        }

        public static GameObject Child(GameObject parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            return go;
        }

        /// <summary>
        /// An inactive object with a renderer, as a prefab.
        /// </summary>
        public static GameObject Prefab(string name)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            go.AddComponent<Renderer>();
            return go;
        }

        /// <summary>
        /// A serializable object with its fields set by name, as the Inspector sets them.
        /// </summary>
        public static T Make<T>(params object[] fields) where T : new()
        {
            T made = new T();
            // fields alternate name and value; for example, Make<T>("a", 1, "b", 2) sets a to 1,
            // then b to 2, in that order.
            for (int i = 0; i < fields.Length; i += 2)
                Set(made, (string)fields[i], fields[i + 1]);
            return made;
        }

        public static C List<C, T>(params T[] items) where C : ArrayTemplate<T>, new()
        {
            // The items are copied into a new List that becomes the collection's "collection"
            // field.
            return Make<C>("collection", new List<T>(items));
        }

        public static EffectCollectoin Effects(params EffectGeneralControl[] items)
        {
            return List<EffectCollectoin, EffectGeneralControl>(items);
        }

        public static ModelGeneralControl.ModelGeneralCollection Controls(params ModelGeneralControl[] items)
        {
            return List<ModelGeneralControl.ModelGeneralCollection, ModelGeneralControl>(items);
        }

        public static MusicGeneralControl.ClipCollection Clips(params AudioClip[] items)
        {
            return List<MusicGeneralControl.ClipCollection, AudioClip>(items);
        }

        public static UnityEvent Event(UnityAction action)
        {
            UnityEvent e = new UnityEvent();
            e.AddListener(action);
            return e;
        }

        public static void Set(object target, string field, object value)
        {
            Engine.SetField(target, field, value);
        }

        public static void Step(float seconds)
        {
            // The 0.001 margin absorbs float drift from adding 0.1 repeatedly. Step(0.3f) runs
            // three ticks at t = 0, 0.1 and 0.2, Step(0.05f) still runs one full tick, and Step(0)
            // runs none.
            for (float t = 0; t < seconds - 0.001f; t += 0.1f)
                Engine.Step(0.1f);
        }

        public static bool Playing(Component model, string clip)
        {
            return model.GetComponent<Animation>().IsPlaying(clip);
        }

        public static AudioClip Sounding(Component owner)
        {
            // GetComponentsInChildren also covers owner's own object. The clip of the first
            // playing source found is returned, or null if none is playing.
            foreach (AudioSource source in owner.GetComponentsInChildren<AudioSource>())
            {
                if (source.isPlaying)
                    return source.clip;
            }
            return null;
        }
    }
}
