using UnityEngine;

public class LifesManager : MonoBehaviour {

    public static int life = 0; //Lives lost in this run; the run ends when it reaches 3

    public void ClaimLife()
    {
        life += 1;
    }

    //Gives back a lost life, if any was lost
    public void ExtraLife()
    {
        if (life > 0)
        {
            life -= 1;
        }
    }
}
