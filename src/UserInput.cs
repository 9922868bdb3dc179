/*
 * One entry for a scene: who sent it, its text, and the title of the channel-point reward it was
 * redeemed with ("" for inputs typed in the app).
 */
public class UserInput
{
    public string user;
    public string text;
    public string redeemed;

    public UserInput(string _user, string _text, string _redeemed = "")
    {
        user = _user;
        text = _text;
        redeemed = _redeemed;
    }
}
