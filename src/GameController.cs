using UnityEngine;

public class GameController : MonoBehaviour {

    public static int nWhites; //White coconuts left to collect in the bonus round

    //The bonus round was won: normal play resumes
    public void BonusSuccess()
    {
        Initialize.Playing = true;
    }
}
