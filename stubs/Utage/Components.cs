// Stand-in for Utage's components: engine starter, config, camera root, selection manager, a timer and an animation
// player run by the player loop, and its UI view and novel text.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Utage;

public class AdvEngineStarter : MonoBehaviour
{
    public enum StrageType
    {
        Local, Server, StreamingAssets,
        ServerAndLocalScenario, LocalAndServerScenario, StreamingAssetsAndLocalScenario,
    }

    public StrageType Strage { get; set; }
    public string ServerUrl { get; set; }
    public string RootResourceDir { get; set; }
    public AdvEngine Engine { get => field ??= GetComponent<AdvEngine>(); set; }

    // What the host calls to start the engine; this game's starter overrides it.
    public virtual void LoadEngine()
    {
    }
}

public class AdvConfig : MonoBehaviour
{
}

public class CameraRoot : MonoBehaviour
{
}

public class AdvSelectionManager : MonoBehaviour
{
    public List<AdvSelection> Selections { get; } = new();
}

public interface IImageEffectStrength
{
    float Strength { get; set; }
}

// Counts Time.deltaTime once a frame after the delay; calls onUpdate each frame and onComplete at the end.
public class Timer : MonoBehaviour
{
    float duration, delay, time;
    bool running;
    Action<Timer> onUpdate, onComplete;

    public bool AutoDestroy { get; set; }
    public float Time01 { get { return duration > 0 ? Mathf.Clamp01(time / duration) : 1f; } }

    public void StartTimer(float duration, Action<Timer> onUpdate, Action<Timer> onComplete, float delay = 0)
    {
        this.duration = duration;
        this.delay = delay;
        this.onUpdate = onUpdate;
        this.onComplete = onComplete;
        time = 0;
        running = true;
    }

    public float GetCurve(float from, float to)
    {
        return from + (to - from) * Time01;
    }

    void Update()
    {
        if (!running)
        {
            return;
        }
        float deltaTime = Time.deltaTime;
        if (delay > 0)
        {
            delay -= deltaTime;
            if (delay >= 0)
            {
                return;
            }
            deltaTime = -delay;
        }
        time += deltaTime;
        onUpdate?.Invoke(this);
        if (time >= duration)
        {
            running = false;
            onComplete?.Invoke(this);
            if (AutoDestroy)
            {
                Destroy(this);
            }
        }
    }
}

// Plays a clip for its length divided by the speed, then calls onComplete.
public class AdvAnimationPlayer : MonoBehaviour
{
    float remaining;
    Action onComplete;

    public bool AutoDestory { get; set; }
    public bool EnableSave { get; set; }
    public AnimationClip Clip { get; private set; }

    public void Play(AnimationClip clip, float speed, Action onComplete)
    {
        Clip = clip;
        remaining = clip.length / speed;
        this.onComplete = onComplete;
    }

    void Update()
    {
        if (Clip == null || (remaining -= Time.deltaTime) > 0)
        {
            return;
        }
        Clip = null;
        onComplete?.Invoke();
        if (AutoDestory)
        {
            Destroy(this);
        }
    }
}

public class UguiView : MonoBehaviour
{
    public UnityEvent onOpen = new();

    public void Open()
    {
        gameObject.SetActive(true);
        onOpen.Invoke();
    }
}

public class UguiNovelText : Text
{
}
