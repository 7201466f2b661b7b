using UnityEngine;
using Mirror;

public class NetworkHUD : NetworkManagerHUD
{

    NetworkManager manager;

    void Awake()
    {
        // The NetworkManager must sit on the same GameObject, or the buttons below have no manager
        // to call.
        manager = GetComponent<NetworkManager>();
    }

    /// <summary>
    /// Shows the start buttons until it is connected or serving, then the status; and the stop buttons.
    /// </summary>
    void OnGUI()
    {
        // Start buttons show only when there is neither a connected client nor an active server.
        if (!NetworkClient.isConnected && !NetworkServer.active)
        {
            StartButtons();
        }
        else
        {
            StatusLabels();
        }
        // Drawn every frame. It shows nothing when neither a client nor a server is running.
        StopButtons();
    }

    // Copy Paste of a Mirror function, used to create 
    // button in place of OnGui logic of a log-in screen
    void StartButtons()
    {
        // NetworkClient.active is already true while connecting, so during a connection attempt
        // the cancel branch shows instead.
        if (!NetworkClient.active)
        {
            if (Application.platform != RuntimePlatform.WebGLPlayer)
            {
                if (GUILayout.Button("Host (Server + Client)"))
                {
                    manager.StartHost();
                }
            }

            GUILayout.BeginHorizontal();

            if (GUILayout.Button("Client"))
            {
                manager.StartClient();
            }

            // Edited in place each frame. StartClient reads whatever address is in the field at
            // that moment.
            manager.networkAddress = GUILayout.TextField(manager.networkAddress);

            GUILayout.EndHorizontal();

            // cant be a server in webgl build
            if (Application.platform == RuntimePlatform.WebGLPlayer)
            {
                GUILayout.Box("(  WebGL cannot be server  )");
            }
            else
            {
                if (GUILayout.Button("Server Only")) manager.StartServer();
            }
        }
        else
        {
            GUILayout.Label("Connecting to " + manager.networkAddress + "..");
            if (GUILayout.Button("Cancel Connection Attempt"))
            {
                manager.StopClient();
            }
        }
    }

    // Copy Paste of a Mirror function, used to create 
    // text in place of OnGui logic of a log-in screen
    void StatusLabels()
    {
        // server / client status message
        if (NetworkServer.active && NetworkClient.active)
        {
            // Host mode means the server and the client are both active.
            GUILayout.Label($"<b>Host</b>: running via {Transport.activeTransport}");
        }
        else if (NetworkServer.active)
        {
            GUILayout.Label($"<b>Server</b>: running via {Transport.activeTransport}");
        }
        else if (NetworkClient.isConnected)
        {
            GUILayout.Label($"<b>Client</b>: connected to {manager.networkAddress} via {Transport.activeTransport}");
        }
    }

    // Copy Paste of a Mirror function, used to create 
    // button in place of OnGui logic of a log-in screen
    void StopButtons()
    {
        // The host stop button appears only once the local client has actually connected.
        if (NetworkServer.active && NetworkClient.isConnected)
        {
            if (GUILayout.Button("Stop Host"))
            {
                manager.StopHost();
            }
        }
        else if (NetworkClient.isConnected)
        {
            if (GUILayout.Button("Stop Client"))
            {
                manager.StopClient();
            }
        }
        else if (NetworkServer.active)
        {
            if (GUILayout.Button("Stop Server"))
            {
                manager.StopServer();
            }
        }
    }
}
