/*
 * Keeps a call log of text shown while the current message window is named CallMessageWindow,
 * shows each entry as a row in the call window, and saves the log under its own key. OnChangeText
 * passes the page's current text and character to AddCallData, which wraps them in a one-record
 * ChatData, appends it through AddChat and adds a window row. OnWrite writes a version, the entry
 * count and then each entry. OnRead reads that layout, drops empty entries and adds the rest to
 * both the list and the window, without clearing either first.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

// 履歴
public class CallDataManager : MonoBehaviour, Utage.IAdvSaveData, Utage.IBinaryIO {

    // Utageのエンジン
    public Utage.AdvEngine engine;

    // ログを管理するログウィンドウ
    public AdvCallMessageWindow callMessageWindow;

    // ログデータに紐づけるバージョン
    const int Version = 0;

    // 最大で保存できるログの数
    [SerializeField]
    int maxCall = int.MaxValue;

    // ログのデータリスト
    List<ChatData> callList = new List<ChatData>();

    // 設定しているログの最大値を取得
    public int MaxCall { get { return maxCall; } }

    // ゲームの各種データを保存しておくためのキー
    public string SaveKey { get { return "CallDataManager"; } }

    // ログのデータリスト
    public List<ChatData> CallList { get { return callList; } }

    // ログの追加
    void AddChat(ChatData chatData)
    {
        callList.Add(chatData);

        // Only the oldest entry is dropped per add; e.g. with maxCall 2, adding a third entry
        // removes the first. The default int.MaxValue never triggers removal.
        if (callList.Count > maxCall)
        {
            callList.RemoveAt(0);
        }
    }

    //通話に喋ったデータを送る
    public void OnChangeText(Utage.AdvPage advPage)
    {
        // Pages with no current text add nothing to the log.
        if (advPage.CurrentTextDataInPage == null)
        {
            return;
        }

        AddCallData(advPage.CurrentTextDataInPage, advPage.CharacterInfo);
    }

    // 表示しているテキストを通話ログに追加する
    public void AddCallData(Utage.AdvCommandText command, Utage.AdvCharacterInfo characterInfo)
    {
        //今の通話ウィンドウの名前が指定されているかどうか
        if (engine.MessageWindowManager.CurrentWindow.Name.Equals("CallMessageWindow"))
        {
            //チャットデータの素を作る
            ChatData newCallData = new ChatData();

            // Text shown in a window with any other name was filtered out above; each new ChatData
            // here gets exactly one record.
            newCallData.AddData(command, characterInfo);

            // ログのデータリストに追加
            AddChat(newCallData);

            // 各メッセージウィンドウの中のログに自分で追加
            callMessageWindow.AddRow(newCallData, false);
        }
    }

    // ログのクリア
    public void OnClear()
    {
        // The list and the window rows are cleared together so the window keeps showing only what
        // is stored.
        callList.Clear();
        callMessageWindow.ClearRows();
    }

    // 指定した形でログをバイナリにして保存
    public void OnWrite(BinaryWriter writer)
    {
        // データのバージョンを指定
        writer.Write(Version);
        // ログの数を取得して書き出し
        writer.Write(CallList.Count);
        // ログの数だけ繰り返す
        foreach (ChatData data in CallList)
        {
            // 書き出し
            data.Write(writer);
        }
    }

    // バイナリからログのデータに読み込む
    public void OnRead(BinaryReader reader)
    {
        //読み込んだバージョンを確認
        int version = reader.ReadInt32();

        // バージョンが一致すれば読み込む
        if (version == Version)
        {
            // ログを配置する数を取得
            int num = reader.ReadInt32();

            // ログの数分繰り返し
            for (int index = 0; index < num; ++index)
            {
                // 受け取る側の項目を作成
                ChatData data = new ChatData();

                // 読み込んだものを作成した受け取る側の項目に渡し
                data.Read(reader);

                //読み込んだチャットデータが空じゃなければ
                if (!data.IsEmpty)
                {
                    //チャットデータへ追加
                    AddChat(data);
                    // 読み込んだログをウィンドウにも追加
                    callMessageWindow.AddRow(data, true);
                }

            }
        }
        else
        {
            //バージョンが一致しなければ出力する
            Debug.LogError(Utage.LanguageErrorMsg.LocalizeTextFormat(Utage.ErrorMsg.UnknownVersion, version));
        }
    }

}
