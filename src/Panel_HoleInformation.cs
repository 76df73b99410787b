/*
 * Each time the panel is enabled, fills a one-line caption with the course name, the current hole
 * number and par, all read from GlobalData; with no current course the caption keeps its previous
 * text.
 */
using UnityEngine;
using UnityEngine.UI;

public class Panel_HoleInformation : MonoBehaviour
{
    //---------------------------------------------------------
    // Fields
    //---------------------------------------------------------
    [SerializeField] Text _text_info;

    //---------------------------------------------------------
    // Unity Methods
    //---------------------------------------------------------
    void OnEnable()
    {
        var course = GlobalData.Instance.GetCurrentPalmCourseData();
        if( course != null )
        {
            var hole = GlobalData.Instance.GetCurrentCNPSHoles();

            // For example, course Name, hole 3 and par 4 give "Name - HOLE 3 / PAR 4".
            _text_info.text = string.Format(
                "{0} - HOLE {1} / PAR {2}",
                course.cc_name, GlobalData.Instance._current_hole_no, hole.par
            );
        }
    }
}
