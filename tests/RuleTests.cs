/*
 * Runs xUnit checks on scene, model, voice, music and bundle rules. Each test builds its own World
 * of cards, scenes and models, and advances time with World.Step. Input arrives through
 * world.Stand and host messages through world.Host.Deliver. Assertions read transforms, which
 * scenes are active, playing clips and audio, the messages in world.Host.Sent, and shared statics
 * such as TrackResultCache.ImageLock and Handheld.VibrateCount.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Script.CybeVan.GeneralControl;
using CybeVan.Core;
using CybeVan.Core.Input;
using CybeVan.Extension;
using CybeVan.GeneralControl;
using CybeVan.Model;
using CybeVan.Scene;
using CybeVan.Track;
using UnityEngine;
using Vuforia;
using Xunit;

namespace CybeVan.Tests
{
    /// <summary>
    /// The rules, branches and error paths that the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Both models walk forward, but only right receives OnTriggerEnter, one second in. After
        /// 2.5 more seconds left has passed z 2.5, while right stays between 0.5 and 1.5. That
        /// range brackets where right stood when its collision came, so only the model that
        /// collided stopped.
        /// </summary>
        [Fact]
        public void Messages_WalkStopsOnlyOnItsOwnModelsCollision_CollisionHandlerIsAddedOnceAcrossPlays()
        {
            World world = new World();
            ImageTargetAbstractBehaviour card = world.Card("card");
            ARScene scene = World.Scene(card, "scene");
            ARModel left = World.Model(scene, "left", "idle");
            left.transform.localPosition = new Vector3(-2, 0, 0);
            ARModel right = World.Model(scene, "right", "idle");
            right.transform.localPosition = new Vector3(2, 0, 0);
            ARModel leader = World.Model(scene, "leader", "idle");
            World.Set(leader["idle"], "clickSelfModel", World.Make<SelfModelControl>("enable", true,
                "colliderTriggerEffect", World.Effects(World.Make<EffectGeneralControl>("isZd", true, "enable", true))));
            world.Show(card);

            left.MoveToPosition(new Vector3(-2, 0, 3), true);
            right.MoveToPosition(new Vector3(2, 0, 3), true);
            World.Step(1f);
            right.gameObject.SendMessage("OnTriggerEnter", null);
            World.Step(2.5f);
            Assert.True(left.transform.position.z > 2.5f);
            Assert.InRange(right.transform.position.z, 0.5f, 1.5f);

            // Two clicks play the leader's clickSelfModel control twice. The later trigger must
            // still add exactly one vibration, so the collision effect is not hooked up a second
            // time. Reading the count just before the trigger keeps the check independent of
            // vibrations from earlier tests.
            world.Stand.ClickObject(leader.gameObject, Vector2.zero);
            world.Stand.ClickObject(leader.gameObject, Vector2.zero);
            int vibrations = Handheld.VibrateCount;
            leader.gameObject.SendMessage("OnTriggerEnter", null);
            Assert.Equal(vibrations + 1, Handheld.VibrateCount);
        }

        /// <summary>
        /// With isPlayRandomTirrgerOneModel set, playing act picks one control from
        /// enableControlModel. Its only control is disabled at first, so pal must not start cheer.
        /// </summary>
        [Fact]
        public void RandomBrother_NoEnabledControlPlaysNothing_TheEnabledOnePlays()
        {
            World world = new World();
            ImageTargetAbstractBehaviour card = world.Card("card");
            ARScene scene = World.Scene(card, "scene");
            ARModel hero = World.Model(scene, "hero", "idle", "act");
            ARModel pal = World.Model(scene, "pal", "idle", "cheer");
            ModelGeneralControl cheer = World.Make<ModelGeneralControl>("modelObject", pal, "changeAnimationClip", World.Clip("cheer"));
            World.Set(hero["act"], "isPlayRandomTirrgerOneModel", true);
            World.Set(hero["act"], "enableControlModel", World.Controls(cheer));
            world.Show(card);

            hero.PlayAnim("act");
            World.Step(0.1f);
            Assert.False(World.Playing(pal, "cheer"));

            // Once the control is enabled, it is the only one that can be picked, so the next play
            // of act must start cheer on pal. A one-second step separates the two plays.
            World.Set(cheer, "enable", true);
            World.Step(1f);
            hero.PlayAnim("act");
            World.Step(0.1f);
            Assert.True(World.Playing(pal, "cheer"));
        }

        /// <summary>
        /// Builds three cards, one per selection rule: Sequence, Random, and a scene that needs its
        /// own state.
        /// </summary>
        [Fact]
        public void SceneChoice_SequenceTakesScenesInTurn_RandomOnlyAmongOpenable_OwnStateChooses()
        {
            World world = new World();
            ImageTargetAbstractBehaviour sequence = world.Card("sequence");
            World.Set(sequence.GetComponent<ARHandle>(), "mode", ARSceneSelectMode.Sequence);
            ARScene first = World.Scene(sequence, "first");
            ARScene second = World.Scene(sequence, "second");
            ImageTargetAbstractBehaviour random = world.Card("random");
            World.Set(random.GetComponent<ARHandle>(), "mode", ARSceneSelectMode.Random);
            ARScene needsX = World.Scene(random, "needsX");
            World.Set(needsX, "needTrackImages", new List<string> { "X" });
            ARScene free = World.Scene(random, "free");
            ImageTargetAbstractBehaviour own = world.Card("own");
            ARScene mine = World.Scene(own, "mine");
            World.Set(mine, "isNeedState", true);
            World.Set(mine, "needStateNumber", 5);
            ARScene other = World.Scene(own, "other");
            sequence.gameObject.SetActive(true);
            random.gameObject.SetActive(true);
            own.gameObject.SetActive(true);

            // On the sequence card the first Found opens the second listed scene, and the next
            // Found opens the first, so scenes are taken in turn.
            world.Found(sequence);
            Assert.True(second.IsActive);
            world.Lost(sequence);
            world.Found(sequence);
            Assert.True(first.IsActive);
            world.Lost(sequence);

            // Image X is never tracked, so needsX can never be opened. Across five random picks
            // free must open every time.
            for (int i = 0; i < 5; i++)
            {
                world.Found(random);
                Assert.True(free.IsActive);
                Assert.False(needsX.IsActive);
                world.Lost(random);
            }

            // mine needs state 5. With state 4 the card falls back to other, and with state 5 mine
            // opens.
            mine.SetState(4);
            world.Found(own);
            Assert.True(other.IsActive);
            world.Lost(own);
            mine.SetState(5);
            world.Found(own);
            Assert.True(mine.IsActive);
        }

        /// <summary>
        /// Covers three ways the view gets locked: a host message, a click on empty space in a
        /// scene with isClickLockScene, and opening a scene with isEnableLockScene.
        /// </summary>
        [Fact]
        public void ViewLock_HostLocksAndUnlocks_ClickOnSpaceAndSceneOpeningLock()
        {
            World world = new World();
            ImageTargetAbstractBehaviour card = world.Card("card");
            ARScene scene = World.Scene(card, "scene");
            World.Set(scene, "isHaveClickEvent", true);
            World.Set(scene, "isClickLockScene", true);
            ImageTargetAbstractBehaviour locking = world.Card("locking");
            World.Set(World.Scene(locking, "scene"), "isEnableLockScene", true);
            card.gameObject.SetActive(true);
            locking.gameObject.SetActive(true);
            world.Found(card);

            // Host code 1036 disables the card, and the same code is sent back with empty data.
            world.Host.Deliver(1036, "", null, "");
            World.Step(0.1f);
            Assert.False(card.enabled);
            Assert.Equal("{'what':1036,'data':''}", world.Host.Sent.Last());
            // Code 1037 re-enables the card and closes the open scene, and 1037 is echoed back.
            world.Host.Deliver(1037, "", null, "");
            World.Step(0.1f);
            Assert.True(card.enabled);
            Assert.False(scene.IsActive);
            Assert.Equal("{'what':1037,'data':''}", world.Host.Sent.Last());

            // The scene is opened again so that a click at screen origin, which hits no model,
            // sets the image lock. Code 1037 clears it.
            world.Found(card);
            world.Stand.Click(Vector2.zero);
            Assert.True(TrackResultCache.ImageLock);
            world.Host.Deliver(1037, "", null, "");
            World.Step(0.1f);
            Assert.False(TrackResultCache.ImageLock);

            // Finding a card whose scene has isEnableLockScene sets the lock with no click.
            world.Found(locking);
            Assert.True(TrackResultCache.ImageLock);
        }

        /// <summary>
        /// Timeline with deplayPlayTime 0.5 and waitTimeFail 2: at 0.3 s input is already stopped
        /// but 1033 is not yet sent. By 0.6 s exactly one 1033 has gone out. By 2.7 s, past 0.5 + 2
        /// = 2.5, 1035 closes the voice, input resumes and the fail clip no plays.
        /// </summary>
        [Fact]
        public void Voice_WrongWordOrTimeoutClosesTheVoiceAndPlaysTheFailAnimation()
        {
            World world = new World();
            ImageTargetAbstractBehaviour card = world.Card("card");
            ARScene scene = World.Scene(card, "scene");
            ARModel model = World.Model(scene, "model", "idle", "ask", "no");
            World.Set(model["ask"], "playEnableVoice", World.Make<VoiceGeneralControl>("enable", true, "keyword", "yes",
                "deplayPlayTime", 0.5f, "waitTimeFail", 2f, "failPlayClip", World.Clip("no")));
            world.Show(card);

            model.PlayAnim("ask");
            World.Step(0.3f);
            Assert.True(ARStandInput.Instance.Stop);
            Assert.DoesNotContain(world.Host.Sent, o => o.Contains("1033"));
            World.Step(0.3f);
            Assert.Single(world.Host.Sent, o => o.Contains("1033"));
            World.Step(2.1f);
            Assert.Equal("{'what':1035,'data':''}", world.Host.Sent.Last());
            Assert.False(ARStandInput.Instance.Stop);
            Assert.True(World.Playing(model, "no"));

            // Second round: the voice opens after the 0.5 s delay. Delivering 1034 with maybe,
            // which is not the keyword yes, sends 1035 at once, before any time passes, and no
            // plays within 0.1 s.
            World.Step(1f);
            model.PlayAnim("ask");
            World.Step(0.6f);
            world.Host.Deliver(1034, "", new List<object> { "maybe" }, "");
            Assert.Equal("{'what':1035,'data':''}", world.Host.Sent.Last());
            World.Step(0.1f);
            Assert.True(World.Playing(model, "no"));
        }

        /// <summary>
        /// The scene's looping background music starts as soon as the card is shown.
        /// </summary>
        [Fact]
        public void Music_ClosesOthersButPlaysItself_SequenceTakesClipsInTurn_PlayTimeStopsIt()
        {
            World world = new World();
            ImageTargetAbstractBehaviour card = world.Card("card");
            ARScene scene = World.Scene(card, "scene");
            World.Set(scene, "globalMusicControl", World.Make<BackMusicGroundControl>("zhClips", World.Clips(World.Audio("bgm")),
                "isLoop", true, "isAllowCloseMusic", true));
            ARModel model = World.Model(scene, "model", "idle", "sing");
            World.Set(model["sing"], "animMusic", World.Make<ModelMusicGroundControl>("zhClips", World.Clips(World.Audio("one"), World.Audio("two")),
                "mode", MusicGeneralControl.ClipSelectMode.Sequence, "isCloseOtherMusic", true, "isAllowCloseMusic", true, "playTime", 0.5f, "enable", true));
            world.Show(card);
            AudioSource back = scene.GetComponent<AudioSource>();
            Assert.True(back.isPlaying);

            // isCloseOtherMusic stops the background source while sing plays clip one. playTime
            // 0.5 silences the model by 0.6 s.
            model.PlayAnim("sing");
            World.Step(0.1f);
            Assert.False(back.isPlaying);
            Assert.Equal("one", World.Sounding(model).name);
            World.Step(0.5f);
            Assert.Null(World.Sounding(model));

            // The Sequence mode remembers its place, so the next play of sing takes clip two, not
            // one again.
            World.Step(0.5f);
            model.PlayAnim("sing");
            World.Step(0.1f);
            Assert.Equal("two", World.Sounding(model).name);
        }

        /// <summary>
        /// isNeedUpDownRotation lets vertical swipes tilt the scene. A 720-pixel swipe stops at 45
        /// degrees, and another 360 pixels cannot go past it.
        /// </summary>
        [Fact]
        public void SceneLimits_PinchScalesWithinMinAndMax_UpDownTurnStaysWithinItsLimits()
        {
            World world = new World();
            ImageTargetAbstractBehaviour card = world.Card("card");
            ARScene scene = World.Scene(card, "scene");
            World.Set(scene, "isNeedUpDownRotation", true);
            world.Show(card);

            world.Stand.Swipe(Vector3.zero, new Vector3(0, 720, 0));
            Assert.Equal(45f, Quaternion.Angle(Quaternion.identity, scene.transform.rotation), 1);
            world.Stand.Swipe(Vector3.zero, new Vector3(0, 360, 0));
            Assert.Equal(45f, Quaternion.Angle(Quaternion.identity, scene.transform.rotation), 1);
            // The reverse 720-pixel swipe ends 25 degrees from rest. Quaternion.Angle is unsigned,
            // so this does not say which side of the rest pose the scene is on.
            world.Stand.Swipe(new Vector3(0, 720, 0), Vector3.zero);
            Assert.Equal(25f, Quaternion.Angle(Quaternion.identity, scene.transform.rotation), 1);

            // Scale is clamped: a pinch of 7200 stops at 5, and a pinch of -700 stops at 0.3.
            world.Stand.Pinch(7200);
            Assert.Equal(5f, scene.transform.localScale.x);
            world.Stand.Pinch(-700);
            Assert.Equal(0.3f, scene.transform.localScale.x);
        }

        [Fact]
        public void AssetBundleCache_OverItsMemoryCapUnloadsIdleBundles()
        {
            World world = new World();
            // 21 << 20 is 22,020,096 bytes, 21 MiB. The test relies on that being above the
            // cache's memory cap.
            world.Package("big.bundle", 21 << 20);
            GameObject prefab = new GameObject("SceneA");
            prefab.SetActive(false);
            prefab.AddComponent<ARScene>();
            AssetBundle.Register("SceneA", prefab);
            ImageTargetAbstractBehaviour card = world.Card("card");
            // isAssetBundleMode makes Found load the scene from a bundle, and half a second is
            // allowed for the load.
            World.Set(card.GetComponent<ARHandle>(), "isAssetBundleMode", true);
            card.gameObject.SetActive(true);

            world.Found(card);
            World.Step(0.5f);
            Assert.True(card.GetComponentInChildren<ARScene>().IsActive);
            Assert.DoesNotContain(AssetBundle.GetAllLoadedAssetBundles(), o => o.name == "big.bundle");

            // A second load waits for the first one's bundle; the dependency is still freed after a later load.
            AssetBundleDownNew.Instance.StartCoroutine(AssetBundleDownNew.Down("card", null));
            // The 0.2 s step lets the first load start before the second is queued behind it.
            World.Step(0.2f);
            AssetBundleDownNew.Instance.StartCoroutine(AssetBundleDownNew.Down("card", null));
            World.Step(0.5f);
            AssetBundleDownNew.Instance.StartCoroutine(AssetBundleDownNew.Down("card", null));
            World.Step(0.5f);
            Assert.DoesNotContain(AssetBundle.GetAllLoadedAssetBundles(), o => o.name == "big.bundle");
        }

        /// <summary>
        /// The path's first point is (1,0,0), reached in moveUseTime 1 s, and its second is
        /// (1,0,1). moveLoop makes the walker go back to the first point after the second.
        /// </summary>
        [Fact]
        public void LoopingWalk_ReachesThePathsFirstPointAgainAfterTheLast()
        {
            World world = new World();
            ImageTargetAbstractBehaviour card = world.Card("card");
            ARScene scene = World.Scene(card, "scene");
            ARModel leader = World.Model(scene, "leader", "idle", "patrol");
            ARModel walker = World.Model(scene, "walker", "idle");
            ARModel runner = World.Model(scene, "runner", "idle");
            World.Set(walker.gameObject.AddComponent<MovePaths>(), "path", new List<MovePaths.MovePath>
            {
                World.Make<MovePaths.MovePath>("position", new Vector3(1, 0, 0), "moveUseTime", 1f),
                World.Make<MovePaths.MovePath>("position", new Vector3(1, 0, 1)),
            });
            World.Set(leader["patrol"], "enableControlModel", World.Controls(World.Make<ModelGeneralControl>("modelObject", walker, "moveLoop", true, "enable", true)));
            world.Show(card);

            leader.PlayAnim("patrol");
            // By 3.2 s the walker is at the second point, z above 0.8. By 5 s it has returned near
            // the first point, with z below 0.15 and x above 0.9.
            World.Step(3.2f);
            Assert.True(walker.transform.position.z > 0.8f);
            World.Step(1.8f);
            Assert.True(walker.transform.position.z < 0.15f);
            Assert.True(walker.transform.position.x > 0.9f);

            // Started again, and another model's walk along the same path ends: one loop still walks the points in turn.
            leader.PlayAnim("patrol");
            // The runner walking to the walker and stopping must not change the walker's loop.
            runner.MoveToTarget(walker, true);
            string reached = "";
            Vector3 last = walker.transform.position;
            // 120 steps of 0.1 s cover 12 seconds. Each step may move at most 0.11, which rules
            // out jumps between points.
            for (int i = 0; i < 120; i++)
            {
                World.Step(0.1f);
                Vector3 now = walker.transform.position;
                Assert.True(Vector3.Distance(now, last) < 0.11f);
                last = now;
                // Near (1,0,1) the label is 1 and near (1,0,0) it is 0. Anywhere else the label is
                // empty, and since every string ends with the empty string, those steps add
                // nothing.
                string point = now.z > 0.8f ? "1" : now.z < 0.2f && now.x > 0.8f ? "0" : "";
                if (!reached.EndsWith(point))
                    reached += point;
            }
            // The walker starts near point 0, so alternating visits over 12 seconds give five 0s
            // and four 1s in turn.
            Assert.Equal("010101010", reached);
        }
    }
}
