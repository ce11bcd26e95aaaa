/*
 * Tests scene flow and the menu screens: a back-button long press with an eye fade, the purchase
 * panel, loading-screen text and progress bubbles, credits, the level map, analytics events, the
 * order of next stages, and the back button's press kinds. Scenes are registered through
 * RegisterBuildList with callbacks that build each scene's objects when it loads. MakeManagers is
 * called before the first scene is loaded. SetField writes private fields through reflection, and
 * PaidPurchase completes a test purchase that unlocks the paid levels.
 */
using System;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.VR;
using Xunit;

public class MenuAndScreenTests : EngineTest
{
    /// <summary>
    /// The product that the purchase panel requests and the test purchase completes.
    /// </summary>
    const string Product = "com.gallera.apneadaydream.basiclevels";
    /// <summary>
    /// Tests compare this build index against indices such as Loading, Dive, FirstStage and
    /// Credits.
    /// </summary>
    static int Active { get { return SceneManager.GetActiveScene().buildIndex; } }

    /// <summary>
    /// Searches non-public instance and static fields; pass a null target for a static field. If
    /// the name does not match, GetField returns null and the call throws.
    /// </summary>
    static void SetField(object target, Type type, string name, object value)
    {
        type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).SetValue(target, value);
    }

    /// <summary>
    /// Completes the product's purchase as if the store had answered paid, with a purchase panel
    /// present when it completes.
    /// </summary>
    static void PaidPurchase()
    {
        Add<PurchasePanel>("Shop").purchaseButton = Make("Buy");
        Purchaser.Instance.CompletePurchaseForTest(Product);
    }

    /// <summary>
    /// One frame starts the load; the wait then skips the loading scene, and the stage that follows
    /// is returned.
    /// </summary>
    static int NextStage()
    {
        SceneSequencer.Instance.LoadNextStage();
        Host.Step();
        RunUntil(() => Active != Loading);
        return Active;
    }

    /// <summary>
    /// Holds the button in the given state while seconds of simulated time pass.
    /// </summary>
    static void HoldBack(bool down, float seconds)
    {
        Host.SetButton("Back", down);
        Host.Run(seconds);
    }

    [Fact]
    public void A3_HoldingBackFadesEyesThenLoadsFirstStageAndEscapeQuits()
    {
        ScreenFade fade = null;
        int loads = 0;
        // Every load of a stage builds a new fade, so fade and alpha always refer to the current
        // scene's quad.
        Action stage = () =>
        {
            var cam = Make("Camera");
            cam.tag = "MainCamera";
            cam.AddComponent<Camera>();
            var quad = Make("Fade", default(Vector3), cam.transform);
            quad.AddComponent<MeshRenderer>();
            fade = quad.AddComponent<ScreenFade>();
            Add<EyesFade>("Eyes").screenFades = new[] { fade };
            // Adding a second sequencer checks that a copy does not replace the existing instance.
            Add<SceneSequencer>("SequencerCopy"); // destroys itself
        };
        // The same setup serves the first stage and the dive; loads counts passes through the
        // loading scene.
        RegisterBuildList(firstStage: stage, dive: stage, loading: () => loads++);
        MakeManagers();
        SceneManager.LoadScene(Dive);
        Func<float> alpha = () => fade.GetComponent<Renderer>().material.color.a;
        Host.Run(2.5f);
        HoldBack(true, 0.5f);
        // Half a second of holding brings the eye fade to about half its alpha.
        Assert.InRange(alpha(), 0.4f, 0.55f);
        HoldBack(false, 1.2f);
        // Releasing before the long press completes fades the eyes fully open again.
        Assert.Equal(0f, alpha());
        HoldBack(true, 0.8f);
        // Holding long enough triggers the long press, which loads the first stage.
        RunUntil(() => Active == FirstStage);
        HoldBack(false, 0.1f);
        HoldBack(true, 1f);
        // A second long hold on the first stage loads nothing more, so the loading scene was
        // entered exactly once.
        Assert.True(Active == FirstStage && loads == 1);
        Host.SetKey(KeyCode.Escape, true);
        Host.Step();
        // Escape requests quit within a single frame.
        Assert.True(Host.QuitRequested);
    }

    [Fact]
    public void A4_PurchasePanelEnablesLevelsOnlyOnAPaidAnswer()
    {
        int shown = 0;
        RegisterBuildList(instructions: () => shown++);
        MakeManagers();
        var panel = Add<PurchasePanel>("Menu");
        var button = panel.purchaseButton = Make("Buy");
        Host.Step();
        panel.Purchase();
        // Requesting the purchase leaves the button visible and the levels locked until an answer
        // arrives.
        Assert.True(Purchaser.Instance.LastRequestedProduct == Product && button.activeSelf && !LevelAvailable.Instance.AreBasicLevelsEnabled());

        Purchaser.Instance.CompletePurchaseForTest(Product);
        // A paid answer hides the existing panel's button.
        Assert.False(button.activeSelf);
        var later = Add<PurchasePanel>("Later");
        later.purchaseButton = Make("LaterBuy");
        Host.Step();
        // A panel created after the purchase hides its own button on its first frame.
        Assert.False(later.purchaseButton.activeSelf);

        panel.QuitGame();
        // Quitting also switches VR off.
        Assert.True(Host.QuitRequested && !VRSettings.enabled);
        panel.LoadInstructionsScene();
        // The second request adds no further load: the instructions scene is shown once, and VR is
        // enabled again.
        panel.LoadInstructionsScene();
        Host.Run(0.2f);
        Assert.True(VRSettings.enabled && Active == Instructions && shown == 1);
    }

    [Fact]
    public void A5_LoadingScreenShowsBuyLineAndLightsBubblesOnTimerAndProgress()
    {
        TextMeshProUGUI text = null;
        Renderer[] bubbles = null;
        RegisterBuildList(loading: () =>
        {
            var message = Add<LoaderMessage>("Message");
            message.textProvider = Add<TranslationProvider>("Texts");
            text = message.text = Add<TextMeshProUGUI>("Label");
            var progress = Make("Bubbles");
            // Eight bubbles start disabled, so every lit one below was lit by SceneLoadProgress.
            for (int i = 0; i < 8; i++) Make("Bubble", default(Vector3), progress.transform).AddComponent<MeshRenderer>().enabled = false;
            progress.AddComponent<SceneLoadProgress>();
            bubbles = progress.GetComponentsInChildren<Renderer>();
        });
        MakeManagers();
        SceneManager.LoadScene(FirstStage);
        SceneSequencer.Instance.LoadNextStage();
        Host.Step();
        // For an unpaid player moving on from the first stage, the message is the buy line
        // followed by the descending line.
        Assert.Equal("Buy the full game to unlock every dive.\nDescending...", text.text);
        Host.Step();
        Assert.Equal(2, bubbles.Count(b => b.enabled));
        Host.Step(0.2f);
        // Bubbles light with time: two after the first frame, four after a further 0.2 seconds.
        Assert.Equal(4, bubbles.Count(b => b.enabled));

        RunUntil(() => Active == Dive);
        SceneSequencer.Instance.LoadFirstStage();
        Host.Step();
        // Going back to the first stage ends the message with the loading line.
        Assert.EndsWith("\nLoading...", text.text);
    }

    [Fact]
    public void A6_CreditsSinkSpeedUpHideAndRestartShowsTheLastTip()
    {
        SetField(null, typeof(RandomTips), "firstTip", true); // as at launch
        var diver = Add<PlayerController>("Diver");
        var tipsObject = Make("Tips");
        tipsObject.SetActive(false); // the inspector's text file is set before Awake reads it
        var tips = tipsObject.AddComponent<RandomTips>();
        tips.textFile = "Texts/Tips";
        tipsObject.AddComponent<TextMeshProUGUI>();
        tipsObject.SetActive(true);
        var root = Make("Credits", new Vector3(0, 0, 5));
        root.SetActive(false);
        root.AddComponent<RectTransform>();
        var sequence = root.AddComponent<CreditsSequence>();
        var canvas = sequence.credits = root.AddComponent<Canvas>();
        sequence.diver = diver;
        sequence.tips = tips;
        sequence.logo = Make("Logo");
        // The credits count as finished once the diver sinks below this height.
        sequence.creditsEndY = -1f;
        root.SetActive(true);
        Add<GameManager>("GameManager").gameEntities = new[] { root };

        Host.Step();
        // On the first frame the diver falls at the sequence's starting velocity.
        Assert.Equal(sequence.startingVelocity, diver.terminalVelocity);
        RunUntil(() => diver.transform.position.y < -1f);
        Host.Run(4.8f);
        // 4.8 seconds after passing the end height, the credits are still shown and the fall has
        // sped up past -0.0699.
        Assert.True(canvas.enabled && diver.terminalVelocity < -0.0699f);
        Host.Run(0.3f);
        // 0.3 seconds later, both the credits canvas and the logo are hidden.
        Assert.False(canvas.enabled || sequence.logo.activeSelf);

        // Facing +x, a restart should place the credits 5 units ahead at (5, 0, 0) instead of
        // their starting z 5.
        diver.transform.rotation = Quaternion.Euler(0, 90, 0);
        GameManager.Instance.BroadcastRestart();
        // After a restart, the first tip shows again.
        Assert.StartsWith("Walk in place", tips.label.text);
        Assert.True(canvas.enabled && diver.terminalVelocity == sequence.startingVelocity);
        Assert.True(Vector3.Distance(new Vector3(5, 0, 0), root.transform.position) < 0.01f);
    }

    [Fact]
    public void A7_LevelMapEnablesItemsShowsGradesAndGazeChoosesTheNextStage()
    {
        LevelsMap map = null;
        var items = new GameObject[3];
        var stickers = new[] { new Sprite(), new Sprite(), new Sprite() }.ToList();
        RegisterBuildList(firstStage: () =>
        {
            // Item i sits at x i + 1 and stands for build index Dive + i. It has a trigger box, an
            // image, a score image, and a PointerEnter trigger that selects it on the map.
            for (int i = 0; i < items.Length; i++)
            {
                GameObject item = items[i] = Make("Level" + i, new Vector3(i + 1, 0, 0));
                Box(item, Vector3.one, true);
                item.AddComponent<Image>();
                var level = item.AddComponent<LevelSelectorItem>();
                level.levelName = SceneUtility.GetScenePathByBuildIndex(Dive + i);
                SetField(level, typeof(LevelSelectorItem), "levelIndex", Dive + i);
                level.scoreImage = Make("Score", default(Vector3), item.transform).AddComponent<Image>();
                var gaze = new EventTrigger.Entry { eventID = EventTriggerType.PointerEnter };
                // map is assigned after the loop, but the listener runs only when the gaze fires,
                // by which time map is set.
                gaze.callback.AddListener(e => map.OnItemSelected(item));
                item.AddComponent<EventTrigger>().triggers.Add(gaze);
            }
            map = Add<LevelsMap>("Map");
            map.items = items;
            map.positionerImage = Add<Image>("Positioner");
            map.scoreStickers = stickers;
            map.lockerImage = Make("Locker");
        });
        // Empty scenes fill the build indices after Dive that items 1 and 2 point to.
        foreach (string level in new[] { "Wreck", "Cave" }) Host.RegisterScene(level, () => { });
        PlayerPrefs.SetFloat("Dive", 80f); // the score an earlier dive saved
        MakeManagers();
        SceneManager.LoadScene(FirstStage);
        Host.Run(0.3f);
        // The first two items are selectable and the third is locked, with its collider off.
        Assert.Equal(new[] { true, true, false }, items.Select(i => i.GetComponent<Collider>().enabled));
        // The stored score of 80 for Dive earns the third sticker; dives with no score show none.
        Assert.Equal(new[] { stickers[2], null, null }, items.Select(i => i.GetComponent<LevelSelectorItem>().scoreImage.sprite));

        items[1].GetComponent<EventTrigger>().OnPointerEnter(new PointerEventData(null));
        Host.Run(0.1f);
        // Gazing starts filling the positioner, but the next stage stays Dive until the fill
        // completes.
        Assert.True(map.positionerImage.fillAmount < 1f && SceneSequencer.Instance.manualNextStage == Dive);
        Host.Run(2f); // positionerActivationTime
        // Once the positioner fills, the gazed item's index, Dive + 1, becomes the next stage.
        Assert.Equal(Dive + 1, SceneSequencer.Instance.manualNextStage);
        Assert.True(map.lockerImage.activeSelf);
        PaidPurchase();
        // The locker shows while the levels are unpaid and hides once the purchase completes.
        Assert.False(map.lockerImage.activeSelf);
    }

    [Fact]
    public void A8_AnalyticsSendsPlayRunOnRestartAndFinish()
    {
        var player = Make("Player");
        // Inactive while the references are set, so AnalyticsEvents' Awake and OnEnable see them.
        player.SetActive(false);
        var analytics = player.AddComponent<AnalyticsEvents>();
        analytics.oxygen = player.AddComponent<OxygenTank>();
        analytics.pedometer = player.AddComponent<Pedometer>();
        analytics.player = player.transform;
        player.SetActive(true);
        var manager = Add<GameManager>("GameManager");
        manager.gameEntities = new[] { player };
        Host.Step();
        manager.BroadcastRestart();
        manager.BroadcastRestart();
        manager.BroadcastFinish();
        var runs = Analytics.Events.Where(e => e.Key == "PlayRun").Select(e => e.Value).ToArray();
        Assert.Equal(new object[] { false, false, true }, runs.Select(r => r["finished"]));
        // Two restarts and a finish send three PlayRun events; only the last is finished, and
        // tries counts 1, 2, 3.
        Assert.Equal(new object[] { 1, 2, 3 }, runs.Select(r => r["tries"]));
    }

    [Fact]
    public void NextStageWrapsOverridesOnceSkipsLockedLevelsAndShowsCreditsPastTheLast()
    {
        RegisterBuildList();
        Host.RegisterScene("Wreck", () => { });
        MakeManagers();
        SceneManager.LoadScene(FirstStage);
        SceneSequencer.Instance.manualNextStage = Credits;
        // With the override set to Credits, the first next stage is still FirstStage.
        Assert.Equal(FirstStage, NextStage());
        Assert.Equal(Dive, NextStage());
        // Unpaid, the stage after Dive wraps back to FirstStage because the next level is locked.
        Assert.Equal(FirstStage, NextStage());
        PaidPurchase();
        SceneManager.LoadScene(Dive);
        Assert.Equal(Dive + 1, NextStage());
        // Once paid, Dive leads to Dive + 1, and the stage after the last level is Credits.
        Assert.Equal(Credits, NextStage());
        Host.Run(4.8f);
        Assert.Equal(Credits, Active);
        RunUntil(() => Active != Credits, 1f);
        // Credits stay for at least 4.8 seconds and return to the first stage within one more
        // second.
        Assert.Equal(FirstStage, Active);
    }

    [Fact]
    public void ShortPressIsNoLongPressAndReleasingALongOneCancels()
    {
        int shorts = 0, longs = 0, cancels = 0;
        var back = Add<BackButton>("Back");
        back.OnShortPress += () => shorts++;
        back.OnLongPress += () => longs++;
        back.OnLongPressCancelled += () => cancels++;
        HoldBack(true, 0.1f);
        HoldBack(false, 0.1f);
        // A 0.1 second press counts only as a short press.
        Assert.Equal(new[] { 1, 0, 0 }, new[] { shorts, longs, cancels });
        HoldBack(true, 1.5f);
        HoldBack(false, 0.1f);
        // A 1.5 second hold fires the long press, and releasing it then also reports a cancel,
        // with no further short press.
        Assert.Equal(new[] { 1, 1, 1 }, new[] { shorts, longs, cancels });
    }
}
