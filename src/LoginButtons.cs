using UnityEngine;
using Parse;
public class LoginButtons : MonoBehaviour 
{
	public void OnFacebookButtonClicked()
	{
        LoginController.LoginWithFacebook();
	}

    /// <summary>
    /// Raises the anonymous login click event.
    /// </summary>
	public void OnAnonymousLoginClicked()
	{
        LoginController.AnonymousParseLogin();
	}

}
