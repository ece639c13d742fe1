/*
 * Logs a debug line when the TapTap forum view appears or disappears.
 */
using com.taptap.sdk;
using UnityEngine;

public class TapTap : TapTapCallback
{
    public override void OnForumAppear()
    {
        Debug.Log("OnForumAppear");
    }

    public override void OnForumDisappear()
    {
        Debug.Log("OnForumDisappear");
    }
}
