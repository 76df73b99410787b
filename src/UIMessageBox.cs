/*
 * Stack-based message box in which only the top entry is shown; RefreshControls applies its
 * buttons, caption, check toggle, auto-hide timer and scale-in tween. Confirm, cancel, the back
 * button and auto-hide pop the top entry before calling its callback with true or false, so a
 * callback that pushes a new message shows it above whatever remains. Removing the last entry
 * cancels any pending auto-hide and deactivates the GameObject. Each push returns a uid that
 * RemoveMessage uses to drop an entry from anywhere in the stack.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIMessageBox : MonoBehaviour
{
    //-----------------------------------------------
    // Serialize Fields
    //-----------------------------------------------
    [SerializeField]
    private Transform _wrapper;
    [SerializeField]
    private Text _label;

    [SerializeField]
    private GameObject _btnOK;
    [SerializeField]
    private GameObject _btnConfirm;
    [SerializeField]
    private GameObject _btnCancel;

    [SerializeField]
    private Toggle _toggle_check;

    //-----------------------------------------------
    // Fields
    //-----------------------------------------------
    struct Message
    {
        /// <summary>
        /// Id returned by PushMessage and matched by RemoveMessage.
        /// </summary>
        public int _uid;
        public EMessageBoxType _type;
        public string _msg;
        public string _msg_check;
        public string _ok_text;
        public string _cancel_text;
        public TextAnchor _text_anchor;
        /// <summary>
        /// Seconds before the box cancels itself while it is on top; zero or less turns this off.
        /// </summary>
        public float _auto_hide_delay;

        public Action<bool> _resultAction;
        /// <summary>
        /// Callback that also receives the toggle state; PushMessage sets it to null, so pushed
        /// messages hide the toggle.
        /// </summary>
        public Action<bool, bool> _resultCheckAction;
    }

    /// <summary>
    /// The last element is the visible box; pushes append and pops remove from the end.
    /// </summary>
    private List<Message> _msgs = new List<Message>();

    //-----------------------------------------------
    // Unity Methods
    //-----------------------------------------------
    private int _uniqueKey = 1;

    protected void Awake()
    {
    }

    public bool HideByBackButton()
    {
        // The return value says whether a box was open to take the back press; a type other than
        // OK or OKCancel returns true without closing anything.
        if (_msgs.Count == 0)
        {
            return false;
        }

        var top = _msgs[_msgs.Count - 1];
        // OK closes as confirm and OKCancel as cancel; false skips the sound branch.
        if (top._type == EMessageBoxType.OK)
        {
            OnBtnConfirm(false);
        }
        else if (top._type == EMessageBoxType.OKCancel)
        {
            OnBtnCancel(false);
        }

        return true;
    }

    //-----------------------------------------------
    // Public Methods
    //-----------------------------------------------
    public int PushMessage(EMessageBoxType type, string msg, Action<bool> resultAction = null, string ok_text = "", string cancel_text = "", TextAnchor text_anchor = TextAnchor.UpperLeft, float auto_hide_delay = 0.0f)
    {
        // A blank or whitespace-only caption falls back to the default OK or cancel word; a null
        // caption throws on Trim.
        if (ok_text.Trim().Length == 0)
        {
            ok_text = "확인";
        }

        if (cancel_text.Trim().Length == 0)
        {
            cancel_text = "취소";
        }

        var m = new Message();
        // Pre-incrementing from 1 makes the first uid 2, then 3 and so on; the value returned
        // below is this same new key.
        m._uid = ++_uniqueKey;
        m._type = type;
        m._msg = msg;
        m._resultAction = resultAction;
        m._resultCheckAction = null;
        m._ok_text = ok_text;
        m._cancel_text = cancel_text;
        m._text_anchor = text_anchor;
        m._auto_hide_delay = auto_hide_delay;

        // The new message goes on top and is shown at once, covering earlier ones until it is
        // popped.
        _msgs.Add(m);
        RefreshControls();

        return _uniqueKey;
    }

    public void PopMessage()
    {
        if (_msgs.Count > 0)
        {
            _msgs.RemoveAt(_msgs.Count - 1);
        }

        if (_msgs.Count == 0)
        {
            // Cancels a pending auto-hide so it cannot fire once the box is hidden.
            CancelInvoke("OnBtnCancel");
            this.gameObject.SetActive(false);
        }
        else
        {
            RefreshControls();
        }
    }

    public void RemoveMessage(int uid)
    {
        // UID를 이용해서 Message를 찾아서 삭제.
        bool isRefresh = false;
        for (int i = 0; i < _msgs.Count; i++)
        {
            var m = _msgs[i];
            if (m._uid == uid)
            {
                // Only the first entry with this uid is removed; an unknown uid changes nothing.
                _msgs.RemoveAt(i);

                isRefresh = true;
                break;
            }
        }

        // 삭제가 완료되었으면, 리프레쉬 해준다.
        if (isRefresh == false)
        {
            return;
        }

        if (_msgs.Count == 0)
        {
            CancelInvoke("OnBtnCancel");
            this.gameObject.SetActive(false);
        }
        else
        {
            RefreshControls();
        }
    }

    private void RefreshControls()
    {
        if (_msgs.Count == 0)
        {
            return;
        }

        // Entries below the top keep their data and are redrawn when they become the top again.
        var m = _msgs[_msgs.Count - 1];

        // Types other than OK and OKCancel leave the buttons as the previous box set them.
        if (m._type == EMessageBoxType.OK)
        {
            if (_btnOK)
            {
                _btnOK.SetActive(true);
            }

            if (_btnConfirm)
            {
                _btnConfirm.SetActive(false);
            }

            if (_btnCancel)
            {
                _btnCancel.SetActive(false);
            }
        }
        else if (m._type == EMessageBoxType.OKCancel)
        {
            if (_btnOK)
            {
                _btnOK.SetActive(false);
            }

            if (_btnConfirm)
            {
                _btnConfirm.SetActive(true);
            }

            if (_btnCancel)
            {
                _btnCancel.SetActive(true);
            }
        }

        if (m._resultCheckAction != null)
        {
            _toggle_check.gameObject.SetActive(true);
            // The toggle is reset to off on every refresh, so a check made on one box does not
            // carry over to the next.
            _toggle_check.isOn = false;
            _toggle_check.GetComponentInChildren<Text>().text = m._msg_check;
        }
        else
        {
            _toggle_check.gameObject.SetActive(false);
            _toggle_check.isOn = false;
        }

        // 캡션변경.
        if (_label)
        {
            _label.text = m._msg;
        }

        _label.alignment = m._text_anchor;

        // 버튼 텍스트 변경
        _btnOK.GetComponentInChildren<Text>().text = m._ok_text;

        // Confirm reuses the OK caption, so an OKCancel box shows ok_text and cancel_text.
        _btnConfirm.GetComponentInChildren<Text>().text = m._ok_text;
        _btnCancel.GetComponentInChildren<Text>().text = m._cancel_text;

        // A pending auto hide belongs to the box that was on top; it starts again when that box
        // is back on top.
        CancelInvoke("OnBtnCancel");
        if (m._auto_hide_delay > 0.0f)
        {
            this.Invoke("OnBtnCancel", m._auto_hide_delay);
        }

        // Scaling from zero replays the pop-in whenever the top box changes, including when a pop
        // reveals the box below.
        _wrapper.localScale = Vector3.zero;
        _wrapper.DOScale(1.0f, 0.2f).SetEase(Ease.OutBack);
    }

    public void OnBtnConfirm()
    {
        OnBtnConfirm(true);
    }

    public void OnBtnConfirm(bool isSound)
    {
        if (isSound)
        {
        }

        // The top and its check are read before popping, which refreshes the box below and resets
        // the toggle; with an empty stack this throws.
        var msgBox = _msgs[_msgs.Count - 1];
        bool isCheck = _toggle_check.isOn;
        PopMessage();

        // Pop후에 처리가 되어야 함.
        if (msgBox._resultAction != null)
        {
            msgBox._resultAction(true);
        }

        if (msgBox._resultCheckAction != null)
        {
            msgBox._resultCheckAction(true, isCheck);
        }

        msgBox._resultAction = null;
        msgBox._resultCheckAction = null;
    }

    public void OnBtnCancel()
    {
        OnBtnCancel(true);
    }

    public void OnBtnCancel(bool isSound)
    {
        if (isSound)
        {
        }

        // Same order as confirm: the top is read, then popped, and its callbacks get false, with
        // false also passed as the check state.
        var msgBox = _msgs[_msgs.Count - 1];
        PopMessage();

        // Pop후에 처리가 되어야 함.
        if (msgBox._resultAction != null)
        {
            msgBox._resultAction(false);
        }

        if (msgBox._resultCheckAction != null)
        {
            msgBox._resultCheckAction(false, false);
        }

        msgBox._resultCheckAction = null;
        msgBox._resultAction = null;
    }
}
