using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scale back image as of texture size ( could be use with power of two texture)
/// </summary>
public class BackgroundUIImageScaler : MonoBehaviour
{

    void Start()
    {

        Image image = GetComponent<Image>();
        AspectRatioFitter ar_fitter = gameObject.AddComponent<AspectRatioFitter>();

        if (image && ar_fitter)
        {
            int width = image.mainTexture.width;
            int height = image.mainTexture.height;

            ar_fitter.aspectMode = AspectRatioFitter.AspectMode.EnvelopeParent;
            // A 512 by 256 texture gives ratio 2; EnvelopeParent then covers the parent,
            // overflowing rather than leaving gaps.
            ar_fitter.aspectRatio = (float)(width) / (float)(height);

        }

    }

}
