/*
 * Keeps channel-point redemptions until a scene takes them. Lives on the Twitch object, which is
 * kept across scenes. Redemptions are kept only for reward names some scene has asked for, so at
 * the first start every scene is loaded once (checkingScenes) to ask for its name.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class RedemptionsManager : MonoBehaviour
{
    [HideInInspector]
    public bool checkingScenes = true;
    [HideInInspector]
    public string login = "";
    private int firstScene;
    private List<UserInput> redemptions = new List<UserInput>();
    private List<string> rewardNames = new List<string>();

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
        firstScene = SceneManager.GetActiveScene().buildIndex;
    }

    /// <summary>
    /// Removes and returns the redemptions of that reward, or null when there are none, and
    /// remembers the name.
    /// </summary>
    public UserInput[] GetRewardsByName(string name)
    {
        if (!rewardNames.Contains(name)) { rewardNames.Add(name); }

        List<UserInput> result = redemptions.FindAll(input => input.redeemed == name);
        if (result.Count == 0) return null;

        redemptions.RemoveAll(input => input.redeemed == name);
        return result.ToArray();
    }

    /// <summary>
    /// A redemption for a reward no scene has asked for is dropped.
    /// </summary>
    public void AddRedemption(UserInput input)
    {
        if (!rewardNames.Contains(input.redeemed)) return;
        redemptions.Add(input);
    }

    /// <summary>
    /// Loads the next scene in build order; the check ends when that is the scene it began in.
    /// </summary>
    public void CheckAllScenes()
    {
        int next = (SceneManager.GetActiveScene().buildIndex + 1) % SceneManager.sceneCountInBuildSettings;
        if (next == firstScene) { checkingScenes = false; }
        SceneManager.LoadScene(next);
    }
}
