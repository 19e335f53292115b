/*
 * xUnit tests that drive HeroController through HeroScene. Every test first builds a fresh scene
 * through NewScene, directly or through LandingAfter. It then sends button and menu messages or
 * touches tagged objects, runs frames of 1/60 s, and checks position, animator state, lives,
 * sounds and the static flags. Hold, UntilLanded and LandingAfter combine these steps. Time.time
 * restarts at 0 with each scene because HeroScene clears the engine loop.
 */
using System;
using UnityEngine;
using Xunit;

// The stand-in's scene and the game's statics are shared: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class HeroControllerTests
{
    /// <summary>
    /// Equals the default Initialize.floor_y, the y the hero stands at.
    /// </summary>
    const float Floor = -343f;
    HeroScene scene;

    // A new scene, its demo ended and play started as the game's menu does, unless demo is asked.
    void NewScene(bool demo = false)
    {
        // These statics survive from one test to the next, and EngineLoop.Clear resets only
        // objects, invokes and time, so each one is set back by hand.
        Initialize.Playing = false;
        Initialize.PlayingBonus = false;
        Initialize.FX = 1;
        Initialize.t_factor = 1f;
        LifesManager.life = 0;
        GameController.nWhites = 0;
        scene = new HeroScene();
        if (demo)
            return;
        // The calls go in the order the menu uses, with Playing set afterwards. One frame then
        // runs with play on before the test starts.
        scene.Call("EndTutorial");
        scene.Call("ResetGame");
        Initialize.Playing = true;
        scene.Run(HeroScene.FrameTime);
    }

    // Presses a button, holds it for the given seconds, releases it.
    void Hold(string button, float seconds)
    {
        scene.Call("Press" + button);
        // Run rounds seconds / FrameTime, so Hold(button, FrameTime) is a one-frame tap and 0.3 s
        // is 18 frames.
        scene.Run(seconds);
        scene.Call("Release" + button);
    }

    // Runs until the hero is back in None, calling beforeFrame before each frame; gives the highest y.
    float UntilLanded(Action beforeFrame = null)
    {
        float peak = scene.Position.y;
        // The Time.time limit stops the loop at 100 s if the hero never gets back to None. The
        // peak includes the starting y.
        while (scene.Anim.stateName != "None" && Time.time < 100)
        {
            beforeFrame?.Invoke();
            scene.Run(HeroScene.FrameTime);
            peak = Math.Max(peak, scene.Position.y);
        }
        return peak;
    }

    [Fact]
    public void StartHidesTheButtonSquaresAndTheDemoRunsUntilEndTutorial()
    {
        NewScene(demo: true);
        Assert.All(scene.ButtonSquares, square => Assert.False(square.activeSelf));

        // 2.05 s is 123 frames into the demo. Index 2 below is DownRight in Buttons order.
        scene.Run(2.05f);
        Assert.StartsWith("slide", scene.Anim.stateName);
        Assert.True(scene.Position.x > 0);
        Assert.Equal(Floor, scene.Position.y);
        Assert.True(scene.ButtonTouches[2].enabled && scene.ButtonSquares[2].activeSelf);

        scene.Call("EndTutorial");
        scene.Run(HeroScene.FrameTime);
        Assert.Equal("None", scene.Anim.stateName);
        scene.Run(3f);
        Assert.All(scene.ButtonTouches, touch => Assert.False(touch.enabled));
        Assert.All(scene.ButtonSquares, square => Assert.False(square.activeSelf));
    }

    [Fact]
    public void ResetGamePutsTheHeroBackAndEndsInvincibility()
    {
        NewScene();
        Hold("DownRight", 0.3f);
        scene.Run(0.1f);
        scene.Touch("Coconut");
        scene.Call("ResetGame");
        Assert.Equal((0f, Floor), (scene.Position.x, scene.Position.y));

        scene.Touch("Coconut");
        // The first coconut was touched before ResetGame and the second one after it, so life 2
        // shows two things: ResetGame leaves lost lives as they are, and no grace period was still
        // running.
        Assert.Equal(2, LifesManager.life);

        Hold("UpRight", HeroScene.FrameTime);
        // Assert.Equal with a float third argument checks within a tolerance: here the peak must
        // be 110 above the floor, give or take 3.
        Assert.Equal(Floor + 110, UntilLanded(), 3f);
    }

    [Fact]
    public void JumpRisesToTheTapHeightOrHigherWhenHeldAndLandsOnTheFloor()
    {
        NewScene();
        Hold("UpRight", HeroScene.FrameTime);
        float tapPeak = UntilLanded();
        Assert.Equal(Floor + 110, tapPeak, 3f);
        Assert.Equal(Floor, scene.Position.y);
        Assert.True(scene.Position.x > 100);

        Hold("UpRight", 0.5f);
        Assert.True(UntilLanded() > tapPeak + 100);

        float x = scene.Position.x;
        Hold("UpLeft", HeroScene.FrameTime);
        // A tap to the left peaks as high as a tap to the right, moves x more than 100 lower, and
        // turns localScale.x negative.
        Assert.Equal(tapPeak, UntilLanded(), 3f);
        Assert.True(scene.Position.x < x - 100);
        Assert.True(scene.Hero.transform.localScale.x < 0);
    }

    [Fact]
    public void WallSlideHoldsTheWallThenFallsAndLands()
    {
        NewScene();
        Hold("DownRight", 0.7f);
        Hold("DownRight", 0.7f);
        Hold("UpRight", 0.2f);
        // Two 285-unit slides and a jump bring the hero to x = 580, the wall at Initialize.max_x.
        Assert.Equal(580f, scene.Position.x);

        // Pressing UpRight at the wall gives Wall_Slide after 0.15 s. x stays at 580, y slowly
        // drops, and the hero faces left, away from the wall.
        scene.Call("PressUpRight");
        scene.Run(0.05f);
        float y = scene.Position.y;
        scene.Run(0.1f);
        Assert.Equal("Wall_Slide", scene.Anim.stateName);
        Assert.Equal(580f, scene.Position.x);
        Assert.True(scene.Position.y < y);
        Assert.True(scene.Hero.transform.localScale.x < 0);

        scene.Call("ReleaseUpRight");
        scene.Run(HeroScene.FrameTime);
        Assert.Equal("fall_loop", scene.Anim.stateName);
        UntilLanded();
        Assert.Equal(Floor, scene.Position.y);
    }

    [Fact]
    public void SlideRunsForMaxSlideOrUntilReleasedOrTheWall()
    {
        NewScene();
        Hold("DownRight", 0.7f);
        // The expected 285 is 475 units a second over max_slide's 0.6 s. Holding for 0.7 s shows
        // that the slide ends on time, not on release.
        Assert.Equal(475 * 0.6f, scene.Position.x, 16f);
        Assert.Equal("None", scene.Anim.stateName);

        Hold("DownRight", 0.7f);
        scene.Call("PressDownRight");
        scene.Run(0.2f);
        // 285 + 285 = 570, so a third slide would pass 580. It stops at the wall and the state is
        // None while the button is still held.
        Assert.Equal(("None", 580f), (scene.Anim.stateName, scene.Position.x));
        scene.Call("ReleaseDownRight");

        Hold("DownLeft", 0.2f);
        scene.Run(0.05f);
        Assert.Equal("None", scene.Anim.stateName);
        // Released after 0.2 s, the slide stops then: 580 − 475 × 0.2 = 485, within 16.
        Assert.Equal(580 - 475 * 0.2f, scene.Position.x, 16f);
    }

    // When a tap jump to the right lands, with a down button pressed at 0.3 s and released later.
    float LandingAfter(string down, float release)
    {
        NewScene();
        Hold("UpRight", HeroScene.FrameTime);
        scene.Run(0.3f);
        float pressed = Time.time;
        if (down != null)
            scene.Call("Press" + down);
        // The release is timed from the press, and down is set to null so that it is sent only
        // once. Without a press nothing is released.
        UntilLanded(() =>
        {
            if (down != null && Time.time - pressed >= release)
            {
                scene.Call("Release" + down);
                down = null;
            }
        });
        return Time.time;
    }

    [Fact]
    public void DiveComesDownSoonerAndFloatLaterUntilReleased()
    {
        float plain = LandingAfter(null, 0);
        // A short DownRight press must land at least 0.2 s sooner than a plain jump. Holding
        // DownLeft must keep the hero up at least 0.5 s longer, and releasing it after 0.1 s must
        // lose most of that.
        Assert.True(LandingAfter("DownRight", 0.05f) < plain - 0.2f);
        float floating = LandingAfter("DownLeft", 10f);
        Assert.True(floating > plain + 0.5f);
        Assert.True(LandingAfter("DownLeft", 0.1f) < floating - 0.5f);
    }

    [Fact]
    public void CoconutsCostLivesWithGraceAndTheThirdEndsTheRun()
    {
        NewScene();
        scene.Touch("Coconut");
        // The first coconut costs one life, halves the alpha, and its object is destroyed, so Find
        // gives null.
        Assert.Equal((1, 0.5f), (LifesManager.life, scene.Alpha));
        Assert.Null(GameObject.Find("Coconut"));
        scene.Touch("Coconut");
        // A second coconut during the grace period costs nothing. After 2.1 s the alpha is back to
        // 1.
        Assert.Equal(1, LifesManager.life);
        scene.Run(2.1f);
        Assert.Equal(1f, scene.Alpha);

        scene.Touch("Coconut");
        scene.Run(2.1f);
        Hold("UpRight", 0.5f);
        // This third loss happens in the air, after a 0.5 s jump. It stops play, plays Hit_0 and
        // starts the FlyingHat particles.
        scene.Touch("Coconut");
        scene.Run(HeroScene.FrameTime);
        Assert.Equal(3, LifesManager.life);
        Assert.False(Initialize.Playing);
        Assert.Equal("Hit_0", scene.Anim.stateName);
        Assert.True(GameObject.Find("FlyingHat").GetComponent<ParticleSystem>().isPlaying);
        // Hit in the air, the hero falls to the floor before the hit animation ends.
        scene.Run(0.5f);
        Assert.Equal(("Hit_0", Floor), (scene.Anim.stateName, scene.Position.y));
    }

    [Fact]
    public void OneUpGivesALifeBackAndBulletTimeSlowsCoconutsFor6s()
    {
        NewScene();
        scene.Touch("Coconut");
        scene.Touch("1up");
        Assert.Equal(0, LifesManager.life);

        scene.Touch("BulletTime");
        // t_factor is 0.25 right away and stays there at 5.9 s. It is 1 again by 6.1 s.
        Assert.Equal(0.25f, Initialize.t_factor);
        scene.Run(5.9f);
        Assert.Equal(0.25f, Initialize.t_factor);
        scene.Run(0.2f);
        Assert.Equal(1f, Initialize.t_factor);
    }

    [Fact]
    public void BonusRoundIsWonByTheLastWhiteCoconutAndLostToACoconut()
    {
        NewScene();
        scene.Touch("Coconut");
        // The bonus round is set up by hand, with one life already lost, so that its reward can be
        // seen.
        Initialize.Playing = false;
        Initialize.PlayingBonus = true;
        GameController.nWhites = 2;

        scene.Touch("WhiteCoconut");
        Assert.Equal(1, GameController.nWhites);
        Assert.Null(GameObject.Find("WhiteCoconut"));
        GameObject last = scene.Touch("WhiteCoconut");
        Assert.Same(last, GameObject.Find("WhiteCoconut"));
        // Unlike the first white coconut, the last one is not destroyed. It is hidden and plays
        // its sound, the lost life comes back, and normal play resumes.
        Assert.False(last.GetComponent<SpriteRenderer>().enabled);
        Assert.True(last.GetComponent<AudioSource>().isPlaying);
        Assert.Equal(0, LifesManager.life);
        Assert.True(Initialize.Playing);
        Assert.False(Initialize.PlayingBonus);

        Initialize.Playing = false;
        Initialize.PlayingBonus = true;
        // In the bonus round a coconut ends the round, costs a life (1 again after the refund) and
        // plays Hit_0.
        scene.Touch("Coconut");
        scene.Run(HeroScene.FrameTime);
        Assert.False(Initialize.PlayingBonus);
        Assert.Equal(1, LifesManager.life);
        Assert.Equal("Hit_0", scene.Anim.stateName);
    }

    [Fact]
    public void FutureLocationAndSpeedXFollowTheJump()
    {
        NewScene();
        Hold("UpRight", HeroScene.FrameTime);
        scene.Run(0.1f);
        HeroController.XYposition predicted = scene.Controller.FutureLocation(0.3f);
        // Two calls with no frame between them give equal results, so predicting does not move the
        // hero. The prediction must then match the real position within 1 after 0.3 s, and SpeedX
        // must match the average horizontal speed over those 0.3 s.
        Assert.Equal(predicted, scene.Controller.FutureLocation(0.3f));
        float x = scene.Position.x, speed = scene.Controller.SpeedX();
        scene.Run(0.3f);
        Assert.Equal(predicted.x, scene.Position.x, 1f);
        Assert.Equal(predicted.y, scene.Position.y, 1f);
        Assert.Equal(speed, (scene.Position.x - x) / 0.3f, 1f);

        UntilLanded();
        Hold("UpLeft", HeroScene.FrameTime);
        scene.Run(0.1f);
        // A jump to the left reports the same speed with the opposite sign.
        Assert.Equal(-speed, scene.Controller.SpeedX(), 1f);
    }

    [Fact]
    public void JumpSoundPlaysInPlayWithFXOnOnly()
    {
        NewScene();
        scene.Call("PressUpRight");
        Assert.True(scene.Controller.JumpFX.isPlaying);

        NewScene();
        // FX is set after NewScene, because NewScene resets it to 1. The third case, a demo scene
        // where play was never started, must not play the sound either.
        Initialize.FX = 0;
        scene.Call("PressUpRight");
        Assert.False(scene.Controller.JumpFX.isPlaying);

        NewScene(demo: true);
        scene.Call("PressUpRight");
        Assert.False(scene.Controller.JumpFX.isPlaying);
    }

    [Fact]
    public void DemoRunsItsWholeScriptWithinTheBoundsAndStartsAgainFromTheMiddle()
    {
        NewScene(demo: true);
        Vector3 previous = scene.Position;
        bool restarted = false;
        // 63 s is 3780 frames. A restart is a frame after 55 s that jumps to exactly (0, Floor)
        // from a different position, and the tuples compare the floats exactly.
        scene.Run(63f, () =>
        {
            Vector3 p = scene.Position;
            Assert.InRange(p.y, Floor, 250f);
            Assert.InRange(p.x, -580f, 580f);
            restarted |= Time.time > 55 && (p.x, p.y) == (0f, Floor) && (previous.x, previous.y) != (0f, Floor);
            previous = p;
        });
        Assert.True(restarted);
    }
}
