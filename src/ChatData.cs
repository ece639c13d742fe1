/*
 * Holds one log entry as a list of per-text records, each capturing a line's log text, character
 * label and display name, voice file and icon file from the engine's text command and character
 * info. The Text getter joins the text of all records, and the Main getters return the first
 * non-empty value of their field. Write and Read share one binary layout: a version int, a record
 * count, then six strings per record in a fixed order that both sides must keep in step.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Utage;

// ログのデータ
public class ChatData {

    // データのバージョン
    const int Version = 0;

    // ページ内のログのリスト
    List<ChatDataInPage> dataList = new List<ChatDataInPage>();

    // テキストとキャラクター情報を変数に渡す処理
    internal void AddData(Utage.AdvCommandText data, Utage.AdvCharacterInfo characterInfo)
    {
        // Each call appends one record; the log managers call it once on each new ChatData.
        dataList.Add(new ChatDataInPage(data, characterInfo));
    }

    // 保存しているデータがなければTrue
    public bool IsEmpty { get { return dataList.Count == 0; } }

    // ログに入っているテキストデータ
    public string Text
    {
        get
        {
            // Records whose line ends in a break already carry a trailing newline, so joining them
            // keeps the breaks between lines and only the final ones are trimmed; e.g. "Hi\n" +
            // "Bye\n" gives "Hi\nBye".
            StringBuilder sb = new StringBuilder();
            foreach (ChatDataInPage data in dataList)
            {
                sb.Append(data.ChatText);
            }
            //末尾の改行を削除する
            return sb.ToString().TrimEnd('\n');
        }
    }

    // ログに入っているキャラクター名データ
    public string MainCharacterNameText
    {
        get
        {
            //ログの項目を順番に確認し
            foreach (ChatDataInPage data in dataList)
            {
                //空でないなら終了する
                if (!string.IsNullOrEmpty(data.CharacterNameText))
                {
                    // The first non-empty name wins, even if later records name someone else.
                    return data.CharacterNameText;
                }
            }

            // Empty when there are no records or every record has an empty name.
            return string.Empty;
        }
    }

    // ログに入っている音声データ
    public string MainVoiceFileName
    {
        get
        {
            foreach (ChatDataInPage data in dataList)
            {
                if (!string.IsNullOrEmpty(data.VoiceFileName))
                {
                    return data.VoiceFileName;
                }
            }

            return string.Empty;

        }
    }

    // ログに入っているアイコンデータ
    public string MainIconFileName
    {
        get
        {
            foreach (ChatDataInPage data in dataList)
            {
                if (!string.IsNullOrEmpty(data.IconFileName))
                {
                    return data.IconFileName;
                }
            }

            return string.Empty;
        }

    }

    // ボイスファイルをカウントするプロパティ
    internal int CountVoice
    {
        get
        {
            //カウンタ
            int count = 0;

            // Counts records that have a voice file, not distinct files, so two records with the
            // same file count as two.
            foreach (ChatDataInPage data in dataList)
            {
                if (!string.IsNullOrEmpty(data.VoiceFileName))
                {
                    count++;
                }
            }

            return count;
        }
    }
    // ボイスファイル名からキャラクターのラベルを探す関数
    public string FindCharacerLabel(string voiceFileName)
    {
        // Returns the label of the first record with exactly this voice name; an empty name
        // matches the first record without voice, since those store string.Empty.
        foreach (ChatDataInPage data in dataList)
        {
            if (data.VoiceFileName == voiceFileName)
            {
                return data.CharacterLabel;
            }
        }

        return string.Empty;
    }

    // 書き出し
    internal void Write(BinaryWriter writer)
    {

        // １ページの中のテキストデータをひとまとめで詰め込み
        writer.Write(Version);
        // Read loops on this count, so exactly this many six-string records must follow.
        writer.Write(dataList.Count);

        foreach (ChatDataInPage data in dataList)
        {
            //テキスト、キャラの名前やデータを書き出す
            writer.Write(data.Mode);
            // Field order must match ChatDataInPage.Read: mode, text, label, name, voice, icon.
            writer.Write(data.ChatText);
            writer.Write(data.CharacterLabel);
            writer.Write(data.CharacterNameText);
            writer.Write(data.VoiceFileName);
            writer.Write(data.IconFileName);
        }
    }

    // 読み込み
    internal void Read(BinaryReader reader)
    {
        // Clearing first makes Read replace the records instead of adding to them.
        dataList.Clear();
        int version = reader.ReadInt32();
        // On a version mismatch no records are added, so the entry stays empty and the managers'
        // IsEmpty check leaves it out.
        if (version == Version)
        {
            int num = reader.ReadInt32();
            for (int i = 0; i < num; ++i)
            {
                ChatDataInPage data = new ChatDataInPage();
                data.Read(reader, version);
                dataList.Add(data);
            }
        }
        else
        {
            Debug.LogError(LanguageErrorMsg.LocalizeTextFormat(ErrorMsg.UnknownVersion, version));
        }
    }

    // 各ページに対するログの処理
    class ChatDataInPage
    {
        // 各ページのログの素
        public ChatDataInPage()
        {
            // Used by Read, which overwrites every field; starting from empty strings keeps the
            // getters non-null until then.
            Mode = string.Empty;
            ChatText = string.Empty;
            CharacterLabel = string.Empty;
            CharacterNameText = string.Empty;
            VoiceFileName = string.Empty;
            IconFileName = string.Empty;

        }

        // 各ページのログの中身
        public ChatDataInPage(Utage.AdvCommandText data, AdvCharacterInfo characterInfo)
        {
            Mode = string.Empty;
            ChatText = string.Empty;
            VoiceFileName = string.Empty;

            //もしキャラクターの情報があれば取得
            if (characterInfo != null)
            {
                // Without character info the label and name stay empty, which
                // MainCharacterNameText skips over.
                CharacterLabel = characterInfo.Label;
                CharacterNameText = characterInfo.LocalizeNameText;
            }
            else
            {
                CharacterLabel = string.Empty;
                CharacterNameText = string.Empty;
            }
            //テキストとボイスファイルを保存する
            ChatText = Utage.TextParser.MakeLogText(data.ParseCellLocalizedText());
            if (data.VoiceFile != null)
            {
                VoiceFileName = data.VoiceFile.FileName;
            }
            else
            {
                VoiceFileName = string.Empty;
            }

            //キャラクターの設定データがあればアイコンファイルを取得
            if (characterInfo != null &&
               characterInfo.Graphic != null &&
               characterInfo.Graphic.Main != null &&
               characterInfo.Graphic.Main.SettingData != null &&
               characterInfo.Graphic.Main.SettingData is AdvCharacterSettingData)
            {
                // Each link of the chain is checked because a character may lack a graphic, a main
                // graphic or setting data of the character type; only when all are present is the
                // icon file name taken.
                AdvCharacterSettingData settingData = characterInfo.Graphic.Main.SettingData as AdvCharacterSettingData;
                IconFileName = settingData.Icon.File.FileName;
            }
            else
            {
                IconFileName = string.Empty;
            }

            //テキスト末尾が改行指定されている場合、LogTextにも改行を入れておく
            if (data.IsNextBr)
            {
                // Adding the newline here lets ChatData.Text keep the break when it joins records;
                // e.g. two such lines "A" and "B" become "A\nB\n" before the trim.
                ChatText += "\n";
            }
        }

        // 以下プロパティ
        public string Mode { get; private set; }
        public string ChatText { get; private set; }
        public string CharacterLabel { get; private set; }
        public string CharacterNameText { get; private set; }
        public string VoiceFileName { get; private set; }
        public string IconFileName { get; private set; }

        // 書き出し
        internal void Write(BinaryWriter writer)
        {
            // Writes the same six strings in the same order that ChatData.Write writes inline.
            writer.Write(Mode);
            writer.Write(ChatText);
            writer.Write(CharacterLabel);
            writer.Write(CharacterNameText);
            writer.Write(VoiceFileName);
            writer.Write(IconFileName);
        }
        //読み込み
        internal void Read(BinaryReader reader, int version)
        {
            // Strings are read in the order they were written; changing the order on one side
            // alone shifts every later field.
            Mode = reader.ReadString();
            ChatText = reader.ReadString();
            CharacterLabel = reader.ReadString();
            CharacterNameText = reader.ReadString();
            VoiceFileName = reader.ReadString();
            IconFileName = reader.ReadString();
        }
    }
}
