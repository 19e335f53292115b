/*
 * Drives a 2D hero on a bounded playfield. The on-screen button handlers (PressUpRight/Left,
 * PressDownRight/Left and their Release counterparts) set Animator triggers and store launch
 * parameters. Update reads the current Animator state each frame, moves the transform by slide,
 * wall-slide, jump or hit formulas, and then clamps it to the Initialize bounds. Jumps are
 * closed-form projectiles built from a stored origin (jump_x0, jump_y0), speed v_jump, angle
 * theta, gravity g and elapsed jump_time, and each handler that changes the trajectory moves that
 * origin to the current position. A timed Invoke chain started in Start replays a scripted
 * sequence of the same handlers until EndTutorial cancels it. Trigger collisions handle coconuts,
 * extra lives and bullet time, and the public FutureLocation and SpeedX reuse the motion formulas
 * for prediction.
 */
using UnityEngine;

public class HeroController : MonoBehaviour {

    Animator anim;
    /// <summary>
    /// Cached state of Animator layer 0. Update and the Press handlers refresh it, while the
    /// Release handlers, FutureLocation and SpeedX read whatever was cached last.
    /// </summary>
    AnimatorStateInfo AnimInfo;

    GameObject Lifes, Scripts;

    /// <summary>
    /// Hashes of Animator trigger names, computed once in Start so SetTrigger and ResetTrigger
    /// calls pass ints.
    /// </summary>
    int SlideTriggerHash, JumpTriggerHash, WallSlideTriggerHash, FreeWallSlideTriggerHash, LandTriggerHash, StopSlideTriggerHash, HitTriggerHash, EndTutorialTriggerHash;
    /// <summary>
    /// Hashes compared against AnimatorStateInfo.shortNameHash. JumpStateTagHash is the exception:
    /// it is compared against tagHash, so every state tagged Jump gets the projectile motion in
    /// Update.
    /// </summary>
    int SlideLoopHash, SlideStartHash, JumpStateTagHash, FallStartHash, FallLoopHash, WallSlideHash, JumpStartHash, JumpLoopHash, HitHash;
    /// <summary>
    /// Multiplies every horizontal displacement and SpeedX. A Down press in the air dives only when
    /// it points the same way as side.
    /// </summary>
    int side; //-1 if viewing/moving towards the left, 1 if viewing/moving towards the right
    /// <summary>
    /// Tracks which way the sprite faces, so localScale.x is negated only when the facing actually
    /// changes and never twice for the same turn.
    /// </summary>
    bool lookingRight;
    /// <summary>
    /// Horizontal slide speed per second, multiplied by side.
    /// </summary>
    float Slide_Speed = 475f;
    /// <summary>
    /// Seconds spent in the slide states. Update stops the slide once this reaches
    /// Initialize.max_slide, and it is reset to 0 in any state that Update does not name.
    /// </summary>
    float AnimTime;
    /// <summary>
    /// A dive sets it negative, at -1 or lower.
    /// </summary>
    float theta;  //Angle (in radians) for the jumping speed (0 <= theta <= Pi)
    /// <summary>
    /// Gravity used by the jump formula. The Down handlers switch it to g_high or g_low, and the
    /// Release Down handlers test g != g_normal to tell that a dive or float is active.
    /// </summary>
    float g = 9.8f * 1.5f * Initialize.px_scale; //value of the gravity acceleration for jump and fall of the character
    float g_normal = 9.8f * 1.5f * Initialize.px_scale; //Normal gravity acceleration
    float g_low = 1.96f * Initialize.px_scale; //Low gravity acceleration
    float g_high = 9.8f * 3f * Initialize.px_scale; //High gravity acceleration
    float floatFactor = 0.2f; //Factor for the time reduction to achieve low gravity
    float fallFactor = 4f; //Factor to enhance the initial downwards velocity to set high gravity
    /// <summary>
    /// 1.3089969 rad is about 75 degrees above the horizontal.
    /// </summary>
    float theta_jump = 1.3089969f; //Default value of theta
    float hmax; //Character max height during jump (when button Slide is released)
    float hmax_max = 3.5f * Initialize.px_scale; //hmax when the on screen jump button is hold for al least 1 second
    float hmax_min = 1.1f * Initialize.px_scale; //hmax for a short press to the on screen jump button
    float v_slide = 2 * Initialize.px_scale; //Downwards velocity when Wall_Sliding
    /// <summary>
    /// Set to sqrt(2·g·hmax)/sin(theta), so its vertical part v_jump·sin(theta) equals
    /// sqrt(2·g·hmax). Under gravity g the arc therefore rises exactly hmax above jump_y0.
    /// </summary>
    float v_jump; //Character's initial physics velocity during the jump
    /// <summary>
    /// Reset to 0 whenever the trajectory is moved to a new origin. It is also the elapsed time for
    /// the wall slide and the hit fall.
    /// </summary>
    float jump_time; //Time elapsed since the start of the jump (jump or fall animation)
    float jump_x0, jump_y0; //Position of character when jump button was pressed
    /// <summary>
    /// The previous frame's y, used only to set the Animator's falling bool.
    /// </summary>
    float prev_y;
    /// <summary>
    /// True between an Up press and its release. While it is set, Update grows hmax during the
    /// first second of the jump.
    /// </summary>
    bool jump_pressed;

    public AudioSource JumpFX, DownFX, SlideFX, BulletTimeFX, WallSlideFX;

    ParticleSystem FlyingHat;

    /// <summary>
    /// Set for 2 seconds after a coconut hit in normal play that does not knock the hero out; while
    /// set, it skips ClaimLife.
    /// </summary>
    bool Invincible;

    /// <summary>
    /// Index of the next entry in TutorialMoves that Tutorial will run.
    /// </summary>
    int TutorialPosition;
    string[] TutorialMoves;
    float[] TutorialTimes;
    bool FirstTutorial;
    /// <summary>
    /// Highlight squares that are shown while a button is held outside normal and bonus play.
    /// </summary>
    GameObject ButtonSquareTouchUpRight, ButtonSquareTouchUpLeft, ButtonSquareTouchDownRight, ButtonSquareTouchDownLeft;
    SpriteRenderer ButtonTouchUpRight, ButtonTouchUpLeft, ButtonTouchDownRight, ButtonTouchDownLeft;

    // Use this for initialization
    void Start() {

        AnimTime = 0;

        anim = GetComponent<Animator>();

        // The jump starts from the short-press height and the default angle. PressUpRight and
        // PressUpLeft recompute these values before each jump.
        hmax = hmax_min;
        theta = theta_jump;

        jump_pressed = false;

        // Example: the vertical launch speed is sqrt(2·g·1.1·px_scale). Dividing by sin(75°) ≈
        // 0.966 gives the full speed along theta.
        v_jump = Mathf.Sqrt(2 * g * hmax) / Mathf.Sin(theta);
        jump_time = 0;

        // Each string must match a trigger, state or tag name in the Animator controller exactly.
        // A different spelling hashes to a value that never matches.
        SlideTriggerHash = Animator.StringToHash("slide");
        JumpTriggerHash = Animator.StringToHash("jump");
        WallSlideTriggerHash = Animator.StringToHash("wall_slide");
        FreeWallSlideTriggerHash = Animator.StringToHash("free_wall_slide");
        HitTriggerHash = Animator.StringToHash("hit");
        LandTriggerHash = Animator.StringToHash("land");
        StopSlideTriggerHash = Animator.StringToHash("stop_slide");
        SlideLoopHash = Animator.StringToHash("slide_loop");
        SlideStartHash = Animator.StringToHash("slide_start");
        JumpStateTagHash = Animator.StringToHash("Jump");
        FallStartHash = Animator.StringToHash("fall_start");
        FallLoopHash = Animator.StringToHash("fall_loop");
        WallSlideHash = Animator.StringToHash("Wall_Slide");
        JumpStartHash = Animator.StringToHash("jump_start");
        JumpLoopHash = Animator.StringToHash("jump_loop");
        HitHash = Animator.StringToHash("Hit_0");
        EndTutorialTriggerHash = Animator.StringToHash("end_tutorial");

        FlyingHat = GameObject.Find("FlyingHat").GetComponent<ParticleSystem>();

        side = 1;
        lookingRight = true;

        Lifes = GameObject.Find("Lifes");
        Scripts = GameObject.Find("Scripts");

        // The highlight squares are looked up before they are deactivated, because GameObject.Find
        // does not return inactive objects.
        ButtonSquareTouchUpRight = GameObject.Find("ButtonSquareTouchUpRight");
        ButtonSquareTouchUpLeft = GameObject.Find("ButtonSquareTouchUpLeft");
        ButtonSquareTouchDownRight = GameObject.Find("ButtonSquareTouchDownRight");
        ButtonSquareTouchDownLeft = GameObject.Find("ButtonSquareTouchDownLeft");

        ButtonSquareTouchUpRight.SetActive(false);
        ButtonSquareTouchUpLeft.SetActive(false);
        ButtonSquareTouchDownRight.SetActive(false);
        ButtonSquareTouchDownLeft.SetActive(false);

        ButtonTouchUpRight = GameObject.Find("ButtonTouchUpRight").GetComponent<SpriteRenderer>();
        ButtonTouchUpLeft = GameObject.Find("ButtonTouchUpLeft").GetComponent<SpriteRenderer>();
        ButtonTouchDownRight = GameObject.Find("ButtonTouchDownRight").GetComponent<SpriteRenderer>();
        ButtonTouchDownLeft = GameObject.Find("ButtonTouchDownLeft").GetComponent<SpriteRenderer>();


        // The first lap starts at index 0. Tutorial picks a random start on later laps.
        TutorialPosition = 0;
        // Each entry is the name of a method of this class and is called by name through Invoke,
        // so renaming a handler breaks the lookup. Because Tutorial wraps the index to 0 after 85,
        // one lap is 86 moves.
        TutorialMoves = new string[] { "PressDownRight", "ReleaseDownRight", "PressDownLeft", "ReleaseDownLeft",
           "PressDownRight", "ReleaseDownRight", "PressDownLeft", "ReleaseDownLeft",
           "PressUpRight", "ReleaseUpRight", "PressUpLeft", "ReleaseUpLeft",
           "PressUpRight", "ReleaseUpRight", "PressUpLeft", "ReleaseUpLeft",
           "PressUpRight", "ReleaseUpRight", "PressUpLeft", "ReleaseUpLeft",
           "PressUpRight", "ReleaseUpRight", "PressUpRight", "ReleaseUpRight",
           "PressUpRight", "ReleaseUpRight", "PressUpLeft", "ReleaseUpLeft",
           "PressUpLeft", "ReleaseUpLeft", "PressUpLeft", "ReleaseUpLeft",
           "PressUpRight", "ReleaseUpRight", "PressUpRight", "ReleaseUpRight",
           "PressDownRight", "ReleaseDownRight", "PressUpLeft", "ReleaseUpLeft",
           "PressUpLeft", "ReleaseUpLeft", "PressDownLeft", "ReleaseDownLeft",
           "PressUpRight", "ReleaseUpRight", "PressUpRight", "ReleaseUpRight",
           "PressDownLeft", "ReleaseDownLeft", "PressDownLeft", "ReleaseDownLeft",
           "PressUpLeft", "ReleaseUpLeft", "PressUpLeft", "ReleaseUpLeft",
           "PressDownRight", "ReleaseDownRight", "PressDownRight", "ReleaseDownRight",
           "PressUpRight", "ReleaseUpRight", "PressUpRight", "ReleaseUpRight",
           "PressUpRight", "ReleaseUpRight", "PressUpRight", "ReleaseUpRight",
           "PressUpRight", "ReleaseUpRight", "PressUpRight", "ReleaseUpRight",
           "PressDownLeft", "ReleaseDownLeft","PressDownLeft", "ReleaseDownLeft",
           "PressUpLeft", "ReleaseUpLeft", "PressUpLeft", "ReleaseUpLeft",
           "PressUpLeft", "ReleaseUpLeft", "PressUpLeft", "ReleaseUpLeft",
           "PressUpLeft", "ReleaseUpLeft", "Tutorial"};
        // TutorialTimes[i] is the wait in seconds before TutorialMoves[i] runs, because Tutorial
        // schedules itself with the time of the index it has just advanced to. For example, once
        // PressDownRight at index 0 runs, ReleaseDownRight follows 0.1 s later.
        TutorialTimes = new float[] { 1.6f, 0.1f, 1f, 0.1f,
           1f, 0.9f, 1f, 0.9f,
           1f, 0.1f, 1f, 0.1f,
           1f, 0.45f, 1f, 0.45f,
           1f, 1f, 1f, 1f,
           1.5f, 0.45f, 0.1f, 0.45f,
           0.1f, 0.45f, 1.5f, 0.45f,
           0.1f, 0.45f, 0.1f, 0.45f,
           1.5f, 0.8f, 0.1f, 0.8f,
           0.1f, 0.6f, 1f, 0.8f,
           0.1f, 0.8f, 0.1f, 0.6f,
           1f, 0.8f, 0.1f, 0.8f,
           0.1f, 1f, 0.2f, 1f,
           1f, 0.8f, 0.1f, 0.8f,
           0.1f, 1f, 0.2f, 1f,
           1f, 0.05f, 1f, 1f,
           0.1f, 1f, 0.1f, 1f,
           0.1f, 1f, 0.1f, 1f,
           0.1f, 1.6f, 1.5f, 0.9f,
           0.6f, 0.9f, 1f, 1f,
           0.1f, 1f, 0.1f, 1f,
           0.1f, 1f, 0.1f, 1f,
           0.1f, 1.6f, 1.65f};
        // Makes the first lap start at index 0 instead of at a random segment.
        FirstTutorial = true;
        StartTutorial();

    }

    //When returning to play, the Hero's state is reset
    public void ResetGame()
    {
        // Clears invincibility, the slide timer and the jump parameters, and puts the hero at the
        // centre of the floor. g, side and the facing are left as they were.
        Invincible = false;
        AnimTime = 0;

        hmax = hmax_min;
        theta = theta_jump;

        jump_pressed = false;

        v_jump = Mathf.Sqrt(2 * g * hmax) / Mathf.Sin(theta);
        jump_time = 0;

        gameObject.transform.localPosition = new Vector2(0, Initialize.floor_y);
        // With the index back at 0, the next Tutorial call picks a random segment, provided the
        // first lap has already started.
        TutorialPosition = 0;
    }

    // Update is called once per frame
    void Update() {

        // The cached state is refreshed first, because every branch below and the Release handlers
        // depend on it.
        AnimInfo = anim.GetCurrentAnimatorStateInfo(0); 

        // Slide: constant horizontal speed toward side, with AnimTime counting the slide's length.
        // Once the limit is passed, the stop trigger is set again every frame until the state
        // changes.
        if (AnimInfo.shortNameHash == SlideLoopHash || AnimInfo.shortNameHash == SlideStartHash) //Slide State
        {
            transform.localPosition = new Vector2(transform.localPosition.x + Slide_Speed * Time.deltaTime * side, transform.localPosition.y);
            AnimTime += Time.deltaTime;
            if (AnimTime >= Initialize.max_slide)
            {
                anim.SetTrigger(StopSlideTriggerHash);
            }


        }
        else if (AnimInfo.shortNameHash == WallSlideHash) //Wall_Slide State
        {
            // Wall slide: x stays at the contact point while y falls from jump_y0 with initial
            // downward speed v_slide under g_low. y is computed from the total time since the
            // slide began, not by per-frame steps.
            jump_time += Time.deltaTime;

            transform.localPosition = new Vector2(jump_x0, jump_y0 - v_slide * jump_time - (g_low / 2) * Mathf.Pow(jump_time, 2));

            // Reaching the floor triggers land and restores the default angle and gravity. The y
            // clamp below then places the hero exactly on the floor.
            if (transform.localPosition.y < Initialize.floor_y)
            {
                anim.SetTrigger(LandTriggerHash);

                theta = theta_jump;
                g = g_normal;
            }

        }
        else if (AnimInfo.tagHash == JumpStateTagHash) //Jump State
        {
            // States tagged Jump follow the closed-form projectile from the stored origin.
            jump_time += Time.deltaTime;

            // While Up is held during the first second of a jump that is not in fall_start or
            // fall_loop, hmax grows linearly from hmax_min to hmax_max. For example, at jump_time
            // = 0.5 it is 1.1 + 2.4·0.5 = 2.3 px_scale. Because the position below is recomputed
            // from jump_x0/jump_y0 with the new v_jump, the whole arc is re-evaluated, not just
            // its remaining part.
            if (jump_pressed && jump_time <= 1f && AnimInfo.shortNameHash != FallStartHash && AnimInfo.shortNameHash != FallLoopHash)
            {
                hmax = hmax_min + (hmax_max - hmax_min) * jump_time;
                v_jump = Mathf.Sqrt(2 * g * hmax) / Mathf.Sin(theta);

                anim.SetFloat("jump_speed", v_jump);
            }

            // The falling bool is true only on frames where y went down.
            prev_y = transform.localPosition.y;

            // x = x0 + side·v·cos(theta)·t and y = y0 + v·sin(theta)·t − g·t²/2.
            transform.localPosition = new Vector2(jump_x0 + side * v_jump * Mathf.Cos(theta) * jump_time,
    jump_y0 + v_jump * Mathf.Sin(theta) * jump_time - (g / 2) * Mathf.Pow(jump_time, 2));

            if (prev_y - transform.localPosition.y > 0) {
                anim.SetBool("falling", true);
            }
            else
            {
                anim.SetBool("falling", false);
            }

            if (transform.localPosition.y < Initialize.floor_y)
            {
                anim.SetTrigger(LandTriggerHash);
                anim.SetBool("falling", false);

                theta = theta_jump;
                g = g_normal;
            }

        }
        else if (AnimInfo.shortNameHash == HitHash)
        {
            // Hit fall: unlike the other states this step is incremental. Each frame subtracts
            // g·t², where t is the time since the hit, so the drop per frame keeps growing until
            // the floor clamp stops it.
            jump_time += Time.deltaTime;

            transform.localPosition = new Vector2(transform.localPosition.x, transform.localPosition.y - g * Mathf.Pow(jump_time, 2));
        }
        else //None State
        {
            
            // Any other state pins the hero to the floor and clears the slide timer, so the next
            // slide gets the full Initialize.max_slide.
            transform.localPosition = new Vector2(transform.localPosition.x, Initialize.floor_y);
            AnimTime = 0;
        }

        // Clamps y to the range floor_y to max_y and x to ±max_x.
        if (transform.localPosition.y < Initialize.floor_y)
            transform.localPosition = new Vector2(transform.localPosition.x, Initialize.floor_y);
        if (transform.localPosition.y > Initialize.max_y)
            transform.localPosition = new Vector2(transform.localPosition.x, Initialize.max_y);

        if (transform.localPosition.x < -Initialize.max_x)
        {
            transform.localPosition = new Vector2(-Initialize.max_x, transform.localPosition.y);

            // Running into a side boundary during slide_loop ends the slide early. The slide_start
            // state is not checked here.
            if (AnimInfo.shortNameHash == SlideLoopHash)
            {
                anim.SetTrigger(StopSlideTriggerHash);
            }
        }
        else if (transform.localPosition.x > Initialize.max_x)
        {
            transform.localPosition = new Vector2(Initialize.max_x, transform.localPosition.y);

            if (AnimInfo.shortNameHash == SlideLoopHash)
            {
                anim.SetTrigger(StopSlideTriggerHash);
            }
        }


    }


    /// <summary>
    /// Places the hero at the floor centre and starts the Tutorial chain after 2 seconds.
    /// </summary>
    public void StartTutorial()
    {
        transform.localPosition = new Vector2(0, Initialize.floor_y);
        Invoke("Tutorial", 2f);
    }

    void Tutorial()
    {
        
        // At the start of each lap after the first, Random.Range(1, 5) returns 1 to 4 because the
        // integer upper bound is exclusive. That chooses start index 0, 8, 32 or 60, and each of
        // these entries is a Press move.
        if(TutorialPosition == 0)
        {
            transform.localPosition = new Vector2(0, Initialize.floor_y);
            if (!FirstTutorial)
            {
                int r = Random.Range(1, 5);
                if (r == 1) {
                    TutorialPosition = 0;
                }
                else if (r == 2)
                {
                    TutorialPosition = 8;
                }
                else if (r == 3)
                {
                    TutorialPosition = 32;
                }
                else if (r == 4)
                {
                    TutorialPosition = 60;
                }
            }
            FirstTutorial = false;
        }
        // Runs the current move, advances the index with wrap-around after 85, then schedules the
        // next call after the delay of the new index. For example, from 85 the index wraps to 0
        // and the next lap starts after TutorialTimes[0] = 1.6 s.
        Invoke(TutorialMoves[TutorialPosition], 0f);
        TutorialPosition = (TutorialPosition+1) % 86;
        Invoke("Tutorial", TutorialTimes[TutorialPosition]);
    }

    /// <summary>
    /// Cancels the pending Tutorial call, then releases all four buttons. This hides the highlights
    /// (when outside play), clears jump_pressed and moves a dive or float onto normal gravity. The
    /// triggers those releases set, along with any other queued movement triggers, are then cleared
    /// before end_tutorial fires.
    /// </summary>
    public void EndTutorial()
    {
        CancelInvoke("Tutorial");
        ReleaseDownLeft();
        ReleaseDownRight();
        ReleaseUpLeft();
        ReleaseUpRight();
        ResetTriggers();
        anim.SetTrigger(EndTutorialTriggerHash);
    }

    /// <summary>
    /// Clears the movement triggers only; hit and end_tutorial are left alone.
    /// </summary>
    void ResetTriggers()
    {
        anim.ResetTrigger(JumpTriggerHash);
        anim.ResetTrigger(SlideTriggerHash);
        anim.ResetTrigger(StopSlideTriggerHash);
        anim.ResetTrigger(WallSlideTriggerHash);
        anim.ResetTrigger(FreeWallSlideTriggerHash);
        anim.ResetTrigger(LandTriggerHash);
    }

    /// <summary>
    /// Buttons are highlighted only while neither Initialize.Playing nor Initialize.PlayingBonus is
    /// set.
    /// </summary>
    public void PressUpRight()
    {
        if (!Initialize.Playing && !Initialize.PlayingBonus)
        {
            ButtonTouchUpRight.enabled = true;
            ButtonSquareTouchUpRight.SetActive(true);
        }

        AnimInfo = anim.GetCurrentAnimatorStateInfo(0);

        jump_pressed = true;
        // When the hero is airborne and within 0.1 of the right boundary, it grabs the wall and
        // slides down it facing left (side = -1), with the wall slide timed from this point.
        if (transform.localPosition.x - Initialize.max_x >= -0.1f && transform.localPosition.y > Initialize.floor_y)
        {
            side = -1;
            if (lookingRight)
            {
                transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
            }
            lookingRight = false;

            jump_time = 0;
            jump_x0 = transform.localPosition.x;
            jump_y0 = transform.localPosition.y;

            anim.SetTrigger(WallSlideTriggerHash);

            // The wall-slide sound starts only if it is not already playing, and only in play with
            // effects enabled.
            if ((Initialize.Playing || Initialize.PlayingBonus) && Initialize.FX == 1 && !WallSlideFX.isPlaying)
            {
                WallSlideFX.Play();
            }
        }
        else
        {
            // Otherwise the hero jumps right from wherever it is, including mid-air. Angle,
            // gravity and height reset to the defaults, and the arc restarts at the current
            // position.
            side = 1;
            theta = theta_jump;
            g = g_normal;
            if (!lookingRight)
            {
                transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
            }
            lookingRight = true;

            hmax = hmax_min;
            v_jump = Mathf.Sqrt(2 * g * hmax) / Mathf.Sin(theta);
            anim.SetFloat("jump_speed", v_jump);

            jump_time = 0;
            jump_x0 = transform.localPosition.x;
            jump_y0 = transform.localPosition.y;

            // The trigger is set only when the Animator is not already in jump_start or jump_loop.
            // The motion restarts either way, because the origin and the clock were reset above.
            if (AnimInfo.shortNameHash != JumpStartHash && AnimInfo.shortNameHash != JumpLoopHash)
            {
                anim.SetTrigger(JumpTriggerHash);
            }

            if ((Initialize.Playing || Initialize.PlayingBonus) && Initialize.FX == 1)
            {
                JumpFX.Play();
            }
        }

    }

    /// <summary>
    /// Mirror of PressUpRight. The wall test uses the left boundary (x + max_x &lt;= 0.1), the wall
    /// slide faces right, and the jump goes left.
    /// </summary>
    public void PressUpLeft()
    {
        if (!Initialize.Playing && !Initialize.PlayingBonus)
        {
            ButtonTouchUpLeft.enabled = true;
            ButtonSquareTouchUpLeft.SetActive(true);
        }

        AnimInfo = anim.GetCurrentAnimatorStateInfo(0);

        jump_pressed = true;
        if (transform.localPosition.x + Initialize.max_x <= 0.1f && transform.localPosition.y > Initialize.floor_y)
        {
            side = 1;
            if (!lookingRight)
            {
                transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
            }
            lookingRight = true;

            jump_time = 0;
            jump_x0 = transform.localPosition.x;
            jump_y0 = transform.localPosition.y;

            anim.SetTrigger(WallSlideTriggerHash);

            if ((Initialize.Playing || Initialize.PlayingBonus) && Initialize.FX == 1 && !WallSlideFX.isPlaying)
            {
                WallSlideFX.Play();
            }
        }
        else
        {
            side = -1;
            theta = theta_jump;
            g = g_normal;
            if (lookingRight)
            {
                transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
            }
            lookingRight = false;

            hmax = hmax_min;
            v_jump = Mathf.Sqrt(2 * g * hmax) / Mathf.Sin(theta);
            anim.SetFloat("jump_speed", v_jump);

            jump_time = 0;
            jump_x0 = transform.localPosition.x;
            jump_y0 = transform.localPosition.y;

            if (AnimInfo.shortNameHash != JumpStartHash && AnimInfo.shortNameHash != JumpLoopHash)
            {
                anim.SetTrigger(JumpTriggerHash);
            }

            if ((Initialize.Playing || Initialize.PlayingBonus) && Initialize.FX == 1)
            {
                JumpFX.Play();
            }
        }
    }

    //botonRel -> mouseup (mouse left button up) - If the on screen button was pressed ends it
    public void ReleaseUpRight()
    {

        if (!Initialize.Playing && !Initialize.PlayingBonus)
        {
            ButtonTouchUpRight.enabled = false;
            ButtonSquareTouchUpRight.SetActive(false);
        }

        // Ends the hold that raises hmax in Update.
        jump_pressed = false;
        // Uses the state cached at the last Update or press. Leaving a wall slide starts a free
        // fall from the current point: v_jump is set from v_slide and the wall-slide time, the
        // clock and origin are reset, and theta keeps its current value.
        if (AnimInfo.shortNameHash == WallSlideHash)
        {
            v_jump = v_slide - g_low * jump_time;
            jump_time = 0;
            jump_x0 = transform.localPosition.x;
            jump_y0 = transform.localPosition.y;

            anim.SetTrigger(FreeWallSlideTriggerHash);

            if ((Initialize.Playing || Initialize.PlayingBonus) && Initialize.FX == 1 && WallSlideFX.isPlaying)
            {
                WallSlideFX.Stop();
            }
        }

    }

    //botonRel -> mouseup (mouse left button up) - If the on screen button was pressed ends it
    public void ReleaseDownRight()
    {
        if (!Initialize.Playing && !Initialize.PlayingBonus)
        {
            ButtonTouchDownRight.enabled = false;
            ButtonSquareTouchDownRight.SetActive(false);
        }

        // g differs from g_normal only after a Down press changed it mid-jump. The current
        // velocity is turned back into an angle and a speed, so the arc continues from here under
        // normal gravity with no break in velocity. For example, v_x = 3 and v_y = -4 give theta ≈
        // -0.93 rad and v_jump = 5.
        if (g != g_normal)
        {
            float v_x = v_jump * Mathf.Cos(theta);
            float v_y = v_jump * Mathf.Sin(theta) - g * jump_time;

            theta = Mathf.Atan2(v_y, v_x);
            v_jump = Mathf.Sqrt(Mathf.Pow(v_x, 2) + Mathf.Pow(v_y, 2));

            jump_time = 0;
            jump_x0 = transform.localPosition.x;
            jump_y0 = transform.localPosition.y;
            g = g_normal;
        }

        // Letting go of Down also ends a slide.
        if (AnimInfo.shortNameHash == SlideLoopHash || AnimInfo.shortNameHash == SlideStartHash)
        {
            anim.SetTrigger(StopSlideTriggerHash);
        }

    }

    //botonRel -> mouseup (mouse left button up) - If the on screen button was pressed ends it
    public void ReleaseUpLeft()
    {
        if (!Initialize.Playing && !Initialize.PlayingBonus)
        {
            ButtonTouchUpLeft.enabled = false;
            ButtonSquareTouchUpLeft.SetActive(false);
        }

        // Same handling as ReleaseUpRight, for the left Up button.
        jump_pressed = false;
        if (AnimInfo.shortNameHash == WallSlideHash)
        {
            v_jump = v_slide - g_low * jump_time;
            jump_time = 0;
            jump_x0 = transform.localPosition.x;
            jump_y0 = transform.localPosition.y;

            anim.SetTrigger(FreeWallSlideTriggerHash);

            if ((Initialize.Playing || Initialize.PlayingBonus) && Initialize.FX == 1 && WallSlideFX.isPlaying)
            {
                WallSlideFX.Stop();
            }
        }
    }

    //botonRel -> mouseup (mouse left button up) - If the on screen button was pressed ends it
    public void ReleaseDownLeft()
    {
        if (!Initialize.Playing && !Initialize.PlayingBonus)
        {
            ButtonTouchDownLeft.enabled = false;
            ButtonSquareTouchDownLeft.SetActive(false);
        }

        // Same re-basing as ReleaseDownRight, for the left Down button.
        if (g != g_normal)
        {
            float v_x = v_jump * Mathf.Cos(theta);
            float v_y = v_jump * Mathf.Sin(theta) - g * jump_time;

            theta = Mathf.Atan2(v_y, v_x);
            v_jump = Mathf.Sqrt(Mathf.Pow(v_x, 2) + Mathf.Pow(v_y, 2));

            jump_time = 0;
            jump_x0 = transform.localPosition.x;
            jump_y0 = transform.localPosition.y;
            g = g_normal;
        }

        if (AnimInfo.shortNameHash == SlideLoopHash || AnimInfo.shortNameHash == SlideStartHash)
        {
            anim.SetTrigger(StopSlideTriggerHash);
        }
    }

    public void PressDownRight()
    {
        if (!Initialize.Playing && !Initialize.PlayingBonus)
        {
            ButtonTouchDownRight.enabled = true;
            ButtonSquareTouchDownRight.SetActive(true);
        }

        AnimInfo = anim.GetCurrentAnimatorStateInfo(0);

        // In the air, Down toward the travel direction (side == 1) dives, and Down away from it
        // floats.
        if (AnimInfo.tagHash == JumpStateTagHash) //Jump State
        {
            if (side == 1)
            {
                // Current velocity at jump_time from the closed-form arc. An upward v_y is flipped
                // so the dive always heads down.
                float v_x = v_jump * Mathf.Cos(theta);
                float v_y = v_jump * Mathf.Sin(theta) - g * jump_time;
                if (v_y > 0)
                {
                    v_y = -v_y;
                }

                // The angle is kept at -1 rad or lower; for example, a shallow atan2 result of
                // -0.3 becomes -1.
                theta = Mathf.Atan2(v_y, v_x);
                if (theta > -1f) //Value of (-1) -> -57.2958 degrees
                {
                    theta = -1f; //(-1) -> -57.2958 degrees
                }

                // The speed is multiplied by fallFactor (4) and gravity is raised to g_high, with
                // the arc restarted at the current point.
                v_jump = Mathf.Sqrt(Mathf.Pow(v_x, 2) + Mathf.Pow(v_y, 2)) * fallFactor;

                jump_time = 0;
                jump_x0 = transform.localPosition.x;
                jump_y0 = transform.localPosition.y;
                g = g_high;

                if ((Initialize.Playing || Initialize.PlayingBonus) && Initialize.FX == 1)
                {
                    DownFX.Play();
                }
            }
            else
            {
                // Float: the current direction is kept, but the speed is scaled by floatFactor
                // (0.2), so 10 becomes 2, and gravity drops to g_low. ReleaseDownRight later
                // restores normal gravity.
                float v_x = v_jump * Mathf.Cos(theta);
                float v_y = v_jump * Mathf.Sin(theta) - g * jump_time;

                theta = Mathf.Atan2(v_y, v_x);

                v_jump = Mathf.Sqrt(Mathf.Pow(v_x, 2) + Mathf.Pow(v_y, 2)) * floatFactor;

                jump_time = 0;
                jump_x0 = transform.localPosition.x;
                jump_y0 = transform.localPosition.y;

                g = g_low;
            }
        }
        else if (Mathf.Abs(transform.localPosition.y - Initialize.floor_y) < 0.01f) //Close to the floor
        {
            // On the floor, Down faces right and starts a slide, which Update then moves while the
            // slide states are active.
            side = 1;
            if (!lookingRight)
            {
                transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
            }
            lookingRight = true;

            anim.SetTrigger(SlideTriggerHash);

            if ((Initialize.Playing || Initialize.PlayingBonus) && Initialize.FX == 1)
            {
                SlideFX.Play();
            }
        }
    }

    /// <summary>
    /// Mirror of PressDownRight. side == -1 is the dive direction, and on the floor the slide goes
    /// left.
    /// </summary>
    public void PressDownLeft()
    {
        if (!Initialize.Playing && !Initialize.PlayingBonus)
        {
            ButtonTouchDownLeft.enabled = true;
            ButtonSquareTouchDownLeft.SetActive(true);
        }

        AnimInfo = anim.GetCurrentAnimatorStateInfo(0);
        if (AnimInfo.tagHash == JumpStateTagHash) //Jump State
        {
            if (side == -1)
            {
                float v_x = v_jump * Mathf.Cos(theta);
                float v_y = v_jump * Mathf.Sin(theta) - g * jump_time;
                if (v_y > 0)
                {
                    v_y = -v_y;
                }

                theta = Mathf.Atan2(v_y, v_x);
                if (theta > -1f) //Value of (-1) -> -57.2958 degrees
                {
                    theta = -1f; //(-1) -> -57.2958 degrees
                }

                v_jump = Mathf.Sqrt(Mathf.Pow(v_x, 2) + Mathf.Pow(v_y, 2)) * fallFactor;

                jump_time = 0;
                jump_x0 = transform.localPosition.x;
                jump_y0 = transform.localPosition.y;
                g = g_high;

                if ((Initialize.Playing || Initialize.PlayingBonus) && Initialize.FX == 1)
                {
                    DownFX.Play();
                }
            }
            else
            {
                float v_x = v_jump * Mathf.Cos(theta);
                float v_y = v_jump * Mathf.Sin(theta) - g * jump_time;

                theta = Mathf.Atan2(v_y, v_x);

                v_jump = Mathf.Sqrt(Mathf.Pow(v_x, 2) + Mathf.Pow(v_y, 2)) * floatFactor;

                jump_time = 0;
                jump_x0 = transform.localPosition.x;
                jump_y0 = transform.localPosition.y;

                g = g_low;
            }
        }
        else if (Mathf.Abs(transform.localPosition.y - Initialize.floor_y) < 0.01f) //Close to the floor
        {
            side = -1;
            if (lookingRight)
            {
                transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
            }
            lookingRight = false;

            anim.SetTrigger(SlideTriggerHash);

            if ((Initialize.Playing || Initialize.PlayingBonus) && Initialize.FX == 1)
            {
                SlideFX.Play();
            }
        }

    }

    void EndInvincible()
    {
        // Invoked 2 s after a coconut hit in normal play that did not trigger the knock-out;
        // restores full opacity.
        Invincible = false;
        Spriter2UnityDX.EntityRenderer Sprite = gameObject.GetComponent<Spriter2UnityDX.EntityRenderer>();
        Color color = gameObject.GetComponent<Spriter2UnityDX.EntityRenderer>().Color;
        color.a = 1f;
        Sprite.Color = color;
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        // Collisions have effect only while Playing or PlayingBonus is set; otherwise they are
        // ignored.
        if (Initialize.Playing)
        {

            if (other.CompareTag("Coconut"))
            {
                // A coconut takes a life unless Invincible is set. Afterwards LifesManager.life ==
                // 3 selects the knock-out branch, and that check runs even while invincible.
                if (!Invincible)
                {
                    Lifes.GetComponent<LifesManager>().ClaimLife();
                }
                if (LifesManager.life == 3)
                {


                    // Knock-out: play stops and the hit animation plays with the movement triggers
                    // cleared. The hit fall starts from the current point with a fresh clock, and
                    // the hat particles play.
                    Initialize.Playing = false;

                    WallSlideFX.Stop();

                    anim.SetTrigger(HitTriggerHash);

                    anim.ResetTrigger(JumpTriggerHash);
                    anim.ResetTrigger(SlideTriggerHash);
                    anim.ResetTrigger(StopSlideTriggerHash);
                    anim.ResetTrigger(WallSlideTriggerHash);
                    anim.ResetTrigger(FreeWallSlideTriggerHash);
                    anim.ResetTrigger(LandTriggerHash);

                    jump_time = 0;
                    jump_x0 = transform.localPosition.x;
                    jump_y0 = transform.localPosition.y;

                    FlyingHat.Play();
                }
                else
                {
                    // Otherwise the hero becomes invincible for 2 seconds, shown by half opacity.
                    Invincible = true;
                    Spriter2UnityDX.EntityRenderer Sprite = gameObject.GetComponent<Spriter2UnityDX.EntityRenderer>();
                    Color color = gameObject.GetComponent<Spriter2UnityDX.EntityRenderer>().Color;
                    color.a = 0.5f;
                    Sprite.Color = color;

                    Invoke("EndInvincible", 2f);

                }
            }
            else if (other.CompareTag("1up"))
            {
                Lifes.GetComponent<LifesManager>().ExtraLife();
            }
            else if (other.CompareTag("BulletTime"))
            {
                if (Initialize.Playing && Initialize.FX == 1)
                {
                    BulletTimeFX.Play();
                }
                // Slows coconut time to 0.25 until ResetCoconutSpeed sets it back to 1 after 6 s.
                // Each pickup schedules its own reset, so the first reset still fires 6 s after
                // the first pickup.
                Initialize.t_factor = 0.25f;
                Invoke("ResetCoconutSpeed", 6f);
            }

            // In normal play every collided object is destroyed, whatever its tag.
            Destroy(other.gameObject);

        }
        else if (Initialize.PlayingBonus)
        {
            // In bonus play a coconut ends the bonus at once, claims a life and runs the same
            // knock-out sequence.
            if (other.CompareTag("Coconut"))
            {
                Lifes.GetComponent<LifesManager>().ClaimLife();
                Initialize.PlayingBonus = false;

                WallSlideFX.Stop();

                anim.SetTrigger(HitTriggerHash);

                anim.ResetTrigger(JumpTriggerHash);
                anim.ResetTrigger(SlideTriggerHash);
                anim.ResetTrigger(StopSlideTriggerHash);
                anim.ResetTrigger(WallSlideTriggerHash);
                anim.ResetTrigger(FreeWallSlideTriggerHash);
                anim.ResetTrigger(LandTriggerHash);

                jump_time = 0;
                jump_x0 = transform.localPosition.x;
                jump_y0 = transform.localPosition.y;

                FlyingHat.Play();
            }
            else if (other.CompareTag("WhiteCoconut"))
            {
                BulletTimeFX.Play();
                // Each white coconut lowers GameController.nWhites by one. The one that brings it
                // to 0 ends the bonus with an extra life and BonusSuccess.
                GameController.nWhites -= 1;
                if (GameController.nWhites == 0)
                {
                    Initialize.PlayingBonus = false;

                    Lifes.GetComponent<LifesManager>().ExtraLife();

                    Scripts.GetComponent<GameController>().BonusSuccess();

                    // That last coconut is hidden and plays its own sound instead of being
                    // destroyed, since the Destroy below is skipped once nWhites is 0.
                    other.gameObject.GetComponent<AudioSource>().Play();
                    other.gameObject.GetComponent<SpriteRenderer>().enabled = false;
                }
            }
            if (GameController.nWhites != 0)
            {
                Destroy(other.gameObject);
            }
        }


    }

    void ResetCoconutSpeed()
    {
        // Invoked 6 s after a bullet-time pickup.
        Initialize.t_factor = 1f;
    }

    /// <summary>
    /// Plain x/y pair returned by FutureLocation.
    /// </summary>
    public struct XYposition
    {
        public float x;
        public float y;
    }


    /// <summary>
    /// Predicts the position DeltaTime seconds ahead with the same formulas as Update, using the
    /// last cached Animator state, and clamps it to the same bounds. The hit fall is not modelled
    /// and returns the current position.
    /// </summary>
    public XYposition FutureLocation(float DeltaTime)
    {
        XYposition pos;

        if (AnimInfo.shortNameHash == SlideLoopHash || AnimInfo.shortNameHash == SlideStartHash) //Slide State
        {
            // The slide prediction assumes the slide runs its full Initialize.max_slide and returns
            // the end point; DeltaTime does not enter.
            pos.x = transform.localPosition.x + Slide_Speed * (Initialize.max_slide - AnimTime) * side;
            pos.y = transform.localPosition.y;
        }
        else if (AnimInfo.shortNameHash == WallSlideHash) //Wall_Slide State
        {
            pos.x = transform.localPosition.x;
            // Wall slide: y at jump_time + DeltaTime on the same curve, with x unchanged.
            pos.y = jump_y0 - v_slide * (jump_time + DeltaTime) - (g_low / 2) * Mathf.Pow(jump_time + DeltaTime, 2);
        }
        else if (AnimInfo.tagHash == JumpStateTagHash) //Jump State
        {
            // Jump: the closed-form arc evaluated at jump_time + DeltaTime. It stays correct only
            // if no Up or Down press changes the arc in between.
            pos.x = jump_x0 + side * v_jump * Mathf.Cos(theta) * (jump_time + DeltaTime);
            pos.y = jump_y0 + v_jump * Mathf.Sin(theta) * (jump_time + DeltaTime) - (g / 2) * Mathf.Pow(jump_time + DeltaTime, 2);
        }
        else
        {
            pos.x = transform.localPosition.x;
            pos.y = transform.localPosition.y;
        }

        // Same vertical and horizontal bounds as the clamps in Update.
        if (pos.y < Initialize.floor_y)
            pos.y = Initialize.floor_y;
        else if (pos.y > Initialize.max_y)
            pos.y = Initialize.max_y;

        if (pos.x < -Initialize.max_x)
            pos.x = -Initialize.max_x;
        else if (pos.x > Initialize.max_x)
            pos.x = Initialize.max_x;

        return pos;
    }

    /// <summary>
    /// Signed horizontal speed per second for the cached state: Slide_Speed while sliding, the
    /// horizontal part of v_jump in the air, and 0 on the wall and in other states, all multiplied
    /// by side. At the default angle the air value is about 0.26·v_jump.
    /// </summary>
    public float SpeedX()
    {
        float vx;
        if (AnimInfo.shortNameHash == SlideLoopHash || AnimInfo.shortNameHash == SlideStartHash) //Slide State
        {
            vx = Slide_Speed;
        }
        else if (AnimInfo.shortNameHash == WallSlideHash) //Wall_Slide State
        {
            vx = 0;
        }
        else if (AnimInfo.tagHash == JumpStateTagHash) //Jump State
        {
            vx = v_jump * Mathf.Cos(theta);
        }
        else
        {
            vx = 0;
        }

        vx = vx * side;
        return vx;
    }
}
