/*
 * 2D map panel with a settable title and an optional bottom caption. On each enable the caption
 * shows the course name, hole number and par from GlobalData. Closing only deactivates the
 * GameObject, so the caption is refreshed the next time the panel is shown.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Vectrosity;

public class Panel_Map2D : MonoBehaviour
{
    //---------------------------------------------------------
    // Fields
    //---------------------------------------------------------
    [SerializeField]
    Text _text_title;

    [SerializeField]
    Text _text_bottom;

    //---------------------------------------------------------
    // Unity Methods
    //---------------------------------------------------------
    public void OnClick_Close()
    {
        gameObject.SetActive(false);
    }

    //---------------------------------------------------------
    // Public Methods
    //---------------------------------------------------------
    public void SetTitle(String text)
    {
        _text_title.text = text;
    }

    void OnEnable()
    {
        // The bottom text is optional; a panel without it skips the GlobalData lookups altogether.
        if (_text_bottom != null)
        {
            var course = GlobalData.Instance.GetCurrentPalmCourseData();
            if (course != null)
            {
                var hole = GlobalData.Instance.GetCurrentCNPSHoles();
                // Rich text tints the two labels with the given colour; course Name, hole 3 and
                // par 4 give Name, a line break, then HOLE 3 and PAR 4.
                _text_bottom.text = String.Format(
                    "{0}\n<color=#00724E>HOLE</color> {1}   <color=#00724E>PAR</color> {2}",
                    course.cc_name, GlobalData.Instance._current_hole_no, hole.par
                );
            }
        }
    }
}
