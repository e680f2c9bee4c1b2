/*
 * Tests device-dependent platform settings, the object pool and its pooled effects, animator state
 * handlers, and textures rebuilt from compact PNG data. OnDevice reruns device detection for each
 * case. PoolScene builds a scene whose pool preloads an effect prefab before Start, and the pool
 * tests pop, play and push its copies. The texture tests encode tiny PNGs in memory with Png and
 * Chunk, store them in CompactTexture assets through Compact, and compare the decoded pixels and
 * alpha.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using DRARITEC.Unity;
using DRARITEC.Unity.AnimationUtils;
using DRARITEC.Unity.ObjectPool;
using DRARITEC.Unity.Platform;
using Example;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Platform setup, pool and effects, animator states, compact textures.</summary>
    public class PlatformPoolTests
    {
        /// <summary>Device detects once per process (static constructor): run its detection again.</summary>
        private static Device OnDevice(string model, bool imageEffects = true)
        {
            // The model and image-effect support are set first, because Init reads them when it
            // picks the settings.
            SystemInfo.SetDeviceModel(model);
            SystemInfo.SetSupportsImageEffects(imageEffects);
            // Init is private, so it is called by reflection on the existing instance.
            typeof(Device).GetMethod("Init", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Device.Instance, null);
            return Device.Instance;
        }

        [Fact]
        public void PlatformInitializer_AppliesTheDatabaseRowOfTheDevice()
        {
            var scene = TestScene.Create();
            OnDevice("iPhone7,2");
            // The scene's Start prints the chosen settings to the console; stdout is captured
            // around Start only and then restored, so the log holds just that output.
            var log = new StringWriter();
            var console = Console.Out;
            Console.SetOut(log);
            scene.Start();
            Console.SetOut(console);

            // iPhone7,2's row gives the Low profile, 30 fps and multi-blob shadows.
            Assert.Equal("Low", QualitySettings.names[QualitySettings.GetQualityLevel()]);
            Assert.Equal(30, Application.targetFrameRate);
            Assert.Contains("ModelName = iPhone7,2", log.ToString());
            Assert.Contains("ShadowsType = MultiBlob", log.ToString());
        }

        /// <summary>Rows match case-insensitively and whole; no match keeps detection.</summary>
        [Theory]
        [InlineData("IPHONE7,2", false, ShadowsType.MultiBlob, "Low", 30)]
        [InlineData("iPhone11,8", true, ShadowsType.Rendered, "High", 60)]
        [InlineData("MyiPhone7,2", false, ShadowsType.MultiBlob, "Very Low", 60)]
        public void Device_TakesTheFirstMatchingRowOverDetection(string model, bool antialiasing, ShadowsType shadows, string profile, int fps)
        {
            // The engine is reset so every case starts clean.
            Engine.Reset();
            // Image effects are off, so a model without a row falls back to detection; for
            // example, "MyiPhone7,2" contains the name but is not a whole match and gets Very Low
            // at 60 fps.
            var settings = OnDevice(model, imageEffects: false).Settings;

            Assert.Equal(antialiasing, settings.EnableAntialiasing);
            Assert.Equal(shadows, settings.ShadowsType);
            Assert.Equal(profile, settings.QualityProfile);
            Assert.Equal(fps, settings.TargetFPS);
        }

        /// <summary>A scene whose pool preloads two copies of an effect prefab.</summary>
        private static (PoolManager, GameObject, Transform) PoolScene(Action<GameObject> parts, bool withHeap = false)
        {
            var scene = TestScene.Create();
            // The heap only exists when asked for; without one the manager's heap field is set to
            // null.
            var heap = withHeap ? scene.Root("Heap").transform : null;
            var prefab = ExampleScene.Child(scene.Prefabs, "FX");
            prefab.AddComponent<PoolBehaviour>();
            prefab.AddComponent<PrefabFX>();
            parts(prefab);
            var pool = scene.Root("Pool");
            // Each entry preloads ObjectCount copies of the prefab (2 here) within a Capacity of
            // 4; the copies exist once Start has run.
            pool.AddComponent<PoolPreloadInterface>().PreloadData = new List<PoolPreloadData>
            {
                new PoolPreloadData(prefab) { Capacity = 4, ObjectCount = 2 }
            };
            var manager = pool.AddComponent<PoolManager>();
            ExampleScene.Set(manager, "_poolHeap", heap);
            scene.Start();
            return (manager, prefab, heap);
        }

        [Fact]
        public void PooledEffect_PlaysItsPartsAndGoesBackToThePoolWhenFinished()
        {
            var (pool, prefab, _) = PoolScene(fx =>
            {
                ExampleScene.Child(fx, "Flash").AddComponent<Animation>().AddState("Flash", 0.3f);
                ExampleScene.Child(fx, "Body").AddComponent<Animator>().SetState(0, new AnimatorStateInfo("Burst", "", 0.7f, 0.6f));
            });
            // One of the preloaded copies, played through the pool so it can give itself back.
            var copy = pool.Pop(prefab);
            var fx = copy.GetComponent<PrefabFX>();
            var finished = 0;
            fx.FinishedPlaying += f => finished++;

            fx.Play(pool);
            // After 5 steps the 0.3 s flash has ended; the effect keeps playing, and no finish has
            // been counted.
            TestScene.Step(5);
            // The flash is over; the body's state, restarted by Play, still runs.
            Assert.False(copy.GetComponentInChildren<Animation>().isPlaying);
            Assert.True(fx.IsPlaying);
            Assert.Equal(0, finished);
            TestScene.Step(3);

            // Three more steps end the body's state: the effect reports one finish and is back in
            // the pool, inactive and parked at local (-1024, -1024, 0).
            Assert.Equal(1, finished);
            Assert.False(copy.activeSelf);
            Assert.Equal(new Vector3(-1024f, -1024f, 0f), copy.transform.localPosition);
            // The next Pop hands back the same copy, so the effect really went back to the pool.
            Assert.Same(copy, pool.Pop(prefab));
        }

        [Fact]
        public void PrefabFX_Stop_EndsLoopingPartsAndGoesBackAtOnce()
        {
            var (pool, prefab, _) = PoolScene(fx =>
            {
                fx.AddComponent<ParticleSystem>();
                ExampleScene.Child(fx, "Glow").AddComponent<Animation>().AddState("Glow", 1f, loop: true);
            });
            var copy = pool.Pop(prefab);
            var fx = copy.GetComponent<PrefabFX>();
            fx.Play(pool);
            // A looping Glow and a particle system keep the effect playing however long it runs.
            TestScene.Step(30);
            Assert.True(fx.IsPlaying);

            // Stop(true) ends the looping parts and returns the copy right away, with no further
            // step.
            fx.Stop(true);

            Assert.False(fx.IsPlaying);
            Assert.False(copy.GetComponentInChildren<Animation>(true).isPlaying);
            Assert.False(copy.activeSelf);
        }

        [Fact]
        public void Pool_MakesCopiesPastThePreloadAndParksReturnsUnderTheHeap()
        {
            var (pool, prefab, heap) = PoolScene(fx => { }, withHeap: true);
            // The two preloaded copies start out parked under the heap.
            Assert.Equal(2, heap.childCount);

            // The third Pop goes past the preload of two and makes a new copy; all three are
            // registered with the pool, while the prefab itself is not.
            var copies = Enumerable.Range(0, 3).Select(i => pool.Pop(prefab)).ToList();
            Assert.Equal(3, copies.Distinct().Count());
            Assert.True(copies.All(pool.IsObjectRegistered));
            Assert.False(pool.IsObjectRegistered(prefab));

            pool.Push(copies[2], false, true);
            // A pushed copy goes back under the heap at local zero and is switched off.
            Assert.Same(heap, copies[2].transform.parent);
            Assert.Equal(Vector3.zero, copies[2].transform.localPosition);
            Assert.False(copies[2].activeSelf);
        }

        /// <summary>
        /// Calls the handler once per frame, as a component that owns an AnimatorStateHandler
        /// would.
        /// </summary>
        private class AnimatedOwner : MonoBehaviour
        {
            public AnimatorStateHandler Handler;

            private void Update()
            {
                Handler.Update();
            }
        }

        [Fact]
        public void AnimatorStateHandler_RunsHandlersAsItsOwnerUpdates()
        {
            var scene = TestScene.Create();
            var bear = scene.Root("Bear");
            var animator = bear.AddComponent<Animator>();
            // Idle has a flat curve; Jump's curve rises from 1 to 3, so the animator's speed
            // follows that curve while Jump runs.
            var handler = bear.AddComponent<AnimatedOwner>().Handler = new AnimatorStateHandler(animator, new List<SpeedCurveParameters>
            {
                new SpeedCurveParameters("Base Layer.Idle", new AnimationCurve(new Keyframe(0f, 1f))),
                new SpeedCurveParameters("Base Layer.Jump", new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 3f)))
            });
            var calls = new List<string>();
            handler.AddEnterHandler("Base Layer.Idle", () => calls.Add("enter idle"));
            Action once = null;
            once = () =>
            {
                calls.Add("once 0.2");
                // The handler removes itself while its entry's list is still being walked; the
                // later 0.5 entry must still run.
                handler.RemoveHandler("Base Layer.Idle", once); // while the entries after it still run
            };
            // Fires at normalized time 0.2 of Idle, and only on the first cycle because it removes
            // itself.
            handler.AddHandler("Base Layer.Idle", once, 0.2f);
            handler.AddHandler("Base Layer.Idle", () => calls.Add("idle 0.5"), 0.5f);
            handler.AddLeaveHandler("Base Layer.Idle", () => calls.Add("leave idle"));
            // Tagged handlers follow any state with that tag; Idle is tagged "Calm".
            handler.AddTaggedLeaveHandler("Calm", () => calls.Add("leave calm"));
            handler.AddEnterHandler("Base Layer.Jump", () => calls.Add("enter jump"));
            animator.SetState(0, new AnimatorStateInfo("Idle", "Calm", 0f, 1f, loop: true));

            scene.Start();
            TestScene.Step(15);
            // The animator moves into a transition: Idle is still current and Jump is next.
            animator.SetState(0, animator.GetCurrentAnimatorStateInfo(0), new AnimatorStateInfo("Jump", "", 0f, 1f));
            TestScene.Step(1);
            // The transition ends: Jump becomes the current state.
            animator.SetState(0, animator.GetNextAnimatorStateInfo(0));
            TestScene.Step(1);

            // Idle loops, so its 0.5 handler fires again after "enter jump" while the removed 0.2
            // one does not; the leave handlers, tagged first, come last.
            Assert.Equal(new[] { "enter idle", "once 0.2", "idle 0.5", "enter jump", "idle 0.5", "leave calm", "leave idle" }, calls);
            Assert.Equal(1.2f, animator.speed, 3);

            // A state with no curve must return the speed to 1.
            animator.SetState(0, new AnimatorStateInfo("Fall", "", 0f, 1f)); // a state with no curve: normal speed
            TestScene.Step(1);
            Assert.Equal(1f, animator.speed);
        }

        /// <summary>Handlers at 0.1, 0.9, 1.2: a looping state wraps at its end, others run on.</summary>
        [Theory]
        [InlineData(true, 0.8f, 1.3f, "9 1")]
        [InlineData(true, 2.4f, 3.1f, "9")]
        [InlineData(false, 0.8f, 1.3f, "9 12")]
        public void AnimatorState_FiresTimedHandlersAcrossTheLoopEnd(bool loop, float from, float to, string fired)
        {
            // A bare state, driven by hand by setting its info and calling Update.
            var state = new AnimatorState("Base Layer.Run", null);
            var calls = new List<string>();
            foreach (var time in new[] { 0.1f, 0.9f, 1.2f })
            {
                // Each handler logs its time times ten, so 0.1, 0.9 and 1.2 log "1", "9" and "12".
                state.AddHandler(time, () => calls.Add((time * 10).ToString("0")));
            }
            state.AnimatorStateInfo = new AnimatorStateInfo("Run", "", from, 1f, loop);
            // The first Update at the start time sets the baseline; clearing the log afterwards
            // keeps only what fires between from and to.
            state.Update();
            calls.Clear();

            state.AnimatorStateInfo = new AnimatorStateInfo("Run", "", to, 1f, loop);
            state.Update();

            // Looping from 0.8 to 1.3 passes 0.9, then wraps and passes 0.1, giving "9 1"; without
            // looping it runs on through 0.9 and 1.2, giving "9 12"; looping from 2.4 to 3.1 gives
            // only "9".
            Assert.Equal(fired, string.Join(" ", calls));
        }

        /// <summary>A 2x2 PNG (colour type 2: RGB, 0: grey), rows top-down.</summary>
        private static byte[] Png(int colorType, params byte[] pixels)
        {
            // Colour type 2 has three bytes per pixel and type 0 has one, so a 2-pixel row is 6 or
            // 2 bytes.
            var channels = colorType == 2 ? 3 : 1;
            var idat = new MemoryStream();
            // The image data is zlib-compressed; leaveOpen keeps idat readable once the stream is
            // disposed, which flushes the compressed data.
            using (var zlib = new ZLibStream(idat, CompressionLevel.Optimal, true))
            {
                for (var y = 0; y < 2; y++)
                {
                    // Each row starts with PNG filter byte 0 (no filter) before its raw pixels.
                    zlib.WriteByte(0);
                    zlib.Write(pixels, y * 2 * channels, 2 * channels);
                }
            }
            var png = new MemoryStream();
            // The 8-byte PNG file signature.
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            // IHDR: width 2 and height 2 as big-endian ints, then bit depth 8, the colour type,
            // and compression, filter and interlace all 0.
            Chunk(png, "IHDR", BigEndian(2).Concat(BigEndian(2)).Concat(new byte[] { 8, (byte)colorType, 0, 0, 0 }).ToArray());
            Chunk(png, "IDAT", idat.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        /// <summary>
        /// Writes one PNG chunk: big-endian data length, type and data, then the CRC-32 of type
        /// plus data.
        /// </summary>
        private static void Chunk(Stream png, string type, byte[] data)
        {
            var body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            // Bitwise CRC-32 with the reflected polynomial PNG uses: start at all ones, fold in
            // each byte low bit first, and invert at the end.
            var crc = 0xFFFFFFFFu;
            foreach (var b in body)
            {
                crc ^= b;
                for (var k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
                }
            }
            // The length counts only the data, not the four type bytes.
            png.Write(BigEndian(data.Length));
            png.Write(body);
            png.Write(BigEndian((int)~crc));
        }

        /// <summary>
        /// Most significant byte first, as PNG requires; for example 2 gives { 0, 0, 0, 2 }.
        /// </summary>
        private static byte[] BigEndian(int v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };

        /// <summary>Red, blue over green, white.</summary>
        private static readonly byte[] RgbPng = Png(2, 255, 0, 0, 0, 0, 255, 0, 255, 0, 255, 255, 255);

        /// <summary>
        /// Fills the asset's private fields by hand: a 2x2 RGB PNG plus the given alpha bytes and
        /// compression.
        /// </summary>
        private static T Compact<T>(byte[] alpha, CompactTexture.AlphaCompression compression) where T : CompactTexture
        {
            var asset = ScriptableObject.CreateInstance<T>();
            ExampleScene.Set(asset, "_width", 2);
            ExampleScene.Set(asset, "_height", 2);
            ExampleScene.Set(asset, "_rgbData", RgbPng);
            ExampleScene.Set(asset, "_alphaData", alpha);
            ExampleScene.Set(asset, "_alphaCompression", compression);
            return asset;
        }

        [Fact]
        public void CompactMaterial_LoadMaterial_TakesTheRgbImageWithItsPngAlpha()
        {
            // Grey alpha rows are 10, 20 on top and 30, 40 below, lined up with red and blue over
            // green and white.
            var asset = Compact<CompactMaterial>(Png(0, 10, 20, 30, 40), CompactTexture.AlphaCompression.Png);
            asset.Shader = Shader.Find("Unlit/Transparent");

            var material = asset.LoadMaterial();

            Assert.Same(asset.Shader, material.shader);
            var pixels = ((Texture2D)material.mainTexture).GetPixels32();
            // Bottom row first, as Unity stores it.
            Assert.Equal(new[] { new Color32(0, 255, 0, 30), new Color32(255, 255, 255, 40), new Color32(255, 0, 0, 10), new Color32(0, 0, 255, 20) }, pixels);
        }

        /// <summary>Raw alpha in pixel order; Zip is refused; no alpha keeps the image's.</summary>
        [Theory]
        [InlineData(CompactTexture.AlphaCompression.None, new byte[] { 1, 2, 3, 4 }, new byte[] { 1, 2, 3, 4 })]
        [InlineData(CompactTexture.AlphaCompression.Zip, new byte[] { 1, 2, 3, 4 }, new byte[] { 255, 255, 255, 255 })]
        [InlineData(CompactTexture.AlphaCompression.None, new byte[0], new byte[] { 255, 255, 255, 255 })]
        public void CompactTexture_LoadTexture_AppliesItsAlpha(CompactTexture.AlphaCompression compression, byte[] alpha, byte[] expected)
        {
            // Raw alpha is applied in GetPixels32 order; for Zip or an empty array every alpha
            // stays 255, as in the opaque RGB image.
            var texture = Compact<CompactTexture>(alpha, compression).LoadTexture();

            Assert.Equal(expected, texture.GetPixels32().Select(p => p.a));
        }
    }
}
