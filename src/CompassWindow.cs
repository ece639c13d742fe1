/*
 * Runs a compass search screen: the player turns a pointer, by device heading or by holding left
 * and right buttons, until it lands within 5° of a random target near the starting heading.
 * OnEnable restores the saved input mode, picks the target and wires listeners, which OnDisable
 * removes. Update moves the pointer, drives an idle hint and detects the hit. ShowSpirit then
 * reveals the spirit buttons named by the digits of an engine parameter. OnClick plays a dissolve,
 * after which ChoicePath writes the chosen index back to that parameter and closes the window.
 */
using UnityEngine;
using UnityEngine.UI;
using Utage;
using GarmeVio.Core;
using CALTADEX.GarmeVioExt;
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using System;
using CyriZa.GarmeVioExt;
using CALTADEX;

/// <summary>
/// 空間ウィンドウ
/// </summary>
public class CompassWindow : UIWindowBase
{
    Image pointer;
    GameObject panel;
    Button spirit1,spirit2,spirit3;

    DG.Tweening.DOTweenAnimation sp1Tween;

    DG.Tweening.DOTweenAnimation sp2Tween;

    DG.Tweening.DOTweenAnimation sp3Tween;

    DG.Tweening.DOTweenAnimation lightObj;

    /// <summary>
    /// Decimal text of the engine parameter read in OnEnable. ShowSpirit shows button N when digit
    /// N appears in it; for example, 13 shows buttons 1 and 3.
    /// </summary>
    string spirits = string.Empty;

    ButtonEventHandler left;
    ButtonEventHandler right;
    Button tip;

    CanvasGroup hintGroup;
    Toggle gyrotoggle;
    Toggle btntoggle;
    ToggleGroup togglegroup;

    bool showHint = false;

    /// <summary>
    /// 初期化
    /// </summary>
    void Awake()
    {
        gyrotoggle = this.GetUIComponent<Toggle>("GyroToggle");
        btntoggle = this.GetUIComponent<Toggle>("BtnToggle");
        togglegroup = this.GetUIComponent<ToggleGroup>("Compass");
        pointer = this.GetUIComponent<Image>("Pointer");
        panel = GetUIObject("Panel");

        hintGroup = this.GetUIComponent<CanvasGroup>("Hint");

        left = this.GetUIComponent<ButtonEventHandler>("Left");
        right = this.GetUIComponent<ButtonEventHandler>("Right");

        spirit1 = this.GetUIComponent<Button>("SpiritBtn1");
        spirit2 = this.GetUIComponent<Button>("SpiritBtn2");
        spirit3 = this.GetUIComponent<Button>("SpiritBtn3");

        sp1Tween = this.GetUIComponent<DOTweenAnimation>("SpiritBtn1");
        sp2Tween = this.GetUIComponent<DOTweenAnimation>("SpiritBtn2");
        sp3Tween = this.GetUIComponent<DOTweenAnimation>("SpiritBtn3");

        lightObj = this.GetUIComponent<DG.Tweening.DOTweenAnimation>("Light");

        tip = this.GetUIComponent<Button>("Tip");
        tip.gameObject.SetActive(false);
    }

    void Start()
    {
    }

    private bool canUseGyro;
    
    /// <summary>
    /// Seconds left before the idle hint fades in. It is reset to 5 whenever the heading moves more
    /// than 15°.
    /// </summary>
    private float interval = 5;
    /// <summary>
    /// 開く
    /// </summary>
    void OnEnable()
    {
        // CompassMode 0 selects heading input and 1 selects buttons. With no saved value,
        // gyroscope support decides the mode, and the choice is saved.
        if (PlayerPrefs.HasKey("CompassMode"))
        {
            int mode = PlayerPrefs.GetInt("CompassMode");
            canUseGyro = 0 == mode;
        }
        else
        {
            canUseGyro = SystemInfo.supportsGyroscope;
            if (canUseGyro)
            {
                PlayerPrefs.SetInt("CompassMode", 0);
            }
            else
            {
                PlayerPrefs.SetInt("CompassMode", 1);
            }
        }
        // The toggles are set before the gyro listener is added at the end of OnEnable, so this
        // does not call OnGyroToggleChange.
        togglegroup.SetAllTogglesOff();
        if (canUseGyro)
        {
            gyrotoggle.isOn = true;
        }
        else
        {
            btntoggle.isOn = true;
        }
        showHint = false;
        hintGroup.alpha = 0;

        // Until the tip is dismissed once, showTip keeps Update from doing anything.
        if (!PlayerPrefs.HasKey("CompassTip"))
        {
            showTip = true;
            tip.gameObject.SetActive(true);
        }

        // MoveCompass replaces this 0 only when a gyroscope is reported, even in button mode.
        tempTrueHeading = 0;
        MoveCompass();

        // Maps the heading into (0, 360]: 0 becomes 360 and -30 becomes 330.
        float cur = (tempTrueHeading > 0) ? tempTrueHeading : 360 + tempTrueHeading;

        if (ResourceModule.engine != null) {
            var paramIndex = ResourceModule.engine.Param.GetParameterInt(UIAsset.paramJson);
            spirits = paramIndex.ToString();
        }
        // The target is a random angle within 50° of cur, wrapped. For example, with cur 20: up is
        // 70 and down is 330. Because up < down, the range is 330 to 430, and % 360 turns a pick
        // of 400 into 40.
        float up = cur + 50;
        up = (up > 360) ? up - 360 : up;
        float down = cur - 50;
        down = (down < 0) ? 360 + down : down;

        targetAngle = UnityEngine.Random.Range(down, (up < down) ? up + 360 : up) % 360;

       

        interval = 5;

        isEnd = false;


        pointer.transform.DOKill();
        pointer.transform.localRotation = Quaternion.Euler(0, 0, -10);
        if (canUseGyro)
        {
            right.gameObject.SetActive(false);
            left.gameObject.SetActive(false);
        }
        else
        {
            right.gameObject.SetActive(true);
            left.gameObject.SetActive(true);
        }

        lightObj.gameObject.SetActive(false);
        panel.SetActive(false);
        spirit1.gameObject.SetActive(false);
        spirit2.gameObject.SetActive(false);
        spirit3.gameObject.SetActive(false);

        spirit1.gameObject.transform.localScale = Vector3.zero;
        spirit2.gameObject.transform.localScale = Vector3.zero;
        spirit3.gameObject.transform.localScale = Vector3.zero;

        // Lambdas cannot be removed one at a time, so OnDisable and OnClick clear these with
        // RemoveAllListeners. Each button is left with one listener per enable.
        spirit1.onClick.AddListener(() => { OnClick(1);});
        spirit2.onClick.AddListener(() => { OnClick(2);});
        spirit3.onClick.AddListener(() => { OnClick(3);});
        tip.onClick.AddListener(OnClickTip);

        left.OnPointerDownEvent += OnPointerDownLeft;
        right.OnPointerDownEvent += OnPointerDownRight;
        left.OnPointerUpEvent += OnPointerUpLeft;
        right.OnPointerUpEvent += OnPointerUpRight;

        gyrotoggle.onValueChanged.AddListener(OnGyroToggleChange);
    }

   

    /// <summary>
    /// 閉じる
    /// </summary>
    void OnDisable()
    {
        // tweener is the endless shake started in ShowSpirit. Killing the pointer's tweens stops
        // it.
        if (tweener != null && tweener.IsPlaying())
        {
            pointer.transform.DOKill();
        }

        lightObj.DOPause();
        lightObj.gameObject.SetActive(false);

        // Rewinds the spirit animations to their start so the next opening can play them again.
        sp1Tween.DORewind();
        sp2Tween.DORewind();
        sp3Tween.DORewind();

        spirit1.onClick.RemoveAllListeners();
        spirit2.onClick.RemoveAllListeners();
        spirit3.onClick.RemoveAllListeners();
        tip.onClick.RemoveListener(OnClickTip);
        left.OnPointerDownEvent -= OnPointerDownLeft;
        right.OnPointerDownEvent -= OnPointerDownRight;
        left.OnPointerUpEvent -= OnPointerUpLeft;
        right.OnPointerUpEvent -= OnPointerUpRight;
        gyrotoggle.onValueChanged.RemoveListener(OnGyroToggleChange);
    }

    /// <summary>
    /// Saves the mode and shows the arrow buttons only in button mode.
    /// </summary>
    private void OnGyroToggleChange(bool isOn)
    {
        if (isOn)
        {
            canUseGyro = true;
            right.gameObject.SetActive(false);
            left.gameObject.SetActive(false);
            PlayerPrefs.SetInt("CompassMode", 0);
        }
        else
        {
            canUseGyro = false;
            right.gameObject.SetActive(true);
            left.gameObject.SetActive(true);
            PlayerPrefs.SetInt("CompassMode", 1);
        }
    }

    private void OnClickTip()
    {
        // Saved so that OnEnable never shows the tip again.
        PlayerPrefs.SetInt("CompassTip", 1);
        tip.gameObject.SetActive(false);
        showTip = false;
    }

    /// <summary>
    /// 更新
    /// </summary>
    void Update()
    {
        if (showTip)
        {
            return;
        }
        if (isEnd)
        {
            return;
        }
        if (canUseGyro)
        {
            MoveCompass();
        }
        else
        {
            // Holding both buttons cancels out. The heading turns 50° per second. The % operator
            // keeps the sign, so values stay within (-360, 360), and negative values are remapped
            // by the cur line below.
            if (clickLeft && clickRight)
            {
            }
            else if (clickLeft)
            {
                tempTrueHeading += 50 * Time.deltaTime;
                tempTrueHeading %= 360;
            }
            else if (clickRight)
            {
                tempTrueHeading -= 50 * Time.deltaTime;
                tempTrueHeading %= 360;
            }
            var nextRotate = Quaternion.Euler(0, 0, tempTrueHeading);
            // Slerp closes 5% of the remaining gap each frame, so the pointer eases toward the
            // heading at a speed that depends on frame rate.
            pointer.transform.localRotation = Quaternion.Slerp(pointer.transform.localRotation, nextRotate, 0.05f);
        }

        float cur = (tempTrueHeading > 0) ? tempTrueHeading : 360 + tempTrueHeading;

        // Turning more than 15° from the last recorded angle resets the 5 s idle timer and hides
        // the hint. Staying within 15° lets the timer count down.
        if (Mathf.Abs(curAngle - cur) > 15)
        {
            interval = 5;
            curAngle = cur;
            if (showHint)
            {
                hintGroup.DOFade(0, 1.5f);
                showHint = false;
            }
        }
        else 
        {
            interval -= Time.deltaTime;
        }
        if (interval <= 0)
        {
            if (!showHint)
            {
                showHint = true;
                hintGroup.DOFade(1, 1.5f);
            }
        }

        // The second test covers the wrap past 0°: cur 2 and target 358 give |362 - 358| = 4,
        // which counts as a hit.
        if (Mathf.Abs(cur - targetAngle) < 5 || Mathf.Abs(cur + 360 - targetAngle) < 5 )
        {
            // isEnd halts Update until OnEnable clears it.
            isEnd = true;
            ShowSpirit();
            if (showHint)
            {
                hintGroup.DOFade(0, 1.5f);
                showHint = false;
            }

        }
    }
    private bool clickRight;
    private bool clickLeft;
    private void OnPointerDownLeft()
    {
        clickLeft = true;     
    }

    private void OnPointerDownRight()
    {
        clickRight = true;
    }

    private void OnPointerUpLeft()
    {
        clickLeft = false;
    }

    private void OnPointerUpRight()
    {
        clickRight = false;
    }

    private float targetAngle;

    private float tempTrueHeading;

    private Tweener tweener;

    private bool isEnd;

    private bool showTip;

    private float curAngle;

    private void ShowSpirit()
    {
        // Vibrates only when the engine config is an AdvConfigEx with IsVibrate set.
        if (ResourceModule.engine.Config is AdvConfigEx)
        {
            AdvConfigEx config = ResourceModule.engine.Config as AdvConfigEx;
            if (config.IsVibrate)
            {
                Handheld.Vibrate();
            }
        }
        lightObj.gameObject.SetActive(true);
        lightObj.DOPlay();

        // Infinite yo-yo shake, kept in tweener so that ChoicePath and OnDisable can stop it.
        tweener = pointer.transform.DOShakeRotation(5f, 45f, 15, 15f).SetLoops(-1, LoopType.Yoyo);

        CameraRoot uicamera = ResourceModule.engine.CameraManager.FindCameraRoot("UICamera");
        // This VisionAura stays on the UI camera until OnClick destroys it.
        VisionAura va = uicamera.GetComponentInChildren<Camera>().gameObject.AddComponent<VisionAura>();
        va.Color = new Color(0.14f, 0.18f, 0.26f, 1f);
        va.Twist = 0.18f;

        PlayAudio("扫描到灵体", false);

        PlayAudio("符咒出现", false);
        panel.SetActive(true);
        TiltDown td = null;
        if (spirits.Contains("1"))
        {
            spirit1.gameObject.SetActive(true);
            // Disabling and then enabling TiltDown re-runs its OnDisable and OnEnable before the
            // button's tween plays.
            td = sp1Tween.GetComponent<TiltDown>();
            td.enabled = false;
            td.enabled = true;
        sp1Tween.DOPlay();
        }
        
        if (spirits.Contains("2"))
        {
            spirit2.gameObject.SetActive(true);
            td = sp2Tween.GetComponent<TiltDown>();
            td.enabled = false;
            td.enabled = true;
        sp2Tween.DOPlay();
        }
        
        if (spirits.Contains("3"))
        {
            spirit3.gameObject.SetActive(true);
            td = sp3Tween.GetComponent<TiltDown>();
            td.enabled = false;
            td.enabled = true;
        sp3Tween.DOPlay();
        }
        
        
    }

    private void OnClick(int index) 
    {
        CameraRoot uicamera = ResourceModule.engine.CameraManager.FindCameraRoot("UICamera");
        var comp = uicamera.GetComponentInChildren<VisionAura>();
        if (null != comp)
        {
            Destroy(comp);
        }

        // Sound.
        PlayAudio("符咒消失", false);
        // Clearing all spirit listeners makes the first click the only one handled.
        spirit1.onClick.RemoveAllListeners();
        spirit2.onClick.RemoveAllListeners();
        spirit3.onClick.RemoveAllListeners();
        switch (index)
        {
            case 1:
                {
                    var td = sp1Tween.gameObject.GetComponent<TiltDown>();
                    td.enabled = false;
                    DestroyedFX dFX = sp1Tween.gameObject.AddComponent<DestroyedFX>();
                    dFX.enabled = false;
                    dFX.enabled = true;                 
                    // Animates DestroyedFX.Destroyed from 0 to 1 over 1.5 s, then commits the
                    // choice.
                    DOTween.To(x => dFX.Destroyed = x, 0, 1f, 1.5f).onComplete = () => 
                    {
                        ChoicePath(index);
                    };
                    break;
                }
            case 2:
                {
                    var td = sp2Tween.gameObject.GetComponent<TiltDown>();
                    td.enabled = false;
                    DestroyedFX dFX = sp2Tween.gameObject.AddComponent<DestroyedFX>();
                    dFX.enabled = false;
                    dFX.enabled = true;
                    DOTween.To(x => dFX.Destroyed = x, 0, 1f, 1.5f).onComplete = () =>
                    {
                        ChoicePath(index);
                    };
                    break;
                }
            case 3:
                {
                    var td = sp3Tween.gameObject.GetComponent<TiltDown>();
                    td.enabled = false;
                    // Unlike cases 1 and 2, this uses a DestroyedFX already on the button rather
                    // than adding one.
                    DestroyedFX dFX = sp3Tween.gameObject.GetComponent<DestroyedFX>();
                    dFX.enabled = false;
                    dFX.enabled = true;
                    DOTween.To(x => dFX.Destroyed = x, 0, 1f, 1.5f).onComplete = () => 
                    {
                        ChoicePath(index);
                    };
                    break;
                }
        }
    }

    private void ChoicePath(int index)
    {
        if (tweener != null)
        {
            pointer.transform.DOKill();
        }

        if (ResourceModule.engine != null)
        {
            // Replaces the parameter whose digits listed the spirits with the single chosen index;
            // for example, 13 becomes 3.
            ResourceModule.engine.Param.SetParameterInt(UIAsset.paramJson, index);
            ResourceModule.engine.UiManager.IsInputTrigCustom = true;
            Close();
        }
    }

    void MoveCompass()
    {
        // Without a gyroscope, the heading and pointer are left unchanged.
        if (!SystemInfo.supportsGyroscope)
        {
            return;
        }
        // The heading is mapped into (0, 360], multiplied by 8 and wrapped, so 45° of real turning
        // sweeps a full circle. For example, 50 becomes 400, then 40.
        var originalHeading = (Input.compass.magneticHeading > 0) ? Input.compass.magneticHeading : 360 + Input.compass.magneticHeading;
        originalHeading *= 8;
        originalHeading %=360;
        tempTrueHeading = originalHeading;
        var nextRotate = Quaternion.Euler(0, 0, originalHeading);
        pointer.transform.localRotation = Quaternion.Slerp(pointer.transform.localRotation, nextRotate, 0.05f);
    }

    void PlayAudio(string name, bool isLoop)
    {
        if (ResourceModule.engine == null)
        {
            return;
        }
        // Resolves the label to a sound-effect file through the engine's sound settings, loads it,
        // and plays it with SoundPlayMode.Add.
        var audioData = AssetFileManager.GetFileCreateIfMissing(ResourceModule.engine.DataManager.SettingDataManager.SoundSetting.LabelToFilePath(name, SoundType.Se), ResourceModule.engine.DataManager.SettingDataManager.SoundSetting.FindData(name));
        AssetFileManager.Load(audioData, this);
        ResourceModule.engine.SoundManager.PlaySe(audioData, 1f, name, SoundPlayMode.Add,isLoop);
    }
}
