// Stand-in for Utage's data: CSV string grids, scenario commands read from a row, characters, selections,
// expressions, asset files and the setting data (animations, sounds).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace Utage;

public enum CsvType
{
    Csv, Tsv,
}

public class StringGrid
{
    public StringGrid(string name, CsvType type, string csvText, int headerRow)
    {
        DataTopRow = headerRow;
        char separator = type == CsvType.Tsv ? '\t' : ',';
        List<string> cells = new();
        StringBuilder cell = new();
        bool quoted = false;
        for (int i = 0; i <= csvText.Length; i++)
        {
            bool end = i == csvText.Length;
            char c = end ? '\n' : csvText[i];
            if (c == '"')
            {
                if (quoted && i + 1 < csvText.Length && csvText[i + 1] == '"')
                {
                    cell.Append(csvText[i++]);
                }
                else
                {
                    quoted = !quoted;
                }
            }
            else if ((quoted && !end) || (c != separator && c != '\n'))
            {
                cell.Append(c == '\r' ? "" : c.ToString());
            }
            else
            {
                cells.Add(cell.ToString());
                cell.Clear();
                if (c == '\n')
                {
                    if (!end || cells.Count > 1 || cells[0].Length > 0)
                    {
                        Rows.Add(new StringGridRow(cells.ToArray()));
                    }
                    cells.Clear();
                }
            }
        }
    }

    public List<StringGridRow> Rows { get; } = new();
    public int DataTopRow { get; }
}

public class StringGridRow(string[] strings)
{
    public string[] Strings { get; } = strings;
    public bool IsEmpty { get { return Array.TrueForAll(Strings, string.IsNullOrWhiteSpace); } }

    public bool IsEmptyCell(int index)
    {
        return index >= Strings.Length || string.IsNullOrWhiteSpace(Strings[index]);
    }

    // A missing or blank cell gives "" for a string and the default otherwise.
    public T ParseCell<T>(int index)
    {
        if (typeof(T) == typeof(string))
        {
            return (T)(object)(index < Strings.Length ? Strings[index] : "");
        }
        return IsEmptyCell(index) ? default : (T)Convert.ChangeType(Strings[index].Trim(), typeof(T), CultureInfo.InvariantCulture);
    }
}

public enum AdvColumnName
{
    Command, Arg1, Arg2, Arg3, Arg4,
}

public abstract class AdvCommand(StringGridRow row)
{
    public StringGridRow RowData { get; } = row;

    public T ParseCell<T>(AdvColumnName column)
    {
        if (RowData.IsEmptyCell((int)column))
        {
            throw new FormatException(column + " is empty: " + string.Join(",", RowData.Strings));
        }
        return RowData.ParseCell<T>((int)column);
    }

    public T ParseCellOptional<T>(AdvColumnName column, T defaultVal)
    {
        return RowData.IsEmptyCell((int)column) ? defaultVal : RowData.ParseCell<T>((int)column);
    }

    public abstract void DoCommand(AdvEngine engine);
}

// A text line: Arg1 is the character, Arg2 the text.
public class AdvCommandText(StringGridRow row) : AdvCommand(row)
{
    public AssetFile VoiceFile { get; set; }
    public bool IsNextBr { get; set; }

    public string ParseCellLocalizedText()
    {
        return ParseCellOptional(AdvColumnName.Arg2, "");
    }

    public override void DoCommand(AdvEngine engine)
    {
        engine.Page.SetText(ParseCellOptional(AdvColumnName.Arg1, ""), ParseCellLocalizedText());
    }
}

// Arg1 is the name, then Arg2, Arg3; running it sends OnDoCommand, then OnWait, to engine.SendMessageTarget.
public class AdvCommandSendMessage : AdvCommand
{
    public AdvCommandSendMessage(StringGridRow row) : base(row)
    {
        Name = ParseCell<string>(AdvColumnName.Arg1);
        Arg2 = ParseCellOptional(AdvColumnName.Arg2, "");
        Arg3 = ParseCellOptional(AdvColumnName.Arg3, "");
    }

    public string Name { get; }
    public string Arg2 { get; }
    public string Arg3 { get; }
    public bool IsWait { get; set; }

    public override void DoCommand(AdvEngine engine)
    {
        IsWait = true;
        engine.SendMessageTarget.SendMessage("OnDoCommand", this);
        engine.SendMessageTarget.SendMessage("OnWait", this);
    }
}

public class AdvCharacterInfo(string label, string nameText, AdvGraphicInfoList graphic)
{
    public string Label { get; } = label;
    public string LocalizeNameText { get; } = nameText;
    public AdvGraphicInfoList Graphic { get; } = graphic;
}

public class AdvGraphicInfoList
{
    public AdvGraphicInfo Main { get; set; }
}

public class AdvGraphicInfo
{
    public IAdvSettingData SettingData { get; set; }
}

public interface IAdvSettingData
{
}

public class AdvCharacterSettingData : IAdvSettingData
{
    public IconInfo Icon { get; set; }

    public class IconInfo
    {
        public AssetFile File { get; set; }
    }
}

public class ExpressionParser(string exp)
{
    public string Exp { get; } = exp;
}

public class AdvSelection
{
    public AdvSelection(string jumpLabel, string text, ExpressionParser exp, string prefabName, float? x, float? y, StringGridRow row)
    {
        Label = jumpLabel;
        Text = text;
        Exp = exp;
    }

    public AdvSelection(string jumpLabel, string spriteName, bool isPolygon, ExpressionParser exp, StringGridRow row)
    {
        Label = jumpLabel;
        Exp = exp;
    }

    public string Label { get; }
    public string Text { get; }
    public ExpressionParser Exp { get; }
}

public interface IAssetFileSettingData
{
}

public class AssetFile
{
    public string FileName { get; set; }
    public bool IsLoaded { get; set; }
}

public static class AssetFileManager
{
    static readonly Dictionary<string, AssetFile> files = new();

    public static AssetFile GetFileCreateIfMissing(string path, IAssetFileSettingData settingData = null)
    {
        if (!files.TryGetValue(path, out AssetFile file))
        {
            files[path] = file = new AssetFile { FileName = path };
        }
        return file;
    }

    /// <summary>
    /// Only sets IsLoaded at once and reads nothing; Utage's AssetFileManager loads the file's
    /// contents.
    /// </summary>
    public static void Load(AssetFile file, object reference)
    {
        file.IsLoaded = true;
    }
}

public class AdvDataManager
{
    public AdvSettingDataManager SettingDataManager { get; } = new();
}

public class AdvSettingDataManager
{
    public AdvAnimationSetting AnimationSetting { get; } = new();
    public AdvSoundSetting SoundSetting { get; } = new();
}

public class AdvAnimationData(AnimationClip clip)
{
    public AnimationClip Clip { get; } = clip;
}

public class AdvAnimationSetting
{
    readonly Dictionary<string, AdvAnimationData> list = new();

    // Host side: an animation of that length in the settings.
    public void Add(string name, float seconds)
    {
        list[name] = new AdvAnimationData(new AnimationClip { name = name, length = seconds });
    }

    public AdvAnimationData Find(string name)
    {
        return list.TryGetValue(name, out AdvAnimationData data) ? data : null;
    }
}

public class AdvSoundSettingData : IAssetFileSettingData
{
    public string FilePath { get; set; }
}

public class AdvSoundSetting
{
    readonly Dictionary<string, AdvSoundSettingData> list = new();

    public AdvSoundSettingData FindData(string label)
    {
        return list.TryGetValue(label, out AdvSoundSettingData data) ? data : null;
    }

    // An unlisted label is taken as the file name, as Utage does.
    public string LabelToFilePath(string label, SoundType type)
    {
        AdvSoundSettingData data = FindData(label);
        return data != null ? data.FilePath : FilePathUtil.Combine("Sound", type.ToString(), label);
    }
}
