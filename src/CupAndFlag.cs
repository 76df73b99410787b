using UnityEngine;
using DG.Tweening;

public class CupAndFlag : MonoBehaviour
{
    [SerializeField]
    GameObject _poll;
    [SerializeField]
    GameObject _flag;
    Color _color_poll;
    Color _color_flag;

    // Start is called before the first frame update
    void Start()
    {
        // Reading .material makes a per-renderer material instance, so fading one flag does not
        // affect other objects.
        _color_poll = _poll.GetComponent<Renderer>().material.color;
        _color_flag = _flag.GetComponent<Renderer>().material.color;
    }



    public void SetActiveFlag(bool active)
    {
        if (active)
        {
            // Showing the flag restores the saved colours instantly. Hiding it fades to clear over
            // 1 second with DOTween.
            // A fade still running is killed first, or it would keep overwriting the colours.
            Renderer r = _poll.GetComponent<Renderer>();
            DOTween.Kill(r.material);
            r.material.color = _color_poll;
            Renderer r2 = _flag.GetComponent<Renderer>();
            DOTween.Kill(r2.material);
            r2.material.color = _color_flag;

        }
        else
        {
            Renderer r = _poll.GetComponent<Renderer>();
            r.material.DOColor(Color.clear, 1f);
            Renderer r2 = _flag.GetComponent<Renderer>();
            r2.material.DOColor(Color.clear, 1f);
        }
    }
}
