/*
 * Shows a loading screen: a prefab is loaded from Resources, kept alive across scene loads, and
 * its label and three bar images are found and cached by SetSkin. Progress comes in through
 * UpdateProgress (clamped fraction), UpdateGroupProgress (a cur/total count) or
 * UpdateIosCheckProgress. Each stores the fraction, and all but the last let UpdateTip rewrite the
 * label according to progressType before Refresh moves and resizes the bar images.
 * LoadProgressBarBg picks a background from a downloaded file, then an SDK file, then a bundled
 * texture, and OnLoadNewestBg turns it into a sprite. UpdateSkin swaps prefabs by destroying the
 * old one, clearing references with Dispose, and rebinding with SetSkin.
 */
using GameClient.Base.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.IO;
using GameLoader;

namespace GameClient.Base
{
    /// <summary>
    /// Loading screen bar; skin nodes are looked up by fixed child paths, so renaming them in the
    /// prefab breaks SetSkin.
    /// </summary>
    class ProgressBar
    {
        /// <summary>
        /// LoadProgressBarBg looks for this file name first, under
        /// persistentDataPath/RunResource/Resources.
        /// </summary>
        private const string newestBgName = "LoadingBg.png.u";
        /// <summary>
        /// Design resolution; it is the fallback canvas size and the basis of the ratios in
        /// GetScale.
        /// </summary>
        public const int PANEL_WIDTH = 1280;
        public const int PANEL_HEIGHT = 720;
        /// <summary>
        /// Prefixed to local paths so HttpUtils.LoadWwwTexture2D reads them as file URLs.
        /// </summary>
        private const string fileHeader = "file://";

        private Image imageBg;
        private GameObject goBg;
        //有新版的话，取新版图片，没有的话取资源包中默认图片
        private Texture2D newestBg;
        private Text labProgress;
        /// <summary>
        /// Fraction of the bar that is filled; Refresh multiplies it by canvasW to get a pixel
        /// width.
        /// </summary>
        private float progress = 0;
        private int curNum;
        private int totalNum;
        //进度条的类型
        private int progressType = 0;
        private Image image01;
        private Image image02;
        private Image image03;
        private Transform tranBottm;
        private RectTransform rectTran01;
        private RectTransform rectTran02;
        private RectTransform rectTran03;
        /// <summary>
        /// Design widths of the cap and glow images, read once in SetSkin before Refresh has moved
        /// anything.
        /// </summary>
        private float image02InitWidth;
        private float image03InitWidth;
        private Outline labOutline;

        internal static ProgressBar instance = null;
        //加载过程中显示的小云彩
        internal Transform tranCloudPanel = null;
        //当前显示提示信息
        private string curTips = string.Empty;
        //canvas的宽高
        private float canvasW = PANEL_WIDTH;
        private float canvasH = PANEL_HEIGHT;
        //新背景图的初始宽度
        private int bgWidth = PANEL_WIDTH;
        //进度条图片
        private int imageW = 1600;
        private int imageH = 1000;

        private bool isUpdate = true;

        /// <summary>
        /// Reused scratch vector for positions and pivots.
        /// </summary>
        private Vector2 tempVector = Vector2.zero;

        /// <summary>
        /// The skin is loaded and bound here, so a usable prefab exists as soon as the object is
        /// built.
        /// </summary>
        public ProgressBar()
        {
            LoadDefaultSkin();
        }

        /// <summary>
        /// 进度条预设
        /// </summary>
        /// <value>The prefab.</value>
        public GameObject prefab
        {
            get;
            private set;
        }

        //读取预设的资源
        private void LoadDefaultSkin()
        {
            // If the prefab is missing, prefab stays null and every update method returns early.
            Object obj = Resources.Load("Dialog/ProgressBar", typeof(GameObject));
            if (obj != null)
            {
                prefab = (GameObject)Object.Instantiate(obj);
                prefab.name = "ProgressBar";
                // Survives scene loads, so the bar stays on screen while scenes change.
                Object.DontDestroyOnLoad(prefab);
                obj = null;
                SetSkin();
                return;
            }
        }

        //设置皮肤
        private void SetSkin()
        {
            Transform tran = prefab.transform;
            Transform tranPanel = tran.FindChild("Canvas/Container_ProgressBarPanel");
            tranBottm = tranPanel.FindChild("Container_ProgressBar/Container_buttom");
            //canvas适配逻辑：保证canvas的分辨率作为标准，容器和图片按照当初的设计大小安排，如果Canvas的缩放比例不符合的情况下，只能进行等比缩放
            RectTransform canvasRect = tran.FindChild("Canvas").GetComponent<Canvas>().GetComponent<RectTransform>();
            tranCloudPanel = tran.FindChild("Canvas/Container_CloudPanel");
            // The canvas width taken here is treated by Refresh as the pixel width of a full bar.
            canvasW = canvasRect.sizeDelta.x;
            canvasH = canvasRect.sizeDelta.y;
            labProgress = tranBottm.FindChild("Label_label").GetComponent<Text>();
            labProgress.text = string.Empty;
            labOutline = labProgress.GetComponent<Outline>();
            // The Outline is added when missing so that the colour and distance below always take
            // effect.
            if (labOutline == null)
            {
                labOutline = labProgress.gameObject.AddComponent<Outline>();
            }
            // Dark grey outline at about 68% opacity (173/255).
            labOutline.effectColor = new Color(36.0f / 255, 33.0f / 255, 33.0f / 255, 173.0f / 255);
            labOutline.effectDistance = new Vector2(2, 2);
            goBg = tranPanel.FindChild("Container_ProgressBar/Container_bg").gameObject;
            image01 = tranBottm.FindChild("Image_jindu01").GetComponent<Image>();
            image02 = tranBottm.FindChild("Image_jindu02").GetComponent<Image>();
            image03 = tranBottm.FindChild("Image_jinduguang").GetComponent<Image>();
            rectTran01 = image01.GetComponent<RectTransform>();
            rectTran02 = image02.GetComponent<RectTransform>();
            rectTran03 = image03.GetComponent<RectTransform>();
            // Captured before the first Refresh, because Refresh overwrites positions but never
            // these widths.
            image02InitWidth = rectTran02.sizeDelta.x;
            image03InitWidth = rectTran03.sizeDelta.x;
            // Draws the empty bar and its label straight away.
            UpdateProgress(0);
        }

        /// <summary>
        /// 调整显示在屏幕上的位置
        /// </summary>
        /// <param name="tran">Tran.</param>
        private void AdjustPosition(Transform tran, Vector2 canvasSize)
        {
            // A zero size falls back to the 1280x720 design.
            if (canvasSize == Vector2.zero)
            {
                canvasSize.x = PANEL_WIDTH;
                canvasSize.y = PANEL_HEIGHT;
            }
            RectTransform rectTran = tran.GetComponent<RectTransform>();
            //容器面板默认居中
            tempVector.Set(canvasSize.x * 0.5f - rectTran.sizeDelta.x * 0.5f, rectTran.sizeDelta.y * 0.5f - canvasSize.y * 0.5f);
            rectTran.anchoredPosition = tempVector;
        }

        //canvas的缩放适配Screen宽高时，统一用等比缩放
        private void AdjustPosition(RectTransform bottomTran, Vector2 canvasWH)
        {
            // C# picks this overload over the Transform one whenever the argument's static type is
            // RectTransform.
            if (bottomTran != null)
            {
                // Uniform scale is the smaller of the two screen/design ratios, so the 1280x720
                // design always fits the screen.
                float ratio = GetScale();
                Vector2 pos = bottomTran.anchoredPosition;
                // At 1920x1080 the ratio is 1.5, so y = -1080 / 1.5 + 39 = -681.
                pos.y = -Screen.height / ratio + 39;
                bottomTran.anchoredPosition = pos;
                GameLog.instance.Info(string.Format("[AdjustPosition] screenH={0},scale={1},y={2}", Screen.height, ratio, pos.y));
            }
        }

        private float GetScale()
        {
            float xScale = Screen.width / (float)PANEL_WIDTH;
            float yScale = Screen.height / (float)PANEL_HEIGHT;
            // At 2560x1080, xScale is 2 and yScale is 1.5, so 1.5 is returned.
            return xScale < yScale ? xScale : yScale;
        }

        /// <summary>
        /// Only the bottom container (label and bar) is toggled; the background stays as it is.
        /// </summary>
        internal void VisableContent(bool visible)
        {
            if (tranBottm != null)
            {
                tranBottm.gameObject.SetActive(visible);
            }
        }

        /// <summary>
        /// 更新进度条背景图片地址
        /// </summary>
        internal void LoadProgressBarBg()
        {
            if (prefab == null)
            {
                return;
            }
            //加载最新的loading图
            string localPath = Application.persistentDataPath + "/RunResource/Resources/" + newestBgName;
            if (File.Exists(localPath))
            {
                GameLog.instance.Info(string.Format("[LoadProgressBarBg] Load ProgressBarBg From CDN path:{0} [Start]", localPath));
                // The texture arrives later through the OnLoadNewestBg callback.
                HttpUtils.LoadWwwTexture2D(fileHeader + localPath, OnLoadNewestBg, null);
            }
            else
            {
                //如果服务器端不提供图片，则加载SDK下载的loading图
                string localSdkPath = Application.persistentDataPath + "/RunResource/loadingBg.jpg";
                if (File.Exists(localSdkPath))
                {
                    GameLog.instance.Info(string.Format("[LoadProgressBarBg] Load ProgressBarBg From SDK path:{0} [Start]", localSdkPath));
                    HttpUtils.LoadWwwTexture2D(fileHeader + localSdkPath, OnLoadNewestBg, null);
                }
                else
                {
                    //加载默认图
                    newestBg = (Texture2D)Resources.Load("Image/ditu");
                    GameLog.instance.Info(string.Format("[LoadProgressBarBg] Load ProgressBarBg From Default path:{0}", newestBg));
                    OnLoadNewestBg("defaultPath", newestBg);
                }
            }
        }

        //加载资源包中抓图的背景,通过texture2d的方式来加载进去，避免直读文件修改读取文件系统带来的问题
        private void OnLoadNewestBg(string url, Texture2D bg)
        {
            // A null texture keeps whatever newestBg already holds, so a failed load leaves the
            // previous background in place.
            if (bg != null)
            {
                newestBg = bg;
            }
            //加载完图之后，需要等比适配Image的容器尺寸
            imageBg = goBg.GetComponent<Image>();
            if (imageBg == null)
            {
                imageBg = goBg.AddComponent<Image>();
            }
            if (imageBg != null && newestBg != null)
            {
                tempVector.Set(0f, 0f);
                // The sprite covers the whole texture, with its pivot at the bottom-left corner.
                imageBg.sprite = Sprite.Create(newestBg, new Rect(0, 0, newestBg.width, newestBg.height), tempVector);
                bgWidth = newestBg.width;
                GameLog.instance.Info(string.Format("[OnLoadNewestBg] url={0},bgWidth={1},canvasW={2},canvasH={3}", url, bgWidth, canvasW, canvasH));
            }
        }

        //更新皮肤
        public void UpdateSkin(GameObject skin)
        {
            if (skin == null)
            {
                Debug.LogError("[ProgressBar]皮肤为空，无法更换！");
                return;
            }
            // The old skin is destroyed; Dispose clears every cached reference, and SetSkin must
            // then find them again on the new skin.
            Object.Destroy(prefab);
            Dispose();
            prefab = skin;
            SetSkin();
        }

        /// <summary>
        /// 设置进度条的类型
        /// </summary>
        public void UpdateProgressType(int progressType)
        {
            // Takes effect at the next UpdateTip; UpdateGroupProgress forces 1, and the account
            // check forces 2.
            this.progressType = progressType;
        }

        /// <summary>
        /// 更新进度
        /// </summary>
        /// <param name="progress">Progress.</param>
        public void UpdateProgress(float progress)
        {
            if (prefab == null)
            {
                return;
            }
            // Clamped to 0..1 here; UpdateIosCheckProgress does not clamp.
            if (progress > 1)
            {
                progress = 1;
            }
            else if (progress < 0)
            {
                progress = 0;
            }
            this.progress = progress;
            // Redraws the label with the stored tip so that the percentage matches the new
            // fraction.
            UpdateTip(curTips);
            Refresh();
        }

        /// <summary>
        /// 更新做账号安检的表现
        /// </summary>
        /// <param name="progress"></param>
        internal void UpdateIosCheckProgress(float progress)
        {
            // Only the bar moves here; the label is left as it was.
            this.progress = progress;
            Refresh();
        }

        internal void UpdateIosCheckFontSize(int fontSize)
        {
            labProgress.fontSize = fontSize;
        }

        /// <summary>
        /// 更新组的进度
        /// </summary>
        public void UpdateGroupProgress(int curNum, int totalNum)
        {
            if (prefab == null)
            {
                return;
            }
            this.curNum = curNum;
            this.totalNum = totalNum;
            // The type stays 1 after this, including across Close, until UpdateProgressType sets
            // another value.
            progressType = 1;
            UpdateTip(curTips);
            Refresh();
        }

        /// <summary>
        /// 更新提示语
        /// </summary>
        /// <param name="tip">Tip.</param>
        public void UpdateTip(string tip)
        {
            if (prefab == null)
            {
                return;
            }
            // The tip is stored so that later progress updates redraw the label with it.
            curTips = tip;
            // While the account check is running the type is forced to 2 and the tip alone is
            // shown.
            if (UpdateMgr.instance.isIosCheckState)
            {
                // The type stays 2 after the check ends, until UpdateProgressType or
                // UpdateGroupProgress changes it.
                progressType = 2;
            }
            if (progressType == 1)
            {
                //class是groupProgress,type=0和自定义进度条类似
                progress = (totalNum <= 0) ? 0 : (curNum / (float)totalNum);
                if (!string.IsNullOrEmpty(curTips))
                {
                    // With the tip "Loading" and 3 of 4, the label reads "Loading (3/4)".
                    labProgress.text = string.Format("{0} ({1}/{2})", tip, curNum, totalNum);
                }
                else
                {
                    labProgress.text = string.Format("({0}/{1})", curNum, totalNum);
                }
            }
            else if (progressType == 2)
            {
                //用于IOS账号安检时的更新状态，in progress表现形式不一样
                labProgress.text = string.Format("{0}", curTips == null ? string.Empty : (curTips));
            }
            else
            {
                //class和自定义进度条progress均是如此
                if (!string.IsNullOrEmpty(curTips))
                {
                    // Percent is truncated: 0.999 shows 99%.
                    labProgress.text = string.Format("{0} {1}%", tip, (int)(progress * 100));
                }
                else
                {
                    labProgress.text = string.Format("{0}%", (int)(progress * 100));
                }
            }
        }

        /// <summary>
        /// 更新界面
        /// </summary>
        private void Refresh()
        {
            if (prefab == null)
            {
                return;
            }
            // The bar spans the full canvas width; at 0.5 progress on a 1280-wide canvas the fill
            // ends at 640.
            float drag_width = progress * canvasW;
            //底部_jindu02、_jindu03位置
            Vector2 tempPos = rectTran02.anchoredPosition;
            // The cap image ends where the fill ends: with a fill of 640 and a cap 20 wide, x =
            // 620.
            tempPos.x = drag_width - image02InitWidth;
            rectTran02.anchoredPosition = tempPos;
            tempPos = rectTran03.anchoredPosition;
            // The glow sits 2 pixels further left than its own width would put it.
            tempPos.x = drag_width - image03InitWidth - 2;
            rectTran03.anchoredPosition = tempPos;
            //_jindu01减去_jindu02的长度，_jindu02控制宽度更新_jindu01
            Vector2 tempWH = rectTran01.sizeDelta;
            // The body width is the fill minus the cap image's width, never below 0.
            tempWH.x = (drag_width - image02InitWidth) <= 0 ? 0 : (drag_width - image02InitWidth);
            rectTran01.sizeDelta = tempWH;
            // Forces the UI to rebuild the image mesh for the new size.
            image01.SetAllDirty();
        }

        /// <summary>
        /// 显示
        /// </summary>
        public void Show()
        {
            if (prefab != null)
            {
                // The bar restarts at zero on each Show, so earlier progress does not carry over.
                UpdateProgress(0);
                if (!prefab.activeSelf)
                    prefab.SetActive(true);
            }
        }

        /// <summary>
        /// 关闭
        /// </summary>
        public void Close()
        {
            if (prefab != null)
            {
                UpdateProgress(0);
                // The bar is reset before it is hidden, and the counters and tip are cleared so
                // the next Show starts blank; progressType is kept.
                prefab.SetActive(false);
                curNum = 0;
                totalNum = 0;
                curTips = string.Empty;
            }
        }

        /// <summary>
        /// 释放
        /// </summary>
        public void Dispose()
        {
            // After Dispose, labProgress and the images are null, so only methods that check
            // prefab first can still be called.
            isUpdate = false;
            imageBg = null;
            goBg = null;
            newestBg = null;
            labProgress = null;
            image01 = null;
            image02 = null;
            image03 = null;
            rectTran01 = null;
            rectTran02 = null;
            rectTran03 = null;
            // With prefab null, the methods that check it become no-ops; the GameObject itself is
            // not destroyed here, which UpdateSkin does before calling.
            prefab = null;
        }
    }
}
