using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The participant scene: the network manager with its HUD (Host, Client or Server Only), the main
/// camera and the audio source.
/// </summary>
public static class ParticipantScene
{
    public static NewNetworkManager Build()
    {
        NewNetworkManager manager = NetworkPrefabs.Build("NetworkManager");
        manager.gameObject.AddComponent<NetworkHUD>();
        GameObject camera = new GameObject("Main Camera", typeof(Camera));
        camera.tag = "MainCamera";
        new GameObject("Audio Source", typeof(AudioSource));
        new GameObject("EventSystem", typeof(EventSystem));
        return manager;
    }
}
