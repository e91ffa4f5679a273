/*
 * Exercises client gameplay and UI classes by building small GameObject trees with Node, stepping
 * frames by hand with PlayerLoop.Step, and reading results from components, from private members
 * reached by reflection, and from log lines checked with Env.Logged. Input, Application,
 * SystemInfo, UpdateMgr.instance and the singletons are static and shared between tests, so each
 * test that changes them restores them in a finally block, most often ending with
 * PlayerLoop.Clear. The ConfirmBox and ProgressBar skins are assembled child by child under the
 * exact names those classes look up, and the two SDK tests share Sdk and ClearSdk to set up and
 * undo the same static state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using GameClient.Base;
using GameClient.Base.ExtendComponent;
using GameClient.Base.FindRoad;
using GameClient.Base.TouchSystem;
using GameClient.PlatformSdk;
using GameLoader.Event;
using GameLoader.Tests;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace GameClient.Tests
{
    /// <summary>
    /// Pathfinding, touch input, loading bar, confirm dialog, platform SDK, timeout report, UI
    /// sorting, font, camera effects, test UI.
    /// </summary>
    public class GameTests
    {
        /// <summary>
        /// Reflection flags for the private instance members the tests reach: ConfirmBox.SetSkin,
        /// UpLoadLog.uploadUrl, and each camera effect's OnRenderImage and material fields.
        /// </summary>
        private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

        /// <summary>A child of parent (or a root) holding the given components.</summary>
        private static GameObject Node(string name, GameObject parent, params Type[] components)
        {
            GameObject go = new GameObject(name);
            // A null parent leaves the object at the scene root, which is how skins and top-level
            // objects are made.
            if (parent != null)
            {
                go.transform.SetParent(parent.transform);
            }
            // Components are added in the order given, so a Canvas comes before the
            // GraphicRaycaster and SortOrderedRenderAgent listed after it.
            foreach (Type t in components)
            {
                go.AddComponent(t);
            }
            return go;
        }

        /// <summary>A ConfirmBox on a skin with the children its SetSkin finds (no prefab loads here).</summary>
        private static ConfirmBox SkinnedConfirmBox(out GameObject skin)
        {
            ConfirmBox box = new ConfirmBox();
            skin = Node("ConfirmBox", null);
            GameObject panel = Node("Container_ConfirmBoxPanel", Node("Canvas", skin));
            Node("Label_msg", panel, typeof(Text));
            Node("Label_label", Node("Button_ok", panel, typeof(Button)), typeof(Text));
            Node("Label_label", Node("Button_cancel", panel, typeof(Button)), typeof(Text));
            // The skin goes in through the prefab property, and SetSkin is private, so both are
            // reached by reflection. Without the SetSkin call the box would have no bound label or
            // buttons.
            typeof(ConfirmBox).GetProperty("prefab").SetValue(box, skin);
            typeof(ConfirmBox).GetMethod("SetSkin", Private).Invoke(box, null);
            // The skin starts hidden so that tests can show that Show turns it on and that a
            // button press turns it off.
            skin.SetActive(false);
            return box;
        }

        /// <summary>A PlatformSdkMgr on the "Driver" object, with the loader's strings and a skinned exit dialog.</summary>
        private static PlatformSdkMgr Sdk(out GameObject dialog)
        {
            // Fills indexes lang0 to lang18. The dialogs these tests inspect read lang12, lang17
            // and lang18, so the list must reach at least index 18.
            UpdateMgr.instance.langList = Enumerable.Range(0, 19).Select(i => "lang" + i).ToArray();
            // The exit and init-failure prompts are expected on ConfirmBox.instance, which is why
            // the skinned box is installed there and handed back to the caller.
            ConfirmBox.instance = SkinnedConfirmBox(out dialog);
            return Node("Driver", null, typeof(PlatformSdkMgr)).GetComponent<PlatformSdkMgr>();
        }

        /// <summary>
        /// Puts back every static the SDK tests change: the Android call handler, the platform, the
        /// loader's strings and SDK flag, and both singletons. Otherwise a later test would still
        /// see an Android device or a stale instance.
        /// </summary>
        private static void ClearSdk()
        {
            AndroidJavaObject.callHandler = null;
            Application.platform = RuntimePlatform.LinuxPlayer;
            UpdateMgr.instance.langList = null;
            UpdateMgr.instance.isUsePlatformSdk = false;
            ConfirmBox.instance = null;
            PlatformSdkMgr.instance = null;
            PlayerLoop.Clear();
        }

        /// <summary>
        /// Ends with a slash so that child names can be appended directly, as in BarPanel +
        /// "Container_buttom".
        /// </summary>
        private const string BarPanel = "Canvas/Container_ProgressBarPanel/Container_ProgressBar/";

        /// <summary>A loading bar skin with the children its SetSkin finds; the background holds bg.</summary>
        private static GameObject ProgressBarSkin(params Type[] bg)
        {
            GameObject skin = Node("ProgressBar", null);
            GameObject canvas = Node("Canvas", skin, typeof(Canvas), typeof(RectTransform));
            // The canvas width drives the bar sizes. With this 1280 width and the 40-wide cap, the
            // body widths asserted later fit 1280·p − 40: 0.5 gives 600, 0.75 gives 920, 1 gives
            // 1240 and 1.5 gives 1880.
            canvas.GetComponent<RectTransform>().sizeDelta = new Vector2(1280, 720);
            GameObject bar = Node("Container_ProgressBar", Node("Container_ProgressBarPanel", canvas));
            // Gets the given components, if any. With none, LoadProgressBarBg must supply the
            // Image itself. With typeof(Image), an existing Image is reused.
            Node("Container_bg", bar, bg);
            GameObject bottom = Node("Container_buttom", bar);
            Node("Label_label", bottom, typeof(Text));
            Node("Image_jindu01", bottom, typeof(Image), typeof(RectTransform));
            // The cap and glow sizes feed the anchored positions asserted after
            // UpdateProgress(0.5f): cap at 600 and glow at 618.
            Node("Image_jindu02", bottom, typeof(Image), typeof(RectTransform)).GetComponent<RectTransform>().sizeDelta = new Vector2(40, 10);
            Node("Image_jinduguang", bottom, typeof(Image), typeof(RectTransform)).GetComponent<RectTransform>().sizeDelta = new Vector2(20, 10);
            return skin;
        }

        /// <summary>
        /// Reads the Text at a slash-separated path below root. Callers must pass a path that
        /// exists, or GetComponent is called on nothing.
        /// </summary>
        private static string Text(GameObject root, string path)
        {
            return root.transform.FindChild(path).GetComponent<Text>().text;
        }

        [Fact]
        public void Astar_FindsAPathByEachMethod_AndFixesOrRefusesEndpoints()
        {
            // 6x6, a wall at x = 2 for z = 0..3; cells are stored x outer, z inner.
            byte[] map = new byte[4 + 36];
            // Bytes 0 and 2 of the four-byte header hold the 6 and 6 of the 6x6 size. Cell bytes
            // start at offset 4.
            map[0] = 6;
            map[2] = 6;
            for (int z = 0; z < 4; z++)
            {
                // Cell (x, z) sits at 4 + x·6 + z, and 1 marks it blocked. For x = 2 and z = 3
                // that is byte 19. Cells z = 4 and z = 5 stay open, so a way round the wall
                // remains.
                map[4 + 2 * 6 + z] = 1;
            }
            // Written to disk so that LoadByPath is covered. The same bytes are later reloaded
            // from memory with LoadBytes.
            string file = Env.NewDir() + "/map.bytes";
            File.WriteAllBytes(file, map);
            Astar astar = new Astar();
            astar.LoadByPath(file);
            int[] lengths = new int[4];
            // Methods 0 to 3 must each return a flat x,z array that starts at (0,0), ends at (4,0)
            // and visits only open cells.
            for (int method = 0; method < 4; method++)
            {
                astar.pathMethod = method;
                int[] path = astar.findpath(0, 0, 4, 0);
                Assert.Equal(new[] { 0, 0 }, path.Take(2));
                Assert.Equal(new[] { 4, 0 }, path.Skip(path.Length - 2));
                for (int i = 0; i < path.Length; i += 2)
                {
                    Assert.True(astar.IsWay(path[i], path[i + 1]), "method " + method);
                    // Method 3 must move exactly one cell per step, diagonals included (Chebyshev
                    // distance 1), so it is the unsmoothed path. That is why it is the longest.
                    Assert.True(method != 3 || i == 0 || Math.Max(Math.Abs(path[i] - path[i - 2]), Math.Abs(path[i + 1] - path[i - 1])) == 1);
                }
                lengths[method] = path.Length;
            }
            // Floyd drops straight runs and shortcuts, the fixed path only straight runs.
            Assert.True(lengths[0] <= lengths[2] && lengths[2] < lengths[3], string.Join(",", lengths));

            // A blocked goal moves to the first open cell around it: (2,1) → (3,1).
            int[] moved = astar.findpath(0, 0, 2, 1);
            Assert.Equal(new[] { 3, 1 }, moved.Skip(moved.Length - 2));
            // Float coordinates resolve to cells: (1.6, 0.4) falls in the wall column x = 2 and
            // (0.4, 0.4) in open cell (0,0).
            Assert.False(astar.IsWay(1.6f, 0.4f));
            Assert.True(astar.IsWay(0.4f, 0.4f));
            // x = 6 is past the last column (0 to 5), so the point counts as not walkable.
            Assert.False(astar.IsWay(6f, 0f));

            // With both trace flags set, findpath logs the Floyd path together with its start and
            // end.
            astar.isTrace = astar.isTracePath = true;
            astar.pathMethod = 0;
            astar.findpath(0, 0, 4, 0);
            Assert.True(Env.Logged("floydPath [0,0]  [4,0]"));
            int drawn = Debug.drawnLines;
            // Seven points joined in order give six segments, so the drawn-line count rises by 6.
            astar.printPathList(new List<int> { 0, 0, 1, 0, 2, 0, 3, 0, 4, 0, 5, 0, 5, 1 }, Color.black);
            Assert.Equal(drawn + 6, Debug.drawnLines);
            // Only checked to run without throwing.
            astar.DrawBlockMap(1f);

            // A wall from edge to edge: no path.
            for (int z = 4; z < 6; z++)
            {
                // Blocking z = 4 and z = 5 closes column 2 from edge to edge, so no cell with x >
                // 2 can be reached from (0,0).
                map[4 + 2 * 6 + z] = 1;
            }
            astar.LoadBytes(map);
            Assert.Null(astar.findpath(0, 0, 4, 0));
            // A null map logs an error instead of throwing.
            astar.LoadBytes(null);
            Assert.True(Env.Logged("map block is null!"));
        }

        [Fact]
        public void TouchStrategies_ReadTheOtherFingerOrTheMouse()
        {
            GameObject es = Node("EventSystem", null, typeof(EventSystem));
            // Marks pointer 1 as over a UI object, so a touch by finger 1 counts as touching UI.
            es.GetComponent<EventSystem>().pointersOverGameObject.Add(1);
            try
            {
                MobileTouchStrategy mobile = new MobileTouchStrategy();
                Input.touches = new[] { new Touch { fingerId = 1, position = new Vector2(10, 20), phase = TouchPhase.Began } };
                // The argument names a finger to exclude. Finger 0 is absent here, so finger 1's
                // touch is read. Began is phase 0.
                mobile.UpdateTouch(0);
                Assert.Equal(new object[] { 10f, 20f, 0, 1 }, new object[] { mobile.touchX, mobile.touchY, mobile.touchPhase, mobile.touchFingerId });
                Assert.True(mobile.ProcessTouchingUI(0));
                // The one touch is the excluded finger: no touch.
                mobile.UpdateTouch(1);
                // With no usable touch, x resets to 0 and phase and finger to -1, so IsTouchingUp
                // has nothing to report.
                Assert.Equal(new object[] { 0f, -1, -1 }, new object[] { mobile.touchX, mobile.touchPhase, mobile.touchFingerId });
                Assert.False(mobile.IsTouchingUp());

                // Two touches: the one that is not fingerId; it ends, and the UI hold is released.
                Input.touches = new[]
                {
                    new Touch { fingerId = 0, position = new Vector2(1, 1), phase = TouchPhase.Moved },
                    new Touch { fingerId = 1, position = new Vector2(30, 40), phase = TouchPhase.Ended },
                };
                mobile.UpdateTouch(0);
                // Phase 3 is TouchPhase.Ended, which is what makes IsTouchingUp true.
                Assert.Equal(new object[] { 30f, 40f, 3, 1 }, new object[] { mobile.touchX, mobile.touchY, mobile.touchPhase, mobile.touchFingerId });
                Assert.True(mobile.IsTouchingUp());
                Assert.True(mobile.ProcessTouchingUI(0));
                mobile.ReleaseTouchingUI(0);
                // After ReleaseTouchingUI the check reports false, even though pointer 1 is still
                // marked over UI.
                Assert.False(mobile.ProcessTouchingUI(0));

                // More than two touches are ignored: the last values stay.
                Input.touches = new Touch[3];
                mobile.UpdateTouch(0);
                Assert.Equal(30f, mobile.touchX);
                Assert.False(mobile.IsTouchingUp());

                PCTouchStrategy pc = new PCTouchStrategy();
                // For the PC strategy, mouse button 1 held counts as a touch at the mouse position
                // with phase 0.
                Input.mouseButtonsHeld.Add(1);
                Input.mousePosition = new Vector3(7, 8, 0);
                pc.UpdateTouch(0);
                Assert.Equal(new object[] { 7f, 8f, 0 }, new object[] { pc.touchX, pc.touchY, pc.touchPhase });
                Input.mouseButtonsHeld.Clear();
                // Releasing the button clears the position and phase as the mobile strategy does,
                // and reports touching up.
                Input.mouseButtonsUp.Add(1);
                pc.UpdateTouch(0);
                Assert.Equal(new object[] { 0f, -1, -1 }, new object[] { pc.touchX, pc.touchPhase, pc.touchFingerId });
                Assert.True(pc.IsTouchingUp());
            }
            finally
            {
                // Input is static, so touches and mouse sets are emptied for the tests that
                // follow.
                Input.touches = new Touch[0];
                Input.mouseButtonsHeld.Clear();
                Input.mouseButtonsUp.Clear();
                PlayerLoop.Clear();
            }
        }

        [Fact]
        public void ProgressBar_ShowsPercentGroupAndTipOnItsSkin()
        {
            string dir = Env.NewDir();
            // The background picture LoadProgressBarBg reads later. Both data paths point at this
            // directory so it is found there.
            Env.Write(dir, "Resources/Image/ditu.png", "png");
            Application.dataPath = dir;
            Application.persistentDataPath = dir;
            try
            {
                ProgressBar bar = new ProgressBar();
                Assert.Null(bar.prefab);
                // With no skin bound, UpdateProgress must not throw.
                bar.UpdateProgress(0.5f);

                GameObject skin = ProgressBarSkin();
                GameObject bottom = skin.transform.FindChild(BarPanel + "Container_buttom").gameObject;
                RectTransform body = bottom.transform.FindChild("Image_jindu01").GetComponent<RectTransform>();
                RectTransform cap = bottom.transform.FindChild("Image_jindu02").GetComponent<RectTransform>();
                RectTransform glow = bottom.transform.FindChild("Image_jinduguang").GetComponent<RectTransform>();
                const string label = BarPanel + "Container_buttom/Label_label";

                bar.UpdateSkin(skin);
                Assert.Equal("0%", Text(skin, label));
                // UpdateSkin gives the label an Outline with a 2,2 effect distance.
                Assert.Equal(new Vector2(2, 2), skin.transform.FindChild(label).GetComponent<Outline>().effectDistance);
                bar.UpdateProgress(0.5f);
                Assert.Equal("50%", Text(skin, label));
                // At 0.5 the cap is placed at the body's right end, 600, and the glow at 618.
                Assert.Equal(new[] { 600f, 618f, 600f }, new[] { cap.anchoredPosition.x, glow.anchoredPosition.x, body.sizeDelta.x });
                bar.UpdateTip("Loading");
                Assert.Equal("Loading 50%", Text(skin, label));
                bar.UpdateProgress(0.999f);
                // 0.999 shows 99%: the percentage is truncated, not rounded.
                Assert.Equal("Loading 99%", Text(skin, label));
                // Values above 1 show 100% and the body stops at 1240. Values below 0 show 0% with
                // an empty body.
                bar.UpdateProgress(1.7f);
                Assert.Equal("Loading 100%", Text(skin, label));
                Assert.Equal(1240f, body.sizeDelta.x);
                bar.UpdateProgress(-1f);
                Assert.Equal("Loading 0%", Text(skin, label));
                Assert.Equal(0f, body.sizeDelta.x);

                // Group progress 3/4 acts as 0.75 for the width, 1280·0.75 − 40 = 920, and shows
                // the count instead of a percentage.
                bar.UpdateGroupProgress(3, 4);
                Assert.Equal("Loading (3/4)", Text(skin, label));
                Assert.Equal(920f, body.sizeDelta.x);
                // An empty tip leaves only the count, with no leading space.
                bar.UpdateTip("");
                Assert.Equal("(3/4)", Text(skin, label));

                // The account check shows the tip alone and does not clamp.
                UpdateMgr.instance.isIosCheckState = true;
                bar.UpdateTip("Checking");
                Assert.Equal("Checking", Text(skin, label));
                bar.UpdateIosCheckProgress(1.5f);
                // 1.5 gives 1280·1.5 − 40 = 1880, past the full 1240 width, because the check
                // state skips clamping.
                Assert.Equal(1880f, body.sizeDelta.x);
                UpdateMgr.instance.isIosCheckState = false;
                bar.UpdateProgressType(0);

                bar.Close();
                Assert.False(skin.activeSelf);
                bar.Show();
                Assert.True(skin.activeSelf);
                // Hides only the bottom row with the label and bar; the skin itself stays active.
                bar.VisableContent(false);
                Assert.False(bottom.activeSelf);
                bar.LoadProgressBarBg();
                Assert.NotNull(skin.transform.FindChild(BarPanel + "Container_bg").GetComponent<Image>().sprite);

                // A new skin destroys the old; its background already holds an Image, which shows the picture.
                GameObject next = ProgressBarSkin(typeof(Image));
                bar.UpdateSkin(next);
                // Unity's overloaded == reports a destroyed object as null, though the reference
                // is still set.
                Assert.True(skin == null);
                bar.LoadProgressBarBg();
                Assert.NotNull(next.transform.FindChild(BarPanel + "Container_bg").GetComponent<Image>().sprite);

                bar.UpdateSkin(null);
                Assert.True(Env.Logged("[ProgressBar]皮肤为空"));
                // After Dispose the prefab is gone and later calls leave the last skin alone, so
                // its label keeps the 0% that UpdateSkin(next) wrote.
                bar.Dispose();
                Assert.Null(bar.prefab);
                bar.UpdateTip("after");
                Assert.Equal("0%", Text(next, label));
            }
            finally
            {
                // Restores the check flag and both data paths so later tests read their normal
                // directories.
                UpdateMgr.instance.isIosCheckState = false;
                Application.dataPath = Env.Root + "/Assets";
                Application.persistentDataPath = Env.Root;
                PlayerLoop.Clear();
            }
        }

        [Fact]
        public void ConfirmBox_ItsButtonsGiveTheAnswerOnce()
        {
            try
            {
                Assert.Null(new ConfirmBox().prefab);
                List<bool> answers = new List<bool>();
                GameObject skin;
                ConfirmBox box = SkinnedConfirmBox(out skin);
                Transform panel = skin.transform.FindChild("Canvas/Container_ConfirmBoxPanel");
                Button ok = panel.FindChild("Button_ok").GetComponent<Button>();
                Button cancel = panel.FindChild("Button_cancel").GetComponent<Button>();
                // The last argument false hides the cancel button. The answers go straight into
                // the list.
                box.Show("Sure?", answers.Add, "Yes", "No", false);
                Assert.True(skin.activeSelf);
                Assert.Equal("Sure?", Text(skin, "Canvas/Container_ConfirmBoxPanel/Label_msg"));
                Assert.Equal("Yes", Text(skin, "Canvas/Container_ConfirmBoxPanel/Button_ok/Label_label"));
                Assert.False(cancel.gameObject.activeSelf);
                // Its onClick still runs while hidden. It answers false and closes the box.
                cancel.onClick.Invoke();
                Assert.False(skin.activeSelf);
                // The first answer has used up the callback, so this press adds nothing to the
                // list.
                ok.onClick.Invoke();
                // The callback may show the box again.
                box.Show("Again?", a => { answers.Add(a); box.Show("Third?", answers.Add, "OK", "Cancel", true); }, "OK", "Cancel", true);
                ok.onClick.Invoke();
                // The box is open again because the callback's second Show ran after ok closed it.
                // Closing first and calling back second lets a callback chain dialogs.
                Assert.True(skin.activeSelf);
                cancel.onClick.Invoke();
                // false from the first cancel, true from "Again?", and false from cancelling
                // "Third?".
                Assert.Equal(new[] { false, true, false }, answers);
            }
            finally
            {
                PlayerLoop.Clear();
            }
        }

        [Fact]
        public void PlatformSdkMgr_OffADevice_AnswersAtOnce_AndEscapeAsksToExit()
        {
            try
            {
                GameObject skin;
                PlatformSdkMgr sdk = Sdk(out skin);
                // Off Android (the platform here is LinuxPlayer) the SDK is not used, so each call
                // below answers at once with an empty value.
                Assert.False(sdk.isUseSDK);
                bool? inited = null;
                // Invoked synchronously with false instead of waiting for a native callback.
                sdk.InitSDK(ok => inited = ok);
                Assert.False(inited.Value);
                Assert.Null(sdk.GetSDKID());
                Assert.Null(sdk.GetFileContent("a.txt"));
                Assert.Equal("", sdk.GetSDCardPath());
                Assert.Equal("", sdk.InvokeSDK2(PlatformSdkMgr.GM_VERSION_NAME, "", true));
                Assert.True(Env.Logged("[InvokeSDK] message="));
                // GetJsonValue returns the "value" field. Empty text, a missing field and
                // malformed JSON all give null rather than an exception.
                Assert.Equal("v1", sdk.GetJsonValue("{\"value\":\"v1\"}"));
                Assert.Null(sdk.GetJsonValue(""));
                Assert.Null(sdk.GetJsonValue("{}"));
                Assert.Null(sdk.GetJsonValue("{bad"));

                // Escape goes to the exit handler Lua sets when there is one, else to the exit dialog.
                LuaInterface.LuaState lua = new LuaInterface.LuaState();
                LuaBinder.Bind(lua);
                // Lua sets the handler on the same instance through the bound class, and each call
                // increments Exits.
                lua.LuaDoString("Exits = 0 GameClient.PlatformSdk.PlatformSdkMgr.instance.luaExitHandler = function() Exits = Exits + 1 end");
                Input.keysDown.Add(KeyCode.Escape);
                // One Step handles the pressed Escape. The handler is called once and the dialog
                // stays hidden.
                PlayerLoop.Step();
                Assert.Equal(1.0, lua.LuaDoString("return Exits")[0]);
                Assert.False(skin.activeSelf);
                sdk.luaExitHandler = null;
                lua.Dispose();
                Input.keysDown.Add(KeyCode.Escape);
                PlayerLoop.Step();
                // With no Lua handler, Escape opens the exit dialog with loader strings 17
                // (message) and 18 (cancel label).
                Assert.Equal("lang17", Text(skin, "Canvas/Container_ConfirmBoxPanel/Label_msg"));
                Assert.Equal("lang18", Text(skin, "Canvas/Container_ConfirmBoxPanel/Button_cancel/Label_label"));
                // Cancelling only closes the dialog. OK after a fresh Escape requests quit.
                ConfirmBox.instance.OnCancel();
                Assert.False(Application.isQuitRequested);
                Input.keysDown.Add(KeyCode.Escape);
                PlayerLoop.Step();
                ConfirmBox.instance.OnOk();
                Assert.True(Application.isQuitRequested);
            }
            finally
            {
                ClearSdk();
            }
        }

        [Fact]
        public void PlatformSdkMgr_OnAndroid_CallsTheActivity_AndTakesItsCallbacks()
        {
            List<string> calls = new List<string>();
            // Records each native call as method name plus its first two arguments, and answers
            // every call with JSON whose value is sdk7.
            AndroidJavaObject.callHandler = (method, args) =>
            {
                calls.Add(method + " " + args[0] + " " + args[1]);
                return "{\"value\":\"sdk7\"}";
            };
            // On Android the SDK is used, and GetSDKID reads the value out of the native reply.
            Application.platform = RuntimePlatform.Android;
            try
            {
                GameObject skin;
                PlatformSdkMgr sdk = Sdk(out skin);
                Assert.True(sdk.isUseSDK);
                Assert.Equal("sdk7", sdk.GetSDKID());
                bool? inited = null;
                sdk.InitSDK(ok => inited = ok);
                Assert.Null(inited);
                // InitSDK makes native calls 4, 5 with init_param, and 501, then waits: the
                // callback stays unset until InitCallback arrives.
                Assert.Equal(new[] { "gameCall 4 ", "gameCall 5 " + PlatformSdkMgr.init_param, "gameCall 501 " }, calls);

                // The native side answers through the game object: a failed init asks to exit.
                PlayerLoop.Broadcast("InitCallback", "{\"code\":\"11001\"}");
                Assert.Equal("lang12", Text(skin, "Canvas/Container_ConfirmBoxPanel/Label_msg"));
                ConfirmBox.instance.OnCancel();
                PlayerLoop.Broadcast("InitCallback", "{\"code\":\"11000\"}");
                // Code 11000 twice: exactly two more calls follow (44, then 5 with bus_param), so
                // the repeated success triggers no second round.
                PlayerLoop.Broadcast("InitCallback", "{\"code\":\"11000\"}");
                Assert.True(inited.Value);
                Assert.Equal(new[] { "gameCall 44 ", "gameCall 5 " + PlatformSdkMgr.bus_param }, calls.Skip(3));

                string business = null;
                sdk.luaSDKHandler = json => business = json;
                // SdkCallback hands its JSON unchanged to the handler Lua registered.
                PlayerLoop.Broadcast("SdkCallback", "{\"code\":\"7\"}");
                Assert.Equal("{\"code\":\"7\"}", business);

                // A weak call goes out only once the SDK is in use; Exit is weak.
                calls.Clear();
                // Call 9 is weak: while isUsePlatformSdk is false it returns "" and nothing is
                // sent. Once true, the raw native reply comes back.
                Assert.Equal("", sdk.InvokeSDK(9, "w"));
                UpdateMgr.instance.isUsePlatformSdk = true;
                Assert.Equal("{\"value\":\"sdk7\"}", sdk.InvokeSDK(9, "w"));
                // Exit sends weak call 41, which goes out because the flag is now set, and then
                // requests quit.
                sdk.Exit();
                Assert.Equal(new[] { "gameCall 9 w", "gameCall 41 " }, calls);
                Assert.True(Application.isQuitRequested);
            }
            finally
            {
                ClearSdk();
            }
        }

        [Fact]
        public void UpLoadLog_OnTimeout_UploadsAndCallsBackOnce()
        {
            // Port 0 lets the system pick a free loopback port, which is read back into the upload
            // address.
            TcpListener server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            // Accepts a single connection, reads only the request line, answers 200 with an empty
            // body, and returns that line for the assertion.
            Task<string> request = Task.Run(() =>
            {
                using (TcpClient client = server.AcceptTcpClient())
                using (StreamReader reader = new StreamReader(client.GetStream()))
                {
                    string line = reader.ReadLine();
                    byte[] reply = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                    client.GetStream().Write(reply, 0, reply.Length);
                    return line;
                }
            });
            UpLoadLog log = UpLoadLog.instance;
            // The address is a private field naming a placeholder host: pointed at the loopback server.
            FieldInfo url = typeof(UpLoadLog).GetField("uploadUrl", Private);
            object placeholder = url.GetValue(log);
            // {0} is the type, {1} the message and {2} the date, in the same order as the query
            // asserted below.
            url.SetValue(log, "http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port + "/log?type={0}&msg={1}&date={2}");
            EditorClient.Start();
            try
            {
                List<string> fired = new List<string>();
                log.RegisterCheckTimeout((int)UpLoadLogType.pkg, (type, ms) => fired.Add("replaced"));
                // Only the initSDK callback fires later, so this second registration replaces the
                // pkg one instead of adding to it.
                log.RegisterCheckTimeout((int)UpLoadLogType.initSDK, (type, ms) => fired.Add("type" + type));
                PlayerLoop.Step();
                // One step under the default timeout (15000, restored below) does not fire.
                Assert.Empty(fired);
                log.timeout = 0;
                PlayerLoop.Step();
                PlayerLoop.Step();
                // With timeout 0 the check fires on a later step, exactly once, with type 3.
                Assert.Equal(new[] { "type3" }, fired);
                Assert.True(Env.Logged("[UpLoadLog-OnTimeout()] initSDK type=3,timeout="));
                Assert.True(request.Wait(5000));
                // The request line carries type 3 and the URL-encoded message "initSDK timeout".
                Assert.StartsWith("GET /log?type=3&msg=initSDK%20timeout", request.Result);

                log.RegisterCheckTimeout((int)UpLoadLogType.cfg, (type, ms) => fired.Add("removed"));
                // RemoveCheckTimeout drops the pending check, so the cfg callback never runs and
                // the list still holds one entry.
                log.RemoveCheckTimeout();
                PlayerLoop.Step();
                Assert.Single(fired);
            }
            finally
            {
                // Restores the singleton's check, timeout and address before the server closes, so
                // later tests use the usual settings.
                log.RemoveCheckTimeout();
                log.timeout = 15000;
                url.SetValue(log, placeholder);
                server.Stop();
                EditorClient.Stop();
            }
        }

        [Fact]
        public void SortOrderedRenderAgent_OrdersEachRootOnTheNextLateUpdate()
        {
            try
            {
                GameObject root = Node("root", null);
                GameObject root2 = Node("root2", null);
                Canvas first = Node("first", root, typeof(Canvas), typeof(GraphicRaycaster), typeof(SortOrderedRenderAgent)).GetComponent<Canvas>();
                GameObject plain = Node("plain", root, typeof(SortOrderedRenderAgent));
                Renderer shown = Node("shown", plain, typeof(Renderer)).GetComponent<Renderer>();
                Renderer hidden = Node("hidden", plain, typeof(Renderer)).GetComponent<Renderer>();
                hidden.sortingOrder = 7;
                hidden.gameObject.SetActive(false);
                Node("off", root, typeof(Canvas), typeof(GraphicRaycaster), typeof(SortOrderedRenderAgent)).SetActive(false);
                Canvas third = Node("third", root, typeof(Canvas), typeof(GraphicRaycaster), typeof(SortOrderedRenderAgent)).GetComponent<Canvas>();
                Canvas other = Node("other", root2, typeof(Canvas), typeof(GraphicRaycaster), typeof(SortOrderedRenderAgent)).GetComponent<Canvas>();
                other.sortingOrder = 5;

                // Without uiRoot nothing is ordered.
                SortOrderedRenderAgent.uiRoot = null;
                // With no uiRoot, a rebuild and a step leave every order as it was, so other keeps
                // its 5.
                SortOrderedRenderAgent.RebuildAll();
                PlayerLoop.Step();
                Assert.Equal(5, other.sortingOrder);

                SortOrderedRenderAgent.uiRoot = root;
                SortOrderedRenderAgent.uiRoot2 = root2;
                // Setting the roots alone reorders nothing. RebuildAll is not applied at once
                // either, only on the next step's late update.
                PlayerLoop.Step();
                Assert.Equal(5, other.sortingOrder);
                SortOrderedRenderAgent.RebuildAll();
                Assert.Equal(5, other.sortingOrder);
                PlayerLoop.Step();
                // Under root the active agents number 0, 1, 2 in child order. The inactive off
                // canvas is skipped, and root2 counts again from 0. The hidden renderer, being
                // inactive, keeps its 7.
                Assert.Equal(new[] { 0, 1, 2, 0, 7 }, new[] { first.sortingOrder, shown.sortingOrder, third.sortingOrder, other.sortingOrder, hidden.sortingOrder });
                // Ordered canvases get overrideSorting so that their own sortingOrder takes
                // effect.
                Assert.True(first.overrideSorting && third.overrideSorting);
                // A non-canvas agent records its slot in order and passes it to the renderers
                // below it.
                Assert.Equal(1, plain.GetComponent<SortOrderedRenderAgent>().order);
            }
            finally
            {
                SortOrderedRenderAgent.uiRoot = SortOrderedRenderAgent.uiRoot2 = null;
                PlayerLoop.Clear();
            }
        }

        [Fact]
        public void FontRebuildTracker_LoadsTheDefaultFontWhenShipped()
        {
            string repo = AppContext.BaseDirectory;
            // Climbs from the test binary's directory until it reaches the one holding
            // GameClient/Assets, where the shipped font lives.
            while (!Directory.Exists(Path.Combine(repo, "GameClient", "Assets")))
            {
                repo = Path.GetDirectoryName(repo);
            }
            string noFont = Env.NewDir();
            // A data directory that has the character list but no font file.
            Env.Write(noFont, "Resources/Font/cn/charactes.txt", "abc");
            try
            {
                Application.dataPath = Path.Combine(repo, "GameClient", "Assets");
                // Adding the component looks up the default font under the current dataPath.
                Node("font", null, typeof(FontRebuildTracker));
                Assert.Equal("MicrosoftYaHei_unicode", FontRebuildTracker.DefaultFont.name);
                Application.dataPath = noFont;
                Node("font", null, typeof(FontRebuildTracker));
                // Without the font file, DefaultFont is left null.
                Assert.Null(FontRebuildTracker.DefaultFont);
            }
            finally
            {
                Application.dataPath = Env.Root + "/Assets";
                PlayerLoop.Clear();
            }
        }

        /// <summary>
        /// Runs the effect's private OnRenderImage from src into a fresh temporary target, then
        /// returns the private material field named by material.
        /// </summary>
        private static Material Render(MonoBehaviour effect, string material, RenderTexture src)
        {
            effect.GetType().GetMethod("OnRenderImage", Private).Invoke(effect, new object[] { src, RenderTexture.GetTemporary(src.width, src.height, 0) });
            return (Material)effect.GetType().GetField(material, Private).GetValue(effect);
        }

        [Fact]
        public void CameraEffects_SetTheirMaterialsWhenRendering()
        {
            RenderTexture src = RenderTexture.GetTemporary(1920, 1080, 0);
            try
            {
                // A null GetShader makes ChangeColor use its default shader lookup.
                ChangeColor.GetShader = null;
                ChangeColor color = Node("camera", null, typeof(ChangeColor)).GetComponent<ChangeColor>();
                color._Hue = 0.25f;
                color._Saturation = 0.1f;
                color._Contrast = 0.3f;
                // The step runs the component's start-up, which creates the material before
                // rendering.
                PlayerLoop.Step();
                Material m = Render(color, "_ChangeColor", src);
                // Hue 0.25 arrives as 1.5 (·6) and saturation as given. Contrast 0.3 becomes 1.3
                // (1 + c).
                Assert.Equal(new[] { 1.5f, 0.1f, 0f }, new[] { m.GetFloat("_Hue"), m.GetFloat("_Saturation"), m.GetFloat("_Value") });
                Assert.Equal(1.3, m.GetFloat("_Contrast"), 5);
                // Rendering switches the source texture to point filtering.
                Assert.Equal(FilterMode.Point, src.filterMode);
                ChangeColor.GetShader = name => null;
                // Init fails when the lookup finds no shader, and again when the shader found is
                // unsupported.
                Assert.False(color.Init());
                ChangeColor.GetShader = name => { Shader s = Shader.Find(name); s.isSupported = false; return s; };
                Assert.False(color.Init());

                RadicalBlur blur = Node("camera", null, typeof(RadicalBlur)).GetComponent<RadicalBlur>();
                PlayerLoop.Step();
                m = Render(blur, "_RadicalBlur", src);
                // _WidthScale is the source's width over its height, 1920/1080.
                Assert.Equal(1920f / 1080f, m.GetFloat("_WidthScale"), 4);
                Assert.Equal(2.5, m.GetVector("_Vary").x, 4);
                Assert.Equal(-0.125, m.GetVector("_Vary").y, 4);
                Assert.Equal(0.005f, m.GetFloat("_Step"));
                // The downsample offset is one source pixel in x, 1/1920.
                Assert.Equal(1f / 1920f, Render(blur, "_Downsample", src).GetVector("_Offset").x, 6);
                Texture blurred = Render(blur, "_Combine", src).GetTexture("_Blur");
                Assert.Equal(new[] { 480, 480 }, new[] { blurred.width, blurred.height });
                // Without image effects Init fails; the image passes through unblurred.
                SystemInfo.supportsImageEffects = false;
                // A new component started with image effects off fails Init, so its blur material
                // is never created.
                blur = Node("camera", null, typeof(RadicalBlur)).GetComponent<RadicalBlur>();
                PlayerLoop.Step();
                Assert.Null(Render(blur, "_RadicalBlur", src));
                SystemInfo.supportsImageEffects = true;

                Ripple ripple = Node("camera", null, typeof(Ripple)).GetComponent<Ripple>();
                // With a lookup that finds nothing, Restart cannot enable the ripple. With
                // Shader.Find it can.
                ripple.Init(name => null);
                ripple.Restart();
                Assert.False(ripple.enabled);
                ripple.Init(Shader.Find);
                ripple.Restart();
                Assert.True(ripple.enabled);
                // A short sleep so the next step's Time.deltaTime is above zero for the amplitude
                // check.
                Thread.Sleep(20);
                PlayerLoop.Step();
                m = Render(ripple, "_RippleMat", src);
                Assert.Equal(new[] { 0.5f * Time.deltaTime, 2f / 0.6f, 0.04f }, new[] { m.GetVector("_Amplitude").x, m.GetVector("_Amplitude").y, m.GetVector("_Amplitude").z });
                Assert.Equal(-70f, m.GetVector("_Phase").x);
                // The ring stops itself once past the screen's diagonal.
                ripple._Speed = 1e6f;
                Render(ripple, "_RippleMat", src);
                Assert.False(ripple.enabled);
            }
            finally
            {
                // Restores the shader lookup and image-effect support for the tests that follow.
                ChangeColor.GetShader = null;
                SystemInfo.supportsImageEffects = true;
                PlayerLoop.Clear();
            }
        }

        [Fact]
        public void FpsEvent_ShowsAndHidesTestCaseUI()
        {
            // Start returns the Driver, whose object later holds the TestCaseUI.
            Driver driver = EditorClient.Start();
            try
            {
                // Shown with the real-time clock (stepped by Driver) past its first second.
                Assert.True(Env.WaitFor(() => RealTime.GetInstance().time > 1, PlayerLoop.Step));
                // The event with "fps" shows the test UI in fps mode on the driver's object.
                CSEventDispatcher.instance.TriggerEvent("Event_GUI_fps", "fps");
                TestCaseUI ui = driver.GetComponent<TestCaseUI>();
                Assert.Equal("fps", ui.showType);
                Assert.True(Env.WaitFor(() => ui.text != "", PlayerLoop.Step));
                // The first span is a second of shown frames (about 100 here), not the time since start.
                Assert.True(ui.fps > 10, ui.text);
                Assert.StartsWith("fps:", ui.text);

                // An empty show type clears the text on the next step.
                CSEventDispatcher.instance.TriggerEvent("Event_GUI_fps", "");
                PlayerLoop.Step();
                Assert.Equal("", ui.text);
                CSEventDispatcher.instance.TriggerEvent("Event_GUI_fps", "fps");
                // Showing fps again reuses the existing TestCaseUI instead of adding a second one.
                Assert.Single(driver.gameObject.GetComponents<TestCaseUI>());
                Assert.Equal("fps", ui.showType);
            }
            finally
            {
                EditorClient.Stop();
            }
        }
    }
}
