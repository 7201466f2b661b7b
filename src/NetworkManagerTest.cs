using System;
using Mirror;
using UnityEngine;

public class NetworkManagerTest : NetworkManager
{
    [SerializeField]
    public DatabaseAccessor database;
    [SerializeField]
    public GameStateInterface gameState;

    public Transform leftRacketSpawn;
    public Transform rightRacketSpawn;
    GameObject ball;

    public override void OnServerAddPlayer(NetworkConnection conn)
    {
        // numPlayers does not yet count this connection. The first player spawns on the left, and
        // every later player on the right.
        Transform start = numPlayers == 0 ? leftRacketSpawn : rightRacketSpawn;
        GameObject player = Instantiate(playerPrefab, start.position, start.rotation);
        NetworkServer.AddPlayerForConnection(conn, player);

        // The count now includes this player, so the ball spawns when the second player joins. A
        // third player does not trigger another ball.
        if (numPlayers == 2)
        {
            // Looked up by the name "Ball", so that prefab must be in spawnPrefabs.
            ball = Instantiate(spawnPrefabs.Find(prefab => prefab.name == "Ball"));
            NetworkServer.Spawn(ball);
        }
    }

    // Invoked on the server when a client disconnects
    public override void OnServerDisconnect(NetworkConnection conn)
    {
        // Any single disconnect tears down the ball and the server objects for every remaining
        // player.
        if (ball != null) NetworkServer.Destroy(ball);
        if (database != null) NetworkServer.Destroy(database.gameObject);
        if (gameState != null) NetworkServer.Destroy(gameState.gameObject);
        base.OnServerDisconnect(conn);
    }

    // ----- Functions required for setting up server components we can access ------- //
    void InitializeDatabaseAccessor()
    {
        // Instantiates and Initializes a Database Accessor
        UnityEngine.Object prefab = Resources.Load("DatabaseAccessor");
        this.database = Instantiate((GameObject)prefab).GetComponent<DatabaseAccessor>();
        // Spawned before Init, so clients receive the object before it is initialized.
        NetworkServer.Spawn(this.database.gameObject);

        Debug.Log(String.Format("Initializing Database Accessor: {0}", this.database));

        this.database.Init();
    }

    void CreateGameStateInterface()
    {
        // Instantiates and Initializes a Game State Interface
        UnityEngine.Object prefab = Resources.Load("GameStateInterface");
        this.gameState = Instantiate((GameObject)prefab).GetComponent<GameStateInterface>();
        NetworkServer.Spawn(this.gameState.gameObject);

        Debug.Log(String.Format("Loaded Game State Interface: {0}", this.gameState));
    }

    // ----- Functions required to handle messages we receive ----- //
    void RegisterHandlers()
    {
        // Server only registers for this message
        NetworkServer.RegisterHandler<Messager.RankingMessage>(OnServerGetRanking);
        Debug.Log("Registered Message Handlers on Server");
    }

    void OnServerGetRanking(NetworkConnection conn, Messager.RankingMessage msg)
    {
        Debug.Log(String.Format("Server Received Score from: {0}\nMessage: {1}", conn, msg));
        // Pack all of the information into a response, and add it to the game state,
        // which automatically checks for whether or not it's time to uplooad, and 
        // if so, uploads it.
        QuestionResponse response = new QuestionResponse(msg.round, msg.user, msg.ranking, msg.shownRanking);
        AddNewResponseToQuestion(response);
    }

    void AddNewResponseToQuestion(QuestionResponse qR)
    {
        // Pack all of the information into a response, and add it to the game state,
        // which automatically checks for whether or not it's time to uplooad, and 
        // if so, uploads it.
        gameState.AddResponse(qR);
    }
}
