using UnityEngine;
using Utage;

/// <summary>
/// This game's Utage settings: adds whether the device may vibrate.
/// </summary>
public class AdvConfigEx : AdvConfig
{
    [SerializeField]
    bool isVibrate = true;

    // Whether the device vibrates, as when the compass finds a spirit.
    public bool IsVibrate
    {
        get { return isVibrate; }
        set { isVibrate = value; }
    }
}
