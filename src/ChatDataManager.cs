/*
 * Keeps a chat log of text shown while the current message window is named ChatMessageWindow,
 * shows each entry as a row in the chat window, and saves the log under its own key. OnChangeText
 * hands the page's text and character to AddChatData, which builds a one-record ChatData, appends
 * it through AddChat, the only place that applies the maxChat cap, and adds it to the window.
 * OnWrite writes a version, the count and each entry, and OnRead reads the same layout, keeping
 * only non-empty entries.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using Utage;

// 履歴
public class ChatDataManager : MonoBehaviour, IAdvSaveData, IBinaryIO
{
	// Utageのエンジン
	public AdvEngine engine;

	// ログを管理するログウィンドウ
	public AdvChatMessageWindow chatMessageWindow;

	// ログデータに紐づけるバージョン
	const int Version = 0;

	// 最大で保存できるログの数
	[SerializeField]
	int maxChat = int.MaxValue;

	// ログのデータリスト
	List<ChatData> chatlist = new List<ChatData>();

	// 設定しているログの最大値を取得
	public int MaxChat { get { return maxChat; } }

    // ゲームの各種データを保存しておくためのキー
    public string SaveKey { get { return "ChatDataManager";} }

	// ログのデータリスト
	public List<ChatData> ChatList { get { return chatlist; } }

	// ログの追加
	void AddChat(ChatData chatData)
	{
		chatlist.Add(chatData);

		// Only the oldest entry is removed; e.g. with maxChat 3, adding a fourth entry drops the
		// first.
		if (chatlist.Count > maxChat)
		{
			chatlist.RemoveAt(0);
		}
	}

	// テキストが変わった時にログへ送る
    public void OnChangeText(AdvPage advPage)
    {
        if (advPage.CurrentTextDataInPage == null)
        {
            return;
        }

        // The window name check happens in AddChatData, so text shown in other windows is ignored.
        AddChatData(advPage.CurrentTextDataInPage, advPage.CharacterInfo);
    }
	// 表示しているテキストをチャットログに追加する
	public void AddChatData(AdvCommandText command,AdvCharacterInfo characterInfo)
	{
		//今のテキストウィンドウの名前が指定されているかどうか
		if (engine.MessageWindowManager.CurrentWindow.Name.Equals("ChatMessageWindow"))
		{
			//チャットデータの素を作る
            ChatData newChatData = new ChatData();
			//チャットデータにウィンドウへ書き出す情報を渡す
            newChatData.AddData(command, characterInfo);

            // ログのデータリストに追加
            AddChat(newChatData);

			// 各メッセージウィンドウの中のログに自分で追加
			chatMessageWindow.AddRow(newChatData, false);
		}
	}

	// ログのクリア
	public void OnClear()
	{
		// The list and window rows are cleared together so the two stay matched.
		chatlist.Clear();
		chatMessageWindow.ClearRows();
	}

	// 指定した形でログをバイナリにして保存
    public void OnWrite(BinaryWriter writer)
	{
        // データのバージョンを指定
        writer.Write(Version);
        // ログの数を取得して書き出し
		writer.Write(ChatList.Count);
        // ログの数だけ繰り返す
		foreach (ChatData data in ChatList)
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
			for (int index =0; index<num; ++index)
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
					chatMessageWindow.AddRow(data, true);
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
