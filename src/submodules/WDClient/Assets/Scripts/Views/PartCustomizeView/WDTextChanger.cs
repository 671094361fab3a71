/*
 * After the base changer applies its state, each text in txts is localized again from its current
 * content.
 */
using UnityEngine;
using Twitchy;
using Twitchy.Localization;
using Twitchy.UI;

public class WDTextChanger : TwitchyTextChanger
{
    protected override void ReportState()
    {
        base.ReportState();

        for (int i = 0; i < txts.Length; i++)
        {
            TwitchyDynamicLocalizer.AutoLocalize(txts[i], txts[i].text);
        }
    }
}
