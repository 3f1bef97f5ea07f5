/*
 * Drives race scenes through scripted input and checks both game state and the text dump from
 * Program.Show(). Most tests load a level with LoadRace, start it with Launch, then advance time
 * with "wait" commands or frame by frame with StepUntil, reading GameLogic.instance, the player's
 * car and the dump. Rival, Screens and StepUntil are shared by the tests; Rival needs an AI car in
 * the race. The tests after the rules marker cover gesture classification, placing and pause rules
 * without running a race to its result.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>A regular race in the start's race scene, from the grid to the results.</summary>
public class RaceTests : GameTest
{
    /// <summary>A tap skips the intro; a blip of the throttle late in the countdown puts the needle on the sweet spot.</summary>
    static void Launch(bool goodRev = true)
    {
        // The first touch ends the intro and starts the countdown, and the 2.2 s wait brings it
        // near its end, so the optional touch is the late blip. The final 1.5 s carries the
        // countdown past GO, which the first test confirms with IsReady.
        Run("touch\nwait 2.2");
        if (goodRev) Run("touch");
        Run("wait 1.5");
    }

    /// <summary>
    /// Yields the empty string when the dump has no "Screens:" line, so Contains and DoesNotContain
    /// checks on the result never meet null.
    /// </summary>
    static string Screens() { return Program.Show().Split('\n').FirstOrDefault(l => l.StartsWith("Screens:")) ?? ""; }

    /// <summary>
    /// First throws when currentCars holds no AI car, so this only works in races with a rival.
    /// </summary>
    static Car Rival() { return GameLogic.instance.currentCars.First(c => c.isAI); }

    static void StepUntil(Func<bool> done, float maxSeconds = 30f)
    {
        // The bound assumes 30 steps per simulated second, so the default 30 s allows at most 900
        // steps. done is checked before each step, so a condition that is already true steps
        // nothing. The assert calls done once more, which matters for predicates that accumulate
        // state.
        for (int i = 0; i < maxSeconds * 30 && !done(); i++) Engine.Step();
        Assert.True(done());
    }

    // ---------------------------------------------------------------- jobs

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void StartOfRace_TapSkipsTheIntroThenRevAndCountdown_LaunchRewardsTheRev(bool goodRev)
    {
        // Level 3 holds the player and exactly one AI rival, and the rev screen stays hidden until
        // the intro is skipped.
        Car player = LoadRace(3);
        Assert.Equal(2, GameLogic.instance.currentCars.Count);
        Assert.NotNull(Rival().carAI);
        Assert.DoesNotContain("RevGame", Program.Show());

        Run("touch");
        Assert.True(player.FinishedIntro());
        Assert.Contains("Screens: RevGame", Program.Show());
        Assert.Contains("CountdownText: 3", Program.Show());
        Assert.Contains("Goal: FINISH IN 60s", Program.Show());
        // Each 1.1 s wait lands just past a whole second, so the countdown shows exactly one lower
        // number.
        Run("wait 1.1");
        Assert.Contains("CountdownText: 2", Program.Show());
        Assert.False(GameLogic.instance.IsReady());

        Run("wait 1.1");
        // This tap happens 2.2 s after the intro ends, the same timing as in Launch.
        if (goodRev) Run("touch");
        Run("wait 1.5");
        Assert.True(GameLogic.instance.IsReady());
        Assert.Contains("Go: GO!", Program.Show());
        // A good rev gives a boost at GO, and a missed one sets the Burnout animator flag instead.
        // The rival boosts in both cases.
        Assert.Equal(goodRev, player.IsBoosting());
        Assert.Equal(!goodRev, player.carAnimator.GetBool("Burnout"));
        Assert.True(Rival().IsBoosting());
    }

    [Fact]
    public void Driving_AtTheUpgradedSpeed_SwipesChangeLaneWhereThereIsOne_BotsChangeLanesAndBoost()
    {
        // The upgrade level is written before LoadRace, so the car reads it when the race loads.
        // The expected speed later uses the same level 2.
        PlayerPrefs.SetInt("Character_McQueen_level_speed", 2);
        Car player = LoadRace(3);
        Launch();
        Assert.Equal(2, player.CurrentNode().lane);
        // The player starts in lane 2 and a right swipe moves it to lane 3. A second right swipe
        // leaves it in lane 3, so there is no lane beyond it on that side. Once the move settles,
        // x is 4 to one decimal place.
        Run("swipe right");
        Assert.Equal(3, player.CurrentNode().lane);
        Run("wait 0.5\nswipe right");
        Assert.Equal(3, player.CurrentNode().lane);
        Run("wait 0.5");
        Assert.Equal(4f, player.transform.position.x, 1);
        Run("swipe left");
        Assert.Equal(2, player.CurrentNode().lane);

        // More than 200 units in 3 s means an average above about 67 units per second.
        float z = player.transform.position.z;
        Run("wait 3");
        Assert.True(player.transform.position.z > z + 200f);
        Assert.Equal(LevelsCSV.GetCarLevels(0).Speed(1, 2), player.CurrentSpeed(), 1);

        Car rival = Rival();
        int rivalLane = rival.CurrentNode().lane;
        bool changedLane = false, boosted = false;
        // The flags are ORed across frames because the rival may change lane and boost at
        // different moments. The predicate samples each step for up to 25 s.
        StepUntil(() =>
        {
            changedLane |= rival.CurrentNode().lane != rivalLane;
            boosted |= rival.IsBoosting();
            return changedLane && boosted;
        }, 25f);
    }

    [Fact]
    public void Driving_AtASteadySpeed_TheWheelsSpinEvenly_TheNodesDrivenOverKeepTheirPositions()
    {
        Car player = LoadRace(3);
        Launch();
        Run("wait 3");
        // Each checked frame must turn the wheel by speed × deltaTime × speedMultiplier degrees,
        // compared at zero decimal places.
        WheelRotator wheel = player.GetComponentsInChildren<WheelRotator>()[0];
        for (int i = 0; i < 5; i++)
        {
            Quaternion before = wheel.transform.localRotation;
            Engine.Step();
            Assert.Equal(player.CurrentSpeed() * Time.deltaTime * wheel.speedMultiplier, Vector3.Angle(before * Vector3.forward, wheel.transform.localRotation * Vector3.forward), 0);
        }
        // After driving, every Waypoint's RealPosition must still equal its Position.
        foreach (Waypoint node in UnityEngine.Object.FindObjectsOfType<Waypoint>())
        {
            Assert.Equal(node.RealPosition(), node.Position());
        }
    }

    [Fact]
    public void Driving_ACarSwervingIntoAnotherBouncesBackAndSlows()
    {
        Car player = LoadRace(3);
        Launch();
        Car rival = Rival();
        // After launch the rival sits in lane 1 within 3 units of the player along z, so a left
        // swipe from lane 2 runs into it.
        Assert.Equal(1, rival.CurrentNode().lane);
        Assert.InRange(Mathf.Abs(rival.transform.position.z - player.transform.position.z), 0f, 3f);

        float speed = player.CurrentSpeed();
        // Within 0.1 s the player is still in lane 2 and moving right, bounced back with lower
        // speed, and the rival's animator shows KnockedLeft.
        Run("swipe left\nwait 0.1");
        Assert.Equal(2, player.CurrentNode().lane);
        Assert.Equal(LaneState.ChangingRight, player.laneState);
        Assert.True(player.CurrentSpeed() < speed);
        Assert.True(rival.carAnimator.GetBool("KnockedLeft"));
    }

    [Fact]
    public void DriftZone_TapInTheZoneScoresTintsAndFillsTheMeter_BoostButtonSpendsIt()
    {
        Car player = LoadRace(4);
        Launch();
        // The zone chosen has the smallest sum of transform z and collider centre z, which makes
        // it the first zone along the track.
        DriftZone zone = UnityEngine.Object.FindObjectsOfType<DriftZone>().OrderBy(d => d.transform.position.z + d.GetComponent<BoxCollider>().center.z).First();
        Bounds area = zone.GetComponent<BoxCollider>().bounds;
        // Steps until the player is 5 units inside the zone's bounds, where the car must already
        // be drifting left.
        StepUntil(() => player.transform.position.z > area.min.z + 5f);
        Assert.Equal(DriftState.DriftingLeft, player.CurrentDriftState());
        float meter = player.currentBoost;

        // A tap inside the zone sets the tint to successfulColor, counts one objective and raises
        // the meter by at least tapBoostReward.
        Run("touch");
        Assert.Equal(zone.successfulColor, zone.zoneObject.GetComponent<Renderer>().materials[0].GetColor("_TintColor"));
        Assert.Contains("ObjectiveCount: 1", Program.Show());
        Assert.True(player.currentBoost >= meter + GameLogic.instance.tapBoostReward);

        // The boost button drains the meter over time and pushes speed more than 10 above
        // maxSpeed.
        Run("tap Boost");
        Assert.True(player.IsBoosting());
        float full = player.currentBoost;
        Run("wait 0.5");
        Assert.True(player.currentBoost < full);
        Assert.True(player.CurrentSpeed() > player.maxSpeed + 10f);
    }

    [Fact]
    public void HUD_TimerObjectiveStarsSpeedoAndGoal()
    {
        // The callback overrides the star targets before the level loads.
        Car player = LoadRace(3, l => { l.target1Star = 300; l.target2Star = 450; l.target3Star = 2000; });
        Launch();
        string shown = Program.Show();
        // Right after launch the clock reads 01:01, and 3 s later it reads 58. An internal speed
        // of 100 shows as 223 on the speedo.
        Assert.Contains("Timer: 01:01", shown);
        Assert.Contains("Target1: 300", shown);
        Assert.Contains("Target3: 2000", shown);
        Run("wait 3");
        shown = Program.Show();
        Assert.Contains("Timer: 58", shown);
        Assert.Equal(100f, player.CurrentSpeed(), 1);
        Assert.Contains("Speed: 223", shown);
        // Once the first star is earned, its target label goes away, the bar sits between 0.333
        // and 0.45 (shown as 35%), and the first node animator is flagged as reached.
        StepUntil(() => Program.Show().Contains("StarEarned: STAR EARNED"));
        Assert.DoesNotContain("Target1:", Program.Show());
        Assert.InRange(HUDController.instance.objectiveBar.value, 0.333f, 0.45f);
        Assert.Contains("ObjectiveBar: bar 35%", Program.Show());
        Assert.True(HUDController.instance.nodeAnimators[0].GetBool("NodeReached"));

        // An untimed level shows no clock.
        player = LoadRace(1);
        Launch();
        Assert.DoesNotContain("Timer:", Program.Show());
        Assert.Contains("Target3: 3000", Program.Show());
    }

    [Fact]
    public void Finish_ARivalReachingTheTargetFirstLeavesThePlayersHUD()
    {
        // Low targets let the rival finish the objective quickly, and the player launches with no
        // rev boost. The player's timer stays up and no completion message appears.
        Car player = LoadRace(3, l => { l.target1Star = 100; l.target2Star = 200; l.target3Star = 400; });
        Launch(goodRev: false);
        StepUntil(() => Rival().hasFinishedObjective);
        Assert.False(player.hasFinishedObjective);
        Assert.Contains("Timer:", Program.Show());
        Assert.DoesNotContain("OBJECTIVE COMPLETE", Program.Show());
    }

    [Fact]
    public void Finish_ResultsThenRewardsOnceThenTheSagaMapWithTheWalletRaised()
    {
        // A player past the tutorial, timed out with two stars.
        PlayerPrefs.SetInt("playedTutorial", 6);
        // A 6 s race with targets 100/200/5000 times out with two stars, since the third target is
        // out of reach.
        Action<LevelInfo> shortRace = l => { l.finalRaceTime = 6; l.target1Star = 100; l.target2Star = 200; l.target3Star = 5000; };
        Car player = LoadRace(3, shortRace);
        int coins = Inventory.LugnutCount();
        Launch();
        StepUntil(() => player.IsFinished());
        Assert.Equal(2, player.StarsEarned());
        Assert.InRange(player.finalPlacing, 1, 2);
        // The name of the finish event includes the placing, either 1 or 2.
        Assert.True(Fabric.EventManager.Instance.IsEventActive("EOR_Finish_" + player.finalPlacing, null));
        string shown = Program.Show();
        Assert.Contains("ResultsTitle: RACE COMPLETE", shown);
        Assert.Contains("[Continue]", shown);
        // The results screen has already paid 120 lugnuts.
        Assert.Equal(coins + 120, Inventory.LugnutCount());

        // Continue clears the confetti, shows rewards of 80 and 120, brings the wallet to +240 and
        // stores 2 stars under finishedLevel_3.
        Run("tap Continue");
        Assert.Null(GameObject.Find("Confetti"));
        shown = Program.Show();
        Assert.Contains("RewardText: 80", shown);
        Assert.Contains("RewardText: 120", shown);
        Assert.Contains("[Claim]", shown);
        Assert.Equal(coins + 240, Inventory.LugnutCount());
        Assert.Equal(2, PlayerPrefs.GetInt("finishedLevel_3"));

        // Claim loads MainMenu aimed at the map and adds nothing more to the wallet.
        Run("tap Claim\nwait 1");
        Assert.Equal("MainMenu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Equal(MenuDestination.Map, Global.menuDestination);
        Assert.Equal(coins + 240, Inventory.LugnutCount());
        Assert.Contains("SagaMap", Screens());

        // A replay to the same stars: the star tier is not paid again on the rewards screen.
        player = LoadRace(3, shortRace);
        coins = Inventory.LugnutCount();
        Launch();
        StepUntil(() => player.IsFinished());
        Run("tap Continue");
        Assert.Equal(coins + 120, Inventory.LugnutCount());
        Assert.DoesNotContain("ClaimText: CLAIM REWARDS", Program.Show());
        Assert.Equal(2, PlayerPrefs.GetInt("finishedLevel_3"));
    }

    [Fact]
    public void Pause_ButtonAndKeyP_StopTime_ResumeCountsDownThreeSeconds()
    {
        Car player = LoadRace(3);
        Launch();
        // Pausing sets timeScale to 0, so a 1 s wait leaves the car where it was.
        Run("tap PauseButton");
        Assert.Contains("Pause", Screens());
        Assert.True(GameLogic.instance.isPaused);
        Assert.Equal(0f, Time.timeScale);
        Vector3 at = player.transform.position;
        Run("wait 1");
        Assert.Equal(at, player.transform.position);

        // Resume runs a three-second countdown while the game is still paused. Once it ends,
        // timeScale returns to 1 and the car moves again.
        Run("tap Resume");
        Assert.Contains("ResumeCountdown: 3", Program.Show());
        Run("wait 1.2");
        Assert.Contains("ResumeCountdown: 2", Program.Show());
        Assert.True(GameLogic.instance.isPaused);
        Run("wait 2");
        Assert.False(GameLogic.instance.isPaused);
        Assert.Equal(1f, Time.timeScale);
        Assert.DoesNotContain("Pause", Screens());
        Assert.True(player.transform.position.z > at.z);

        // The P key opens the same pause screen, which offers Retry.
        Run("key P");
        Assert.True(GameLogic.instance.isPaused);
        Assert.Contains("[Retry]", Program.Show());
    }

    [Fact]
    public void Pause_RetrySpendsFuelAndReloads_MapAndGarageLeaveTheRace()
    {
        LoadRace(3);
        Launch();
        int fuel = Inventory.FuelCount();
        GameLogic first = GameLogic.instance;
        // Retry costs one fuel and reloads the Game scene with a new GameLogic. Time runs normally
        // and the countdown starts over.
        Run("tap PauseButton\ntap Retry\nwait 1");
        Assert.Equal(fuel - 1, Inventory.FuelCount());
        Assert.NotSame(first, GameLogic.instance);
        Assert.Equal("Game", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(GameLogic.instance.IsReady());

        Launch();
        // Garage leaves to MainMenu with the garage as its destination.
        Run("tap PauseButton\ntap Garage\nwait 1");
        Assert.Equal("MainMenu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Equal(MenuDestination.Garage, Global.menuDestination);
    }

    // ---------------------------------------------------------------- rules

    [Fact]
    public void Gestures_ADragIsASwipeAlongItsLongerAxis_AShortPressIsATap()
    {
        // A standalone TouchGestures component is used with no race loaded.
        TouchGestures input = new GameObject("Finger").AddComponent<TouchGestures>();
        Vector3 centre = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
        // Press queues a mouse-down, heldFrames empty frames, then a release moved by move. It
        // steps until the queue drains and keeps the last gesture that is not None.
        GestureTypes Press(Vector3 move, int heldFrames)
        {
            GestureTypes seen = GestureTypes.None;
            Input.Queue(() => Input.MouseDown(centre));
            for (int i = 0; i < heldFrames; i++) Input.Queue(() => { });
            Input.Queue(() => Input.MouseUp(centre + move));
            while (Input.Pending) { Engine.Step(); GestureTypes g = input.UpdateGestures(); if (g != GestureTypes.None) seen = g; }
            return seen;
        }
        float w = Screen.width;
        // The longer axis decides the direction: (-0.3w, 0.1w) is a left swipe and (0.05w, 0.2w)
        // is an up swipe. A 0.02w move with no hold is a tap, and a still press held 20 frames
        // gives nothing.
        Assert.Equal(GestureTypes.SwipeLeft, Press(new Vector3(-0.3f * w, 0.1f * w), 1));
        Assert.Equal(GestureTypes.SwipeRight, Press(new Vector3(0.3f * w, -0.2f * w), 1));
        Assert.Equal(GestureTypes.SwipeUp, Press(new Vector3(0.05f * w, 0.2f * w), 1));
        Assert.Equal(GestureTypes.SwipeDown, Press(new Vector3(0f, -0.2f * w), 1));
        Assert.Equal(GestureTypes.Tap, Press(new Vector3(0.02f * w, 0f), 0));
        Assert.Equal(GestureTypes.None, Press(Vector3.zero, 20));

        // A press cut off by ResetGestures gives nothing on release.
        Input.Queue(() => Input.MouseDown(centre));
        Input.Queue(() => Input.MouseUp(centre));
        Engine.Step(); input.UpdateGestures(); input.ResetGestures();
        Engine.Step();
        Assert.Equal(GestureTypes.None, input.UpdateGestures());
    }

    [Fact]
    public void Placing_FollowsProgressAlongTheTrack()
    {
        Car player = LoadRace(3);
        Launch();
        Car rival = Rival();
        bool led = false, trailed = false;
        // The loop runs 8 s at 30 steps per second. At 3 s the player fills its boosts and fires
        // one to change the order.
        for (int i = 0; i < 30 * 8; i++)
        {
            if (i == 30 * 3)
            {
                player.AddBoost(GameLogic.instance.maxBoosts);
                Assert.True(player.ButtonTriggerBoost());
            }
            // GameLogic ranks the cars before they move in the frame.
            float ahead = player.CurrentProgress() - rival.CurrentProgress();
            Engine.Step();
            if (ahead != 0f) Assert.Equal(ahead > 0f ? 1 : 2, player.currentPlacing);
            led |= ahead > 0f;
            trailed |= ahead < 0f;
            Assert.Equal(3, player.currentPlacing + rival.currentPlacing);
        }
        Assert.True(led && trailed);
    }

    [Fact]
    public void Pause_IsRefusedBeforeTheRaceIsOn_AndTogglesOnceItIs()
    {
        LoadRace(3);
        // P pressed 1 s after the intro is ignored during the countdown. After 3 s more, each
        // Pause() call flips the pause and timeScale.
        Run("touch\nwait 1\nkey P");
        Assert.False(GameLogic.instance.isPaused);
        Assert.DoesNotContain("Pause", Screens());
        Run("wait 3");
        GameLogic.instance.Pause();
        Assert.True(GameLogic.instance.isPaused);
        Assert.Equal(0f, Time.timeScale);
        GameLogic.instance.Pause();
        Assert.False(GameLogic.instance.isPaused);
        Assert.Equal(1f, Time.timeScale);
    }
}
