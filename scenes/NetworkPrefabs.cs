using Mirror;
using UnityEngine;

/// <summary>
/// The network manager object and the prefabs it spawns, shared by the participant and moderator
/// scenes: the Player (NetworkIdentity, Player, Messager), GameStateInterface and DatabaseAccessor,
/// the last two also under Resources.
/// </summary>
public static class NetworkPrefabs
{
    public static NewNetworkManager Build(string name)
    {
        GameObject player = new GameObject("Player", typeof(NetworkIdentity), typeof(Player), typeof(Messager));
        GameObject gameState = new GameObject("GameStateInterface", typeof(NetworkIdentity), typeof(GameStateInterface));
        GameObject database = new GameObject("DatabaseAccessor", typeof(NetworkIdentity), typeof(DatabaseAccessor));
        EngineLoop.MakePrefab(player);
        Resources.Register("GameStateInterface", gameState);
        Resources.Register("DatabaseAccessor", database);

        GameObject managerObject = new GameObject(name);
        NewNetworkManager manager = managerObject.AddComponent<NewNetworkManager>();
        manager.playerPrefab = player;
        manager.spawnPrefabs.Add(gameState);
        manager.spawnPrefabs.Add(database);
        return manager;
    }
}
