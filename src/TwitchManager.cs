/*
 * The scene's link to Twitch: every frame it takes the redemptions of its reward from the
 * RedemptionsManager and hands each to rewardEvent.
 */
using UnityEngine;
using UnityEngine.Events;

public class TwitchManager : MonoBehaviour
{
    public string rewardName = "";
    public UnityEvent<UserInput> rewardEvent = new UnityEvent<UserInput>();
    private RedemptionsManager redemptions;

    private void Update()
    {
        if (!redemptions) { redemptions = FindObjectOfType<RedemptionsManager>(); }

        UserInput[] inputs = redemptions.GetRewardsByName(rewardName);
        if (inputs == null) return;

        foreach (UserInput input in inputs)
        {
            rewardEvent.Invoke(input);
        }
    }

    /// <summary>
    /// The signed-in login; false and "" when nobody is signed in.
    /// </summary>
    public bool GetUserName(out string user)
    {
        if (!redemptions) { redemptions = FindObjectOfType<RedemptionsManager>(); }
        user = redemptions.login;
        return user != "";
    }
}
