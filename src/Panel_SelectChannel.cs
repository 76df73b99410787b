/*
 * Channel picker that, each time it is enabled, shows one entry per channel code from GlobalData
 * with up to three jo buttons under each. Clicking a jo hides the panel and reports the channel
 * and jo through eventSelectChannel. The three serialized arrays are indexed by channel, and
 * _jo_in_channel holds three consecutive slots for each channel.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Panel_SelectChannel : MonoBehaviour
{
    [SerializeField]
    GameObject[] _channelsWrapper;
    [SerializeField]
    GameObject[] _channels;
    [SerializeField]
    GameObject[] _jo_in_channel;

    //---------------------------------------------------------
    // Fields
    //---------------------------------------------------------
    internal Action<String, String> eventSelectChannel;

    //---------------------------------------------------------
    // Unity Methods
    //---------------------------------------------------------
    void OnEnable()
    {
        // All wrappers are hidden first, so channels beyond the current count stay hidden; the
        // arrays need at least as many entries as there are codes.
        foreach (var r in _channelsWrapper)
        {
            r.SetActive(false);
        }

        var channelCodes = GlobalData.Instance.GetChannelCodes();
        for (int i = 0; i < channelCodes.Length; i++)
        {
            _channelsWrapper[i].SetActive(true);

            var ch_code = GlobalData.Instance.GetChannelCode(i);
            // The label shows channelCodes[i], while a click reports ch_code from
            // GetChannelCode(i).
            _channels[i].GetComponentInChildren<Text>().text = channelCodes[i];

            var jos = GlobalData.Instance.GetJo_InChannel(ch_code);
            // Channel i owns slots i*3 to i*3+2, so channel 1 uses 3, 4 and 5; all three are
            // hidden first, so a channel with two jos leaves its third slot hidden.
            _jo_in_channel[i * 3].SetActive(false);
            _jo_in_channel[i * 3 + 1].SetActive(false);
            _jo_in_channel[i * 3 + 2].SetActive(false);
            for (int j = 0; j < jos.Length; j++)
            {
                var jo_str = jos[j];
                var jo = _jo_in_channel[i * 3 + j];
                jo.SetActive(true);
                jo.GetComponentInChildren<Text>().text = jo_str;
                // Listeners are cleared because OnEnable runs on every show, and otherwise one
                // click would fire once per earlier show; ch_code and jo_str are declared inside
                // the loops, so each button captures its own pair.
                jo.GetComponent<Button>().onClick.RemoveAllListeners();
                jo.GetComponent<Button>().onClick.AddListener(() => OnClick_Jo(ch_code, jo_str));
            }
        }
    }

    private void OnClick_Jo(string ch_code, string jo_str)
    {
        gameObject.SetActive(false);
        // eventSelectChannel must be assigned before any click, since invoking a null delegate
        // throws.
        eventSelectChannel(ch_code, jo_str);
    }
}
