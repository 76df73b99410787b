/*
 * Extension helpers that build a layer mask from names, reset a Transform's local values
 * (optionally under a new parent), cast to RectTransform and size a RawImage to a height.
 */
using UnityEngine;
using UnityEngine.UI;

public static class LayerMaskExtensions
{
    /// <summary>레이어 이름들로 마스크를 만든다. 없는 이름은 건너뛴다.</summary>
    public static int Create(string[] layer_names)
    {
        int mask = 0;
        foreach (var name in layer_names)
        {
            int layer = LayerMask.NameToLayer(name);
            if (layer >= 0)
            {
                // Each found layer sets its own bit, so names on layers 0 and 8 give 1 | 256 =
                // 257. NameToLayer returns -1 for unknown names, which the check above skips.
                mask |= 1 << layer;
            }
        }
        return mask;
    }
}

public static class TransformExtensions
{
    public static void ResetTransform(this Transform transform)
    {
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
        transform.localScale = Vector3.one;
    }

    public static void ResetTransformUnder(this Transform transform, Transform parent)
    {
        // With worldPositionStays false and the reset after it, the object ends exactly on the
        // parent's origin with unit scale.
        transform.SetParent(parent, false);
        transform.ResetTransform();
    }

    public static RectTransform RectTransform(this Transform transform)
    {
        // A plain Transform gives null here.
        return transform as RectTransform;
    }
}

public static class RawImageExtensions
{
    /// <summary>텍스처 비율을 유지하며 높이를 맞춘다.</summary>
    public static void FitHeight(this RawImage image, float height)
    {
        if (image.texture == null || image.texture.height == 0)
        {
            return;
        }
        // Width follows the texture's aspect: a 200×100 texture at height 50 gets width 100. A
        // missing texture or one of zero height leaves the size unchanged.
        image.transform.RectTransform().sizeDelta = new Vector2(height * image.texture.width / image.texture.height, height);
    }
}
