using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Manager : MonoBehaviour
{
    public GameObject[] MainButtonsUI;
    public TextMeshProUGUI lapCountUI;
    public TextMeshProUGUI coinsUI;
    // Coins for places 1, 2 and 3 of a challenge race.
    public int[] placeCoins;
    public string tutorialScene;
    // Outlives scene loads.
    static int coins;
    int lapsDone;

    void Start()
    {
        // A challenge race leaves a coin pack carrying its place in x; it pays once.
        GameObject coinPack = GameObject.Find("addCoins_");
        if (coinPack != null)
        {
            coins += placeCoins[(int)coinPack.transform.position.x - 1];
            Destroy(coinPack);
        }
        coinsUI.text = "coins : " + coins;
        // The tutorial leaves "NoT" once it has been seen.
        if (GameObject.Find("NoT") == null)
        {
            SceneManager.LoadScene(tutorialScene);
        }
    }

    public void lapComplete()
    {
        lapsDone++;
        lapCountUI.text = "lap : " + lapsDone;
    }

    public void endPause()
    {
        lapsDone = 0;
        lapCountUI.text = "lap : " + lapsDone;
    }
}
