/*
 * Drives a moderator view that watches a running session. Start connects as a network client and
 * creates an observer user with a unique ID. Each frame, Update searches by name for the spawned
 * GameStateInterface until it finds one. After that, it refreshes one detail row per page from the
 * game state's parallel page lists and shows the online user count.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;

public class ModeratorController : MonoBehaviour
{
    [Header("Object References")]
    public List<Question> questions;


    [Header("In Game References")]
    public GameStateInterface gameState;
    public DatabaseAccessor database;
    public Player player;
    [SerializeField]
    User user;
    public NewNetworkManager network;

    public Transform listContentParent;
    public GameObject questionDetailViewPrefab;

    public TMP_Text subheader;

    [SerializeField]
    List<QuestionDetailViewController> listElements;

    void Start()
    {
        network.StartClient();
        listElements = new List<QuestionDetailViewController>();
        user = new User();
        user.AssignUniqueID();
        user.username = "moderator-observer";
    }


    void Update()
    {
        if (gameState == null)
        {
            TryFindGameState();
        } else
        {
            MaybeUpdateDisplay();
        }
    }

    public void TryFindGameState()
    {
        GameObject g = GameObject.Find("GameStateInterface(Clone)");
        if (g != null)
        {
            gameState = g.GetComponent<GameStateInterface>();
        }
    }

    private void MaybeUpdateDisplay()
    {
        // Rows are created only as pageSettings grows and are never removed. The question ID,
        // round and page are shown one-based. pageQuestionIDs, pageRounds and
        // responsesReceivedToPage are indexed by the same i, so they must be at least as long as
        // pageSettings.
        for (int i = 0; i < gameState.pageSettings.Count; i++)
        {
            if (listElements.Count <= i)
            {
                GameObject g = Instantiate(questionDetailViewPrefab, listContentParent);
                QuestionDetailViewController q = g.GetComponent<QuestionDetailViewController>();
                listElements.Add(q);
            }
            listElements[i].SetQuestionDetails(gameState.pageSettings[i].text, gameState.pageQuestionIDs[i] + 1, gameState.pageRounds[i] + 1, i + 1, gameState.responsesReceivedToPage[i]);
        }

        // The count shown is numUsers minus one.
        subheader.text = "Moderator Interface    |    Users Online: " + (gameState.numUsers - 1);
    }
}
