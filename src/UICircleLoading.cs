using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Loading ring that fills clockwise, then empties from the other side, forever.
/// </summary>
public class UICircleLoading : MonoBehaviour
{
    public UICircleLoading()
    {
    }

    void Start()
    {
        var _image = GetComponent<Image>();

        if (_image)
        {
            _image.fillAmount = 0f;

            var sequence = DOTween.Sequence();
            sequence
                .Append(DOTween.To(() => _image.fillAmount, x => { _image.fillAmount = x; }, 1f, 1f).SetEase(Ease.OutSine).OnComplete(() =>
                    {
                        // Flipping the direction at full fill makes the emptying pass retreat
                        // toward the far end, not back along the filled path.
                        _image.fillClockwise = false;
                        _image.fillAmount = 1f;
                    })
                )
                .Append(DOTween.To(() => _image.fillAmount, x => { _image.fillAmount = x; }, 0f, 1f).SetEase(Ease.InSine).OnComplete(() =>
                    {
                        // Direction and fill are reset so each loop starts from the same state.
                        _image.fillClockwise = true;
                        _image.fillAmount = 0f;
                    })
                )
                .SetLoops(-1);
        }
    }
}
