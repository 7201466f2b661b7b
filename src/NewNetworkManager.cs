using UnityEngine;
using Mirror;
using UnityEngine.SceneManagement;

/// <summary>
/// Mirror manager that creates the game state and database objects when the server starts, and
/// routes ranking and confidence messages into the game state.
/// </summary>
public class NewNetworkManager : NetworkManager
{
    public DatabaseAccessor database;
    public GameStateInterface gameState;

    /// Called from the Awake() method of the NetworkManager MonoBehaviour.<para/>

    public override void OnValidate()
    {
        base.OnValidate();
    }

    public override void Awake()
    {
        base.Awake();
        // Set after base.Awake, so it replaces any inspector value. Clients connect to this
        // machine.
        networkAddress = "localhost";
    }

    /// Called from the Start() method of the NetworkManager MonoBehaviour.<para/>

    public override void Start()
    {
        base.Start();
    }

    /// Called from the LateUpdate() method of the NetworkManager MonoBehaviour.<para/>

    public override void LateUpdate()
    {
        base.LateUpdate();
    }

    /// <summary>
    /// Called from the OnDestroy() method of the NetworkManager MonoBehaviour.
    /// </summary>
    public override void OnDestroy()
    {
        base.OnDestroy();
    }

    /// <summary>
    /// Called from the ConfigureHeadlessFrameRate() method of the NetworkManager MonoBehaviour.
    /// <para>Specific to a headless environment.</para>
    /// </summary>
    public override void ConfigureHeadlessFrameRate()
    {
        base.ConfigureHeadlessFrameRate();
    }

    /// <summary>
    /// Called from the OnApplicationQuit() method of the NetworkManager MonoBehaviour.
    /// </summary>
    public override void OnApplicationQuit()
    {
        base.OnApplicationQuit();
    }

    /* Server portion of public interface */

    /// <summary>
    /// Changes networkScene and triggers scene change for all network clients.
    /// <para>Serialization and delta compression are relatively expensive operations. Avoid changing scenes frequently, especially on frame rate-dependant update intervals. If you need to send state to all clients very often, consider doing it with messages and targeting specific network connections.</para>
    /// </summary>
    /// <param name="newSceneName">The name of the new scene.</param>
    public override void ServerChangeScene(string newSceneName)
    {
        base.ServerChangeScene(newSceneName);
    }


    /// <summary>
    /// Called on the server when a scene is completed loaded, when the scene load was initiated by the server.
    /// <para>The networkSceneName parameter provides the name of the new scene that was loaded.</para>
    /// </summary>
    /// <param name="newSceneName"></param>
    // when a SERVER loads a new scene
    public override void OnServerChangeScene(string newSceneName)
    {

    }

    /// <summary>
    /// Called on the server when a scene is completed loaded, when the scene load was initiated by the server with ServerChangeScene().
    /// </summary>
    /// <param name="sceneName">The name of the new scene.</param>
    public override void OnServerSceneChanged(string sceneName)
    {
    }

    /// <summary>
    /// Called from ClientChangeScene immediately before SceneManager.LoadSceneAsync is executed
    /// <para>This allows client to do work / cleanup / prep before the scene changes.</para>
    /// </summary>
    /// <param name="newSceneName">Name of the scene that's about to be loaded</param>
    /// <param name="sceneOperation">Scene operation that's about to happen</param>
    /// <param name="customHandling">true to indicate that scene loading will be handled through overrides</param>
    public override void OnClientChangeScene(string newSceneName, SceneOperation sceneOperation, bool customHandling)
    {
    }

    /// <summary>
    /// Called from ClientChangeScene immediately after SceneManager.LoadSceneAsync is executed
    /// <para>This allows client to do work / cleanup / prep after the scene changes.</para>
    /// </summary>
    public override void OnClientSceneChanged()
    {
        base.OnClientSceneChanged();
    }

    /// <summary>
    /// Called on the server when a client connects.
    /// <para>Unity calls this on the Server when a Client connects to the Server. Use an override to tell the NetworkManager what to do when a client connects to the server.</para>
    /// </summary>
    /// <param name="conn">Connection from client.</param>
    public override void OnServerConnect(NetworkConnection conn)
    {
    }

    public override void OnServerReady(NetworkConnection conn)
    {
        base.OnServerReady(conn);
    }

    // this is called after OnServerConnect or after NetworkServer.AddPlayerForConnection
    public override void OnServerAddPlayer(NetworkConnection conn)
    {
        // Uses a registered start position if there is one. Otherwise the prefab's own transform
        // is used.
        Transform startPos = GetStartPosition();
        GameObject player = startPos != null
            ? Instantiate(playerPrefab, startPos.position, startPos.rotation)
            : Instantiate(playerPrefab);

        // The connection id in the name tells players apart in the hierarchy.
        player.name = $"{playerPrefab.name} [connId={conn.connectionId}]";
        NetworkServer.AddPlayerForConnection(conn, player);
    }

    public override void OnServerDisconnect(NetworkConnection conn)
    {
        base.OnServerDisconnect(conn);
    }

    /// <summary>Called on server when transport raises an exception.NetworkConnection may be null. </summary>
    public override void OnServerError(NetworkConnection conn, System.Exception exception)
    {
    }

    /* Client portion of public interface */

    /// <summary>
    /// Called on the client when connected to a server.
    /// <para>Unity calls this on the Client when it connects to a Server. Use an override to tell the NetworkManager what to do when the client connects to the server.</para>
    /// </summary>
    public override void OnClientConnect()
    {
        base.OnClientConnect();
    }

    /// <summary>
    /// Called on clients when disconnected from a server.
    /// <para>Called on the client when it disconnects from the server. Override this function to decide what happens when the client disconnects.</para>
    /// </summary>
    public override void OnClientDisconnect()
    {
        base.OnClientDisconnect();
    }

    public override void OnClientNotReady()
    {
    }

    /// <summary>
    /// Called on clients when a network error occurs.
    /// </summary>
    public override void OnClientError(System.Exception exception)
    {
        // Client errors are only logged. Nothing is retried.
        Debug.Log(exception);
    }

    public override void OnStartHost()
    {
    }

    /// <summary>
    /// The order matters. The game state must exist before any handler is registered, because the
    /// handlers write straight into it. Base is not called.
    /// </summary>
    public override void OnStartServer()
    {
        CreateGameStateInterface();
        InitializeDatabaseAccessor();
        RegisterHandlers();
        
    }

    public override void OnStartClient()
    {
    }

    public override void OnStopHost()
    {
    }

    public override void OnStopServer()
    {
    }

    public override void OnStopClient()
    {
    }

    private void InitializeDatabaseAccessor()
    {
        // Both prefabs must sit under a Resources folder with these exact names and carry the
        // expected component.
        GameObject dbPrefab = (GameObject)Resources.Load("DatabaseAccessor");
        database = Instantiate<GameObject>(dbPrefab).GetComponent<DatabaseAccessor>();
        // Spawned before Init, so clients receive the object before it is initialised.
        NetworkServer.Spawn(database.gameObject);
        Debug.Log($"Initializing Database Accessor: {database}");
        database.Init();
    }

    private void CreateGameStateInterface()
    {
        GameObject gsiPrefab = (GameObject)Resources.Load("GameStateInterface");
        gameState = Instantiate<GameObject>(gsiPrefab).GetComponent<GameStateInterface>();
        NetworkServer.Spawn(gameState.gameObject);
        Debug.Log($"Loaded Game State Interface: {gameState}");
    }

    private void RegisterHandlers()
    {
        // With requireAuthentication set, Mirror drops these messages from connections that are
        // not authenticated.
        NetworkServer.RegisterHandler<Messager.RankingMessage>(OnServerGetRanking, true);
        NetworkServer.RegisterHandler<Messager.ConfidenceMessage>(OnServerGetConfidence, true);
        Debug.Log("Registered Message Handlers on Server");
    }

    /// <summary>
    /// Each ranking becomes one QuestionResponse for its round, with the shown order kept next to
    /// the submitted order.
    /// </summary>
    void OnServerGetRanking(NetworkConnection conn, Messager.RankingMessage msg)
    {
        Debug.Log($"Server Received Score from: {conn}\nMessage: {msg.ranking}, {DebugLogUtils.ListToItemizedString(msg.ranking)}");
        QuestionResponse qR = new QuestionResponse(msg.round, msg.user, msg.ranking, msg.shownRanking);
        AddNewResponseToQuestion(qR);
    }

    private void AddNewResponseToQuestion(QuestionResponse qR)
    {
        gameState.AddResponse(qR);
    }

    void OnServerGetConfidence(NetworkConnection conn, Messager.ConfidenceMessage msg)
    {
        Debug.Log($"Server Received Score from: {conn}\nMessage: {msg.confidence}, {DebugLogUtils.ListToItemizedString(msg.confidence)}");
        ConfidenceResponse confidence = new ConfidenceResponse(msg.round, msg.user, msg.confidence);
        AddNewConfidenceMeasurement(confidence);
    }

    private void AddNewConfidenceMeasurement(ConfidenceResponse confidence)
    {
        gameState.AddConfidence(confidence);
    }

}
