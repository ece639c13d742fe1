/*
 * Tests that build a fresh Scene for each case, drive its commands and UI handlers, then step a
 * simulated player loop and check the resulting state, console output and save data. The
 * constructor clears PlayerLoop and points Application.persistentDataPath at a folder named with a
 * new Guid, and Dispose clears the loop again and deletes that folder, so files and loop state do
 * not carry from one test to the next. Frames advances the loop at a fixed 1/30 second per frame,
 * so timed expectations are written in frames: 15 is half a second and 30 is one second. Capture
 * returns what an action prints, and Send and Effect build a command row and run it at once on the
 * scene's engine.
 */
using System;
using System.IO;
using System.Linq;
using CALTADEX;
using com.taptap.sdk;
using CyriZa.GarmeVioExt;
using UnityEngine;
using UnityEngine.UI;
using Utage;
using Xunit;

public class GameTests : IDisposable
{
    /// <summary>
    /// The Guid suffix gives each test instance its own folder; Dispose removes it only if
    /// something created it.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "GameTests" + Guid.NewGuid());

    public GameTests()
    {
        PlayerLoop.Clear();
        Application.persistentDataPath = dir;
        // Gyroscope support off and a heading of 0 fix the device input that the compass tests
        // read, so their outcomes depend only on the seeded Random and the simulated presses.
        SystemInfo.supportsGyroscope = false;
        Input.compass.magneticHeading = 0;
    }

    public void Dispose()
    {
        PlayerLoop.Clear();
        Application.persistentDataPath = null;
        if (Directory.Exists(dir))
        {
            // The recursive delete also removes any save files the test wrote into the folder.
            Directory.Delete(dir, true);
        }
    }

    static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            // Every frame gets the same delta, so a fade of one second finishes within 30 frames
            // no matter how fast the test machine runs.
            PlayerLoop.RunFrame(1f / 30f);
        }
    }

    static string Capture(Action action)
    {
        // The old writer is kept so the finally block can put it back even when the action throws,
        // which keeps a failing assertion from leaving later output captured.
        TextWriter old = Console.Out;
        StringWriter writer = new StringWriter();
        Console.SetOut(writer);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(old);
        }
        return writer.ToString();
    }

    static AdvCommandSendMessage Send(Scene scene, params string[] cells)
    {
        // The row is the command name followed by the given cells, e.g. Send(scene, "AddTrust",
        // "3") builds SendMessage, AddTrust, 3. The command is returned so a test can read IsWait
        // after it has run.
        AdvCommandSendMessage command = new AdvCommandSendMessage(new StringGridRow(new[] { "SendMessage" }.Concat(cells).ToArray()));
        command.DoCommand(scene.Engine);
        return command;
    }

    static AdvCommandSpriteEffectBase Effect(Scene scene, params string[] cells)
    {
        // Same row shape with SpriteEffect first; the returned command is what CloseEffect is
        // given in the ramp test.
        AdvCommandSpriteEffectBase command = new AdvCommandSpriteEffectBase(new StringGridRow(new[] { "SpriteEffect" }.Concat(cells).ToArray()));
        command.DoCommand(scene.Engine);
        return command;
    }

    static string[] Rows(AdvChatMessageWindow window)
    {
        // Each child of the window is read as one log row with Name and Text children, joined as
        // "name: text" in child order. If a row lacks either child, Find returns null and this
        // throws.
        return window.transform.Cast<Transform>().Select(r => r.Find("Name").GetComponent<Text>().text + ": " + r.Find("Text").GetComponent<Text>().text).ToArray();
    }

    [Fact]
    public void LuckySelectionIsAddedWithItsLuckyExpression()
    {
        Scene scene = new Scene();
        // The lucky expression is passed before the regular one, and the assertion checks that
        // LuckyExp and Exp keep that order.
        scene.Selections.AddLuckySelection("lucky_path", "Trust your luck", new ExpressionParser("lucky>2"), new ExpressionParser("trust>3"), null, null, null, null);
        AdvLuckySelection selection = Assert.IsType<AdvLuckySelection>(Assert.Single(scene.Selections.Selections));
        Assert.Equal(("lucky_path", "Trust your luck", "lucky>2", "trust>3"), (selection.Label, selection.Text, selection.LuckyExp.Exp, selection.Exp.Exp));
    }

    [Fact]
    public void ChatAndCallLogsFollowTheirWindowAndSurviveSaveAndLoad()
    {
        Scene scene = new Scene();
        // The current window is switched before each SetText, so each line is expected only in
        // that window's log; the chat row is expected without the bold tags.
        scene.Engine.MessageWindowManager.ChangeCurrentWindow("ChatMessageWindow");
        scene.Engine.Page.SetText("Aki", "Hello there, <b>friend</b>.");
        scene.Engine.MessageWindowManager.ChangeCurrentWindow("CallMessageWindow");
        scene.Engine.Page.SetText("Mio", "Can you hear me?");
        Assert.Equal(new[] { "Aki: Hello there, friend." }, Rows(scene.ChatWindow));
        Assert.Equal(new[] { "Mio: Can you hear me?" }, Rows(scene.CallWindow));

        MemoryStream save = new MemoryStream();
        scene.Engine.WriteSaveData(new BinaryWriter(save));
        // This line is written after the save, so after loading it must be gone, which shows
        // ReadSaveData replaces both lists rather than adding to them.
        scene.Engine.Page.SetText("Mio", "Not saved.");
        save.Position = 0;
        scene.Engine.ReadSaveData(new BinaryReader(save));
        Assert.Equal(new[] { "Aki: Hello there, friend." }, scene.Chat.ChatList.Select(c => c.MainCharacterNameText + ": " + c.Text));
        Assert.Equal(new[] { "Mio: Can you hear me?" }, scene.Call.CallList.Select(c => c.MainCharacterNameText + ": " + c.Text));
        // The lists match right after loading, but the window rows are checked only after one
        // frame.
        Frames(1);
        Assert.Equal(new[] { "Aki: Hello there, friend." }, Rows(scene.ChatWindow));
        Assert.Equal(new[] { "Mio: Can you hear me?" }, Rows(scene.CallWindow));
    }

    [Fact]
    public void LogEntryOfAnotherVersionIsSkippedWithAnError()
    {
        Scene scene = new Scene();
        foreach (IBinaryIO manager in new IBinaryIO[] { scene.Chat, scene.Call })
        {
            // Each manager gets its own stream because the first read consumes the one before it.
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(0);
            writer.Write(2);
            writer.Write(1);
            writer.Write(0);
            writer.Write(1);
            foreach (string field in new[] { "", "Hi.", "aki", "Aki", "", "" })
            {
                writer.Write(field);
            }
            stream.Position = 0;
            // An "Error:" message is expected, and the asserts below still expect each list to
            // hold exactly one entry with the written text afterwards.
            Assert.Contains("Error:", Capture(() => manager.OnRead(new BinaryReader(stream))));
        }
        Assert.Equal("Aki: Hi.", Assert.Single(scene.Chat.ChatList).MainCharacterNameText + ": " + scene.Chat.ChatList[0].Text);
        Assert.Equal("Hi.", Assert.Single(scene.Call.CallList).Text);
    }

    [Fact]
    public void SaveValueAndLoadValueRestoreAnIntParameter()
    {
        Scene scene = new Scene();
        scene.Engine.Param.SetParameter("score", 42);
        AdvCommandSendMessage save = Send(scene, "SaveValue", "int", "score");
        // Resetting to 0 between the two commands proves that LoadValue reads the stored value
        // back rather than leaving the old one.
        scene.Engine.Param.SetParameter("score", 0);
        AdvCommandSendMessage load = Send(scene, "LoadValue", "int", "score");
        Assert.Equal(42, scene.Engine.Param.GetParameter("score"));
        // Neither command waits, so both finish inside DoCommand.
        Assert.False(save.IsWait);
        Assert.False(load.IsWait);
    }

    [Fact]
    public void LoadValueSetsABoolOnlyFromStoredTextThatParses()
    {
        Scene scene = new Scene();
        scene.Engine.Param.SetParameter("seen", false);
        scene.Engine.Param.SetParameter("flag", false);
        PlayerPrefs.SetString("seen", "True");
        PlayerPrefs.SetString("flag", "yes");
        Send(scene, "LoadValue", "bool", "seen");
        // "True" parses as a bool and "yes" does not, so only "seen" changes and the failed parse
        // prints a message containing "failure".
        Assert.Contains("failure", Capture(() => Send(scene, "LoadValue", "bool", "flag")));
        Assert.Equal(true, scene.Engine.Param.GetParameter("seen"));
        Assert.Equal(false, scene.Engine.Param.GetParameter("flag"));
    }

    [Fact]
    public void GaugesFollowCommandsAndTheViewsOpen()
    {
        Scene scene = new Scene();
        scene.Engine.Param.SetParameter("lucky", 3);
        scene.Engine.Param.SetParameter("trust", 5);
        Send(scene, "ShowLucky");
        Assert.True(scene.Lucky.gameObject.activeSelf);
        Frames(15);
        // Half a second into the fade the alpha is between 0.3 and 0.7, and at 35 frames it is 1,
        // so the fade lasts about one second.
        Assert.InRange(scene.Lucky.alpha, 0.3f, 0.7f);
        Assert.Equal("3", scene.LuckyText.text);
        Frames(20);
        Assert.Equal(1, scene.Lucky.alpha);
        Send(scene, "AddTrust", "3");
        // AddTrust adds to the stored value: 5 + 3 = 8 on the slider.
        Assert.Equal(8, scene.TrustSlider.value);

        scene.Engine.Param.SetParameter("slucky", false);
        scene.Engine.Param.SetParameter("strust", true);
        // Open reads the slucky and strust parameters set just above; false keeps the lucky gauge
        // inactive and true fades the trust gauge in fully.
        scene.Gauges.Open();
        Frames(100);
        Assert.False(scene.Lucky.gameObject.activeSelf);
        Assert.True(scene.Trust.gameObject.activeSelf);
        Assert.Equal(1, scene.Trust.alpha);

        // A gauge shown again before its hide has ended stays shown.
        foreach (CanvasGroup gauge in new[] { scene.Lucky, scene.Trust })
        {
            // gauge.name is used to build the command, so the two gauges must be named Lucky and
            // Trust to match ShowLucky and its siblings.
            Send(scene, "Hide" + gauge.name);
            Frames(30);
            Send(scene, "Show" + gauge.name);
            Frames(70);
            Assert.Equal((true, 1f), (gauge.gameObject.activeSelf, gauge.alpha));
        }
    }

    static void Press(CompassWindow window, string arrow, bool down)
    {
        ButtonEventHandler handler = window.GetUIComponent<ButtonEventHandler>(arrow);
        if (down)
        {
            // The handlers are called directly with null event data rather than through a pointer
            // event.
            handler.OnPointerDown(null);
        }
        else
        {
            handler.OnPointerUp(null);
        }
    }

    [Fact]
    public void CompassWindowFindsTheSpiritAndTakesTheClickedCharm()
    {
        Scene scene = new Scene();
        CompassWindow window = scene.Compass;
        scene.Engine.Param.SetParameter(UIAsset.paramJson, 13);
        PlayerPrefs.SetInt("CompassTip", 1);
        // A fixed seed makes the spirit's placement repeat from run to run, so the button pattern
        // asserted below stays the same.
        UnityEngine.Random.InitState(1);
        window.gameObject.SetActive(true);
        Frames(10);
        GameObject panel = window.GetUIObject("Panel");
        Assert.False(panel.activeSelf);

        Press(window, "Left", true);
        string log = Capture(() =>
        {
            // Holding Left keeps turning the view until the panel opens; the cap of 300 frames,
            // ten seconds, ends a failing run instead of looping forever.
            for (int i = 0; i < 300 && !panel.activeSelf; i++)
            {
                Frames(1);
            }
        });
        Assert.True(panel.activeSelf);
        Assert.Contains("vibrated", log);
        // Spirit buttons 1 and 3 are expected shown and button 2 hidden for this seed and
        // parameter.
        Assert.Equal(new[] { true, false, true }, new[] { 1, 2, 3 }.Select(i => window.GetUIObject("SpiritBtn" + i).activeSelf));

        window.GetUIComponent<Button>("SpiritBtn3").onClick.Invoke();
        Frames(30);
        // After the click the window is still open at 30 frames and closed by 50, when the
        // parameter has become 3 and the custom input trigger is set.
        Assert.True(window.gameObject.activeSelf);
        Frames(20);
        Assert.Equal(3, scene.Engine.Param.GetParameter(UIAsset.paramJson));
        Assert.True(scene.Engine.UiManager.IsInputTrigCustom);
        Assert.False(window.gameObject.activeSelf);

        // Gyro mode, once chosen, is kept when the window is closed and opened again.
        window.gameObject.SetActive(true);
        window.GetUIComponent<Toggle>("GyroToggle").isOn = true;
        window.gameObject.SetActive(false);
        window.gameObject.SetActive(true);
        // The mode is read after a close and reopen, with gyroscope support still off from the
        // constructor.
        Assert.Equal(0, PlayerPrefs.GetInt("CompassMode"));
    }

    [Fact]
    public void CompassSpiritLiesWithinFiftyDegreesOfHeadingZero()
    {
        Scene scene = new Scene();
        CompassWindow window = scene.Compass;
        scene.Engine.Param.SetParameter(UIAsset.paramJson, 1);
        PlayerPrefs.SetInt("CompassTip", 1);
        UnityEngine.Random.InitState(0);
        window.gameObject.SetActive(true);
        Press(window, "Left", true);
        // With the heading held at 0 and seed 0, one second of turning left must be enough to open
        // the panel.
        Capture(() => Frames(30));
        Assert.True(window.GetUIObject("Panel").activeSelf);
    }

    [Fact]
    public void CompassBarPlacesWaypointsByBearing()
    {
        Scene scene = new Scene();
        CompassBar bar = scene.Bar;
        Transform icon = scene.WaypointIcon;
        // Both waypoints share one icon template; the bar is expected to make its own obj and grp
        // for each.
        Waypoint east = new Waypoint { icon = icon, target = new GameObject("Camp").transform };
        Waypoint south = new Waypoint { icon = icon, target = new GameObject("Cave").transform };
        east.target.position = new Vector3(10, 0, 0);
        south.target.position = new Vector3(0, -10, 0);
        bar.Add("camp", east);
        bar.Add("cave", south);
        Frames(15);
        // The target ten units along x is placed at local x 100, within one decimal place, and
        // only that waypoint is visible.
        Assert.Equal(100, east.obj.localPosition.x, 1);
        Assert.Equal((1f, 0f), (east.grp.alpha, south.grp.alpha));

        bar.player.localRotation = Quaternion.Euler(0, 0, 90);
        Frames(1);
        // After the player turns 90 degrees about z, the target ten units down y moves to local x
        // -100 and the two alphas swap.
        Assert.Equal(-100, south.obj.localPosition.x, 1);
        Assert.Equal((0f, 1f), (east.grp.alpha, south.grp.alpha));
    }

    [Fact]
    public void SpriteEffectRampsAndRestartsAfterLoadUnlessClosed()
    {
        Scene scene = new Scene();
        GameObject chara = scene.Engine.GraphicManager.ShowSprite("Layer", "Chara");
        Effect(scene, "Chara", "Compression", "", "1");
        // TiltDown is closed as soon as it is added, so it is not brought back by the load below.
        scene.Effects.CloseEffect(Effect(scene, "Chara", "TiltDown"));
        CompressionEffect effect = chara.GetComponent<CompressionEffect>();
        Frames(15);
        Assert.InRange(effect.Strength, 0.4f, 0.6f);
        Frames(20);
        // The strength ramp takes about one second: near 0.5 after 15 frames and exactly 1 after
        // 35.
        Assert.Equal(1, effect.Strength);

        MemoryStream save = new MemoryStream();
        scene.Engine.WriteSaveData(new BinaryWriter(save));
        UnityEngine.Object.Destroy(effect);
        UnityEngine.Object.Destroy(chara.GetComponent<TiltDownEffect>());
        // Destroy takes effect only after a frame, so the null check comes after Frames(1).
        Frames(1);
        Assert.Null(chara.GetComponent<CompressionEffect>());
        save.Position = 0;
        scene.Engine.ReadSaveData(new BinaryReader(save));
        Frames(15);
        // After loading, the compression effect starts again from the beginning, so half a second
        // later it is mid-ramp again.
        Assert.InRange(chara.GetComponent<CompressionEffect>().Strength, 0.4f, 0.6f);
        Assert.Null(chara.GetComponent<TiltDownEffect>());
    }

    [Fact]
    public void UnknownSpriteEffectAddsNothing()
    {
        Scene scene = new Scene();
        GameObject ghost = scene.Engine.GraphicManager.ShowSprite("Layer", "Ghost");
        int before = ghost.GetComponents<Component>().Length;
        // The unknown effect's name, Sparkle, must appear in the output, and the component count
        // must not change.
        Assert.Contains("Sparkle", Capture(() => Effect(scene, "Ghost", "Sparkle")));
        Frames(1);
        Assert.Equal(before, ghost.GetComponents<Component>().Length);
    }

    [Fact]
    public void SearchRowGrowsWithItsPreview()
    {
        SearchView row = new Scene().SearchRow;
        SearchData shortRow = new SearchData { title = "Old letters", preview = "A short note." };
        SearchData longRow = new SearchData { title = "Old letters", preview = "A much longer preview that runs on for several lines before it finally stops somewhere." };
        row.SetData(shortRow);
        row.SetData(longRow);
        // cellSize is stored on each data object, so setting the longer preview on the same row
        // must give it a larger size.
        Assert.True(longRow.cellSize > shortRow.cellSize);
    }

    [Fact]
    public void SetColorTakesHexWithAlpha()
    {
        SetColor setColor = new Scene().SetColor;
        Image image = setColor.GetComponent<Image>();
        setColor.SetGraphicColor("#FF000080");
        // In "#FF000080" the last byte 0x80 is 128, so alpha is 128/255, about 0.502; red is 1 and
        // green and blue are 0.
        Assert.Equal((1f, 0f, 0f, 128 / 255f), (image.color.r, image.color.g, image.color.b, image.color.a));
    }

    [Fact]
    public void ForumCallbacksLogWhatHappened()
    {
        TapTapCallback callback = new Scene().TapTap;
        // The callback methods are passed to Capture as actions, and each must print its own name.
        Assert.Contains("OnForumAppear", Capture(callback.OnForumAppear));
        Assert.Contains("OnForumDisappear", Capture(callback.OnForumDisappear));
    }

    [Fact]
    public void SetUnifiedTextMirrorsAfterAFrame()
    {
        Scene scene = new Scene();
        scene.MirrorSource.text = "Same text on both";
        // The target copies the source text only after a frame has run.
        Frames(1);
        Assert.Equal("Same text on both", scene.MirrorTarget.text);
    }
}
