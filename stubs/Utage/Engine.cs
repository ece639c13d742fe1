// Stand-in for Utage's AdvEngine and its managers (parameters, message window, page, graphics, settings, sound, camera,
// save data). The host does the scenario player's part: defines parameters, picks the window, shows texts and sprites.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace Utage;

public class AdvEngine : MonoBehaviour
{
    public AdvParamManager Param { get; } = new();
    public AdvMessageWindowManager MessageWindowManager { get; } = new();
    public AdvPage Page { get; } = new();
    public AdvGraphicManager GraphicManager => field ??= new(this);
    public AdvDataManager DataManager { get; } = new();
    public AdvUiManager UiManager { get; } = new();
    public AdvCameraManager CameraManager => field ??= new(this);
    public SoundManager SoundManager { get; } = new();
    public AdvConfig Config { get { return GetComponentInChildren<AdvConfig>(true); } }

    // Where SendMessage commands go (Utage's scenario player holds it).
    public GameObject SendMessageTarget { get; set; }

    public UnityEvent onPostLoad = new();

    List<IAdvSaveData> SaveDataList()
    {
        return GetComponentsInChildren<Component>(true).OfType<IAdvSaveData>().ToList();
    }

    // Each item: its key, then the length-prefixed bytes its OnWrite gave.
    public void WriteSaveData(BinaryWriter writer)
    {
        List<IAdvSaveData> list = SaveDataList();
        writer.Write(list.Count);
        foreach (IAdvSaveData data in list)
        {
            MemoryStream stream = new();
            data.OnWrite(new BinaryWriter(stream));
            writer.Write(data.SaveKey);
            writer.Write((int)stream.Length);
            writer.Write(stream.ToArray());
        }
    }

    public void ReadSaveData(BinaryReader reader)
    {
        Dictionary<string, byte[]> saved = new();
        for (int count = reader.ReadInt32(); count > 0; --count)
        {
            string key = reader.ReadString();
            saved[key] = reader.ReadBytes(reader.ReadInt32());
        }
        foreach (IAdvSaveData data in SaveDataList())
        {
            data.OnClear();
            if (saved.TryGetValue(data.SaveKey, out byte[] bytes))
            {
                data.OnRead(new BinaryReader(new MemoryStream(bytes)));
            }
        }
        onPostLoad.Invoke();
    }
}

public interface IBinaryIO
{
    string SaveKey { get; }
    void OnWrite(BinaryWriter writer);
    void OnRead(BinaryReader reader);
}

public interface IAdvSaveData : IBinaryIO
{
    void OnClear();
}

public class AdvParamManager
{
    readonly Dictionary<string, object> values = new();

    // Host side: defines the parameter (int, float, string or bool) or overwrites it.
    public void SetParameter(string name, object value)
    {
        values[name] = value;
    }

    public object GetParameter(string name)
    {
        return values.TryGetValue(name, out object value) ? value : null;
    }

    public int GetParameterInt(string name)
    {
        return GetParameter(name) is int value ? value : throw new InvalidCastException(name + " is not an int");
    }

    public void SetParameterInt(string name, int value)
    {
        if (!TrySetParameter(name, value))
        {
            Debug.LogError(name + " is not an int");
        }
    }

    public bool TrySetParameter(string name, object value)
    {
        if (value == null || !values.TryGetValue(name, out object old) || old.GetType() != value.GetType())
        {
            return false;
        }
        values[name] = value;
        return true;
    }
}

public class AdvMessageWindow(string name)
{
    public string Name { get; } = name;
}

public class AdvMessageWindowManager
{
    public AdvMessageWindow CurrentWindow { get; private set; } = new(string.Empty);

    public void ChangeCurrentWindow(string name)
    {
        CurrentWindow = new AdvMessageWindow(name);
    }
}

public class AdvPage
{
    public AdvCommandText CurrentTextDataInPage { get; private set; }
    public AdvCharacterInfo CharacterInfo { get; private set; }
    public UnityEvent<AdvPage> onChangeText = new();
    public bool IsSkipping { get; set; }
    public float SkipSpeed { get; set; } = 10f;
    public float SkippedSpeed { get { return IsSkipping ? SkipSpeed : 1f; } }

    public float ToSkippedTime(float time)
    {
        return time / SkippedSpeed;
    }

    // Host side: the page shows a text said by a character (null, "" or "-" for nobody).
    public void SetText(string characterLabel, string text)
    {
        bool nobody = string.IsNullOrEmpty(characterLabel) || characterLabel == "-";
        CurrentTextDataInPage = new AdvCommandText(new StringGridRow(new[] { "", nobody ? "" : characterLabel, text }));
        CharacterInfo = nobody ? null : new AdvCharacterInfo(characterLabel, characterLabel, null);
        onChangeText.Invoke(this);
    }
}

public class AdvGraphicManager(AdvEngine engine)
{
    readonly List<GameObject> layers = new();

    // Host side: a layer object under the engine.
    public GameObject CreateLayer(string name)
    {
        GameObject layer = new GameObject(name);
        layer.transform.SetParent(engine.transform, false);
        layers.Add(layer);
        return layer;
    }

    // Host side: a sprite shown on the layer, as a child object named after it.
    public GameObject ShowSprite(string layerName, string name)
    {
        GameObject sprite = FindObjectOrLayer(name);
        if (sprite == null)
        {
            sprite = new GameObject(name);
            sprite.transform.SetParent(layers.Find(x => x != null && x.name == layerName).transform, false);
        }
        return sprite;
    }

    public GameObject FindObjectOrLayer(string name)
    {
        foreach (GameObject layer in layers)
        {
            if (layer == null)
            {
                continue;
            }
            if (layer.name == name)
            {
                return layer;
            }
            foreach (Transform child in layer.transform)
            {
                if (child.gameObject.name == name)
                {
                    return child.gameObject;
                }
            }
        }
        return null;
    }
}

public class AdvUiManager
{
    public bool IsInputTrigCustom { get; set; }
}

public class AdvCameraManager(AdvEngine engine)
{
    // A camera root among the engine's children.
    public CameraRoot FindCameraRoot(string name)
    {
        return Array.Find(engine.GetComponentsInChildren<CameraRoot>(true), x => x.gameObject.name == name);
    }
}

public enum SoundType
{
    Se,
}

public enum SoundPlayMode
{
    Add,
}

// The sound device: says on the console what it plays.
public class SoundManager
{
    /// <summary>
    /// Only writes the label, file name, volume and mode to the console; Utage's SoundManager plays
    /// the file as audio.
    /// </summary>
    public void PlaySe(AssetFile file, float volume, string label, SoundPlayMode playMode, bool isLoop)
    {
        Console.WriteLine("SoundManager.PlaySe " + label + " (" + file.FileName + ") volume " + volume + " " + playMode + (isLoop ? " loop" : ""));
    }
}
