using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Utage;

/// <summary>
/// The sprite effects in force, kept so that a loaded save can start them again.
/// </summary>
public class SpriteEffectData
{
    // データのバージョン
    const int Version = 0;

    /// <summary>
    /// One effect: the sprite or layer, the effect's type, an animation to play (or "") and the
    /// time it takes.
    /// </summary>
    public class SpriteEffectDataInPage
    {
        public string Target;
        public string ImageEffectType;
        public string AnimationName;
        public float Time;
    }

    public List<SpriteEffectDataInPage> Data = new List<SpriteEffectDataInPage>();

    // Records the command's effect, replacing one of the same target and type.
    public void AddData(AdvCommandSpriteEffectBase command)
    {
        RemoveData(command);
        Data.Add(new SpriteEffectDataInPage { Target = command.Target, ImageEffectType = command.ImageEffectType, AnimationName = command.AnimationName, Time = command.Time });
    }

    // Drops the effect of the command's target and type.
    public void RemoveData(AdvCommandSpriteEffectBase command)
    {
        Data.RemoveAll(x => x.Target == command.Target && x.ImageEffectType == command.ImageEffectType);
    }

    public void Clear()
    {
        Data.Clear();
    }

    // 書き出し
    public void Write(BinaryWriter writer)
    {
        writer.Write(Version);
        writer.Write(Data.Count);
        foreach (SpriteEffectDataInPage data in Data)
        {
            writer.Write(data.Target);
            writer.Write(data.ImageEffectType);
            writer.Write(data.AnimationName);
            writer.Write(data.Time);
        }
    }

    // 読み込み
    public void Read(BinaryReader reader)
    {
        Data.Clear();
        int version = reader.ReadInt32();
        if (version == Version)
        {
            int num = reader.ReadInt32();
            for (int i = 0; i < num; ++i)
            {
                // Fields are read in the order Write puts them.
                Data.Add(new SpriteEffectDataInPage { Target = reader.ReadString(), ImageEffectType = reader.ReadString(), AnimationName = reader.ReadString(), Time = reader.ReadSingle() });
            }
        }
        else
        {
            Debug.LogError(LanguageErrorMsg.LocalizeTextFormat(ErrorMsg.UnknownVersion, version));
        }
    }
}
