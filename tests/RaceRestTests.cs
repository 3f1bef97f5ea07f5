/*
 * Drives whole races through the scripted input of Run and Engine.Step, then checks the game
 * through the text dump of Program.Show and through the objects themselves. The tests cover fails
 * and revives, boss shifting, the endless scene, tutorial prompts, the exits after a race, and
 * pickups, boosts, crates and ramps. The helpers read that dump: Ahead parses its "Ahead:" lines
 * for a lane and a distance, and PlayUntil uses them to answer prompts, steer and dodge. Most
 * tests set PlayerPrefs, call LoadRace with an optional edit of the level, then Launch, and only
 * then step or play. StepUntil and PlayUntil end with an assertion that prints the whole dump when
 * their condition never came true.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The rest of the race: fails and revives, the boss race, endless, the tutorial levels, exits, track pieces.</summary>
public class RaceRestTests : GameTest
{
    /// <summary>
    /// Plays the opening input: a touch, 2.2 s, a second touch and 1.5 s more, 3.7 s of waits in
    /// all. Tests call it once a race is loaded and expect the race to be under way afterwards.
    /// </summary>
    static void Launch()
    {
        Run("touch\nwait 2.2\ntouch\nwait 1.5");
    }

    /// <summary>
    /// Advances the engine one Step at a time, counting 30 steps per second of maxSeconds, so the
    /// default 30 s allows up to 900 steps, and stops as soon as done holds. done is checked once
    /// more for the assertion, whose message is the Program.Show dump, so a timeout reports what
    /// the screen showed.
    /// </summary>
    static void StepUntil(Func<bool> done, float maxSeconds = 30f)
    {
        for (int i = 0; i < maxSeconds * 30 && !done(); i++) Engine.Step();
        Assert.True(done(), Program.Show());
    }

    /// <summary>
    /// A plain substring search of the whole dump, so a label matches anywhere, including inside a
    /// longer line.
    /// </summary>
    static bool Shows(string text) { return Program.Show().Contains(text); }

    /// <summary>
    /// Name of the active scene, used to tell when an exit has reached MainMenu or Game_Endless.
    /// </summary>
    static string Scene() { return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name; }

    /// <summary>The nearest traffic car ahead of the player.</summary>
    static Car TrafficAhead(Car player, float minGap = 0f)
    {
        // Only obstacle cars standing on a track node count. Of those strictly more than minGap
        // past the player's z, the smallest z wins, and null comes back when none qualify.
        return UnityEngine.Object.FindObjectsOfType<Car>()
            .Where(c => c.isObstacleCar && c.CurrentNode() != null && c.transform.position.z > player.transform.position.z + minGap)
            .OrderBy(c => c.transform.position.z).FirstOrDefault();
    }

    /// <summary>Swipes the player into the lane of a traffic car well ahead, which it drives into unless it swerves; returns that car.</summary>
    static Car DriveIntoTraffic(Car player)
    {
        Car traffic = null;
        // A car at least 60 ahead is awaited, within StepUntil's default 30 s, so there is room to
        // change lanes before reaching it.
        StepUntil(() => (traffic = TrafficAhead(player, 60f)) != null);
        // Lanes compare as numbers: a lower player lane swipes right and a higher one swipes left,
        // with 0.3 s after each swipe, until the two lanes match.
        while (player.CurrentNode().lane != traffic.CurrentNode().lane)
            Run(player.CurrentNode().lane < traffic.CurrentNode().lane ? "swipe right\nwait 0.3" : "swipe left\nwait 0.3");
        return traffic;
    }

    /// <summary>The lane and distance of the nearest of what `show` names ahead, if any.</summary>
    static (int lane, int distance)? Ahead(string shown, string what)
    {
        // Only the first line holding "Ahead: " + what + " " is read. The trailing space keeps
        // what from matching a longer name that merely starts with it.
        string line = shown.Split('\n').FirstOrDefault(l => l.Contains("Ahead: " + what + " "));
        if (line == null) return null;
        // For a line such as "Ahead: Crate in lane 2, 35 m", the text after " in lane " is "2, 35
        // m", which splits on ", " into "2" and "35 m". The lane is 2, and the distance is the
        // first word of the second part, 35.
        string[] words = line.Split(" in lane ")[1].Split(", ");
        // int.Parse throws if either part is not a whole number, so a change to the line's layout
        // fails the test here instead of yielding a wrong value.
        return (int.Parse(words[0]), int.Parse(words[1].Split(' ')[0]));
    }

    /// <summary>
    /// Each label carries its colon, so "SwipePrompt:" does not match inside "SwipePrompt2:". When
    /// several labels show at once, PlayUntil takes the first in this table's order.
    /// </summary>
    static readonly (string prompt, string answer)[] PromptAnswers =
    {
        ("SwipePrompt:", "swipe left"), ("SwipePrompt2:", "swipe right"), ("JumpPrompt:", "swipe up"),
        ("MidAirLeftPrompt:", "swipe left"), ("MidAirRightPrompt:", "swipe right"), ("SmashPrompt:", "swipe down"),
        ("ObjectivePrompt:", "touch"), ("OneStarPrompt:", "touch"), ("DriftPrompt:", "touch"),
    };

    /// <summary>
    /// Plays on as a typed player reading `show`: answers each prompt with its gesture, steers to the lane of the nearest
    /// `target` ahead and types `near` once it is nearer than `nearDistance`, and otherwise keeps out of a rival's way. Returns the prompts met.
    /// </summary>
    static System.Collections.Generic.List<string> PlayUntil(Func<bool> done, string target = null, string near = null, int nearDistance = 40, float maxSeconds = 60f)
    {
        // The player is read once, so a later change to Car.currentPlayer is not followed.
        Car player = Car.currentPlayer;
        var prompts = new System.Collections.Generic.List<string>();
        // The limit counts rounds: 10 per second of maxSeconds, 600 by default. Only the idle
        // branch waits 0.1 s; the other branches run just their gesture.
        for (int i = 0; i < maxSeconds * 10 && !done(); i++)
        {
            string shown = Program.Show();
            // When no label is on screen, the default tuple has a null prompt, which is what the
            // first branch tests.
            var answer = PromptAnswers.FirstOrDefault(p => shown.Contains(p.prompt));
            int lane = player.CurrentNode().lane;
            var piece = target == null ? null : Ahead(shown, target);
            var rival = Ahead(shown, "Rival");
            // Each round takes one action, in priority order: a prompt's gesture; a lane change
            // toward the target; the near command once in the target's lane and closer than
            // nearDistance; a swerve from a rival in the same lane under 30 away; otherwise a 0.1
            // s wait. The near command is sent again every round while its condition holds.
            if (answer.prompt != null) { prompts.Add(answer.prompt); Run(answer.answer); }
            else if (piece != null && piece.Value.lane != lane) Run(piece.Value.lane < lane ? "swipe left" : "swipe right");
            else if (piece != null && near != null && piece.Value.distance < nearDistance) Run(near);
            else if (rival != null && rival.Value.lane == lane && rival.Value.distance < 30) Run(lane == 1 ? "swipe right" : "swipe left");
            else Run("wait 0.1");
        }
        Assert.True(done(), Program.Show());
        // Every prompt met is kept in order, repeats included, so callers can count how often one
        // appeared.
        return prompts;
    }

    // ---------------------------------------------------------------- jobs

    [Fact]
    public void FailAndRevive_OutOfTimeOffersARevive_GemsPayAndTheRaceGoesOnToTheResults()
    {
        // Tests expecting the full game set playedTutorial to 6, while 0 brings back tutorial
        // behaviour, as the fail-panel test shows. hasFailedBefore 1 removes the free first
        // revive, so the offer here is paid in gems.
        PlayerPrefs.SetInt("playedTutorial", 6);
        PlayerPrefs.SetInt("hasFailedBefore", 1);
        // A 4 s clock makes the clock, not the finish, end the first round.
        Car player = LoadRace(3, l => { l.finalRaceTime = 4; l.target1Star = 800; l.target2Star = 5000; l.target3Star = 9000; });
        Inventory.AddLightningBolts(12, "test");
        Launch();
        StepUntil(() => Shows("[ReviveGems]"));
        string shown = Program.Show();
        Assert.Contains("OutOfTime: OUT OF TIME", shown);
        Assert.Contains("ReviveCost: 5", shown);
        Assert.Contains("[Decline]", shown);
        Assert.False(GameLogic.instance.IsReady());

        // The rival ran out of time with the player and stopped; it drives on with it.
        Car rival = GameLogic.instance.currentCars.First(c => c.isAI);
        Assert.True(rival.IsFinished());
        Run("tap ReviveGems\nwait 1");
        // Paying takes 5 of the 12 gems, leaving the 7 checked here and on the results. It puts
        // both the player and the rival back in the race, unfinished, with the race time back
        // between 8.5 and 9.5 s.
        Assert.Equal(7, Inventory.LightningBoltCount());
        Assert.True(GameLogic.instance.IsReady());
        Assert.False(player.IsFinished());
        Assert.False(rival.IsFinished());
        Assert.InRange(player.GetRaceTime(), 8.5f, 9.5f);
        Assert.Contains("Timer: 0", Program.Show());
        Assert.DoesNotContain("[ReviveGems]", Program.Show());

        // The time given back must carry the player to the finish within 15 s of stepping. The 800
        // first-star target is met, and the 5000 second is not.
        StepUntil(() => player.IsFinished(), 15);
        Assert.Equal(1, player.StarsEarned());
        Run("wait 0.5");
        Assert.Contains("ResultsTitle: RACE COMPLETE", Program.Show());
        Assert.Contains("Gems: 7", Program.Show());
    }

    [Fact]
    public void FailAndRevive_ACrashEndsTheRoundThroughTheFuelWarning_ADeclineWithAStarGoesToTheResults()
    {
        PlayerPrefs.SetInt("playedTutorial", 6);
        PlayerPrefs.SetInt("hasFailedBefore", 1);
        // The dodge-cars level has traffic; its first star is given at once.
        Car player = LoadRace(7, l => l.target1Star = 0);
        Launch();
        DriveIntoTraffic(player);
        // The crash does not end things at once. The player stops being ready and the CRASHED text
        // appears first, and the revive panel comes only after a further wait of 1.6 s.
        StepUntil(() => !GameLogic.instance.IsReady(), 20);
        Assert.Contains("ObstacleHit: CRASHED", Program.Show());
        Assert.Equal("Hit another vehicle!", HUDController.instance.eorFailureText.text);
        Assert.DoesNotContain("ReviveTitle", Program.Show());
        Run("wait 1.6");
        Assert.Contains("ReviveTitle: CONTINUE?", Program.Show());
        Assert.Equal(1, player.StarsEarned());

        // Because the first star is already earned, declining goes to the results, not the fail
        // panel, and marks the player finished.
        Run("tap Decline\nwait 0.5");
        Assert.Contains("ResultsTitle: RACE COMPLETE", Program.Show());
        Assert.DoesNotContain("FailedTitle", Program.Show());
        Assert.True(player.IsFinished());
    }

    [Fact]
    public void Traffic_IsMetOutOfDriftStretches_ASwerveOutOfItsLaneAtTheLastMomentIsADodge()
    {
        PlayerPrefs.SetInt("playedTutorial", 6);
        Car player = LoadRace(7);
        Launch();
        // In each of four rounds, the objective count must reach the round number, so every dodge
        // must count exactly once.
        for (int dodged = 1; dodged <= 4; dodged++)
        {
            Car traffic = DriveIntoTraffic(player);
            // Keeping the lane until the gap is under 12 makes the swerve a last-moment one. The
            // drift state is checked as None at that point.
            StepUntil(() => traffic.transform.position.z - player.transform.position.z < 12f);
            Assert.Equal(DriftState.None, player.CurrentDriftState());
            // From any lane above 1 the swerve goes left, otherwise right.
            Run(player.CurrentNode().lane > 1 ? "swipe left" : "swipe right");
            // Up to 5 s are allowed for the player to get 5 past the traffic car's z, by which
            // time the dodge must be scored.
            StepUntil(() => player.transform.position.z > traffic.transform.position.z + 5f, 5);
            Assert.Contains("ObjectiveCount: " + dodged, Program.Show());
        }
    }

    [Fact]
    public void BossRace_IntroCameraThenShiftsOnTheMeter_ManyPerfectShiftsWin()
    {
        PlayerPrefs.SetInt("playedTutorial", 6);
        Car player = LoadRace(6);
        // The intro camera is checked right after LoadRace, before Launch. The boss is the second
        // entry in currentCars.
        Assert.NotNull(GameObject.Find("PreRace_BossIntroCam(Clone)"));
        Car boss = GameLogic.instance.currentCars[1];
        Assert.True(boss.isAI);
        Launch();
        Assert.DoesNotContain("Timer:", Program.Show());
        Assert.True(BossMinigame.instance.HasStarted());

        // First time, the prompt stops time with the meter on the shift point; the tap is a perfect shift.
        Run("wait 0.6");
        Assert.Contains("BossPrompt: TAP TO SHIFT", Program.Show());
        Assert.Contains("ShiftMeter: fill 85%", Program.Show());
        // A timeScale of 0 freezes the race while the prompt shows. The touch restores 1 and
        // scores the first shift.
        Assert.Equal(0f, Time.timeScale);
        Run("touch");
        Assert.Equal(1f, Time.timeScale);
        Assert.Contains("ObjectiveCount: 1", Program.Show());
        // The boss boosts on its own every few seconds.
        bool bossBoosted = false;
        for (int k = 0; k < 40 && !player.IsFinished(); k++)
        {
            // Taps come every 0.92 s for up to 40 rounds, about 37 s, stopping once the player
            // finishes.
            Run("wait 0.92\ntouch");
            // Boosts count only after 8 s of game time, so one near the start does not satisfy the
            // check.
            bossBoosted |= boss.IsBoosting() && Time.time > 8f;
        }
        Assert.True(bossBoosted);
        Assert.True(player.IsFinished());
        // A win means first place, three stars and CompletedObjective as the end reason.
        Assert.Equal(1, player.finalPlacing);
        Assert.Equal(3, player.StarsEarned());
        Assert.Equal(LevelEndReason.CompletedObjective, GameLogic.instance.lastLevelEndReason);
        Run("wait 0.5");
        Assert.Contains("ResultsTitle: RACE COMPLETE", Program.Show());
        Assert.DoesNotContain("ShiftMeter", Program.Show());
    }

    [Fact]
    public void BossRace_WithoutShiftsTheBossWinsAndTheRaceIsFailed()
    {
        PlayerPrefs.SetInt("playedTutorial", 6);
        Car player = LoadRace(6);
        // A tap before the prompt is due counts as having seen it.
        Launch();
        // The touch straight after Launch already counts as seeing the shift prompt, so
        // BossFTUECount is 1. No further taps follow.
        Run("touch");
        Assert.Equal(1, player.BossFTUECount());
        // Up to 40 s of plain stepping are allowed. Without shifts the boss places first, and the
        // player places second with no stars.
        StepUntil(() => player.IsFinished(), 40);
        Car boss = GameLogic.instance.currentCars[1];
        Assert.Equal(1, boss.finalPlacing);
        Assert.Equal(2, player.finalPlacing);
        Assert.Equal(0, player.StarsEarned());
        Run("wait 0.5");
        Assert.Contains("FailedTitle: RACE FAILED", Program.Show());
        Assert.Contains("[Upgrades]", Program.Show());
    }

    [Fact]
    public void Endless_KitsStayAheadAndAreRecycled_TrafficIsDodgedByALaneChangeOrHit()
    {
        PlayerPrefs.SetInt("playedTutorial", 6);
        PlayerPrefs.SetInt("hasFailedBefore", 1);
        Car player = LoadRace(9);
        Launch();
        ArtKit[] pool = ArtKitManager.instance.fullPool;
        // pool[1] and its starting position are kept so the test can later show that this same kit
        // object was moved forward and used again.
        ArtKit first = pool[1];
        Vector3 firstAt = first.transform.position;

        // A traffic car ahead in the player's lane: a swerve just behind it is a near miss, then it is passed.
        Car traffic = null;
        // Only a car in lane 2 is taken. The left swipe waits until the gap is under 15, late
        // enough to score a near miss without ending the run.
        StepUntil(() => (traffic = TrafficAhead(player, 60f)) != null && traffic.CurrentNode().lane == 2);
        StepUntil(() => traffic.transform.position.z - player.transform.position.z < 15f);
        Run("swipe left");
        StepUntil(() => player.transform.position.z > traffic.transform.position.z + 5f, 5);
        Assert.True(GameLogic.instance.IsReady());
        Assert.Contains("NearMiss: NEAR MISS", Program.Show());

        // Far on, the kits behind are switched off and taken again for the track ahead.
        StepUntil(() => player.transform.position.z > 2700f, 40);
        Assert.True(pool.Count(k => k.gameObject.activeSelf) <= Global.kitDepth + 3);
        Assert.True(pool.Where(k => k.gameObject.activeSelf).All(k => k.transform.position.z > player.transform.position.z - 450f));
        Assert.True(first.transform.position.z > firstAt.z + 3000f);
        Assert.True(first.gameObject.activeSelf);

        // Staying in a traffic car's lane ends the run.
        DriveIntoTraffic(player);
        // With hasFailedBefore set above, hitting traffic in endless brings the revive panel
        // within 20 s.
        StepUntil(() => Shows("ReviveTitle: CONTINUE?"), 20);
    }

    [Fact]
    public void Endless_TheDebugButtonRunsTheFirstLevelInTheEndlessScene()
    {
        // This test starts from MainMenu instead of LoadRace, so the level comes only from the
        // debug call. It waits 1 s after the menu loads and 3 s after the call before checking the
        // scene.
        Engine.LoadSceneNow("MainMenu");
        Run("wait 1");
        MenuLogic.instance.LoadEndlessTest();
        Run("wait 3");
        Assert.Equal("Game_Endless", Scene());
        Assert.Equal(0, Global.CurrentLevelInfo.levelIndex);
        Assert.NotNull(Car.currentPlayer);
        Launch();
        Assert.True(GameLogic.instance.IsReady());
    }

    [Fact]
    public void Tutorial_Level1_EachPromptOnceAnsweredByItsGesture_ThenTheFinishAndTheMenu()
    {
        // playedTutorial is not set here, and level 0 runs its prompts.
        Car player = LoadRace(0);
        Launch();
        StepUntil(() => Shows("SwipePrompt: SWIPE LEFT"));
        // A wrong swipe is ignored: time stays slowed at 0.05 until the asked-for swipe restores 1
        // and starts the lane change.
        Run("swipe right\nwait 0.2");
        Assert.Equal(0.05f, Time.timeScale);
        Run("swipe left");
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(LaneState.ChangingLeft, player.laneState);

        StepUntil(() => Shows("SwipePrompt2: SWIPE RIGHT"));
        Run("swipe left\nwait 0.2");
        Assert.Equal(0.05f, Time.timeScale);
        Run("swipe right");
        Assert.Equal(1f, Time.timeScale);

        // The ramps stop time for the up swipe; the untimed level then ends 2000 past the objective prompt.
        var prompts = PlayUntil(() => Shows("[Continue]"));
        Assert.Equal(new[] { "JumpPrompt:", "JumpPrompt:" }, prompts.Where(p => p == "JumpPrompt:"));
        Assert.Equal(1, prompts.Count(p => p == "ObjectivePrompt:"));
        Assert.DoesNotContain("SwipePrompt:", prompts);
        Assert.DoesNotContain("SwipePrompt2:", prompts);
        Assert.Equal(4, HUDController.instance.shownDirFTUE);
        Assert.Equal(3, player.StarsEarned());

        Run("tap Continue\ntap Claim");
        // Up to 10 rounds of a touch and a 1 s wait click through what follows the reward,
        // stopping once MainMenu is active.
        for (int i = 0; i < 10 && Scene() != "MainMenu"; i++) Run("touch\nwait 1");
        Assert.Equal("MainMenu", Scene());
    }

    [Fact]
    public void Exits_ThreeStarsOnALevelWithAGachaShowItOnceThenTheMenu()
    {
        PlayerPrefs.SetInt("playedTutorial", 6);
        Car player = LoadRace(2);
        Launch();
        // There is no steering in this test. The 60 lugnuts added at the start must bring the
        // stars, since Continue is expected within 10 s.
        player.AddLuggnuts(60, "pickup");
        StepUntil(() => Shows("[Continue]"), 10);
        Run("tap Continue\ntap Claim\nwait 0.5");
        Assert.NotNull(GachaHandler.instance);
        Assert.False(HUDController.instance.gameObject.activeSelf);
        // The gacha key is named by the level index, here 2.
        Assert.Equal(1, PlayerPrefs.GetInt("Received_gachas_level_2"));
        for (int i = 0; i < 12 && Scene() != "MainMenu"; i++) Run("touch\nwait 0.5");
        Assert.Equal("MainMenu", Scene());
        Assert.Equal(MenuDestination.Map, Global.menuDestination);

        // The handler lets go of the race's HUD: a later gacha in the menu completes without it.
        Assert.Null(GachaHandler.onGachaComplete);
    }

    [Fact]
    public void Exits_ASmallMemoryDeviceClearsFarCarsWhenTheReviveOpens()
    {
        PlayerPrefs.SetInt("hasFailedBefore", 1);
        // The real memory size is kept and restored in the finally block, so the faked size never
        // outlasts this test, even when an assertion fails.
        int memory = SystemInfo.systemMemorySize;
        try
        {
            foreach (int deviceMemory in new[] { 4096, 1024 })
            {
                SystemInfo.systemMemorySize = deviceMemory;
                LoadRace(3, l => { l.finalRaceTime = 3; l.target1Star = 5000; });
                // A cleanup distance of 0.5 makes the rival far enough to clear. With 1024 MB,
                // under 1500, only the player remains when the revive opens; with 4096 MB both
                // cars do.
                GameLogic.instance.cleanupDistance = 0.5f;
                Launch();
                StepUntil(() => Shows("ReviveTitle"));
                Assert.Equal(deviceMemory < 1500 ? 1 : 2, GameLogic.instance.currentCars.Count);
            }
        }
        finally { SystemInfo.systemMemorySize = memory; }
    }

    [Fact]
    public void TrackPieces_CarCallsChangeSpeedScoreWalletAndHUD()
    {
        Car player = LoadRace(3);
        Launch();
        // The wallet is read after Launch, so only the 5 added here are measured, both in the
        // wallet and in the race's own count.
        int coins = Inventory.LugnutCount();
        player.AddLuggnuts(5, "pickup");
        Assert.Equal(coins + 5, Inventory.LugnutCount());
        Assert.Equal(5, player.LugnutsCollected());
        Assert.Contains(HUDController.instance.silverLugnut.parent.Cast<Transform>(), t => t.name.StartsWith("SilverLugnut") && t.gameObject.activeSelf);

        float time = player.GetRaceTime();
        player.AddRaceTime(5f);
        // The third argument is decimal precision, so the times must agree to 2 places.
        Assert.Equal(time + 5f, player.GetRaceTime(), 2);

        float speed = player.CurrentSpeed();
        player.AddBoostPadTime(2f);
        Run("wait 1");
        // After 1 s of a 2 s boost pad the car is boosting and more than 10 faster. The 2 s wait
        // that follows lets the boost run out before the hit is measured.
        Assert.True(player.IsBoosting());
        Assert.True(player.CurrentSpeed() > speed + 10f);
        Run("wait 2");

        int lane = player.CurrentNode().lane;
        speed = player.CurrentSpeed();
        // Speed factor 0.5 halves the speed, checked to 1 place. Direction.Left lowers the lane
        // number by one, which fits DriveIntoTraffic, where lower lanes are reached by swiping
        // left.
        player.HitObstacle(true, 0.5f, 1, Direction.Left);
        Assert.Equal(speed * 0.5f, player.CurrentSpeed(), 1);
        Assert.Equal(lane - 1, player.CurrentNode().lane);

        // A shield turns the next hit into a spell of invincibility.
        Run("wait 1");
        player.SetShield(true);
        Assert.True(player.HasShield());
        player.HitObstacle(true, 0.5f, 1, Direction.Default);
        Assert.True(player.IsInvincible());
        // The hit made while invincible leaves the speed unchanged to whole units.
        speed = player.CurrentSpeed();
        player.HitObstacle(true, 0.5f, 1, Direction.Default);
        Assert.Equal(speed, player.CurrentSpeed(), 0);
    }

    [Fact]
    public void TrackPieces_LugnutsPickedUpInTheLanesShowNames_WinLevel3_TheDoubleCoinsOfferIsThePickups()
    {
        Car player = LoadRace(2);
        int coins = Inventory.LugnutCount();
        Launch();
        // Staying in the middle lane picks up nothing from the lines of lug nuts beside it.
        StepUntil(() => Ahead(Program.Show(), "LugnutPickup")?.distance < 50);
        Run("wait 1.5");
        Assert.Equal(0, player.LugnutsCollected());

        // With LugnutPickup as the target and no near command, PlayUntil steers into each line's
        // lane. The SmashPrompt met on the way is answered with a down swipe.
        var prompts = PlayUntil(() => player.IsFinished(), "LugnutPickup");
        Assert.Contains("SmashPrompt:", prompts);
        Assert.Equal(3, player.StarsEarned());
        Assert.True(player.LugnutsCollected() >= 60);
        StepUntil(() => Shows("[Continue]"));
        Assert.Equal(player.LugnutsCollected(), HUDController.instance.extraRewardCoinDifference);
        // The wallet grew by the pickups plus the level's three-star reward: the final count minus
        // reward3star equals the starting count plus the pickups.
        Assert.Equal(coins + player.LugnutsCollected(), Inventory.LugnutCount() - LevelsCSV.GetLevelInfo(2).reward3star);
    }

    [Fact]
    public void TrackPieces_TheMagnetBoughtBeforeTheRacePicksUpFromTheNextLane()
    {
        // The magnet flag is set before LoadRace. The same wait that picked up 0 from the middle
        // lane in the previous test now picks up 15.
        Global.hasMagnet = true;
        Car player = LoadRace(2);
        Launch();
        StepUntil(() => Ahead(Program.Show(), "LugnutPickup")?.distance < 50);
        Run("wait 1.5");
        Assert.Equal(15, player.LugnutsCollected());
    }

    [Fact]
    public void TrackPieces_ItemsBoughtBeforeTheRaceGoToThePlayerWhenARivalStartsFirst()
    {
        Global.hasMagnet = Global.hasPickupMultiplier = Global.hasStartingBoost = true;
        // The loaded hook waits until both cars exist, then turns the player's object off for one
        // engine step and back on, so the player comes up after the rival has started.
        Car player = LoadRace(3, loaded: () =>
        {
            StepUntil(() => GameLogic.instance != null && GameLogic.instance.currentCars.Count == 2);
            Car.currentPlayer.gameObject.SetActive(false);
            Engine.Step();
            Car.currentPlayer.gameObject.SetActive(true);
        });

        Car rival = GameLogic.instance.currentCars.First(c => c.isAI);
        Assert.True(player.HasMagnet() && player.pickupMultiplier);
        // The starting boost shows as a full meter, equal to maxBoosts. The rival gets none of the
        // three items.
        Assert.Equal(GameLogic.instance.maxBoosts, player.currentBoost);
        Assert.False(rival.HasMagnet() || rival.pickupMultiplier);
    }

    [Fact]
    public void TrackPieces_ACrateSmashedAfterADownSwipeCounts_OneMetWithoutSlowsTheCarAndDoesNot()
    {
        Car player = LoadRace(5, l => { l.target1Star = 1; l.target2Star = 2; l.target3Star = 3; });
        Launch();
        // Nothing is swiped here, so the first crate is met head-on. With targets of 1, 2 and 3,
        // three smashed crates later are enough for all stars.
        StepUntil(() => Ahead(Program.Show(), "Crate")?.distance < 10);
        float speed = player.CurrentSpeed();
        Run("wait 0.3");
        Assert.True(player.CurrentSpeed() < speed * 0.6f);
        Assert.Contains("ObjectiveCount: 0", Program.Show());

        // Once in the crate's lane and under the default 40 away, "swipe down" is sent every
        // round.
        PlayUntil(() => player.IsFinished(), "Crate", "swipe down");
        Assert.Equal(3, player.StarsEarned());
    }

    [Fact]
    public void TrackPieces_AnUpSwipeOnARampIsAJumpBoost_AJumpWithoutIsNotCounted()
    {
        // target3Star equals target2Star at 2, so two counted jump boosts give three stars.
        Car player = LoadRace(8, l => { l.target1Star = 1; l.target2Star = 2; l.target3Star = 2; });
        Launch();
        // The first ramp is left to the car: a jump starts and ends with no swipe, and the count
        // stays at 0.
        StepUntil(() => player.IsJumping());
        StepUntil(() => !player.IsJumping());
        Assert.Contains("ObjectiveCount: 0", Program.Show());

        // For later ramps, PlayUntil sends a 0.2 s wait and then an up swipe once under 15 from a
        // ramp in its lane.
        PlayUntil(() => player.IsFinished(), "Ramp", "wait 0.2\nswipe up", 15);
        Assert.Equal(3, player.StarsEarned());
    }

    // ---------------------------------------------------------------- rules

    [Fact]
    public void Revive_CostsClimbTheLadder_FreeOnTheFirstLevel_ShortOfGemsOnlyDeclineIsLeft()
    {
        PlayerPrefs.SetInt("hasFailedBefore", 1);
        LoadRace(3);
        Inventory.AddLightningBolts(40, "test");
        Launch();
        HUDController hud = HUDController.instance;
        // Each showing of the panel climbs the ladder although nothing is paid: 5, then 10, then
        // 20, and 20 again.
        foreach (string cost in new[] { "5", "10", "20", "20" })
        {
            hud.ShowRevivePanel(true);
            Assert.Contains("ReviveCost: " + cost, Program.Show());
            hud.ShowRevivePanel(false);
        }
        // 7 gems: the next offer (20) is out of reach.
        Inventory.SpendLightningBolts(33, "test", "test");
        hud.ShowRevivePanel(true);
        Assert.DoesNotContain("[ReviveGems]", Program.Show());
        Assert.DoesNotContain("ReviveHint", Program.Show());
        Assert.Contains("[Decline]", Program.Show());

        // Gems carry over into the new race on the first level, where reviving costs 0, so the 7
        // remain after the tap.
        LoadRace(0);
        Launch();
        HUDController.instance.ShowRevivePanel(true);
        Assert.Contains("ReviveCost: 0", Program.Show());
        Assert.DoesNotContain("[Decline]", Program.Show());
        Run("tap ReviveGems");
        Assert.Equal(7, Inventory.LightningBoltCount());
        Assert.True(GameLogic.instance.IsReady());
    }

    [Fact]
    public void Revive_FirstEverFailIsFree_ContinueWithLugnutsFollowsTheWallet()
    {
        PlayerPrefs.SetInt("playedTutorial", 6);
        // This test leaves hasFailedBefore unset, so the first fail is free and the decline button
        // is off.
        Car player = LoadRace(3, l => { l.finalRaceTime = 3; l.target1Star = 5000; });
        Launch();
        StepUntil(() => Shows("ReviveTitle"));
        Assert.Contains("FailedPrompt: REVIVE FOR FREE", Program.Show());
        Assert.Contains("[Decline] (off)", Program.Show());

        GameObject lugnutContinue = HUDController.instance.revivePanel.transform.Find("ContinueLugnuts").gameObject;
        // The lugnut continue button follows the wallet: with 0 it asks to earn lugnuts, with 5 it
        // offers to use 1. It is hidden and shown again after each wallet change before it is
        // read.
        Inventory.lugnuts = 0;
        lugnutContinue.SetActive(true);
        Assert.Contains("ContinueLugnutsText: EARN LUGNUTS TO CONTINUE", Program.Show());
        lugnutContinue.SetActive(false);
        Inventory.AddLugnuts(5, "test");
        lugnutContinue.SetActive(true);
        Assert.Contains("ContinueLugnutsText: USE 1 LUGNUTS TO CONTINUE", Program.Show());

        // The free revive spends no gems, so the count stays 0.
        Run("tap ReviveFree");
        Assert.True(GameLogic.instance.IsReady());
        Assert.Equal(0, Inventory.LightningBoltCount());
    }

    /// <summary>A level 4 race run out of time without a star, the revive declined.</summary>
    static void TimeOutAndDecline(Action beforeLaunch = null)
    {
        // A 3 s clock against a 5000 first-star target leaves no star when time runs out.
        // beforeLaunch runs after the load and before the opening taps.
        LoadRace(3, l => { l.finalRaceTime = 3; l.target1Star = 5000; });
        beforeLaunch?.Invoke();
        Launch();
        StepUntil(() => Shows("[Decline]"));
        Run("tap Decline");
    }

    [Fact]
    public void Revive_DeclinedWithoutAStarEndsOnTheFailPanel_ItsExitsLeadToUpgradesOrTheGarage_TheTutorialHidesUpgrades()
    {
        PlayerPrefs.SetInt("playedTutorial", 6);
        PlayerPrefs.SetInt("hasFailedBefore", 1);
        TimeOutAndDecline();
        string shown = Program.Show();
        Assert.Contains("FailedTitle: RACE FAILED", shown);
        Assert.Contains("[TryAgain]", shown);
        Assert.Contains("[Upgrades]", shown);
        Assert.DoesNotContain("ReviveTitle", shown);
        Assert.DoesNotContain("ResultsTitle", shown);
        // Upgrades leads to MainMenu with the Upgrade destination, and the first "Screens:" line
        // there names GarageUpgrades.
        Run("tap Upgrades\nwait 1.5");
        Assert.Equal("MainMenu", Scene());
        Assert.Equal(MenuDestination.Upgrade, Global.menuDestination);
        Assert.Contains("GarageUpgrades", Program.Show().Split('\n').First(l => l.StartsWith("Screens:")));

        // Without fuel for a retry, the panel leads to the garage.
        TimeOutAndDecline(() => Inventory.SpendFuel(Inventory.FuelCount()));
        Assert.Contains("[TryAgain] (off)", Program.Show());
        Run("tap FuelGarage\nwait 1.5");
        Assert.Equal("MainMenu", Scene());
        Assert.Equal(MenuDestination.Garage, Global.menuDestination);

        // Setting playedTutorial to 0 hides the Upgrades exit on the same fail panel.
        PlayerPrefs.SetInt("playedTutorial", 0);
        TimeOutAndDecline();
        Assert.Contains("FailedTitle: RACE FAILED", Program.Show());
        Assert.DoesNotContain("[Upgrades]", Program.Show());
    }

    [Fact]
    public void BossRace_OnlyATapNearTheShiftPointIsPerfect()
    {
        Car player = LoadRace(6);
        Launch();
        // This first touch gets past the first-shift prompt, as in the race-without-shifts test,
        // so the later taps are timed against the meter.
        Run("touch");
        BossMinigame boss = BossMinigame.instance;
        float tolerance = GameLogic.instance.bossModeTapTolerance;
        // shiftPoint is a fraction of gearTime, so the product is the seconds from a gear's start
        // to its shift point.
        float shiftTime = boss.gearTime * boss.shiftPoint;
        // The first tap comes 2 × tolerance × gearTime early and does not count. Invariant culture
        // keeps a dot as the decimal mark in the script on any machine locale.
        Run("wait " + (shiftTime - boss.gearTime * tolerance * 2f).ToString(System.Globalization.CultureInfo.InvariantCulture) + "\ntouch");
        Assert.Contains("ObjectiveCount: 0", Program.Show());
        // A tap 0.07 s before the shift point counts. The tap 2 s later that follows does not.
        Run("wait " + (shiftTime - 0.07f).ToString(System.Globalization.CultureInfo.InvariantCulture) + "\ntouch");
        Assert.Contains("ObjectiveCount: 1", Program.Show());
        Run("wait 2\ntouch");
        Assert.Contains("ObjectiveCount: 1", Program.Show());
    }

    [Fact]
    public void RaceTime_IsTheLevelsTimeScaledOnce_WhateverTheRivalsAndRetries()
    {
        Car player = LoadRace(3);
        Launch();
        // Level 4: 60 s at difficulty 0.4 gives 63 s.
        Assert.InRange(player.GetRaceTime(), 60.9f, 61.5f);
        Run("tap PauseButton\ntap Retry\nwait 1");
        // After Retry the race is launched again, and the player car is read afresh through
        // Car.currentPlayer.
        Launch();
        Assert.InRange(Car.currentPlayer.GetRaceTime(), 60.9f, 61.5f);
        // The level's stored finalRaceTime is still 60 after the retry, so the scaled time is not
        // written back into the level info.
        Assert.Equal(60, Global.CurrentLevelInfo.finalRaceTime);
    }
}
