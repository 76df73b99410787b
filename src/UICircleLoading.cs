/*
 * Loading spinner that animates a filled Image without end: the fill grows clockwise from 0 to 1,
 * then empties from the other end back to 0, and repeats. Without an Image on the GameObject
 * nothing happens.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UICircleLoading : MonoBehaviour
{
    public UICircleLoading()
    {
    }

    void Start()
    {
        var image = GetComponent<Image>();

        if (image)
        {
            // Starts empty so the first tween grows from 0.
            image.fillAmount = 0f;

            var sequence = DOTween.Sequence();
            // Each tween lasts one second, so one cycle takes two; SetLoops(-1) repeats the
            // sequence forever.
            sequence
                .Append(DOTween.To(() => image.fillAmount, x => { image.fillAmount = x; }, 1f, 1f).SetEase(Ease.OutSine).OnComplete(() =>
                    {
                        // Switching direction at full fill makes the emptying start from the other
                        // end of the arc; the switch back to clockwise at empty prepares the next
                        // grow.
                        image.fillClockwise = false;
                        image.fillAmount = 1f;
                    })
                )
                .Append(DOTween.To(() => image.fillAmount, x => { image.fillAmount = x; }, 0f, 1f).SetEase(Ease.InSine).OnComplete(() =>
                    {
                        image.fillClockwise = true;
                        image.fillAmount = 0f;
                    })
                )
                .SetLoops(-1);
        }
    }
}
