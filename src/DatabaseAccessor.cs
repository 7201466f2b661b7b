/*
 * Connects to the FirebaseAPI singleton once it reports ready, then loads the question set from
 * the "questionSet" path into qSet. On the server it also passes a PageQueue built from qSet to
 * the GameStateInterface. After LogUsername records a user, Update rewrites that user's record
 * under "users/" whenever fixedCheckIn signals a check-in. The other methods write question sets,
 * session backups and responses through firebase, which stays unassigned until ConnectToFirebase's
 * wait ends.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Mirror;
using Tamarin.FirebaseX;
using Tamarin.Common;
using UnityEngine;
using Newtonsoft.Json;

public class DatabaseAccessor : NetworkBehaviour
{
	public bool hasLoggedUsername =false;
    public User user;
	public bool ready = false;
    public FirebaseAPI firebase;
    public List<string> items;
    public List<Question> questions;
	public SessionSettings qSet = new SessionSettings();
	private FixedTimeCheckIn fixedCheckIn = new FixedTimeCheckIn();

    private int questionID;

    public Question currentQuestion;
    [SerializeField] private bool isModerator;

    public  void Init()
    {
        Debug.Log("Starting Database");
        ConnectToFirebase();
        DontDestroyOnLoad(this);
    }


    void Update()
    {
        // Check-ins are gated on hasLoggedUsername because user is only created in LogUsername.
        if (fixedCheckIn.ShouldCheckIn() && hasLoggedUsername)
        {
            UpdateUserInFirebase();
            // Resetting after the write starts the next check-in interval from now.
            fixedCheckIn.Reset();
        }
    }

    async void ConnectToFirebase()
    {
        // The instance is read only after it reports ready, so firebase is never assigned a
        // not-yet-ready API.
        await Waiter.Until(() => Singleton<FirebaseAPI>.Instance.ready);
        firebase = Singleton<FirebaseAPI>.Instance;

        Debug.Log("FIREBASE INITIALIZED EVENT");
            
        try
        {
            GetQuestionSet();
        }
        catch
        {
            Debug.LogError("Error Getting Questions");
        }
    }

    public void LogUsername(string username, string uniqueID)
    {
        user = new User();
        user.uniqueID = uniqueID;
        user.username = username;
        hasLoggedUsername = true;
        // Writes immediately instead of waiting for the next periodic check-in.
        UpdateUserInFirebase();
    }

    //for updating the user when login is clicked	
    public async void UpdateUserInFirebase()
    {
        // Stored as a UTC Windows file time, a count of 100-nanosecond ticks since 1601.
        user.lastSeenTime = DateTime.Now.ToFileTimeUtc();	
        // The record is keyed by username alone, so logins sharing a username write to the same
        // entry.
        await firebase.database.SetRawAsync("users/"+user.username, user);
    }

    public async Task<bool> UploadQuestionSet(SessionSettings questionSet)
    {
        string jsonQSet = JsonUtility.ToJson(questionSet);
        Debug.Log("Adding question object data: " + jsonQSet);
        await firebase.database.SetRawAsync("questionSet/", questionSet);
        Debug.Log("Pushed");
        return true;
    }

    public async void UploadGameState(List<QuestionResponse> qResponses, List<ConfidenceResponse> confResponses, string sessionID)
    {
        Debug.Log("Adding Game State Backup: " + sessionID);	
        // The session settings saved are the currently loaded qSet, not a parameter.
        await firebase.database.SetRawAsync("Sessions/"+sessionID + "/Session/", qSet);
        await firebase.database.SetRawAsync("Sessions/"+sessionID + "/QuestionResponses/", qResponses);	
        await firebase.database.SetRawAsync("Sessions/"+sessionID + "/ConfidenceResponses/", confResponses);	
        Debug.Log("GameState Save Success!");
    }

    public async void PostResponse(QuestionResponse userResponse, Question question)
    {
        // Read-modify-write: the stored response list for this question's text is fetched,
        // appended to and written back whole; a null result means nothing is stored yet, so an
        // empty ResponseStruct is started.
        var responsesString = await firebase.database.QueryAsync("responses/"+question.settings.text);
        Debug.Log(responsesString);
        ResponseStruct responses = responsesString == null ?
            new ResponseStruct()
            : JsonConvert.DeserializeObject<ResponseStruct>(responsesString);
        responses.responses.Add(userResponse);
        Debug.Log($"Adding question object data: {responses.responses}");
        await firebase.database.SetRawAsync("responses/"+question.settings.text+"/", responses);
        Debug.Log($"Adding question object data: {responses}");
    }

    public async void GetQuestionSet()
    {
        var result = await firebase.database.QueryAsync("questionSet");
        Debug.Log("Received Questions: " + result);

        qSet = JsonConvert.DeserializeObject<SessionSettings>(result);
        PageQueue qQueue = new PageQueue(qSet);

		// Index 1 requires the loaded set to hold at least two questions.
		questionID = 1;//start at one to skip introductions page
        currentQuestion = qSet.questions[questionID];
        Debug.Log($"Loaded Question: {currentQuestion}");

        // Only the server instance hands the queue to the game state.
        if (isServer)
        {
            Debug.Log("Trying to set question queue");	
            // Looks up the spawned object by its instantiated clone name.
            GameObject.Find("GameStateInterface(Clone)").GetComponent<GameStateInterface>().SetQuestionQueue(qQueue);
            Debug.Log("Set Question in GameStateInterface");
        }
    }

    private void MirrorProcessed() { }

    
}
