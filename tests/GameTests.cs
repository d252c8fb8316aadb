/*
 * Tests play the game through a Scene helper as a player would, by taps, swipes, waits and single
 * Engine frames, and assert on positions, texts, sounds and stored prefs. Begin clears the prefs
 * file, seeds the random generator and builds a fresh scene, so each test starts alike and a given
 * seed gives the same road. Drive, UntilGameOver and WaitUntilZ advance frames until a condition
 * holds, each with a frame cap so that a run that never ends can't hang the suite. Drive counts 60
 * frames per second of play.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using AppodealAds.Unity.Api;
using UnityEngine;
using Xunit;

// The game's state is static, as in the engine: one scene at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The game as the start joins it, played with the touches and frames a player gives.</summary>
public class GameTests
{
    /// <summary>
    /// Deleting the file and seeding come before the scene is built, so no best score from an
    /// earlier test carries over and any random draws the scene makes repeat for the same seed.
    /// </summary>
    static Scene Begin(int seed)
    {
        File.Delete("PlayerPrefs.txt");
        UnityEngine.Random.InitState(seed);
        return new Scene();
    }

    /// <summary>
    /// Uses the heading the player is turning toward, not its current rotation. With heading 0 and
    /// the player at (0,0,-7), a distance of 2 gives (0,0,-5).
    /// </summary>
    static Vector3 Ahead(Scene s, float distance)
    {
        return s.player.transform.position + Quaternion.Euler(0, s.player.targetYAngle, 0) * Vector3.forward * distance;
    }

    /// <summary>Plays as a player who only turns: taps where the road two tiles ahead ends.</summary>
    static List<Vector3> Drive(Scene s, float seconds)
    {
        // Each step either taps or runs one frame, never both. The loop stops early once the
        // best-score text is shown, which these tests treat as game over.
        List<Vector3> taps = new List<Vector3>();
        for (int frame = 0; frame < seconds * 60 && !s.bestScore.gameObject.active; frame++)
        {
            Vector3 ahead = Ahead(s, 2);
            // A null Under two units ahead means the road ends there, so this is when the player
            // taps to turn.
            if (s.player.isPlaying && Scene.Under(ahead.x, ahead.z) == null)
            {
                // The position is taken before the tap, so the gaps between entries show how long
                // each leg was.
                taps.Add(s.player.transform.position);
                s.Tap();
            }
            else
                Engine.Frame();
        }
        return taps;
    }

    static void UntilGameOver(Scene s)
    {
        // 3600 frames is one minute at the 60 frames per second Drive counts.
        for (int frame = 0; frame < 3600 && !s.bestScore.gameObject.active; frame++)
            Engine.Frame();
    }

    static void WaitUntilZ(Scene s, float z)
    {
        // This returns as soon as the player reaches z, or after the same one-minute cap.
        for (int frame = 0; frame < 3600 && s.player.transform.position.z < z; frame++)
            Engine.Frame();
    }

    [Fact]
    public void TapStartsTheRunAndTheCameraFollowsPastZeroOnEveryHeading()
    {
        // Before the first tap the player stays at z -7. After the tap the camera holds z -13
        // while the player is still short of 0, and it moves once the player has passed 0.
        Scene s = Begin(5);
        Transform camera = Camera.main.transform;
        s.Wait(1);
        Assert.Equal(-7, s.player.transform.position.z, 3);
        s.Tap();
        s.Wait(1.5f);
        Assert.InRange(s.player.transform.position.z, -1.5f, 0f);
        Assert.Equal(-13, camera.position.z, 3);
        s.Wait(0.5f);
        Assert.True(camera.position.z > -12.9f);
        // Drive(s, 0.05f) runs three frames, so the inner loop turns in small steps, at most 900
        // frames, until the target heading matches. After one more second the camera must be
        // within a unit of the point six units behind the player along that heading.
        foreach (float heading in new[] { 90f, 0f, -90f })
        {
            for (int i = 0; i < 300 && s.player.targetYAngle != heading; i++)
                Drive(s, 0.05f);
            Drive(s, 1);
            Vector3 behind = s.player.transform.position + Quaternion.Euler(0, heading, 0) * new Vector3(0, 0, -6);
            Assert.InRange(camera.position.x - behind.x, -1f, 1f);
            Assert.InRange(camera.position.z - behind.z, -1f, 1f);
        }
    }

    [Fact]
    public void TenStraightTilesFromMinusSevenThenLegsTurnAheadOfThePlayer()
    {
        // Rows -7 through 2 across lanes -1 to 1 make the ten straight tiles, and row -8 must be
        // empty.
        Scene s = Begin(18);
        for (int z = -7; z <= 2; z++)
            Assert.All(new[] { -1, 0, 1 }, x => Assert.NotNull(Scene.Under(x, z)));
        Assert.Null(Scene.Under(0, -8));
        s.Tap();
        List<Vector3> taps = Drive(s, 20);
        Assert.True(s.player.isPlaying);
        Assert.True(taps.Count >= 5);
    }

    [Fact]
    public void PassedTileFallsWithParticlesAndReturnsToThePoolASecondLater()
    {
        Scene s = Begin(2);
        Tile tile = Scene.Under(0, -7).parent.GetComponent<Tile>();
        s.Tap();
        // The first block leaving y -0.5 marks the moment the tile starts to fall. The player is
        // then 1.4 to 1.6 units past row -7.
        while (tile.transforms[0].position.y == -0.5f)
            Engine.Frame();
        Assert.InRange(s.player.transform.position.z, -5.5f, -5.4f);
        Assert.Contains(tile.GetComponentsInChildren<ParticleSystem>(), p => p.isPlaying);
        s.Wait(0.5f);
        Assert.All(tile.transforms, block => Assert.True(block.position.y < -1));
        s.Wait(0.5f);
        // One second after the fall, the tile is at the spot this test expects pooled tiles to
        // wait at, with every block back at its rest height.
        Assert.Equal(new Vector3(0, 0, -10), tile.transform.position);
        Assert.All(tile.transforms, block => Assert.Equal(-0.5f, block.localPosition.y));
    }

    [Fact]
    public void SwipesChangeLaneAndJumpAndATapTurnsAtTheQueuedPoint()
    {
        // Lanes are one unit apart, so a swipe left ends at x -1 and a swipe right brings the
        // player back to 0. A tap at z 17 turns at the queued point z 18, toward heading 270.
        Scene s = Begin(2);
        s.Tap();
        s.Swipe("left");
        s.Wait(1);
        Assert.Equal(-1, s.player.transform.position.x, 1);
        s.Swipe("right");
        s.Wait(1);
        Assert.Equal(0, s.player.transform.position.x, 1);
        s.Swipe("up");
        s.Wait(0.2f);
        Assert.True(s.player.transform.position.y > 1);
        WaitUntilZ(s, 17);
        s.Tap();
        s.Wait(1);
        Assert.Equal(270, s.Heading);
        Assert.Equal(18, s.player.transform.position.z, 1);
        Assert.True(s.player.isPlaying);
    }

    [Fact]
    public void RubiesMetOnTheRoadFlyToTheScore()
    {
        // Seed 2 puts three rubies on the straight road, and each one plays one gotCoin sound.
        Scene s = Begin(2);
        s.Tap();
        WaitUntilZ(s, 6);
        Assert.Equal("0", s.score.text);
        s.Wait(3);
        Assert.Equal("3", s.score.text);
        Assert.Equal(new[] { "gotCoin", "gotCoin", "gotCoin" }, s.audio.played);

        // Jumping through the line meets two rubies; the one hit again as it flies off counts once.
        s = Begin(2);
        s.Tap();
        WaitUntilZ(s, 4.1f);
        s.Swipe("up");
        s.Wait(3);
        Assert.Equal("2", s.score.text);
        Assert.Equal(new[] { "gotCoin", "gotCoin" }, s.audio.played);
    }

    [Fact]
    public void RunningIntoAHumpEndsTheRun()
    {
        // Seed 5 is expected to end the run on the ground, with a layer 9 block one unit ahead.
        // The test takes layer 9 as a hump.
        Scene s = Begin(5);
        s.Tap();
        Drive(s, 20);
        Assert.False(s.player.isPlaying);
        Assert.Equal(0, s.player.transform.position.y, 2);
        Vector3 ahead = Ahead(s, 1);
        Assert.Equal(9, Scene.Under(ahead.x, ahead.z).gameObject.layer);
    }

    [Fact]
    public void GameOverShowsTheScoresThenResetsASecondLaterWithAnAd()
    {
        // The console is captured so the test can show the ad message appears only at the reset:
        // nothing is printed 0.9 seconds after game over, and by 1.1 seconds the player and camera
        // are back at their start positions.
        Scene s = Begin(2);
        StringWriter console = new StringWriter();
        System.Console.SetOut(console);
        s.Tap();
        UntilGameOver(s);
        Assert.Equal("3", s.finalScore.text);
        Assert.Equal("NEW BEST", s.bestScore.text);
        Assert.Equal(3, PlayerPrefs.GetInt("bestScore", 0));
        s.Wait(0.9f);
        Assert.True(s.player.transform.position.y < -1);
        Assert.Equal("", console.ToString());
        s.Wait(0.2f);
        Assert.Equal(new Vector3(0, 0, -7), s.player.transform.position);
        Assert.Equal(new Vector3(0, 8, -13), Camera.main.transform.position);
        Assert.Contains("interstitial ad was shown", console.ToString());
    }

    [Fact]
    public void ATapAfterGameOverBringsTheMenuBackAndTheNextStartsARun()
    {
        // The first tap after game over brings the menu back, so a second later the player is
        // still at -7. Only the next tap starts a run.
        Scene s = Begin(2);
        s.Tap();
        UntilGameOver(s);
        s.Wait(1);
        s.Tap();
        Assert.True(s.audio.isPlaying);
        Assert.False(s.bestScore.gameObject.active);
        s.Wait(1);
        Assert.Equal(-7, s.player.transform.position.z, 3);
        s.Tap();
        s.Wait(1);
        Assert.True(s.player.transform.position.z > -4);
    }

    [Fact]
    public void PauseStopsTheRunAndATapResumesItHalfASecondLater()
    {
        // While paused the player stays still and the final-score text shows the current score.
        // After the resuming tap the player is still at 0.45 seconds and has moved by 0.55.
        Scene s = Begin(2);
        s.Tap();
        WaitUntilZ(s, 12);
        Engine.Send("OnApplicationPause", true);
        Assert.False(s.audio.isPlaying);
        Engine.Send("OnApplicationPause", false);
        Assert.True(s.audio.isPlaying);
        float z = s.player.transform.position.z;
        s.Wait(1);
        Assert.Equal(z, s.player.transform.position.z);
        Assert.Equal("3", s.finalScore.text);
        s.Tap();
        s.Wait(0.45f);
        Assert.Equal(z, s.player.transform.position.z);
        s.Wait(0.1f);
        Assert.True(s.player.transform.position.z > z);
        Assert.True(s.audio.isPlaying);
    }

    [Fact]
    public void TheBackKeyQuitsTheGame()
    {
        Scene s = Begin(2);
        Assert.False(Application.quitRequested);
        s.Back();
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void TheAdNetworkIsSetUpForInterstitialsAtStart()
    {
        // Clearing Appodeal's private static client through reflection makes the check depend on
        // setup done while the scene starts.
        typeof(Appodeal).GetField("client", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        Begin(2);
        Assert.True(Appodeal.isLoaded(Appodeal.INTERSTITIAL));
    }

    [Fact]
    public void MusicFromTheStartStopsOnGameOverWithItsSound()
    {
        Scene s = Begin(2);
        Assert.True(s.audio.isPlaying);
        s.Tap();
        UntilGameOver(s);
        Assert.False(s.audio.isPlaying);
        Assert.Equal("GO", s.audio.played[^1]);
    }

    [Fact]
    public void TheTurnSnapsToItsPointOnlyWithinOneAndAHalfUnits()
    {
        // The tap comes 1.8 units short of the turn point at z 18, beyond the 1.5-unit snap range,
        // so the player turns near where it tapped and never reaches 18.
        Scene s = Begin(2);
        s.Tap();
        WaitUntilZ(s, 16.2f);
        s.Tap();
        s.Wait(0.5f);
        Assert.Equal(270, s.Heading);
        Assert.InRange(s.player.transform.position.z, 16.2f, 17f);
    }

    [Fact]
    public void SideLegTilesCollapseOneAndAHalfUnitsBehindThePlayer()
    {
        // After the turn at z 18 the player runs toward smaller x. Each block must start falling
        // when the player is 1.5 to 1.6 units past it.
        Scene s = Begin(2);
        s.Tap();
        WaitUntilZ(s, 17);
        s.Tap();
        foreach (float x in new[] { -3f, -4f })
        {
            Transform block = Scene.Under(x, 18);
            while (block.position.y == -0.5f)
                Engine.Frame();
            Assert.InRange(x - s.player.transform.position.x, 1.5f, 1.6f);
        }
    }

    [Fact]
    public void EveryLegAfterTheFirstIsAtLeastTwelveTilesLong()
    {
        // Leg length is measured as |dx| + |dz| between taps. Taps at (0,0,10) and (-12,0,10) give
        // 12. The gap between the first two taps is not checked.
        Scene s = Begin(26);
        s.Tap();
        List<Vector3> taps = Drive(s, 24);
        Assert.True(taps.Count >= 6);
        for (int i = 2; i < taps.Count; i++)
            Assert.True(Mathf.Abs(taps[i].x - taps[i - 1].x) + Mathf.Abs(taps[i].z - taps[i - 1].z) >= 11.5f);
    }

    [Fact]
    public void TheBestScoreIsStoredOnlyWhenBeaten()
    {
        // With a stored best of 3, a score of 3 only ties it, so the old best is shown. A stored 2
        // is beaten. Either way the stored best ends at 3.
        foreach (int best in new[] { 3, 2 })
        {
            Scene s = Begin(2);
            PlayerPrefs.SetInt("bestScore", best);
            s.Tap();
            UntilGameOver(s);
            Assert.Equal(best == 3 ? "your best is 3" : "NEW BEST", s.bestScore.text);
            Assert.Equal(3, PlayerPrefs.GetInt("bestScore", 0));
        }
    }

    [Fact]
    public void PauseActsOnlyMidRun()
    {
        // A pause before the run starts, or after game over, has no effect. The taps that follow
        // still start the run and close the scores.
        Scene s = Begin(2);
        s.Pause();
        s.Tap();
        s.Wait(1);
        Assert.True(s.player.transform.position.z > -4);
        UntilGameOver(s);
        s.Pause();
        s.Wait(1);
        s.Tap();
        Assert.False(s.bestScore.gameObject.active);
    }

    [Fact]
    public void FallingThroughAHoleEndsTheRun()
    {
        // With seed 1, a turn at z 0.5 leads the player off the road, so it falls below -1 and the
        // run ends.
        Scene s = Begin(1);
        s.Tap();
        WaitUntilZ(s, 0.5f);
        s.Tap();
        s.Wait(2);
        Assert.True(s.bestScore.gameObject.active);
        Assert.True(s.player.transform.position.y < -1);
    }

    [Fact]
    public void TheRoadIsLaidAgainFromMinusSevenWithoutTheOldRunsHoles()
    {
        // Thirty seconds of driving plus a second for the reset must leave the starting rows
        // complete again.
        Scene s = Begin(6);
        s.Tap();
        Drive(s, 30);
        s.Wait(1);
        for (int z = -7; z <= 2; z++)
            Assert.All(new[] { -1, 0, 1 }, x => Assert.NotNull(Scene.Under(x, z)));
    }

    [Fact]
    public void LandingOnAHandrailSlidesAlongIt()
    {
        // A jump at z 2.7 lands at y 0.66 over a layer 8 block, and the player still collects all
        // three rubies.
        Scene s = Begin(2);
        s.Tap();
        WaitUntilZ(s, 2.7f);
        s.Swipe("up");
        s.Wait(0.5f);
        Assert.Equal(0.66f, s.player.transform.position.y);
        Assert.Equal(8, Scene.Under(0, s.player.transform.position.z).gameObject.layer);
        s.Wait(3);
        Assert.Equal("3", s.score.text);
    }

    [Fact]
    public void AHumpPressedAllTheWayDownGivesARuby()
    {
        // A hump from the pool is put on the road at z -2. A jump at z -5 scores a ruby and a jump
        // at z -4 does not, and in both cases the run goes on.
        foreach ((float jumpAt, string score) in new[] { (-5f, "1"), (-4f, "0") })
        {
            Scene s = Begin(2);
            Transform hump = GameController.instance.pool.getHump();
            hump.position = new Vector3(0, -0.5f, -2);
            s.Tap();
            WaitUntilZ(s, jumpAt);
            s.Swipe("up");
            s.Wait(2);
            Assert.Equal(score, s.score.text);
            Assert.True(s.player.isPlaying);
        }
    }
}
