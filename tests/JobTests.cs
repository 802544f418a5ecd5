using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.CybeVan.GeneralControl;
using Assets.Script.CybeVan.GeneralControl;
using CybeVan.Control;
using CybeVan.Core;
using CybeVan.Core.Input;
using CybeVan.Extension;
using CybeVan.GeneralControl;
using CybeVan.Model;
using CybeVan.Model.ShowMode;
using CybeVan.Scene;
using CybeVan.Track;
using CybeVan.Ui;
using UnityEngine;
using UnityEngine.UI;
using Vuforia;
using Xunit;

namespace CybeVan.Tests
{
    /// <summary>
    /// One test a job that the framework does, through the components as a scene joins them.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void TrackCard_FoundOpensSceneWithAnimationMusicAndEffects_LostOrPausedCloses()
        {
            World world = new World();
            ImageTargetAbstractBehaviour card = world.Card("card");
            ARScene scene = World.Scene(card, "scene");
            World.Set(scene, "globalMusicControl", World.Make<BackMusicGroundControl>("zhClips", World.Clips(World.Audio("bgm"))));
            World.Set(scene, "globalEffectControl", World.Effects(World.Make<EffectGeneralControl>("effect", World.Prefab("spark"), "enable", true)));
            ARModel model = World.Model(scene, "model", "idle", "start");
            World.Set(model, "startClip", World.Clip("start"));
            card.gameObject.SetActive(true);

            // One found report opens the scene, shows the model, plays its start clip, starts the
            // scene music and spawns the effect, all within this call and with no frame stepped.
            world.Found(card);
            Assert.True(scene.IsActive);
            Assert.True(model.gameObject.activeInHierarchy);
            Assert.True(World.Playing(model, "start"));
            Assert.Equal("bgm", scene.GetComponent<AudioSource>().clip.name);
            Assert.True(scene.GetComponent<AudioSource>().isPlaying);
            Assert.NotNull(GameObject.Find("spark(Clone)"));

            // Losing the card closes the scene and destroys the effect clone.
            world.Lost(card);
            Assert.False(scene.IsActive);
            Assert.Null(GameObject.Find("spark(Clone)"));

            world.Found(card);
            Assert.True(scene.IsActive);
            // Pausing the app closes the open scene even though the card was never reported lost.
            Engine.Pause(true);
            Assert.False(scene.IsActive);
        }

        [Fact]
        public void PickScene_FirstSceneWhoseStateHolds_SwapSceneOpensAnother()
        {
            World world = new World();
            ImageTargetAbstractBehaviour card = world.Card("card");
            ARScene needsOne = World.Scene(card, "needsOne");
            World.Set(needsOne, "isNeedState", true);
            World.Set(needsOne, "needGlobalStateNumber", 1);
            ARScene plain = World.Scene(card, "plain");
            card.gameObject.SetActive(true);
            ARHandle handle = card.GetComponent<ARHandle>();

            // Global state 2 fails needsOne's need for state 1, so the next scene in order, plain,
            // opens.
            handle.SetGlobalState(2);
            world.Found(card);
            Assert.False(needsOne.IsActive);
            Assert.True(plain.IsActive);

            // The state is changed while the card is lost and is read at the next find, where
            // needsOne, the earlier scene, now wins.
            world.Lost(card);
            handle.SetGlobalState(1);
            world.Found(card);
            Assert.True(needsOne.IsActive);
            Assert.False(plain.IsActive);

            // SwapScene closes the open scene and opens the given one without any tracker report.
            handle.SwapScene(plain);
            Assert.False(needsOne.IsActive);
            Assert.True(plain.IsActive);
        }

        [Fact]
        public void SeveralCards_SceneNeedingTwoCardsOpensOnlyWhileBothAreTracked()
        {
            World world = new World();
            ImageTargetAbstractBehaviour a = world.Card("A");
            ARScene both = World.Scene(a, "both");
            World.Set(both, "needTrackImages", new List<string> { "B" });
            ARScene alone = World.Scene(a, "alone");
            ImageTargetAbstractBehaviour b = world.Card("B");
            World.Scene(b, "sceneB");
            a.gameObject.SetActive(true);
            b.gameObject.SetActive(true);

            // Only A is tracked and both also needs B, so alone opens.
            world.Found(a);
            Assert.True(alone.IsActive);
            Assert.False(both.IsActive);

            // Finding B records it in the track cache and switches A's open scene from alone to
            // both, with no new report for A.
            world.Found(b);
            Assert.True(TrackResultCache.Instance.IsContainImageTarget("B"));
            Assert.True(both.IsActive);
            Assert.False(alone.IsActive);

            // Losing B switches A back to alone.
            world.Lost(b);
            Assert.True(alone.IsActive);
            Assert.False(both.IsActive);
        }

        [Fact]
        public void LockView_AutoLockKeepsSceneWhenCardIsLost_HostUnlockClosesIt()
        {
            World world = new World();
            ImageTargetAbstractBehaviour card = world.Card("card");
            World.Set(card.GetComponent<ARHandle>(), "isAutoLock", true);
            ARScene scene = World.Scene(card, "scene");
            card.gameObject.SetActive(true);

            // Auto lock disables the card's behaviour on the first find and sends the host a 1036
            // message.
            world.Found(card);
            Assert.False(card.enabled);
            Assert.Equal("{'what':1036,'data':''}", world.Host.Sent.Last());

            // The card is disabled, so this stub tracker drops the lost report and the scene stays
            // open.
            world.Lost(card);
            Assert.True(scene.IsActive);

            // After the host's 1037 message and one step, the card is enabled again, the scene
            // closes and 1037 is sent back to the host.
            world.Host.Deliver(1037, "", null, "");
            World.Step(0.1f);
            Assert.True(card.enabled);
            Assert.False(scene.IsActive);
            Assert.Equal("{'what':1037,'data':''}", world.Host.Sent.Last());
        }

        [Fact]
        public void AssetBundleCard_FoundLoadsItsSceneFromTheBundle_LostPoolsItForTheNextFind()
        {
            World world = new World();
            // A later target that an earlier one needs as its dependency.
            world.Package("shared.bundle", 10, "<target><targetName>shared.bundle</targetName><augmentationPath>shared.bundle</augmentationPath></target>");
            GameObject prefab = new GameObject("SceneA");
            prefab.SetActive(false);
            prefab.AddComponent<ARScene>();
            World.Model(prefab.transform, "model", "idle");
            AssetBundle.Register("SceneA", prefab);
            ImageTargetAbstractBehaviour card = world.Card("card");
            World.Set(card.GetComponent<ARHandle>(), "isAssetBundleMode", true);
            card.gameObject.SetActive(true);
            // Asking for a name the package doesn't hold ends at once, without yielding.
            Assert.False(AssetBundleDownNew.Down("atlas", null).MoveNext());

            // The card's bundle is not there yet at the first find: no scene, and the next find loads it.
            string bundle = Path.Combine(Application.persistentDataPath, "package", "bundles", "card.bundle");
            File.Move(bundle, bundle + ".part");
            world.Found(card);
            World.Step(0.5f);
            // No scene is made while the card's bundle is missing.
            Assert.Null(card.GetComponentInChildren<ARScene>());
            world.Lost(card);
            File.Move(bundle + ".part", bundle);

            world.Found(card);
            World.Step(0.5f);
            ARScene scene = card.GetComponentInChildren<ARScene>();
            Assert.Equal("SceneA", scene.name);
            Assert.True(World.Playing(scene.GetComponentInChildren<ARModel>(), "idle"));
            // The dependency bundle stays loaded, while the card's own bundle is unloaded once its
            // scene is built.
            Assert.Contains(AssetBundle.GetAllLoadedAssetBundles(), o => o.name == "shared.bundle");
            Assert.DoesNotContain(AssetBundle.GetAllLoadedAssetBundles(), o => o.name == "card.bundle");

            world.Lost(card);
            Assert.False(scene.IsActive);

            world.Found(card);
            // The lost scene is kept: the next find opens the same instance instead of making a
            // new one.
            Assert.Same(scene, card.GetComponentInChildren<ARScene>());
            Assert.True(scene.IsActive);
        }

        [Fact]
        public void SceneGestures_SwipeTurnsAndEases_DragMoves_PinchScales_ClickOnSpaceRunsItsEventAndSwaps()
        {
            World world = new World();
            ImageTargetAbstractBehaviour card = world.Card("card");
            ARScene scene = World.Scene(card, "scene");
            ARScene other = World.Scene(card, "other");
            int clicks = 0;
            World.Set(scene, "isHaveClickEvent", true);
            World.Set(scene, "onClickEvent", World.Event(() => clicks++));
            World.Set(scene, "clickSpaceSwapScene", other);
            world.Show(card);

            // A 128-pixel swipe turns the scene 24 degrees at once, and the turn keeps going after
            // it as it eases out.
            world.Stand.Swipe(Vector3.zero, new Vector3(128, 0, 0));
            float turned = Quaternion.Angle(Quaternion.identity, scene.transform.rotation);
            Assert.Equal(24f, turned, 1);
            World.Step(0.5f);
            Assert.True(Quaternion.Angle(Quaternion.identity, scene.transform.rotation) > turned + 1);

            Vector3 position = scene.transform.position;
            // A 100-pixel drag to the right moves the scene more than 0.1 along x and leaves its
            // depth (z) unchanged.
            world.Stand.Drag(scene.gameObject, new Vector2(640, 360), new Vector2(740, 360));
            Assert.True(scene.transform.position.x > position.x + 0.1f);
            Assert.Equal(position.z, scene.transform.position.z, 3);

            // A pinch distance of 360 gives a scale of 1.5.
            world.Stand.Pinch(360);
            Assert.Equal(1.5f, scene.transform.localScale.x, 3);

            // A click on empty space runs the scene's click event once and swaps to the scene in
            // clickSpaceSwapScene.
            world.Stand.Click(new Vector2(10, 10));
            Assert.Equal(1, clicks);
            Assert.False(scene.IsActive);
            Assert.True(other.IsActive);
        }

        [Fact]
        public void ModelTouches_ClickStepsThroughSwapAnimations_DragMoves_ClickOnSpaceWalks_ClickModelAnimPlays()
        {
            World world = new World();
            ImageTargetAbstractBehaviour card = world.Card("card");
            ARScene scene = World.Scene(card, "scene");
            ARModel model = World.Model(scene, "model", "idle", "a", "b");
            World.Set(model["a"], "isSwapAnimation", true);
            World.Set(model["b"], "isSwapAnimation", true);
            World.Set(model, "isSupportClickSwapAnimation", true);
            World.Set(model, "isSupportDrag", true);
            World.Set(model, "isClickSpaceMove", true);
            World.Set(scene, "isNeedDrag", false);
            ARModel other = World.Model(scene, "other", "idle", "hop");
            GameObject hand = World.Child(other.gameObject, "hand");
            World.Set(hand.AddComponent<ClickModelAnim>(), "playClip", World.Clip("hop"));
            world.Show(card);

            List<string> played = new List<string>();
            // Each click on the model moves to the next swap animation and wraps after the last,
            // giving a, b, a.
            for (int i = 0; i < 3; i++)
            {
                world.Stand.ClickObject(model.gameObject, Vector2.zero);
                World.Step(0.1f);
                played.Add(model.AnimCollection.upPlayControl.AnimName);
            }
            Assert.Equal(new[] { "a", "b", "a" }, played);
            Assert.True(World.Playing(model, "a"));

            Vector3 position = model.transform.position;
            // A 100-pixel upward drag lifts the model more than 0.1 in y.
            world.Stand.Drag(model.gameObject, new Vector2(640, 360), new Vector2(640, 460));
            Assert.True(model.transform.position.y > position.y + 0.1f);

            // The target is taken before the click, from the same screen point; 3.1 seconds bring
            // the model within a tenth of its starting distance.
            Vector3 target = CybeVan.Core.Tool.CybeVanTool.GetWorldPos(new Vector2(900, 460), model.transform);
            float distance = Vector3.Distance(model.transform.position, target);
            world.Stand.Click(new Vector2(900, 460));
            World.Step(3.1f);
            Assert.True(Vector3.Distance(model.transform.position, target) < distance * 0.1f);

            // Clicking the child that holds ClickModelAnim plays its clip on the parent model.
            world.Stand.ClickObject(hand, Vector2.zero);
            World.Step(0.1f);
            Assert.True(World.Playing(other, "hop"));
        }

        [Fact]
        public void AnimationBehaviours_PlayStartsMusicEffectsAndBrother_ClickRunsClickControls_DelayedJumpEndsThem()
        {
            World world = new World();
            ImageTargetAbstractBehaviour card = world.Card("card");
            ARScene scene = World.Scene(card, "scene");
            ARModel hero = World.Model(scene, "hero", "idle", "act", "rest");
            ARModel pal = World.Model(scene, "pal", "idle", "cheer");
            AnimPlayControl act = hero["act"];
            World.Set(act, "loopMode", WrapMode.Loop);
            World.Set(act, "animMusic", World.Make<ModelMusicGroundControl>("zhClips", World.Clips(World.Audio("song")), "enable", true));
            World.Set(act, "animEffect", World.Effects(World.Make<EffectGeneralControl>("effect", World.Prefab("glow"), "enable", true)));
            World.Set(act, "enableControlModel", World.Controls(World.Make<ModelGeneralControl>("modelObject", pal, "changeAnimationClip", World.Clip("cheer"), "enable", true)));
            World.Set(act, "clickControlModel", World.Controls(World.Make<ModelGeneralControl>("modelObject", pal, "closeModel", true, "enable", true)));
            World.Set(act, "deplayJumAnimation", World.Clip("rest"));
            World.Set(act, "deplayJumpTime", 1f);
            world.Show(card);

            hero.PlayAnim("act");
            World.Step(0.1f);
            AnimationState state = hero.GetComponent<Animation>()["act"];
            // act plays on layer 1 with its loop mode, so idle keeps playing beneath it.
            Assert.Equal(1, state.layer);
            Assert.Equal(WrapMode.Loop, state.wrapMode);
            Assert.True(World.Playing(hero, "act"));
            Assert.True(World.Playing(hero, "idle"));
            Assert.Equal("song", World.Sounding(hero).name);
            Assert.NotNull(GameObject.Find("glow(Clone)"));
            Assert.True(World.Playing(pal, "cheer"));

            // A click on hero while act plays runs act's click controls, which close pal.
            world.Stand.ClickObject(hero.gameObject, Vector2.zero);
            World.Step(0.1f);
            Assert.False(pal.gameObject.activeSelf);

            // After deplayJumpTime (1 s) act jumps to rest, and its music and effect end with it.
            World.Step(1f);
            Assert.True(World.Playing(hero, "rest"));
            Assert.False(World.Playing(hero, "act"));
            Assert.Null(World.Sounding(hero));
            Assert.Null(GameObject.Find("glow(Clone)"));
        }

        [Fact]
        public void ModelControls_BrotherPlaysWalksToThisModelOrCloses_SelfControlPlaysClipAndCollisionEffect()
        {
            World world = new World();
            ImageTargetAbstractBehaviour card = world.Card("card");
            ARScene scene = World.Scene(card, "scene");
            ARModel leader = World.Model(scene, "leader", "idle", "call", "jump");
            ARModel walker = World.Model(scene, "walker", "idle", "walk");
            walker.transform.localPosition = new Vector3(2, 0, 0);
            ARModel gone = World.Model(scene, "gone", "idle");
            World.Set(walker["walk"], "isMoveAnimation", true);
            World.Set(walker["walk"], "loopMode", WrapMode.Loop);
            World.Set(gone.gameObject.AddComponent<MovePaths>(), "path", new List<MovePaths.MovePath>
            {
                World.Make<MovePaths.MovePath>("position", new Vector3(0, 0, -0.3f)),
                World.Make<MovePaths.MovePath>("position", new Vector3(0, 0, -0.6f)),
            });
            World.Set(leader["call"], "enableControlModel", World.Controls(
                World.Make<ModelGeneralControl>("modelObject", walker, "changeAnimationClip", World.Clip("walk"), "moveToSelf", true, "enable", true),
                World.Make<ModelGeneralControl>("modelObject", gone, "closeModel", true, "enable", true)));
            // The scene file stores the self control's music as the field's declared type.
            object hop = Activator.CreateInstance(typeof(SelfModelControl).GetField("playAudioClip", BindingFlags.Instance | BindingFlags.NonPublic).FieldType);
            World.Set(hop, "zhClips", World.Clips(World.Audio("hop")));
            World.Set(hop, "enable", true);
            World.Set(leader["call"], "clickSelfModel", World.Make<SelfModelControl>("playClip", World.Clip("jump"), "enable", true, "playAudioClip", hop,
                "colliderTriggerEffect", World.Effects(World.Make<EffectGeneralControl>("effect", World.Prefab("bang"), "enable", true))));
            World.Set(leader["jump"], "enableControlModel", World.Controls(
                World.Make<ModelGeneralControl>("modelObject", gone, "enableModel", true, "enable", true),
                World.Make<ModelGeneralControl>("modelObject", walker, "toggleModel", true, "enable", true)));
            world.Show(card);
            // This walk is still running when call sends walker to the leader.
            walker.MoveToPosition(new Vector3(2, 0, 3), true);
            World.Step(0.5f);

            // Walking to this model ends the walk that was running.
            leader.PlayAnim("call");
            World.Step(0.1f);
            Assert.True(World.Playing(walker, "walk"));
            Assert.False(gone.gameObject.activeSelf);
            // Walker is still walking 3.1 s after call and within 0.2 of the leader by 4.1 s.
            World.Step(3f);
            Assert.True(World.Playing(walker, "walk"));
            World.Step(1f);
            Assert.True(Vector3.Distance(walker.transform.position, leader.transform.position) < 0.2f);

            // A click during call runs its self control: jump plays with its sound, and jump's
            // controls show gone and toggle walker off.
            world.Stand.ClickObject(leader.gameObject, Vector2.zero);
            World.Step(0.1f);
            Assert.True(World.Playing(leader, "jump"));
            Assert.True(gone.gameObject.activeSelf);
            Assert.False(walker.gameObject.activeSelf);
            Assert.Equal("hop", World.Sounding(leader).name);
            // The collision effect appears only on a trigger enter, not on the click.
            Assert.Null(GameObject.Find("bang(Clone)"));
            leader.gameObject.SendMessage("OnTriggerEnter", null);
            Assert.NotNull(GameObject.Find("bang(Clone)"));

            // A path entry with no time set walks at the walking speed.
            leader.MoveToTarget(gone, true);
            World.Step(1.5f);
            // The path points lie at z -0.3 and -0.6: after 1.5 s the leader is between them, and
            // by 2.2 s it stands on the last one.
            Assert.InRange(leader.transform.position.z, -0.55f, -0.35f);
            World.Step(0.7f);
            Assert.Equal(-0.6f, leader.transform.position.z, 3);
        }

        [Fact]
        public void Music_DelayVolumeLoop_ClosedByAMusicThatClosesOthers_SetMusicClipChangesIt()
        {
            World world = new World();
            ImageTargetAbstractBehaviour card = world.Card("card");
            ARScene scene = World.Scene(card, "scene");
            BackMusicGroundControl back = World.Make<BackMusicGroundControl>("zhClips", World.Clips(World.Audio("bgm")),
                "playDeplay", 0.5f, "volume", 0.4f, "isLoop", true, "isAllowCloseMusic", true);
            World.Set(scene, "globalMusicControl", back);
            ARModel model = World.Model(scene, "model", "idle", "solo", "duet");
            World.Set(model["solo"], "animMusic", World.Make<ModelMusicGroundControl>("zhClips", World.Clips(World.Audio("solo")),
                "isCloseOtherMusic", true, "playTime", 1f, "enable", true));
            World.Set(model["duet"], "animMusic", World.Make<ModelMusicGroundControl>("zhClips", World.Clips(World.Audio("duet")),
                "playDeplay", 0.5f, "enable", true));
            card.gameObject.SetActive(true);

            // The background music isn't playing when the find returns; by the first 0.3 s step it
            // plays, looping, at volume 0.4.
            world.Found(card);
            AudioSource backSource = scene.GetComponent<AudioSource>();
            Assert.False(backSource.isPlaying);
            World.Step(0.3f);
            Assert.True(backSource.isPlaying);
            Assert.Equal("bgm", backSource.clip.name);
            Assert.True(backSource.loop);
            Assert.Equal(0.4f, backSource.volume);

            // solo closes other music, so the background stops; its playTime of 1 s then ends solo
            // itself.
            model.PlayAnim("solo");
            World.Step(0.1f);
            Assert.False(backSource.isPlaying);
            Assert.Equal("solo", World.Sounding(model).name);
            World.Step(1f);
            Assert.Null(World.Sounding(model));
            // duet waits 0.5 s before sounding; switching to idle within that wait means it never
            // sounds.
            model.PlayAnim("duet");
            model.PlayAnim("idle");
            World.Step(0.6f);
            Assert.Null(World.Sounding(model));

            // A clip set while the scene is open takes effect at the next find.
            back.SetMusicClip(World.Audio("bgm2"));
            world.Lost(card);
            world.Found(card);
            World.Step(0.3f);
            Assert.Equal("bgm2", backSource.clip.name);
        }

        [Fact]
        public void Effects_AppearAfterDelayBoundToTransform_GoAfterPlayTime_RepeatWithLoopingAnimation_FromClipEvents()
        {
            World world = new World();
            ImageTargetAbstractBehaviour card = world.Card("card");
            ARScene scene = World.Scene(card, "scene");
            AnimationClip idle = World.Clip("idle");
            idle.wrapMode = WrapMode.Loop;
            ARModel model = World.Model(scene, "model", idle);
            GameObject hand = World.Child(model.gameObject, "hand");
            hand.transform.localPosition = new Vector3(0, 1, 0);
            World.Set(model, "backEffects", World.Effects(World.Make<EffectGeneralControl>("effect", World.Prefab("flash"),
                "deplayTime", 0.5f, "playTime", 1f, "bindTransform", hand.transform, "isZd", true, "enable", true,
                "effectMusic", World.Make<EffectMusicGroundControl>("zhClips", World.Clips(World.Audio("ding")), "enable", true))));
            World.Set(model["idle"], "animEffect", World.Effects(World.Make<EffectGeneralControl>("effect", World.Prefab("pulse"),
                "playTime", 0.2f, "isFollowAnimPlayTime", true, "enable", true)));
            World.Set(model["idle"], "loopMode", WrapMode.Loop);
            card.gameObject.SetActive(true);
            // Vibrations are counted from this baseline rather than from zero.
            int vibrations = Handheld.VibrateCount;

            // pulse appears with idle at once, while flash waits for its delay.
            world.Found(card);
            Assert.Null(GameObject.Find("flash(Clone)"));
            Assert.NotNull(GameObject.Find("pulse(Clone)"));
            World.Step(0.4f);
            // flash is parented to hand at zero local position, vibrates once and plays its ding.
            GameObject flash = GameObject.Find("flash(Clone)");
            Assert.Same(hand.transform, flash.transform.parent);
            Assert.Equal(Vector3.zero, flash.transform.localPosition);
            Assert.Equal(vibrations + 1, Handheld.VibrateCount);
            Assert.Equal("ding", World.Sounding(model).name);
            // pulse's playTime of 0.2 s has passed by now.
            Assert.Null(GameObject.Find("pulse(Clone)"));

            // At 1 s in, pulse is back with the looping idle; flash then goes after its 1 s
            // playTime.
            World.Step(0.6f);
            Assert.NotNull(GameObject.Find("pulse(Clone)"));
            World.Step(0.5f);
            Assert.Null(GameObject.Find("flash(Clone)"));
            // Once idle stops, pulse doesn't come back in the next 1.5 s.
            model.StopAnim("idle");
            for (int i = 0; i < 15; i++)
            {
                World.Step(0.1f);
                Assert.Null(GameObject.Find("pulse(Clone)"));
            }

            AnimationClip keyed = World.Clip("keyed");
            // One effect is built per clip event: two events give a count of 2.
            keyed.events = new[] { new AnimationEvent { time = 0.3f }, new AnimationEvent { time = 0.6f } };
            Assert.Equal(2, new EffectCollectoin(keyed).Count);
        }

        [Fact]
        public void Voice_SendsKeywordsHoldsInput_ReplyWithKeywordPlaysSuccessAnimation()
        {
            World world = new World();
            ImageTargetAbstractBehaviour card = world.Card("card");
            ARScene scene = World.Scene(card, "scene");
            int clicks = 0;
            World.Set(scene, "isHaveClickEvent", true);
            World.Set(scene, "onClickEvent", World.Event(() => clicks++));
            ARModel model = World.Model(scene, "model", "ask", "idle", "yes", "no");
            World.Set(model["ask"], "playEnableVoice", World.Make<VoiceGeneralControl>("enable", true, "keyword", "apple|pear",
                "deplayPlayTime", 0f, "waitTimeFail", 5f, "successPlayClip", World.Clip("yes"), "successPlayOverJumpClip", World.Clip("idle"),
                "failPlayClip", World.Clip("no")));
            // "ask" is the model's default animation: its voice starts with the scene.
            world.Show(card);

            // After a step the keywords, split at '|', go to the host in a 1033 message, and touch
            // input is held, so the click runs no scene event.
            World.Step(0.1f);
            Assert.Equal("{'what':1033,'data':{'userwords':{'userword':[{'name':'CybeVan','words':['apple','pear']}]}}}", world.Host.Sent.Last());
            world.Stand.Click(Vector2.zero);
            Assert.Equal(0, clicks);

            // A 1034 reply holding a keyword frees input, sends 1035 and plays the success clip.
            world.Host.Deliver(1034, "", new List<object> { "pear" }, "");
            world.Stand.Click(Vector2.zero);
            Assert.Equal(1, clicks);
            Assert.Equal("{'what':1035,'data':''}", world.Host.Sent.Last());
            World.Step(0.1f);
            Assert.True(World.Playing(model, "yes"));
            // Past waitTimeFail (5 s) the fail clip still doesn't play, as the word was matched.
            World.Step(5f);
            Assert.False(World.Playing(model, "no"));
        }

        [Fact]
        public void Joystick_LocksViewGyroTurnsCamera_JoystickWalksAndScales_UnlockButtonRestoresCameraAndTouch()
        {
            World world = new World();
            ImageTargetAbstractBehaviour card = world.Card("card");
            ARScene scene = World.Scene(card, "scene");
            ARModel model = World.Model(scene, "model", "idle");
            World.Set(model, "JoyMoveControl", World.Make<JoyMoveControl>("enable", true, "moveSpeed", 40f, "triggerCollection",
                World.List<JoyMoveControl.BtnClickTriggerCollection, JoyMoveControl.BtnClickTrigger>(
                    World.Make<JoyMoveControl.BtnClickTrigger>("btnName", "big", "isScaleMaxTarget", true, "scaleNumber", 10f),
                    World.Make<JoyMoveControl.BtnClickTrigger>("btnName", "free", "isUnLock", true))));
            world.Show(card);

            // Showing a model with a JoyMoveControl locks the image, closes touch and opens the
            // joystick.
            Assert.True(TrackResultCache.ImageLock);
            Assert.False(world.Stand.TouchState);
            Assert.True(world.Stand.JoystickState);
            Quaternion attitude = Quaternion.Euler(new Vector3(0, 30, 0));
            // The gyroscope's attitude becomes the camera's rotation.
            world.Stand.Gyroscope(attitude);
            Assert.Equal(0f, Quaternion.Angle(attitude, world.Camera.transform.rotation), 2);

            Vector3 position = model.transform.position;
            // With moveSpeed 40, a full-right joystick move shifts the model 0.1 along x within
            // the call.
            world.Stand.JoyMove(new Vector2(1, 0));
            Assert.Equal(position.x + 0.1f, model.transform.position.x, 3);
            // The big button with scaleNumber 10 scales the model to 2.
            world.Stand.JoyButtonClick("big");
            Assert.Equal(2f, model.transform.localScale.x, 3);

            // The unlock button closes the scene, removes the GyroController, resets the camera
            // and swaps the joystick back to touch.
            world.Stand.JoyButtonClick("free");
            World.Step(0.1f);
            Assert.False(scene.IsActive);
            Assert.Null(world.Camera.GetComponent<CybeVan.Core.Input.GyroController>());
            Assert.Equal(0f, Quaternion.Angle(Quaternion.identity, world.Camera.transform.rotation), 2);
            Assert.True(world.Stand.TouchState);
            Assert.False(world.Stand.JoystickState);
        }

        [Fact]
        public void Ui_OpenCloseByName_StackHidesAndShows_TriggerOpensAfterDelayAndClosesOnQuit()
        {
            World world = new World();
            Transform root = new GameObject("ui").AddComponent<UiCollection>().transform;
            ImageTargetAbstractBehaviour card = world.Card("card");
            ARScene scene = World.Scene(card, "scene");
            ARModel model = World.Model(scene, "model", "idle", "tip", "note");
            UiSetData.UiSetDataCollection uis = World.List<UiSetData.UiSetDataCollection, UiSetData>(
                World.Make<UiSetData>("name", "menu", "prefab", World.Prefab("menu")),
                World.Make<UiSetData>("name", "help", "prefab", World.Prefab("help")));
            World.Set(model, "uiDatas", uis);
            World.Set(model["tip"], "playEnableUi", World.Make<UiTriggerControl>("enable", true, "uiName", "help", "triggerDeplay", 0.5f, "uiDatas", uis));
            World.Set(model["note"], "playEnableUi", World.Make<UiTriggerControl>("enable", true, "uiName", "menu", "isTrigerStack", false, "uiDatas", uis));
            world.Show(card);

            // Opening the same name twice keeps one instance under the ui root.
            model.OpenUi("menu");
            model.OpenUi("menu");
            Assert.Equal(1, root.childCount);
            model.CloseUi("menu");
            Assert.Equal(0, root.childCount);

            model.OpenUiInStack("menu");
            // A stacked open hides the one below it.
            model.OpenUiInStack("help");
            Assert.False(GameObject.Find("menu(Clone)"));
            Assert.True(GameObject.Find("help(Clone)"));
            // An unknown name is ignored, and reopening the top one keeps it shown.
            model.OpenUiInStack("atlas");
            model.OpenUiInStack("help");
            Assert.True(GameObject.Find("help(Clone)"));
            // Closing the top shows the one beneath again and removes the closed one.
            model.CloseInStack();
            Assert.True(GameObject.Find("menu(Clone)"));
            Assert.Equal(1, root.childCount);
            model.CloseAllUi();
            Assert.Equal(0, root.childCount);

            model.PlayAnim("tip");
            // tip's ui opens after its 0.5 s triggerDeplay: not at 0.3 s, but by 0.6 s.
            World.Step(0.3f);
            Assert.Equal(0, root.childCount);
            World.Step(0.3f);
            Assert.True(GameObject.Find("help(Clone)"));
            // Playing another animation closes the triggered ui.
            model.PlayAnim("idle");
            Assert.Equal(0, root.childCount);
            // With isTrigerStack off and no delay, note opens menu within the call.
            model.PlayAnim("note");
            Assert.True(GameObject.Find("menu(Clone)"));
        }

        [Fact]
        public void StateMachine_OwnStateFiresOnlyThisObjectsNodes_GlobalStateFiresEveryObjectsNodes()
        {
            World world = new World();
            ImageTargetAbstractBehaviour card = world.Card("card");
            ARScene scene = World.Scene(card, "scene");
            ARModel a = World.Model(scene, "a", new string[0]);
            ARModel b = World.Model(scene, "b", new string[0]);
            int aFired = 0, bFired = 0, aWord = 0, bGlobal = 0;
            World.Set(a, "objectEventIntNodes", World.List<ARMonoBehaviour.StateEventIntCollection, ARMonoBehaviour.StateEventIntNode>(
                World.Make<ARMonoBehaviour.StateEventIntNode>("needState", 2, "triggerEvent", World.Event(() => aFired++))));
            World.Set(b, "objectEventIntNodes", World.List<ARMonoBehaviour.StateEventIntCollection, ARMonoBehaviour.StateEventIntNode>(
                World.Make<ARMonoBehaviour.StateEventIntNode>("needState", 2, "triggerEvent", World.Event(() => bFired++))));
            World.Set(a, "objectEventStringNodes", World.List<ARMonoBehaviour.StateEventStrCollection, ARMonoBehaviour.StateEventStringNode>(
                World.Make<ARMonoBehaviour.StateEventStringNode>("needState", "go", "triggerEvent", World.Event(() => aWord++))));
            World.Set(b, "globalEventIntNodes", World.List<ARMonoBehaviour.StateEventIntCollection, ARMonoBehaviour.StateEventIntNode>(
                World.Make<ARMonoBehaviour.StateEventIntNode>("needState", 7, "triggerEvent", World.Event(() => bGlobal++))));
            world.Show(card);

            // Each object's own state fires only its own nodes, and setting the same state again
            // doesn't fire them twice.
            b.SetState(2);
            a.SetState(2);
            a.SetState(2);
            Assert.Equal(2, a.StateValue);
            Assert.Equal(1, aFired);
            Assert.Equal(1, bFired);
            a.SetState("go");
            Assert.Equal(1, aWord);
            // A global state fires the global nodes of every object, here b's, though a set it.
            a.SetGlobalState(7);
            Assert.Equal(1, bGlobal);
            a.SetGlobalState("day");
            // Resetting the string global state leaves it null.
            a.ReSetGlobalStateString();
            Assert.Null(ARMonoBehaviour.GlobalStrState);
        }

        [Fact]
        public void Appearance_ScaleGrowsFromNothingWithMusic_DepthRisesThroughACube()
        {
            World world = new World();
            ImageTargetAbstractBehaviour card = world.Card("card");
            ARScene scene = World.Scene(card, "scene");
            ARModel grow = World.Model(scene, "grow", "idle");
            World.Set(grow, "showModelControl", World.Make<ShowModelControl>("showModel", ShowFactory.ShowMode.Scale, "useTime", 1f,
                "music", World.Make<ModelMusicGroundControl>("zhClips", World.Clips(World.Audio("whoosh")), "enable", true)));
            ARModel rise = World.Model(scene, "rise", "idle");
            rise.gameObject.AddComponent<Renderer>();
            World.Set(rise, "showModelControl", World.Make<ShowModelControl>("showModel", ShowFactory.ShowMode.DepthShow, "useTime", 1f,
                "depthCube", World.Prefab("cube")));
            card.gameObject.SetActive(true);

            // At the find, grow starts near nothing with its whoosh sound, and rise starts below
            // -0.5 with a cube spawned.
            world.Found(card);
            Assert.InRange(grow.transform.localScale.x, 0.01f, 0.5f);
            Assert.Equal("whoosh", World.Sounding(grow).name);
            Assert.True(rise.transform.position.y < -0.5f);
            Assert.NotNull(GameObject.Find("cube(Clone)"));

            // After useTime (1 s), grow is at full scale with its sound done, and rise is near its
            // place with the cube gone.
            World.Step(1.1f);
            Assert.Equal(1f, grow.transform.localScale.x);
            Assert.Null(World.Sounding(grow));
            Assert.InRange(rise.transform.position.y, -0.15f, 0f);
            Assert.Null(GameObject.Find("cube(Clone)"));
        }

        [Fact]
        public void ColouringCard_WaitsUntilCardIsOnScreen_CopiesCameraImageToTuRenderers_PauseResetsCamera()
        {
            World world = new World();
            ImageTargetAbstractBehaviour card = world.Card("paint", true);
            // At x = 100 the card is off screen, so the colouring waits.
            card.transform.localPosition = new Vector3(100, 0, 0);
            GameObject plane = World.Prefab("plane");
            card.GetComponent<ARHandleTuSe>().mPlaneTest = plane;
            ARScene scene = World.Scene(card, "scene");
            GameObject painted = World.Child(scene.gameObject, "painted");
            painted.AddComponent<Renderer>();
            scene.gameObject.AddComponent<TuRender>().mRenders = new[] { painted };
            // 300 bytes are 10 x 10 pixels at three bytes each for RGB888.
            byte[] pixels = Enumerable.Range(0, 300).Select(o => (byte)o).ToArray();
            CameraDevice.Instance.SetFrame(new Image(10, 10, Image.PIXEL_FORMAT.RGB888, pixels));
            card.gameObject.SetActive(true);
            World.Step(0.1f);

            world.Found(card);
            World.Step(0.5f);
            // While waiting, the guide plane shows the first colour and the scene stays closed.
            Assert.Equal(new Color(220, 0, 0, 0.3f), plane.GetComponent<Renderer>().material.color);
            Assert.False(scene.IsActive);

            card.transform.localPosition = Vector3.zero;
            World.Step(0.1f);
            // On screen the plane takes the second colour and focus switches to trigger auto.
            Assert.Equal(new Color(0, 220, 0, 0.3f), plane.GetComponent<Renderer>().material.color);
            Assert.Equal(CameraDevice.FocusMode.FOCUS_MODE_TRIGGERAUTO, CameraDevice.Instance.CurrentFocusMode);
            // The plane's matrix is taken with the card on screen and has to match the one stored
            // in the material.
            Matrix4x4 mvp = GL.GetGPUProjectionMatrix(world.Camera.projectionMatrix, false) * world.Camera.worldToCameraMatrix
                * plane.GetComponent<Renderer>().localToWorldMatrix;
            World.Step(1.1f);

            // After the capture the scene opens, the plane hides, focus returns to continuous auto
            // and the camera image is copied into the painted material.
            Assert.True(scene.IsActive);
            Assert.False(plane.GetComponent<Renderer>().enabled);
            Assert.Equal(CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO, CameraDevice.Instance.CurrentFocusMode);
            Material material = painted.GetComponent<Renderer>().material;
            // For the 10 x 10 image the scales are 720 / 1280 = 0.5625 across and 1 down.
            Assert.Equal(720f / 1280f, material.GetFloat("_xScale"), 4);
            Assert.Equal(1f, material.GetFloat("_yScale"));
            Assert.Equal(mvp, material.GetMatrix("_MATRIX_MVP"));
            Assert.Equal(pixels, ((Texture2D)material.mainTexture).GetRawTextureData());

            // Pausing closes the scene and leaves no RGB888 camera image; resuming restores
            // continuous focus over the mode set meanwhile.
            Engine.Pause(true);
            Assert.False(scene.IsActive);
            Assert.Null(CameraDevice.Instance.GetCameraImage(Image.PIXEL_FORMAT.RGB888));
            CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_NORMAL);
            Engine.Pause(false);
            Assert.Equal(CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO, CameraDevice.Instance.CurrentFocusMode);

            // An image taller than the screen: the whole width, part of the height.
            CameraDevice.Instance.SetFrame(new Image(10, 20, Image.PIXEL_FORMAT.RGB888, new byte[600]));
            world.Found(card);
            World.Step(2f);
            Assert.True(scene.IsActive);
            // The 10 x 20 image holds 600 bytes; it scales to 1 across and 1280 / 720 / 2 ≈ 0.889
            // down.
            Assert.Equal(1f, material.GetFloat("_xScale"));
            Assert.Equal(1280f / 720f / 2f, material.GetFloat("_yScale"), 4);
        }

        [Fact]
        public void SunSlider_TurnsSunRoundItsPivotWithinLimits_FlowersTurnAwayFromTheSun()
        {
            World world = new World();
            Slider slider = World.Child(new GameObject("sunBar"), "slider").AddComponent<Slider>();
            ImageTargetAbstractBehaviour card = world.Card("card");
            ARScene scene = World.Scene(card, "scene");
            GameObject garden = World.Child(scene.gameObject, "garden");
            GameObject sun = World.Child(garden, "sun");
            sun.transform.localPosition = new Vector3(1, 0, 0);
            GameObject pivot = World.Child(garden, "pivot");
            GameObject flower = World.Child(garden, "flower");
            flower.transform.localPosition = new Vector3(0, 0, 1);
            XrKDd xr = garden.AddComponent<XrKDd>();
            World.Set(xr, "sun", sun);
            World.Set(xr, "sunRotation", pivot.transform);
            World.Set(xr, "minAngle", -30f);
            World.Set(xr, "maxAngle", 30f);
            World.Set(xr, "xrqs", new[] { flower.transform });
            World.Set(xr, "sibleBar", "sunBar");
            world.Show(card);

            // The sun turns about y round the pivot by the slider's value, clamped to
            // minAngle..maxAngle: 20 stays 20, 50 becomes 30 and -40 becomes -30.
            slider.value = 20;
            Assert.True(Vector3.Distance(Quaternion.AngleAxis(20, Vector3.up) * Vector3.right, sun.transform.position) < 0.001f);
            slider.value = 50;
            Assert.True(Vector3.Distance(Quaternion.AngleAxis(30, Vector3.up) * Vector3.right, sun.transform.position) < 0.001f);
            slider.value = -40;
            Assert.True(Vector3.Distance(Quaternion.AngleAxis(-30, Vector3.up) * Vector3.right, sun.transform.position) < 0.001f);

            // After a step each flower faces along the line from the sun to itself.
            World.Step(0.1f);
            Vector3 away = (flower.transform.position - sun.transform.position).normalized;
            Assert.True(Vector3.Dot(flower.transform.forward, away) > 0.999f);
        }
    }
}
