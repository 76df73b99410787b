/*
 * Keeps a UI marker over a tracked world object each late frame, hiding its wrapper when the
 * object is off the main camera's view and fading it by distance; with no world target it copies
 * another RectTransform's position instead. Start caches the RectTransform and CanvasGroup that
 * LateUpdate uses.
 */
using System;
using UnityEngine;

public class UITargetObject : MonoBehaviour
{

    [HideInInspector]
    public Transform target;
    [HideInInspector]
    public RectTransform rect_target;
    Vector3 _viewpos;

    RectTransform rect_transform;
    CanvasGroup _canvas_group;
    [SerializeField]
    GameObject _wrapper;
    [SerializeField]
    UnityEngine.UI.Image _image;

    void Start()
    {
        rect_transform = GetComponent<RectTransform>();
        _canvas_group = GetComponent<CanvasGroup>();
    }

    void LateUpdate()
    {
        if (target)
        {
            Vector3 viewpos = Camera.main.WorldToViewportPoint(target.position);

            // When the viewport point is unchanged since the last frame, the rest is skipped and
            // the marker keeps its last position, visibility and alpha.
            if (_viewpos != viewpos)
                _viewpos = viewpos;
            else
                return;

            // A negative z means the target is behind the camera.
            if (viewpos.x > 1 || viewpos.x < 0 || viewpos.y > 1 || viewpos.y < 0 || viewpos.z < 0)
            {
                _wrapper.SetActive(false);
            }
            else
            {
                Vector3 pos = Camera.main.WorldToScreenPoint(target.position);
                Vector2 local_pos; // Convert the screenpoint to ui rectangle local point
                // The null camera argument treats the screen point as screen-space overlay.
                if (RectTransformUtility.ScreenPointToLocalPointInRectangle(UIManager.Instance.RectTransform, pos, null, out local_pos))
                {
                    //now you can set the position of the ui element
                    rect_transform.anchoredPosition = local_pos;
                    _wrapper.SetActive(true);

                    float diff = Vector3.Distance(Camera.main.transform.position, target.position) - 70f;
                    if (diff < 0)
                        diff = 0;
                    // Alpha is 0 within 70 units and reaches 1 at 140; at 105 units, (105 - 70) /
                    // 70 = 0.5.
                    _canvas_group.alpha = Mathf.Clamp(diff / 70f, 0, 1);

                }
                else
                {
                    _wrapper.SetActive(false);
                }
            }
        }
        else if (rect_target)
        {
            rect_transform.position = rect_target.position;
        }

    }



}
