/*
 * Name and distance tag that follows either a world Transform, projected through the main camera
 * onto the UI root, or a RectTransform, whose position it copies. target takes priority, and
 * rect_target is used only while target is unset. Start caches the RectTransform and CanvasGroup
 * that Update needs.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPlayerName : MonoBehaviour
{
    // Fields
    [HideInInspector] public Transform target;
    [HideInInspector] public RectTransform rect_target;
    /// <summary>
    /// Last viewport position, compared each frame to skip work when nothing has moved.
    /// </summary>
    private Vector3 _viewpos;
    private RectTransform rect_transform;
    private CanvasGroup _canvas_group;

    [SerializeField] private GameObject _wrapper;
    [SerializeField] private Text _text_name;
    [SerializeField] private Text _text_remain_distance;

    // Unity Methods
    //------------------------------------------------------------
    void Start()
    {
        rect_transform = GetComponent<RectTransform>();
        _canvas_group = GetComponent<CanvasGroup>();
    }

    public void SetPlayerName(string name)
    {
        _text_name.text = name;
    }

    public void SetFlyDistance(string distance)
    {
        _text_remain_distance.text = distance;
    }

    void Update()
    {
        // When there is no world target, the tag copies rect_target's world position every frame,
        // with no visibility check or fade.
        if (target)
        {
            //---------------------------------------------------
            // target의 Transform 기준.
            var viewpos = Camera.main.WorldToViewportPoint(target.position);
            // An unchanged viewport position returns early, so the tag keeps its last position,
            // visibility and fade.
            if (_viewpos != viewpos)
            {
                _viewpos = viewpos;
            }
            else
            {
                return;
            }

            // Outside the 0 to 1 viewport range, or behind the camera where z is negative, the tag
            // is hidden; e.g. viewport x 1.2 is off the right edge.
            if (viewpos.x > 1.0f || viewpos.x < 0.0f || viewpos.y > 1.0f || viewpos.y < 0.0f || viewpos.z < 0.0f)
            {
                _wrapper.SetActive(false);
                return;
            }
            var screen_point = Camera.main.WorldToScreenPoint(target.position);

            Vector2 pos;
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(UIManager.Instance.RectTransform, screen_point, null, out pos))
            {
                rect_transform.anchoredPosition = pos;
                _wrapper.SetActive(true);

                // 카메라와의 거리에 투명도 보간. 떨어질수록 투명해짐.
                var distance = Vector3.Distance(Camera.main.transform.position, target.position);
                // Full opacity up to 40 units away, fading linearly to zero at 80: e.g. 60 units
                // gives (80 - 60) / 40 = 0.5.
                _canvas_group.alpha = Mathf.Clamp((80.0f - distance) / 40.0f, 0.0f, 1.0f);
            }
            else
            {
                _wrapper.SetActive(false);
            }
        }
        else if (rect_target)
        {
            //---------------------------------------------------
            // target의 RectTransform 기준.
            rect_transform.position = rect_target.position;
        }
    }
}
