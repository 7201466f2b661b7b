using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

// Script used mostly for the server functionality
public class NetworkAccessor : NetworkManager
{
    // -- References -- //
    [SerializeField]
    public DatabaseAccessor database;
    [SerializeField]
    public GameStateInterface gameState;

    /// <summary>
    /// Keyed by conn.identity.ToString(). Adding and removing must use the same form or entries
    /// will not match.
    /// </summary>
    public List<String> connectedUsers;

    public override void OnStartClient()
    {
        Debug.Log("OnStartClient");
        base.OnStartClient();

        // Write a string to contain the visibility information
        String visibles = String.Format("OnStartClient:\nNum Objects Observing: {0}\n\nObjects: ", NetworkClient.connection.observing.Count);
        foreach (NetworkIdentity v in NetworkClient.connection.observing)
        {
            visibles += String.Format("\n   {0}, {1}, {2}", v.name, v.netId, v.observers.Count);
        }
        Debug.Log(visibles);
    }

    public override void OnStartServer()
    {
        Debug.Log("Starting Server. ");
        // The base call runs first. The spawning in CreateGameStateInterface depends on the server
        // already running.
        base.OnStartServer();

        // Initializing game state interface must happen before
        // database accessor is initialized, as it relies on game
        // state to exist in order to access game information
        CreateGameStateInterface();
        // The database accessor is not spawned, so it exists only on the server.
        InitializeDatabaseAccessor();
        RegisterHandlers();
    }

    void InitializeDatabaseAccessor()
    {
        // Instantiates and Initializes a Database Accessor
        UnityEngine.Object prefab = Resources.Load("DatabaseAccessor");
        this.database = Instantiate((GameObject)prefab).GetComponent<DatabaseAccessor>();

        Debug.Log(String.Format("Initializing Database Accessor: {0}", this.database));

        this.database.Init();
    }

    void CreateGameStateInterface()
    {
        // Instantiates and Initializes a Game State Interface
        UnityEngine.Object prefab = Resources.Load("GameStateInterface");
        this.gameState = Instantiate((GameObject)prefab).GetComponent<GameStateInterface>();
        // Spawned so that clients also get an instance of the game state.
        NetworkServer.Spawn(this.gameState.gameObject);

        Debug.Log(String.Format("Loaded Game State Interface: {0}", this.gameState));
    }

    void RegisterHandlers()
    {
        // RankingMessage is the only message given a server handler here.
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

    public override void OnServerConnect(NetworkConnection conn)
    {
        Debug.Log(String.Format("OnServerConnect: Called on Server. {0}", conn));
        base.OnServerConnect(conn);
        Debug.Log(String.Format("user connected: {0}", conn));
    }

    public override void OnServerDisconnect(NetworkConnection conn)
    {
        Debug.Log(String.Format("OnServerDisconnect: Removing Connection {0}", conn));
        // A connection with no player object never reached connectedUsers, so there is nothing to
        // remove. The identity is read here, before the base call at the end of the method.
        if(conn.identity == null)
        {
            Debug.Log(String.Format("user disconnected: {0}", conn));
        } else
        {
            // Normal disconnect
            String userToRemove = conn.identity.ToString();

            // List.Remove drops only the first matching entry. It returns false without error if
            // the entry is absent.
            connectedUsers.Remove(userToRemove);
            Debug.Log(String.Format("Removed user: {0}\nTotal users: {1} ", userToRemove, connectedUsers.Count));
        }
        
        // Need to call base function.
        base.OnServerDisconnect(conn);
    }

    public override void OnServerAddPlayer(NetworkConnection conn)
    {
        Debug.Log(String.Format("OnServerAddPlayer: Adding Player {0}", conn));
        // The base call creates the player, and conn.identity is only set after it.
        base.OnServerAddPlayer(conn);
        String visibles = String.Format("OnServerAddPlayer: Added Player {0}\nNum Objects Observing: {1}\n\nObjects: ", conn, conn.observing.Count);
        foreach (NetworkIdentity v in conn.observing)
        {
            visibles += String.Format("\n   {0}, {1}, {2}", v.name, v.netId, v.observers.Count);
        }
        Debug.Log(visibles);
        // This uses the same string form that OnServerDisconnect removes.
        String userToAdd = conn.identity.ToString();
        connectedUsers.Add(userToAdd);
        Debug.Log(String.Format("Player Logged in: {0}\nTotal users: {1} ",userToAdd, connectedUsers.Count));
    }

    public override void OnClientConnect(NetworkConnection conn)
    {
        base.OnClientConnect(conn);

        Debug.Log("OnClientConnect");

        String visibles = String.Format("OnClientConnect: Added Player {0}\nNum Objects Observing: {1}\n\nObjects: ", conn, conn.observing.Count);
        foreach (NetworkIdentity v in conn.observing)
        {
            visibles += String.Format("\n   {0}, {1}, {2}", v.name, v.netId, v.observers.Count);
        }
        Debug.Log(visibles);
    }
}
