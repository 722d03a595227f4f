/*
 * xUnit tests that drive the game's screens through the helpers imported statically from Play.
 * Each test boots the game or starts a run, clicks buttons by name, waits, and then asserts on
 * sounds, labels, sprites, user data, analytics events and opened links. Where a list of recorded
 * events, requests, links or shares is checked, its count is read before the action and skipped
 * afterwards, so only entries from that test are asserted. The private helpers build on each
 * other: Result plays a scored run up to the result screen, Offers reads the result buttons shown
 * there, and Source picks the music or effect player from the sound player's components.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Analytics;
using Xunit;
using static Play;

/// <summary>The screens, sounds and result offers around a run.</summary>
public class UiTests
{
    /// <summary>
    /// Expected target of the rate-us buttons, read from the native plugin settings so the
    /// assertions follow whatever store identifier is configured.
    /// </summary>
    static string Store => VoxelBusters.NativePlugins.NPSettings.Application.StoreIdentifier;
    /// <summary>
    /// Suffixes of the result buttons, looked up as "ResultBtn_" + name; their order here does not
    /// matter because Offers sorts the shown ones by height.
    /// </summary>
    static readonly string[] OfferNames = { "gacha", "AD", "RateUs", "Tribute" };

    /// <summary>The music source loops; the other one plays effects and clicks.</summary>
    static AudioSource Source(bool music) =>
        Field<List<Component>>(Find("SoundPlayer"), "components").OfType<AudioSource>().Single(s => s.loop == music);
    /// <summary>
    /// Single needs exactly one source whose loop flag matches, so a sound player with no looping
    /// source, or two of them, makes every assertion on Music or Sfx throw.
    /// </summary>
    static AudioSource Music => Source(true);
    static AudioSource Sfx => Source(false);

    /// <summary>
    /// Writes the current time in ticks under TributeTime, which the tests use to make the tribute
    /// not due: with it set, the tribute button pays nothing and the AD offer is shown.
    /// </summary>
    static void NotDue() => PlayerPrefs.SetString("TributeTime", DateTime.Now.Ticks.ToString());
    static int Coins => ElretroUserData.i.Coin;
    /// <summary>
    /// Empty for a gacha-only character, "RATE US" for character 30, and a price such as "$ 1.99"
    /// for a purchasable one.
    /// </summary>
    static string Price => Text("CharacterSelectCover/btnCharacterSelect/TxtPrice");
    static string Name => Text("CharacterSelectCover/TxtCharacterName");

    /// <summary>A run that scores, ends, and waits for the result screen.</summary>
    static void Result(Action prefs = null, int score = 12)
    {
        // The optional prefs action is passed to Run, so callers can preset coins, play count or
        // best score before the run starts.
        Run(prefs);
        Engine.EarnScore(score);
        Assert.True(Engine.GameOver());
        // Six seconds is the wait these tests allow between game over and the result container
        // existing.
        Wait(6);
        Assert.NotNull(Find("ResultContainer"));
    }

    /// <summary>The shown offers from top to bottom, checking they stand at y 59, 9, -41.</summary>
    static string Offers()
    {
        // Only active buttons count, and sorting by localPosition.y puts the top button first,
        // which is the order the expected strings use.
        GameObject[] shown = OfferNames.Select(n => Path("ResultContainer/ResultBtn_" + n)).Where(g => g.activeSelf)
            .OrderByDescending(g => g.transform.localPosition.y).ToArray();
        // Take(shown.Length) checks only the top slots in use, e.g. two shown offers must sit at
        // 59 and 9.
        Assert.Equal(new float[] { 59, 9, -41 }.Take(shown.Length), shown.Select(g => g.transform.localPosition.y));
        // Substring(10) strips the ten characters of "ResultBtn_", leaving names such as "gacha"
        // or "RateUs".
        return string.Join(",", shown.Select(g => g.name.Substring(10)));
    }

    /// <summary>
    /// The number of right-arrow clicks equals the carousel index, which the tests treat as the
    /// character id: OpenSelect(1) shows Brick and OpenSelect(30) shows Star.
    /// </summary>
    static void OpenSelect(int rights)
    {
        Click("btnCharacter");
        for (int i = 0; i < rights; i++) Click("btnRight");
    }

    // ------------------------------------------------------------------ sounds

    [Fact]
    public void MenuMusicGivesWayToThePlayClickAndEarlyMusicAndDeathStopsIt()
    {
        Boot();
        Assert.Equal("bgm_menu", Music.clip.name);
        Assert.True(Music.isPlaying);
        Click("btnPlay");
        // The play click stops the menu music at once; the early music only starts after the 1.2
        // second wait, the same delay later tests allow after btnPlay.
        Assert.False(Music.isPlaying);
        Assert.Contains("play_click_sfx", Sfx.played);
        Wait(1.2f);
        Assert.Equal("bgm_early", Music.clip.name);
        Assert.True(Music.isPlaying);

        // The return value is not needed here; the test only checks that death stops the music and
        // that death_sfx is the latest effect.
        Engine.GameOver();
        Assert.False(Music.isPlaying);
        Assert.Equal("death_sfx", Sfx.played.Last());
    }

    [Fact]
    public void EveryEffectPlaysByItsNameAndAnUnknownNameNothing()
    {
        Boot();
        string[] names = Engine.soundPlayer.SfxClips.Select(c => c.name).ToArray();
        foreach (string name in names) Engine.soundPlayer.PlaySfx(name, 0.5f);
        Engine.soundPlayer.PlaySfx("no_such_sfx");
        // Together with the count check below, this proves the effect list holds exactly the known
        // names in order: booting added none, and the unknown name added nothing.
        Assert.Equal(names, Sfx.played.TakeLast(names.Length));
        Assert.Equal(names.Length, Sfx.played.Count);
    }

    [Fact]
    public void InfamyFourSwitchesToTheLateMusic()
    {
        Run();
        // One frame after the level is raised to 4 is enough for the late music to start along
        // with play_click_2_sfx.
        Engine.InfamyLevel = 4;
        Frame();
        Assert.Equal("bgm_late", Music.clip.name);
        Assert.True(Music.isPlaying);
        Assert.Contains("play_click_2_sfx", Sfx.played);
    }

    [Fact]
    public void TheSoundSettingMutesMusicAndEffects()
    {
        Boot();
        Click("btnSetting");
        Click("btnSound");
        Assert.False(ElretroUserData.i.SoundEnabled);
        Assert.Equal("btnsetting_sound_off", Path("SettingPanel/btnSound").GetComponent<UISprite>().spriteName);
        Assert.True(Music.mute && Sfx.mute);
        // The count is taken while muted; closing the panel and pressing play must not add to it,
        // so a muted source records no effects.
        int played = Sfx.played.Count;
        Click("SettingPanel/btnClose");
        Click("btnPlay");
        Assert.Equal(played, Sfx.played.Count);
    }

    [Fact]
    public void ASavedSoundOffMutesFromTheStartAndTurningItOnClicks()
    {
        // The prefs action runs before the boot finishes, so both sources must already be muted on
        // the first screen.
        Boot(() => ElretroUserData.i.SoundEnabled = false);
        Assert.True(Music.mute && Sfx.mute);
        Click("btnSetting");
        Assert.Equal("btnsetting_sound_off", Path("SettingPanel/btnSound").GetComponent<UISprite>().spriteName);
        Click("btnSound");
        Assert.True(ElretroUserData.i.SoundEnabled);
        Assert.False(Music.mute || Sfx.mute);
        // Turning sound back on unmutes first, which is why the button's own click is recorded.
        Assert.Equal("click", Sfx.played.Last());
        Assert.Equal("btnsetting_sound_on", Path("SettingPanel/btnSound").GetComponent<UISprite>().spriteName);
    }

    // ------------------------------------------------------------------ pause, speed meter, coins

    [Fact]
    public void PauseFreezesTheRunSilencesTheMusicAndResumeBringsThemBack()
    {
        Run();
        Click("btnPause");
        Frame();
        // A time scale of 0 is what freezes the run; the speed meter and pause button are also
        // hidden while the pause screen is up.
        Assert.Equal(0, Time.timeScale);
        Assert.NotNull(Find("PauseScreen"));
        Assert.Null(Find("SpeedMeter"));
        Assert.Null(Find("btnPause"));
        Assert.True(Music.isPaused);
        Assert.Equal("click", Sfx.played.Last());
        Vector3 at = Player.transform.position;
        // A tap while paused must neither move the runner nor change its direction from DIR_UP.
        Tap(0.8f, 0.3f);
        Wait(1);
        Assert.Equal(at, Player.transform.position);
        Assert.Equal(PlayerScript.DIR_UP, Player.chaDirection);

        Click("btnResume");
        Assert.Equal(1, Time.timeScale);
        Assert.Null(Find("PauseScreen"));
        Assert.NotNull(Find("SpeedMeter"));
        Assert.NotNull(Find("btnPause"));
        Assert.False(Music.isPaused);
        Wait(1);
        // After resume the runner must cover more than 50 units along z in one second, proving the
        // time scale really returned to 1.
        Assert.True(Player.transform.position.z > at.z + 50);
    }

    [Fact]
    public void TheSpeedMeterShowsTheRunnersSpeedAndHidesAtTheEnd()
    {
        // Character 9 is both owned and selected before the run; with it the meter reads 68 km/h,
        // and after DestroyObstacle(2) and one frame it reads 48 km/h.
        Run(() => { ElretroUserData.i.PickCharacter(9); ElretroUserData.i.CurrentCharacter = 9; });
        Assert.Equal("68 km/h", Text("UI Root/GameUI/SpeedMeter"));
        Player.DestroyObstacle(2);
        Frame();
        Assert.Equal("48 km/h", Text("UI Root/GameUI/SpeedMeter"));
        Engine.GameOver();
        Assert.Null(Find("SpeedMeter"));
    }

    [Fact]
    public void TheScoreLabelFollowsTheScoreAndAResetAtZeroRedrawsIt()
    {
        Run();
        Engine.EarnScore(5);
        Frame();
        Assert.Equal("5", Text("UI Root/GameUI/ScoreText"));
        // Setting Score directly to 0 does not redraw the label by itself; the Reset call followed
        // by a frame is what makes it read "0".
        Engine.Score = 0;
        Find("ScoreText").GetComponent<ScoreTextScript>().Reset();
        Frame();
        Assert.Equal("0", Text("UI Root/GameUI/ScoreText"));
    }

    [Fact]
    public void EachEarningShowsItsValueOnTheCoinEffectUntilTheRunEnds()
    {
        Run();
        Engine.EarnCoin(1);
        Assert.Equal("+1", Text("UI Root/GameUI/CoinEffect"));
        Engine.EffectItem(MushroomType.Green);
        // The label shows the value of the latest earning, not a total: +1 from the coin, then +4
        // from the green mushroom.
        Assert.Equal("+4", Text("UI Root/GameUI/CoinEffect"));
        Engine.GameOver();
        // Earnings after game over leave the label at its last value, "+4".
        Engine.EarnCoin(7);
        Assert.Equal("+4", Text("UI Root/GameUI/CoinEffect"));
    }

    // ------------------------------------------------------------------ result screen

    [Fact]
    public void GameOverShowsTheResultWithTheBestScoreAndReportsIt()
    {
        int events = Analytics.Events.Count, sent = WWW.Sent.Count;
        Result(score: 12);
        Assert.Equal("TOP : 12", Text("ResultContainer/Label"));
        Assert.Equal(12, ElretroUserData.i.BestScore);
        Assert.Equal(1, ElretroUserData.i.PlayCount);
        Assert.Null(Find("btnPause"));
        Assert.Contains(Analytics.Events.Skip(events), e => e.StartsWith("ELRETRO_RESULT ") && e.Contains("score=12"));
        // Single requires exactly one request during the run; its "str" field is tab-separated,
        // starts with the default character's name and holds the score 12 between tabs.
        string report = WWW.Sent.Skip(sent).Single().form.fields["str"];
        Assert.StartsWith("Rookie\t", report);
        Assert.Contains("\t12\t", report);
    }

    [Theory]
    [InlineData(50, 12, 50)]
    [InlineData(5, 12, 12)]
    public void TheBestScoreIsKeptUnlessTheRunBeatsIt(int best, int score, int top)
    {
        // Worked cases: best 50 and score 12 keep TOP at 50; best 5 and score 12 raise it to 12.
        Result(() => ElretroUserData.i.BestScore = best, score);
        Assert.Equal("TOP : " + top, Text("ResultContainer/Label"));
        Assert.Equal(top, ElretroUserData.i.BestScore);
    }

    [Theory]
    [InlineData(0, 0, true, false, "Tribute")]
    [InlineData(100, 0, true, false, "gacha,Tribute")]
    [InlineData(99, 0, false, false, "AD,Tribute")]
    [InlineData(150, 0, false, false, "gacha,AD,Tribute")]
    [InlineData(0, 4, false, false, "AD,RateUs,Tribute")]
    [InlineData(0, 4, true, false, "Tribute,RateUs")]
    [InlineData(0, 9, true, false, "Tribute,RateUs")]
    [InlineData(0, 5, true, false, "Tribute")]
    [InlineData(0, 4, false, true, "AD,Tribute")]
    [InlineData(150, 4, false, false, "gacha,AD,RateUs")]
    public void TheOffersAreGachaThenTributeOrAdThenRateUsThenTributeAtMostThree(int coins, int plays, bool due, bool rated, string offers)
    {
        // Reading the cases: gacha needs at least 100 coins (99 hides it), AD shows only when the
        // tribute is not due, RateUs shows for preset play counts 4 and 9 but not 5 and never once
        // rated, a due tribute comes before RateUs, and with four candidates (150 coins, 4 plays,
        // not due) Tribute is the one dropped.
        Result(() =>
        {
            ElretroUserData.i.Coin = coins;
            ElretroUserData.i.PlayCount = plays;
            ElretroUserData.i.RatedApp = rated;
            if (!due) NotDue();
        });
        Assert.Equal(offers, Offers());
    }

    // ------------------------------------------------------------------ offers

    [Fact]
    public void TheGachaSpendsAHundredCoinsOnANewCharacterAndShowsIt()
    {
        int events = Analytics.Events.Count;
        Result(() => ElretroUserData.i.Coin = 150);
        Click("ResultBtn_gacha");
        // 150 coins minus the 100-coin price leaves 50.
        Assert.Equal(50, Coins);
        Assert.Equal(2, ElretroUserData.i.TotalCharacter);
        // The starting character is id 0, so the single owned id in 1..30 is the one just won;
        // Single fails if the gacha granted none or several.
        CharacterData won = GameConfig.GetCharacterData(Enumerable.Range(1, 30).Single(ElretroUserData.i.HasCharacter));
        Assert.Equal(1, won.tier);
        Assert.Equal(won.name, Text("ResultContainer/Gacha/Picked"));
        Assert.Equal("NEW CHARACTER!\n" + won.name, Text("CoinReward/Label"));
        // The side slots of the gacha display must show other names, never blank and never the
        // winner.
        Assert.DoesNotContain(Text("ResultContainer/Gacha/Left"), new[] { "", won.name });
        Assert.DoesNotContain(Text("ResultContainer/Gacha/Right"), new[] { "", won.name });
        Assert.Contains("ELRETRO_PICK characterId=" + won.id, Analytics.Events.Skip(events));
        Assert.True(CharacterInventoryNested.NeedToReload);

        Click("CoinReward/btnClose");
        Assert.Null(Find("CoinReward"));
        Wait(2);
        // After closing the reward, 50 coins no longer cover the gacha, leaving only the due
        // tribute.
        Assert.Equal("Tribute", Offers());
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ACharacterWonAfterTheRunReloadsTheWorldWhenChosenOrClosed(bool choose)
    {
        // Character 3 is owned from the start and received again after the run, which sets the
        // reload flag that the selection screen then acts on.
        Boot(() => ElretroUserData.i.PickCharacter(3));
        Engine.coinReward.ReceiveCharacter(3);
        GameObject tile = Engine.TileContainer.transform.GetChild(0).gameObject;
        OpenSelect(3);
        Click(choose ? "btnCharacterSelect" : "CharacterSelectCover/btnClose");
        Assert.NotNull(Find("LoadingContainer"));
        Assert.Null(Find("CharacterSelectCover"));
        Wait(7);
        // Unity overloads == so a destroyed object compares equal to null, which Assert.Null would
        // not detect; 121 new tiles show the world was rebuilt.
        Assert.True(tile == null);
        Assert.Equal(121, Engine.TileContainer.transform.childCount);
        // Choosing switches the runner to 3, while closing keeps 0, yet both paths reload and
        // clear NeedToReload.
        Assert.Equal(choose ? 3 : 0, Player.characterId);
        Assert.False(CharacterInventoryNested.NeedToReload);
        Assert.NotNull(Find("btnPlay"));
    }

    [Fact]
    public void TheRewardedAdPaysTwentyOncePerRound()
    {
        int events = Analytics.Events.Count;
        // NotDue keeps the tribute from being due, which is the condition for the AD offer to
        // appear.
        Result(NotDue);
        Click("ResultBtn_AD");
        Assert.Equal(20, Coins);
        Assert.Equal("+20 COINS", Text("CoinReward/Label"));
        Assert.Contains("ELRETRO_AD", Analytics.Events.Skip(events));
        Wait(2);
        // Once the ad has paid, only Tribute remains on this result screen.
        Assert.Equal("Tribute", Offers());

        Click("btnReplay");
        Wait(7);
        Click("btnPlay");
        Wait(1.2f);
        Engine.GameOver();
        Wait(6);
        // A fresh round after replay, play and game over offers the ad again.
        Assert.Equal("AD,Tribute", Offers());
    }

    [Fact]
    public void TheDueTributePaysThirtyAndRestartsItsTimer()
    {
        Result();
        Assert.Equal("FREE COINS!", Text("ResultContainer/ResultBtn_Tribute/Label"));
        Click("ResultBtn_Tribute");
        Assert.Equal(30, Coins);
        Assert.Equal("+30 COINS", Text("CoinReward/Label"));
        // Claiming restarts a six-hour timer; the 60-second lower bound leaves room for time spent
        // in the test.
        Assert.InRange(ElretroUserData.i.LeftTribute(), 6 * 3600 - 60, 6 * 3600);
        Wait(2);
        // Claiming the tribute does not count as a play; the count stays at the one run.
        Assert.Equal(1, ElretroUserData.i.PlayCount);
        // The label now shows a countdown such as 5:59:58 instead of "FREE COINS!".
        Assert.Matches(@"^[56]:\d\d:\d\d$", Text("ResultContainer/ResultBtn_Tribute/Label"));
        // With the tribute no longer due, AD takes the first slot.
        Assert.Equal("AD,Tribute", Offers());
    }

    [Fact]
    public void ATributeNotDuePaysNothing()
    {
        Result(NotDue);
        Click("ResultBtn_Tribute");
        Assert.Equal(0, Coins);
        Assert.Null(Find("CoinReward"));
    }

    [Fact]
    public void RateUsOpensTheStoreAndGivesCharacterThirtyASecondLater()
    {
        int links = NPBinding.Utility.OpenedStoreLinks.Count;
        // A preset play count of 4 is one of the cases where the RateUs offer appears.
        Result(() => ElretroUserData.i.PlayCount = 4);
        Click("ResultBtn_RateUs");
        Assert.Equal(Store, NPBinding.Utility.OpenedStoreLinks.Skip(links).Single());
        Assert.True(ElretroUserData.i.RatedApp);
        // The store link and RatedApp are set at once, but character 30 arrives only after the
        // wait.
        Assert.False(ElretroUserData.i.HasCharacter(30));
        Wait(4);
        Assert.True(ElretroUserData.i.HasCharacter(30));
        Assert.Equal("NEW CHARACTER!\nStar", Text("CoinReward/Label"));
        Assert.True(CharacterInventoryNested.NeedToReload);
        Assert.DoesNotContain("RateUs", Offers());
    }

    [Fact]
    public void ShareOpensTheShareSheetWithTheScoreAndTop()
    {
        int shared = NPBinding.Sharing.Shared.Count;
        Result(() => ElretroUserData.i.BestScore = 50, 12);
        // Counting events after Result makes the share event the only one to check.
        int events = Analytics.Events.Count;
        Click("btnShare");
        string text = NPBinding.Sharing.Shared.Skip(shared).Single();
        Assert.Contains("I've scored 12!", text);
        Assert.EndsWith("My top is 50.", text);
        Assert.Equal("ELRETRO_SHARE_RESULT", Analytics.Events.Skip(events).Single());
    }

    [Fact]
    public void ReplayRebuildsTheWorldAndReturnsToTheMainScreen()
    {
        Result();
        GameObject tile = Engine.TileContainer.transform.GetChild(0).gameObject;
        Click("btnReplay");
        // Replay resets the time scale immediately, before the loading screen finishes.
        Assert.Equal(1, Time.timeScale);
        Assert.Null(Find("ResultContainer"));
        Assert.NotNull(Find("LoadingContainer"));
        Wait(7);
        Assert.True(tile == null);
        Assert.Equal(121, Engine.TileContainer.transform.childCount);
        Assert.Equal(0, Engine.Score);
        Assert.True(Engine.IsPlaying);
        Assert.NotNull(Find("btnPlay"));
        Assert.Null(Find("LoadingContainer"));
        Click("btnPlay");
        Wait(1.2f);
        Assert.True(Player.IsActive);
    }

    // ------------------------------------------------------------------ character select

    [Theory]
    [InlineData(0.55f, "Dozer")]
    [InlineData(0.2f, "Rookie")]
    [InlineData(0.8f, "Rookie")]
    public void TheCarouselSlidesByItsArrowsAndByADragInTheMiddleBand(float y, string name)
    {
        Boot();
        OpenSelect(1);
        Assert.NotNull(Find("CharacterSelectContainer"));
        // The name label wraps the name in colour markup; the count reads owned/total, 1/31 here
        // and 2/31 once Star is unlocked.
        Assert.Equal("[709F97]Brick[-]", Name);
        Assert.Equal("1/31", Text("CharacterSelectCover/TxtCharacterCount"));
        Click("btnLeft");
        Assert.Equal("[709F97]Rookie[-]", Name);
        Program.Swipe(0.8f, y, 0.2f, y);
        Assert.Equal("[709F97]" + name + "[-]", Name);
        // Neither arrow plays character_scroll_sfx, so the sound appears only when a drag at y
        // 0.55 actually slides; drags at 0.2 or 0.8 lie outside the band and change nothing.
        Assert.Equal(name != "Rookie", Sfx.played.Contains("character_scroll_sfx"));
    }

    [Theory]
    [InlineData(22, "$ 1.99")]
    [InlineData(25, "$ 0.99")]
    public void ALockedPurchasableCharacterShowsItsPriceAndBuyingItAnswersUnpaid(int id, string price)
    {
        Boot();
        OpenSelect(id);
        Assert.Equal(price, Price);
        Click("btnCharacterSelect");
        // While the purchase is pending the price label shows a text starting with ".", and after
        // half a second it returns to the price with the character still locked.
        Assert.StartsWith(".", Price);
        Wait(0.5f);
        Assert.Equal(price, Price);
        Assert.False(ElretroUserData.i.HasCharacter(id));
        Assert.Equal(0, Player.characterId);
        Assert.NotNull(Find("CharacterSelectContainer"));
    }

    [Fact]
    public void ALockedGachaCharacterCanNeitherBeChosenNorBought()
    {
        Boot();
        OpenSelect(1);
        // An empty price marks a character that cannot be bought, and the select button then does
        // nothing.
        Assert.Equal("", Price);
        Click("btnCharacterSelect");
        Wait(0.5f);
        Assert.NotNull(Find("CharacterSelectContainer"));
        Assert.Equal(0, Player.characterId);
        Assert.False(ElretroUserData.i.HasCharacter(1));
    }

    [Fact]
    public void RatingUnlocksCharacterThirty()
    {
        int links = NPBinding.Utility.OpenedStoreLinks.Count;
        Boot();
        OpenSelect(30);
        Assert.Equal("[709F97]Star[-]", Name);
        // Character 30 shows "RATE US" instead of a price; pressing it rates and unlocks it in one
        // click.
        Assert.Equal("RATE US", Price);
        Click("btnCharacterSelect");
        Assert.True(ElretroUserData.i.HasCharacter(30));
        Assert.True(ElretroUserData.i.RatedApp);
        Assert.Equal(Store, NPBinding.Utility.OpenedStoreLinks.Skip(links).Single());
        Wait(0.5f);
        Assert.Equal("NEW CHARACTER!\nStar", Text("CoinReward/Label"));
        Assert.Equal("2/31", Text("CharacterSelectCover/TxtCharacterCount"));
        Assert.Equal("", Price);
        // Unlike the result-screen path, unlocking from the selection screen leaves NeedToReload
        // false.
        Assert.False(CharacterInventoryNested.NeedToReload);
    }

    [Fact]
    public void RestoreMarksItselfDone()
    {
        Boot();
        OpenSelect(0);
        Click("btnRestore");
        Assert.Equal("btn_restorepurchase_done", Path("CharacterSelectCover/btnRestore").GetComponent<UISprite>().spriteName);
        Assert.True(CharacterInventoryNested.Restored);
        Wait(0.5f);
        // Restore marks itself done without adding characters; the total stays at the one starting
        // character.
        Assert.Equal(1, ElretroUserData.i.TotalCharacter);
    }

    [Fact]
    public void CloseLeavesTheCharacterAsItWas()
    {
        Boot(() => ElretroUserData.i.PickCharacter(3));
        OpenSelect(3);
        Click("CharacterSelectCover/btnClose");
        Assert.Null(Find("CharacterSelectContainer"));
        Assert.Null(Find("CharacterSelectCover"));
        Assert.Equal(0, Player.characterId);
        // Closing discards the carousel position: neither the runner nor the saved current
        // character moves to 3.
        Assert.Equal(0, ElretroUserData.i.CurrentCharacter);
        Assert.NotNull(Find("btnPlay"));
    }

    [Fact]
    public void TheOlderCarouselSlidesAndChoosesTheSameWay()
    {
        Boot(() => ElretroUserData.i.PickCharacter(5));
        GameObject cover = Path("UI Root/CharacterSelectCover");
        cover.SetActive(true);
        // The cover is activated and handed to the static CharacterInventory.UI before the
        // component is added, and the Inventory/Container hierarchy under OldSelect is built by
        // hand for it.
        CharacterInventory.UI = cover;
        GameObject inventory = new GameObject("Inventory");
        inventory.transform.parent = new GameObject("OldSelect").transform;
        new GameObject("Container").transform.parent = inventory.transform;
        CharacterInventory old = inventory.AddComponent<CharacterInventory>();
        Frame();
        // This carousel writes plain names without the colour markup the newer one uses.
        Assert.Equal("Rookie", Name);

        old.FixedSlide(1);
        Assert.Equal("Brick", Name);
        // Brick is not owned, so the select button shows the locked sprite; Tank Top, owned as
        // character 5, shows the normal one.
        Assert.Equal("btn_character_locked", Path("CharacterSelectCover/btnCharacterSelect").GetComponent<UISprite>().spriteName);
        Wait(0.3f);
        Program.Swipe(0.8f, 0.55f, 0.2f, 0.55f);
        Assert.Equal("Smasher", Name);
        old.FixedSlide(-1);
        Assert.Equal("Tank Top", Name);
        Assert.Equal("btn_characterselect", Path("CharacterSelectCover/btnCharacterSelect").GetComponent<UISprite>().spriteName);

        Click("btnCharacterSelect");
        Assert.Equal(5, Player.characterId);
        // Choosing destroys the whole OldSelect hierarchy and hides the cover.
        Assert.Null(Find("OldSelect"));
        Assert.Null(Find("CharacterSelectCover"));
    }

    // ------------------------------------------------------------------ settings and exit

    [Fact]
    public void ContactAndPageButtonsOpenTheirLinks()
    {
        Boot();
        int urls = Application.OpenedURLs.Count, events = Analytics.Events.Count;
        Click("btnSetting");
        Click("btnContact");
        Click("btnFacebook");
        string[] opened = Application.OpenedURLs.Skip(urls).ToArray();
        // The contact button opens one mailto link; the page button opens two, an app link and
        // then a web page, and only the page button sends an analytics event.
        Assert.Equal(3, opened.Length);
        Assert.StartsWith("mailto:", opened[0]);
        Assert.StartsWith("fb://", opened[1]);
        Assert.StartsWith("https://www.facebook.com/", opened[2]);
        Assert.Equal("ELRETRO_FACEBOOK", Analytics.Events.Skip(events).Single());
        Click("SettingPanel/btnClose");
        Assert.Null(Find("SettingPanel"));
    }

    [Fact]
    public void TheNavigationButtonChoosesWideWhichSteersTheRunByQuadrant()
    {
        Boot();
        Click("btnSetting");
        Assert.Equal("CURRENT : L/R", Text("SettingPanel/btnNavi"));
        Click("btnNavi");
        Assert.Equal("CURRENT : WIDE", Text("SettingPanel/btnNavi"));
        Click("SettingPanel/btnClose");
        Click("btnPlay");
        Wait(1.2f);
        // In Wide mode a tap in the lower right of this coordinate space steers the runner to
        // DIR_DOWN.
        Tap(0.8f, 0.3f);
        Assert.Equal(PlayerScript.DIR_DOWN, Player.chaDirection);
    }

    [Fact]
    public void TheNavigationModesCycleDpadLeftRightWideDpadTab()
    {
        Boot();
        Click("btnSetting");
        // The cycle runs Wide, DpadTab (labelled "DPAD ONECLICK"), Dpad, then back to LeftRight,
        // so four clicks return to the starting mode.
        foreach ((NavigationMode mode, string label) in new[] { (NavigationMode.Wide, "WIDE"), (NavigationMode.DpadTab, "DPAD ONECLICK"),
                     (NavigationMode.Dpad, "DPAD"), (NavigationMode.LeftRight, "L/R") })
        {
            Click("btnNavi");
            Assert.Equal(mode, Engine.navigationMode);
            Assert.Equal("CURRENT : " + label, Text("SettingPanel/btnNavi"));
        }
    }

    [Theory]
    [InlineData("Yes", true)]
    [InlineData("Not now!", false)]
    public void TheBackKeyAsksToExitAndOnlyYesQuits(string answer, bool quits)
    {
        Boot();
        Host.SetKey("escape");
        // The frame after the escape key is what raises the exit question; only the "Yes" answer
        // requests a quit.
        Frame();
        Host.Answer(answer);
        Assert.Equal(quits, Host.QuitRequested);
    }
}
