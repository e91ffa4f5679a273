using System;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace GameClient.Base
{
    /// <summary>
    /// The loader's OK/cancel dialog, built like ProgressBar from a prefab under Resources. SetSkin
    /// joins the prefab's OK and cancel buttons to OnOk and OnCancel; without the prefab nothing is shown,
    /// and the callback waits for one of them all the same.
    /// </summary>
    class ConfirmBox
    {
        internal static ConfirmBox instance = null;

        private Text labMsg;
        private Text labOk;
        private Text labCancel;
        private GameObject goCancel;
        private Action<bool> callback;

        public ConfirmBox()
        {
            LoadDefaultSkin();
        }

        /// <summary>
        /// 确认框预设
        /// </summary>
        public GameObject prefab
        {
            get;
            private set;
        }

        //读取预设的资源
        private void LoadDefaultSkin()
        {
            // If the prefab is missing, prefab stays null and Show only keeps the callback.
            Object obj = Resources.Load("Dialog/ConfirmBox", typeof(GameObject));
            if (obj != null)
            {
                prefab = (GameObject)Object.Instantiate(obj);
                prefab.name = "ConfirmBox";
                Object.DontDestroyOnLoad(prefab);
                SetSkin();
                prefab.SetActive(false);
            }
        }

        //设置皮肤
        private void SetSkin()
        {
            Transform tranPanel = prefab.transform.FindChild("Canvas/Container_ConfirmBoxPanel");
            labMsg = tranPanel.FindChild("Label_msg").GetComponent<Text>();
            labOk = tranPanel.FindChild("Button_ok/Label_label").GetComponent<Text>();
            labCancel = tranPanel.FindChild("Button_cancel/Label_label").GetComponent<Text>();
            goCancel = tranPanel.FindChild("Button_cancel").gameObject;
            tranPanel.FindChild("Button_ok").GetComponent<Button>().onClick.AddListener(OnOk);
            goCancel.GetComponent<Button>().onClick.AddListener(OnCancel);
        }

        /// <summary>
        /// 显示. callback gets true from OK or false from cancel, once.
        /// </summary>
        public void Show(string msg, Action<bool> callback, string okLabel, string cancelLabel, bool showCancel)
        {
            this.callback = callback;
            if (prefab != null)
            {
                labMsg.text = msg;
                labOk.text = okLabel;
                labCancel.text = cancelLabel;
                goCancel.SetActive(showCancel);
                prefab.SetActive(true);
            }
        }

        /// <summary>
        /// 确定
        /// </summary>
        public void OnOk()
        {
            Close(true);
        }

        /// <summary>
        /// 取消
        /// </summary>
        public void OnCancel()
        {
            Close(false);
        }

        private void Close(bool result)
        {
            if (prefab != null)
            {
                prefab.SetActive(false);
            }
            // Cleared before the call, so the callback may show the box again.
            Action<bool> cb = callback;
            callback = null;
            if (cb != null)
            {
                cb(result);
            }
        }
    }
}
