/*
 * Loading overlay whose caption and background visibility other code sets through two internal
 * setters.
 */
using UnityEngine;
using UnityEngine.UI;

public class Panel_Loading : MonoBehaviour
{
    [SerializeField] GameObject _background;
    [SerializeField] Text _text;

    internal void SetText(string text)
    {
        _text.text = text;
    }

    internal void ShowBackground(bool v)
    {
        _background.SetActive(v);
    }
}
