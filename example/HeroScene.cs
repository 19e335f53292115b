using System;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// The game's scene as its objects and inspector set it up, with no art: the hero and the objects
/// that HeroController looks up. The example and the tests both run the game through it.
/// </summary>
public class HeroScene
{
    public const float FrameTime = 1f / 60f;

    public GameObject Hero;
    public HeroController Controller;
    public Animator Anim;
    public GameObject[] ButtonSquares;
    public SpriteRenderer[] ButtonTouches;
    public static readonly string[] Buttons = { "UpRight", "UpLeft", "DownRight", "DownLeft" };

    public HeroScene()
    {
        EngineLoop.Clear();

        Hero = new GameObject("Hero");
        Anim = Hero.AddComponent<Animator>();
        Anim.Load(Path.Combine(AppContext.BaseDirectory, "Hero.controller.txt"));
        Hero.AddComponent<Spriter2UnityDX.EntityRenderer>();
        Controller = Hero.AddComponent<HeroController>();
        Controller.JumpFX = Hero.AddComponent<AudioSource>();
        Controller.DownFX = Hero.AddComponent<AudioSource>();
        Controller.SlideFX = Hero.AddComponent<AudioSource>();
        Controller.BulletTimeFX = Hero.AddComponent<AudioSource>();
        Controller.WallSlideFX = Hero.AddComponent<AudioSource>();

        new GameObject("FlyingHat").AddComponent<ParticleSystem>();
        new GameObject("Lifes").AddComponent<LifesManager>();
        new GameObject("Scripts").AddComponent<GameController>();
        ButtonSquares = Buttons.Select(b => new GameObject("ButtonSquareTouch" + b)).ToArray();
        ButtonTouches = Buttons.Select(b => new GameObject("ButtonTouch" + b).AddComponent<SpriteRenderer>()).ToArray();
        foreach (SpriteRenderer touch in ButtonTouches)
            touch.enabled = false;

        // The scene's first frame, in which Unity calls Start.
        EngineLoop.Frame(FrameTime);
    }

    public Vector3 Position => Hero.transform.localPosition;

    public float Alpha => Hero.GetComponent<Spriter2UnityDX.EntityRenderer>().Color.a;

    /// <summary>Runs frames for the given seconds; after each one, onFrame may look at the scene.</summary>
    public void Run(float seconds, Action onFrame = null)
    {
        for (int i = 0; i < Math.Round(seconds / FrameTime); i++)
        {
            EngineLoop.Frame(FrameTime);
            onFrame?.Invoke();
        }
    }

    /// <summary>A button or the game's menu calls a public method of the hero.</summary>
    public void Call(string method) => Hero.SendMessage(method);

    /// <summary>Unity's physics reports that the hero's trigger collider met a new object with that tag.</summary>
    public GameObject Touch(string tag)
    {
        GameObject other = new GameObject(tag) { tag = tag };
        other.AddComponent<AudioSource>();
        other.AddComponent<SpriteRenderer>();
        Hero.SendMessage("OnTriggerEnter2D", other.AddComponent<Collider2D>());
        return other;
    }
}
