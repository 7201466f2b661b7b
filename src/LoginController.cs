using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The log-in step: once connected, a username and "Log In" start the question screen for a new
/// user, who is written to the database and checked in from then on.
/// </summary>
public class LoginController : MonoBehaviour
{
    public TMP_InputField usernameField;
    public Button loginButton;
    public DatabaseAccessor database;
    public FlipChartController flipChart;

    void Update()
    {
        // The question screen needs the game state the server spawns.
        loginButton.interactable = NetworkClient.isConnected && GameObject.Find("GameStateInterface(Clone)") != null;
    }

    public void LogIn()
    {
        database.gameObject.SetActive(true);
        database.Init();

        User user = new User();
        user.AssignUniqueID();
        user.username = usernameField.text;
        database.LogUsername(user.username, user.uniqueID);

        gameObject.SetActive(false);
        flipChart.gameObject.SetActive(true);
        flipChart.Init(user);
        flipChart.LoadStart();
    }
}
