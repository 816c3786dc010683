/*
 * Hides the login menu once LoginController reports the app initialized.
 */
using UnityEngine;

public class LoginScreenVisibility : MenuVisibility
{

    protected override void Start()
    {
        LoginController.OnAppInitialized += HideMenu;
    }
 
}
