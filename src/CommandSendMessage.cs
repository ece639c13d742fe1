/*
 * Handles two script SendMessage commands that copy engine parameters to and from PlayerPrefs.
 * OnDoCommand dispatches on the command name: Arg2 names the type (int, float, string or bool, any
 * letter case) and Arg3 is the parameter key, which is also used as the PlayerPrefs key. OnWait
 * clears IsWait for both names so the script moves on at once. Booleans are stored as the strings
 * "True" or "False" and parsed back on load.
 */
using UnityEngine;
using UnityEngine.UI;

public class CommandSendMessage : MonoBehaviour
{
    //メインのエンジンの参照
    public Utage.AdvEngine engine;

    //OnDoCommandを代わりの送信に使う
    private void OnDoCommand(Utage.AdvCommandSendMessage command)
    {
        // Command names other than these two are ignored.
        switch (command.Name)
        {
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
        switch (command.Name)
        {
            case "SaveValue":
                command.IsWait=false;

                break;
            case "LoadValue":
                command.IsWait=false;
                
                break;
        }
    }

    //ゲーム情報を保存する
    private void SaveValue(string type, string key)
    {
        // Lowercasing makes the type match case-insensitive; e.g. "Float" selects the float case.
        type = type.ToLower();
        switch (type)
        {
            //Int型なら
            case "int":
                // The cast gives null when the parameter lookup returns null, and that is reported
                // as a missing key; a boxed value of a different type makes the cast throw
                // instead.
                int? iV = (int?)engine.Param.GetParameter(key);
                if (iV.HasValue)
                {
                    PlayerPrefs.SetInt(key, iV.Value);
                    // Save writes the preferences out at once instead of leaving them until the
                    // application quits.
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
                    // A bool? that has a value prints as "True" or "False", which bool.TryParse in
                    // LoadValue reads back.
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

    //ゲーム情報を読み込む
    private void LoadValue(string type, string key)
    {
        // A key that was never saved leaves the parameter untouched and logs nothing.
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
                // TrySetParameter reports failure with false, which is turned into a warning
                // naming the key.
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
                

                // Stays false when the stored string does not parse as a bool, so a failed parse
                // and a failed set give the same warning.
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
}
