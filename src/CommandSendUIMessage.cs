/*
 * Drives two overlay gauges, a lucky counter shown as text and a trust value shown on a slider,
 * from script SendMessage commands and from the engine parameters slucky, strust, lucky and trust.
 * OnDoCommand sends each command name to a show, hide, use or add method, and also carries the
 * same SaveValue and LoadValue PlayerPrefs copy as CommandSendMessage. OnWait clears IsWait for
 * every handled name. While enabled, OnLoad is registered on the view's onOpen event and restores
 * each gauge's visibility from its flag. The use and add methods only change what is displayed and
 * never write the parameters back.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class CommandSendUIMessage : MonoBehaviour {

    //メインのエンジンの参照
    public Utage.AdvEngine engine;
    //ラッキーのキャンバスグループの参照
    public CanvasGroup lucky;
    //信頼度のキャンバスグループの参照
    public CanvasGroup trust;
    //ラッキーの参照
    public Text luckyText;
    //ラッキーを保存
    private int luckyValue;
    /// <summary>
    /// Shows the trust value; UseTrust and AddTrust set it directly, and ShowTrust sets it from the
    /// trust parameter when its fade starts.
    /// </summary>
    public Slider trustSlider;
    //信頼度を保存
    private int trustValue;
    
    //ビューの参照
    public Utage.UguiView uguiView;
    
    /// <summary>
    /// Paired with OnDisable, so the listener is added on each enable and removed on each disable.
    /// </summary>
    void OnEnable(){
        //ビューが開いたら初期化する
        uguiView.onOpen.AddListener(OnLoad);
    }

    void OnDisable()
    {
        //ビューが開いた時の登録を解除する
        uguiView.onOpen.RemoveListener(OnLoad);
    }
    //全体初期化
    void OnLoad()
    {
        //表示されているかを確認する
        bool isLucky = (bool)engine.Param.GetParameter("slucky");
        //表示状態が異なっていたら
        if(lucky.gameObject.activeSelf != isLucky)
        {
            // Only a change of state starts a fade, so reopening the view with the gauge already
            // in the right state replays no animation.
            if (isLucky)
            {
                ShowLucky();
            }
            else
            {
                HideLucky();
            }
        }

        // Same check for the trust gauge, driven by the strust flag.
        bool isTrust = (bool)engine.Param.GetParameter("strust");
        if(trust.gameObject.activeSelf != isTrust){
            if(isTrust){
                ShowTrust();
            }else{
                HideTrust();
            }
        }

    }

    //OnDoCommandを代わりの送信に使う
    private void OnDoCommand(Utage.AdvCommandSendMessage command)
    {
        switch (command.Name)
        {
            case "ShowLucky":
                //表示する
                ShowLucky();

                break;
            case "HideLucky":
                //非表示にする
                HideLucky();

                break;
            // UseLucky shows the lucky parameter minus one without changing the parameter; e.g.
            // with lucky at 5 the text becomes 4 while lucky stays 5, so a second UseLucky still
            // shows 4.
            case "UseLucky":
                //ラッキー使用
                UseLucky();

                break;
            // AddLucky shows lucky plus one, typing the new text in over 1 second after a 1 second
            // delay.
            case "AddLucky":
                //ラッキー追加
                AddLucky();

                break;
            case "ShowTrust":
                //信頼度表示
                ShowTrust();

                break;
            case "HideTrust":
                //信頼度非表示
                HideTrust();

                break;
            // A missing or non-numeric Arg2 falls back to the default step of 1; e.g. "3" lowers
            // the shown trust by 3, while "" lowers it by 1.
            case "UseTrust":
                //信頼度使用
                int useTrust = 0;
                //値が取れたら
                if(int.TryParse(command.Arg2 ,out useTrust))
                {
                    //使用値通りに動かす
                    UseTrust(useTrust);
                }else
                {
                    //値がなければ１
                    UseTrust();
                }
                

                break;
            // Parsed the same way as UseTrust; a negative number such as "-2" passes TryParse and
            // lowers the shown value by 2.
            case "AddTrust":
                //信頼度追加
                int addTrust = 0;
                //値が取れたら
                if(int.TryParse(command.Arg2 ,out addTrust))
                {
                    //増加値通りに動かす
                    AddTrust(addTrust);
                }else
                {
                    //値がなければ１
                    AddTrust();
                }

                break;
            case "SaveValue":
                SaveValue(command.Arg2, command.Arg3);

                break;
            case "LoadValue":
                LoadValue(command.Arg2, command.Arg3);

                break;
        }
    }
    
    //OnWaitを代わりの送信に使う
    private void OnWait(Utage.AdvCommandSendMessage command)
    {
        // Every name that OnDoCommand handles is listed here; a name added there without a case
        // here keeps whatever IsWait it had.
        switch (command.Name)
        {
            case "ShowLucky":
                command.IsWait=false;
                break;
            case "HideLucky":
                command.IsWait=false;
                break;
            case "UseLucky":
                command.IsWait=false;
                break;
            case "AddLucky":
                command.IsWait=false;
                break;
            case "ShowTrust":
                command.IsWait=false;
                break;
            case "HideTrust":
                command.IsWait=false;
                break;
            case "UseTrust":
                command.IsWait=false;
                break;
            case "AddTrust":
                command.IsWait=false;
                break;
            case "SaveValue":
                command.IsWait=false;
                break;
            case "LoadValue":
                command.IsWait=false;
                break;
        }
    }

    /// <summary>
    /// Same PlayerPrefs copy as CommandSendMessage.SaveValue: the type name picks the cast, a null
    /// result only warns, and booleans are stored as strings.
    /// </summary>
    private void SaveValue(string type, string key)
    {
        type = type.ToLower();
        switch (type)
        {
            //Int型なら
            case "int":
                int? iV = (int?)engine.Param.GetParameter(key);
                if (iV.HasValue)
                {
                    PlayerPrefs.SetInt(key, iV.Value);
                    PlayerPrefs.Save();
                }
                else
                {
                    Debug.LogWarning(string.Format("There is no [key:{0}]", key));
                }

                break;
            case "float":
                float? fV = (float?)engine.Param.GetParameter(key);
                if (fV.HasValue)
                {
                    PlayerPrefs.SetFloat(key, fV.Value);
                    PlayerPrefs.Save();
                }
                else
                {
                    Debug.LogWarning(string.Format("There is no [key:{0}]", key));
                }
                break;
            case "string":
                string sV = (string)engine.Param.GetParameter(key);
                if (sV != null)
                {
                    PlayerPrefs.SetString(key, sV);
                    PlayerPrefs.Save();
                }
                else
                {
                    Debug.LogWarning(string.Format("There is no [key:{0}]", key));
                }
                break;
            case "bool":
                bool? bV = (bool?)engine.Param.GetParameter(key);
                if (bV.HasValue)
                {
                    PlayerPrefs.SetString(key, bV.ToString());
                    PlayerPrefs.Save();
                }
                else
                {
                    Debug.LogWarning(string.Format("There is no [key:{0}]", key));
                }
                break;
            default:
                Debug.LogWarning("Save unknown type!");
                break;
        }
    }

    /// <summary>
    /// Same restore as CommandSendMessage.LoadValue: an absent key is skipped silently, and a
    /// failed parse or set logs a warning.
    /// </summary>
    private void LoadValue(string type, string key)
    {
        if(PlayerPrefs.HasKey(key)==false)
        {
            return;
        }

        bool isCompleted = false;

        type = type.ToLower();

        switch(type)
        {
            //Int型なら
            case "int":
                int iValue = PlayerPrefs.GetInt(key);
                isCompleted = engine.Param.TrySetParameter(key, iValue);
                if(isCompleted == false)
                {
                    //エラーを見やすくする
                    Debug.LogWarning(string.Format("Try set [key:{0}] failure!", key));
                }
                break;
            case "float":
                float fValue = PlayerPrefs.GetFloat(key);
                
                isCompleted = engine.Param.TrySetParameter(key, fValue);
                if(isCompleted == false)
                {
                    Debug.LogWarning(string.Format("Try set [key:{0}] failure!", key));
                }
                break;
            case "string":
                string sValue = PlayerPrefs.GetString(key);
                
                isCompleted = engine.Param.TrySetParameter(key, sValue);
                if(isCompleted == false)
                {
                    Debug.LogWarning(string.Format("Try set [key:{0}] failure!", key));
                }
                break;
            case "bool":
                //格納する
                string valueString = PlayerPrefs.GetString(key);
                

                isCompleted = false;

                //流し込む準備
                bool bValue;
                //boolで取得できたら
                if(bool.TryParse(valueString, out bValue))
                {
                    isCompleted = engine.Param.TrySetParameter(key, bValue);
                }
                
                //値が渡せられなければ
                if(isCompleted == false)
                {
                    //エラーを見やすくする
                    Debug.LogWarning(string.Format("Try set [key:{0}] failure!", key));
                }
                break;
            default:
                Debug.LogWarning("Load unknown type!");
                break;
        }

        return;
    }

    //ラッキーゲージの表示
    private void ShowLucky()
    {
        // The object is activated before the fade so the fade-in can be seen.
        lucky.gameObject.SetActive(true);
        // Kills a hide still pending, so it cannot fade the gauge out after it is shown.
        lucky.DOKill();
        // The value is read from lucky when the fade actually starts, not when ShowLucky is
        // called.
        lucky.DOFade(1f, 1f).OnStart(() => 
        {
            //値を取得
            luckyValue = (int)engine.Param.GetParameter("lucky");
            //値を乗せる
            luckyText.text = luckyValue.ToString();
        });
    }

    //ラッキーゲージの非表示
    private void HideLucky()
    {
        // The fade-out waits 2 seconds, then runs for 1 second, and deactivates the object only on
        // completion, so a ShowLucky within those 3 seconds kills the tween and the gauge stays
        // active.
        lucky.DOFade(0f, 1f).SetDelay(2f).OnComplete(() => 
        {
            lucky.gameObject.SetActive(false);
        });
    }

    //ラッキーを使用
    private void UseLucky()
    {
        //ラッキー値を取得
        int lucky = (int)engine.Param.GetParameter("lucky");
        //ラッキー値を減らす
        lucky--;
        //ラッキー値を乗せる
        luckyText.text = lucky.ToString();
    }

    //ラッキーを増加
    private void AddLucky()
    {
        //ラッキー値を取得
        int lucky = (int)engine.Param.GetParameter("lucky");
        //ラッキー値を増やす
        lucky++;
        //ラッキー値を乗せる
        luckyText.DOText(lucky.ToString(), 1f).SetDelay(1f);
    }

    //TrustUIの表示
    private void ShowTrust()
    {
        // Follows the same order as ShowLucky: activate, kill a pending hide, then fade in over 1
        // second.
        trust.gameObject.SetActive(true);
        trust.DOKill();
        // The int trust value is assigned to the slider as a float, and the Slider clamps it to
        // its own min and max.
        trust.DOFade(1f, 1f).OnStart(() => 
        {
            //値を取得
            trustValue = (int)engine.Param.GetParameter("trust");
            //値を乗せる
            trustSlider.value = trustValue;
        });
        
    }

    //TrustUIの非表示
    private void HideTrust()
    {
        // As with HideLucky, deactivation happens only if this delayed tween completes;
        // ShowTrust's DOKill in the meantime prevents it.
        trust.DOFade(0f, 1f).SetDelay(2f).OnComplete(() =>
        {
            trust.gameObject.SetActive(false);
        });
        
    }

    //信頼度を使用
    private void UseTrust(int use = 1)
    {
        //信頼度を取得
        int trust = (int)engine.Param.GetParameter("trust");
        //信頼度を減らす
        trust -= use;
        //信頼度値を乗せる
        trustSlider.value = trust;
    }

    //信頼度を増やす
    private void AddTrust(int add = 1)
    {
        //信頼度を取得
        int trust = (int)engine.Param.GetParameter("trust");
        //信頼度を増やす
        trust += add;
        //信頼度値を乗せる
        trustSlider.value = trust;
    }
}
