/*
 * Drives one player's ranking screen through a sequence of pages, each page pairing a question
 * with a round. The current page index advances only in LoadNextPage, and every step reads
 * gameState's per-page lists (question IDs, rounds, rankings, settings) by that index. A page is
 * loaded and the player reorders tiles until submitting or until the timer runs out. The ranking
 * is sent through player, an optional follow-up question is shown, and then the end screen, the
 * next page or a wait screen follows. While waiting, Update polls gameState until its active page
 * passes the current one, and animator parameters keep the visual states in step with these calls.
 */
using System;
using UnityEngine.UI;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI.Extensions;
using Mirror;

public class FlipChartController : MonoBehaviour
{
    // rounds start at 0, page 0 is page one
    [SerializeField] int currentPage = -1;

    [Header("Object References")]
    public Question currentQuestion;
    /// <summary>
    /// One entry per question ID, holding the player's latest submitted ranking for that question;
    /// later rounds of the same question read it back as their starting order.
    /// </summary>
    List<List<string>> lastResponsesToQuestions = new List<List<string>>();
    /// <summary>
    /// Set in UpdatePageVariables only for rounds after the first; in round 0 it keeps whatever the
    /// previous page left.
    /// </summary>
    List<string> userResponsesToLastRound;
    /// <summary>
    /// The group order for the current page. It is the list itself in round 0 and the target of the
    /// round-transition animation afterwards.
    /// </summary>
    List<string> newPageOrder;

    [Header("In Game References")]
    RoundCounterController counterController;
    InstructionController instructionController;
    public GameStateInterface gameState;
    public DatabaseAccessor database;
    public Player player;
    public User user;
    public Color background;

    [Header("Preset References")]
    public bool useFlipsByDefault = false;
    public List<string> exampleQuestionDesiredOrder;
    public QuestionSettings exampleQuestion;
    public ListController listController;
    public CounterController arrowCounter;
    public TimerController timer;
    public TMP_Text questionFrontText;
    public TMP_Text questionBackText;
    public GameObject endPanel;
    public WaitScreenController waitScreen;
    public Transform scrollViewTransform;
    public ButtonController buttonController;
    public NewRoundScreenController newRoundScreen;
    public GroupCursorController groupCursor;
    public GameObject disableUIScreen;
    public FollowUpScreenController followUpScreen;

    Animator animator;

    public AudioClip flipSound;
    AudioSource audioSource;

    public GlassPaneController glassPane;
    public ProgressBarController progressBar;

    /// <summary>
    /// Must run before Update or any page call, because it fills the child controllers, gameState,
    /// animator and audioSource that they use; if a named scene object is absent, Find returns null
    /// and the GetComponent call throws.
    /// </summary>
    public void Init(User u)
    {
        user = u;
        counterController = GetComponentInChildren<RoundCounterController>();
        counterController.Init();
        instructionController = GetComponentInChildren<InstructionController>();
        instructionController.Init();
        gameState = GameObject.Find("GameStateInterface(Clone)").GetComponent<GameStateInterface>();
        animator = GetComponent<Animator>();
        waitScreen.gameObject.SetActive(false);
        audioSource = GameObject.Find("Audio Source").GetComponent<AudioSource>();
    }

    void Update()
    {
        // transition next page if the server lets us
        if (waitScreen.gameObject.activeSelf && NextPageReady())
        {
            animator.SetBool("Waiting For Responses", false);
            LoadNextPage();
        }
        // When time runs out the ranking is submitted automatically, the same path as a manual
        // submit.
        if (timer.IsFinished())
        {
            timer.Stop();
            SubmitRanking();
        }
    }
    

    // updates the cached reference to the player instance with authority
    public void SetupPlayerReference(Player p)
    {
        player = p;
    }

    // sets up the example question used in the tutorial
    public async void LoadStart()
    {
        listController.Init(exampleQuestion.objects, false, useFlipsByDefault);
        arrowCounter.Init(exampleQuestion.flipsPerRound[0], false);
        currentPage = -1;
        timer.Init(1, true);

        SetInstructionView();
        scrollViewTransform.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -500);
        questionFrontText.text = exampleQuestion.text;
        counterController.frontText.text = "Example Question";

        instructionController.SetOverviewInstructions();
        buttonController.DisableAllButtons();
        scrollViewTransform.GetComponent<ScrollRect>().enabled = false;

        await AwaitSeconds(.5f);
    }

    /// <summary>
    /// Hands the example tiles, their objects and the desired order to groupCursor's demonstration,
    /// then switches to the second tutorial text and fires the Animate trigger.
    /// </summary>
    public void ShowExampleReorder()
    {
        groupCursor.SetMode(CursorMode.cursor);
        groupCursor.DemonstrateReorder(listController.GetListElements(), exampleQuestion.objects, exampleQuestionDesiredOrder, buttonController.beginButton, animator);

        instructionController.SetOverviewInstructions2();
        animator.SetTrigger("Animate");
    }

    // begin-button loads page 0
    public async void LoadQuestion(int pageID)
    {
        animator.SetTrigger("Begin");
        await AwaitSeconds(1.75f);

        scrollViewTransform.GetComponent<ScrollRect>().enabled = true;
        listController.Init(gameState.pageRankings[pageID], gameState.showPoints, gameState.sessionSettings.useFlips);
        arrowCounter.Init(gameState.GetPageFlips(pageID), gameState.sessionSettings.useFlips);

        // Set one below pageID because LoadNextPage increments first; pageID 0 gives -1, which
        // then becomes 0.
        currentPage = pageID - 1;
        LoadNextPage();
    }

    /// <summary>
    /// Builds a new order by repeatedly taking a random item from among the first maxMovement items
    /// still left (the int Range upper bound is exclusive), so no item moves ahead by more than
    /// maxMovement - 1 places. With maxMovement equal to the count it is a full shuffle, and with 1
    /// the order is unchanged. For example, with [A,B,C] and maxMovement 2, the first pick is A or
    /// B and the next comes from the first two remaining. The work is done on a copy, so
    /// elementOrder itself is not changed.
    /// </summary>
    public List<string> RandomizeOrder(List<string> elementOrder, int maxMovement)
    {
        var shuffled = new List<string>();
        var original = new List<string>(elementOrder);
        for (int i = 0, n = original.Count; i < n; i++)
        {
            int index = UnityEngine.Random.Range(0, Mathf.Min(maxMovement, n - i));
            shuffled.Add(original[index]);
            original.RemoveAt(index);
        }
        return shuffled;
    }

    /// <summary>
    /// Chooses what follows a submitted page: the end screen if gameState reports the run finished
    /// at this page, the next page if the active page has already moved past it, otherwise the wait
    /// screen that Update polls.
    /// </summary>
    void FinishQuestion()
    {
        Debug.Log("Ranking Logged.");
        if (gameState.IsFinished(currentPage)) LoadEndScreen();
        else if (NextPageReady()) LoadNextPage();
        else EnterWaitScreen();
    }

    /// <summary>
    /// Sends the follow-up answers tagged with the current page, then, after the awaited delay,
    /// continues the same way SubmitRanking does when there is no follow-up.
    /// </summary>
    public async void SubmitConfidencePage()
    {
        List<float> responses = followUpScreen.GetResponses();
        ConfidenceResponse confidence = new ConfidenceResponse(currentPage, user, responses);
        player.LogConfidenceMessage(confidence);
        animator.SetTrigger("Submit Confidence");
        await AwaitSeconds(1f);

        FinishQuestion();
        followUpScreen.gameObject.SetActive(false);
    }

    public void SubmitRanking()
    {
        timer.Stop();

        // Any drag still in progress is cancelled first, so no tile is left mid-move when the list
        // is read.
        foreach (ReorderableListElement element in transform.GetComponentsInChildren<ReorderableListElement>())
        {
            element.MaybeCancelDrag();
        }

        listController.LogMoveNextFrame();
        List<string> userRanking = listController.moveHistory.GetCurrentMove();
        // Pads the cache until the question ID is a valid index. For example, with 1 entry and
        // question ID 2, two empty lists are added.
        while (!(lastResponsesToQuestions.Count > gameState.pageQuestionIDs[currentPage]))
        {
            lastResponsesToQuestions.Add(new List<string>());
        }
        Debug.Log($"Submitting User Ranking: {user.username}, {lastResponsesToQuestions.Count}, {gameState.pageQuestionIDs[currentPage]}");
        lastResponsesToQuestions[gameState.pageQuestionIDs[currentPage]] = userRanking;
        QuestionResponse response = new QuestionResponse(currentPage, user, userRanking, listController.moveHistory.GetMoveHistory()[0]);
        player.LogRankingMessage(response);

        // Both animator values are set before the Submit Ranking trigger, so the transition it
        // fires can branch on them.
        animator.SetInteger("Follow Up Question Type", (int)gameState.sessionSettings.followUpQuestion);
        animator.SetBool("Show Confidence Question", gameState.sessionSettings.followUpQuestion != FollowUpQuestionType.none);
        animator.SetTrigger("Submit Ranking");

        if (gameState.sessionSettings.followUpQuestion == FollowUpQuestionType.none)
        {
            FinishQuestion();
        }
        else
        {
            followUpScreen.gameObject.SetActive(true);
            Debug.Log("Played Reset");
            // top sends the first item, topBot the first and last, and scaledRanking the whole
            // list; the first two need userRanking to be non-empty.
            if (gameState.sessionSettings.followUpQuestion == FollowUpQuestionType.top)
            {
                followUpScreen.EnableTopQuestion(userRanking[0], gameState.pageSettings[currentPage].rankingType);
            }
            else if (gameState.sessionSettings.followUpQuestion == FollowUpQuestionType.topBot)
            {
                followUpScreen.EnableTopAndBotQuestion(userRanking[0], userRanking[userRanking.Count - 1], gameState.pageSettings[currentPage].rankingType);
            }
            else if (gameState.sessionSettings.followUpQuestion == FollowUpQuestionType.scaledRanking)
            {
                followUpScreen.EnableScaledRanking(userRanking);
            }
        }
    }

    public void LoadConfidenceQuestion()
    {

    }

    /// <summary>
    /// True once gameState's active page index is past the page now shown; with currentPage at -1,
    /// any active page of 0 or above qualifies.
    /// </summary>
    bool NextPageReady()
    {
        return (gameState.activePageID > currentPage);
    }

    void EnterWaitScreen()
    {
        animator.SetBool("Waiting For Responses", true);
        timer.Stop();
        waitScreen.SetActive(true, gameState);
        // Counts responses to the page after the active one and shows how many more are needed to
        // reach minResponsesToNextRound; for example, a minimum of 5 with 3 in shows 2.
        int numResponses = gameState.GetNumResponsesToPage(gameState.activePageID + 1);
        waitScreen.UpdateWaitScreenText(gameState.minResponsesToNextRound - numResponses);
    }

    /// <summary>
    /// Deactivating this object also stops its Update loop.
    /// </summary>
    void LoadEndScreen()
    {
        endPanel.SetActive(true);
        gameObject.SetActive(false);
    }

    IEnumerator AwaitSeconds(float time)
    {
        yield return new WaitForSeconds(time);
    }

    /// <summary>
    /// Called only for pages after the first, because it reads the previous page's round. The round
    /// counter changes only when the round differs, with the old round on the back and the new one
    /// on the front.
    /// </summary>
    void SetQuestionAndCounterTexts()
    {
        buttonController.DisableAllButtons();
        questionFrontText.text = $"Q{gameState.pageQuestionIDs[currentPage] + 1}: {gameState.pageSettings[currentPage].text}";
        if (gameState.pageRounds[currentPage - 1] != gameState.pageRounds[currentPage])
        {
            counterController.SetBackText(gameState.pageRounds[currentPage - 1]);
            counterController.SetFrontText(gameState.pageRounds[currentPage]);
        }
    }

    /// <summary>
    /// For a later round the starting list is the player's own stored ranking for this question, so
    /// SubmitRanking must already have stored an entry at this question ID.
    /// </summary>
    void UpdatePageVariables()
    {
        newPageOrder = gameState.GetPageRanking(currentPage, user);
        if (gameState.pageRounds[currentPage] > 0)
        {
            userResponsesToLastRound = lastResponsesToQuestions[gameState.pageQuestionIDs[currentPage]];
        }
        animator.SetInteger("Round ID", gameState.pageRounds[currentPage]);
    }
    /// <summary>
    /// Because this is async void, LoadNextPage moves on to SetFlipChartContext as soon as this
    /// reaches an await that has not completed, so the list can be rebuilt before the texts and
    /// timer here are updated.
    /// </summary>
    async void SetPageContext()
    {
        if (currentPage > 0)
        {
            if (gameState.pageRounds[currentPage] != gameState.pageRounds[currentPage - 1])
            {
                animator.SetTrigger("Show New Round");
                await AwaitSeconds(.75f);
            }
            SetQuestionAndCounterTexts();
        }

        else
        {
            // The first page also sizes the progress bar to the page count and has no previous
            // round to compare against.
            progressBar.Init(gameState.pageSettings.Count);
            questionFrontText.text = $"Q{gameState.pageQuestionIDs[currentPage] + 1}: {gameState.pageSettings[currentPage].text}";
            counterController.SetFrontText(gameState.pageRounds[currentPage]);
        }
        progressBar.UpdateProgress(currentPage);
        SetInstructionsPage1();
        timer.Init(gameState.maxTime, true);
        timer.UpdateDisplay();

        waitScreen.gameObject.SetActive(false);
    }

    /// <summary>
    /// Round 0 starts from the group's page order. Later rounds start from the player's own last
    /// answer, which AnimateRoundTransition then moves toward newPageOrder.
    /// </summary>
    void SetFlipChartContext()
    {
        arrowCounter.Init(gameState.GetPageFlips(currentPage), gameState.sessionSettings.useFlips);
        if (gameState.pageRounds[currentPage] > 0)
        {
            listController.LoadNewList(userResponsesToLastRound, gameState.showPoints); // Load list with user's last response
        }
        else
        {
            listController.LoadNewList(newPageOrder, gameState.showPoints);
        }
    }

    // loads next page
    async void LoadNextPage()
    {
        // Order matters: the page variables must be read before the two context methods, which use
        // newPageOrder and userResponsesToLastRound.
        currentPage++;

        UpdatePageVariables(); // read page info from game state
        SetPageContext();
        SetFlipChartContext();
    }

    /// <summary>
    /// Round 0 has no earlier answer to animate from. Otherwise the timer pauses and scrolling and
    /// the flip limit are switched off, so the cursor can move tiles from the player's last answer
    /// to the group order; the get-started button is made non-interactable. GetStartedOnNewRound
    /// restores these settings.
    /// </summary>
    public void AnimateRoundTransition()
    {
        if (gameState.pageRounds[currentPage] == 0)
        {
            return;
        }

        timer.Pause(true);
        scrollViewTransform.GetComponent<ScrollRect>().enabled = false;
        listController.enforceFlipLimit = false;

        groupCursor.SetMode(CursorMode.gantry);
        groupCursor.ReorderList(listController.GetListElements(), userResponsesToLastRound, newPageOrder, buttonController.getStartedButton, animator, 1);
        buttonController.getStartedButton.interactable = false;
    }

    public void ShowGroupRanking()
    {
        animator.SetTrigger("Show Group Ranking");
        AnimateRoundTransition();
        if (gameState.sessionSettings.useFlips)
        {
            instructionController.SetPolledInstructions2();
        }
        else
        {
            // Without flips, the group's move count is derived from the cursor path as (points -
            // 2) / 8 with integer division, so 26 points give 3; a result of 0 or less keeps the
            // count stored by SetPolledInstructions1.
            instructionController.SetPolledInstructions2((groupCursor.trajectoryQueue.trajectory.Count - 2) / 8);
        }
    }

    /// <summary>
    /// Hands control back after the round transition: the flip limit is re-enabled, the list is
    /// reloaded in its current order, and then the timer, buttons and scrolling are brought back.
    /// </summary>
    public void GetStartedOnNewRound()
    {
        listController.enforceFlipLimit = true;
        listController.LoadNewList(listController.GetCurrentOrder(), gameState.showPoints);
        listController.UpdateFlipCount(false);
        timer.transform.parent.gameObject.SetActive(true);
        scrollViewTransform.GetComponent<ScrollRect>().enabled = true;
        scrollViewTransform.GetComponent<ReorderableList>().IsDraggable = true;

        animator.SetTrigger("Expand");
        buttonController.EnableControlButtons();
        timer.Init(gameState.maxTime, false);
        instructionController.ToggleInstructions(false);
        disableUIScreen.SetActive(false);
    }

    public void SetInstructionView()
    {
        // The timer is hidden through its parent object, so the instruction panel takes its place.
        timer.transform.parent.gameObject.SetActive(false);
        instructionController.ToggleInstructions(true);
    }

    public void SetInstructionsPage1()
    {
        // after first page, leave instructional text box unchanged until round transition animation finishes
        SetInstructionView();

        if (gameState.pageRounds[currentPage] > 0)
        {
            // The number of moves between the user's last answer and the new group order. It is
            // shown to the user later through SetPolledInstructions2.
            int flipsMadeToUserRanking = ListController.CalculateFlips(userResponsesToLastRound, newPageOrder);

            string message = "USER RANKING OLD: ";
            foreach (string s in userResponsesToLastRound)
            {
                message += $"\n   {s}";
            }
            message += "\n\n New: ";
            foreach (string s in newPageOrder)
            {
                message += $"\n   {s}";
            }
            message += $"\n\n num Flips total: {flipsMadeToUserRanking}";
            Debug.Log(message);

            instructionController.SetPolledInstructions1(gameState.pageRounds[currentPage], gameState.GetNumResponsesInAggregation(currentPage), newPageOrder, gameState.GetPageFlips(currentPage), flipsMadeToUserRanking);
        }
        else
        {
            instructionController.SetDefaultInstructions(gameState.GetPageFlips(currentPage));
        }
    }

    /// <summary>
    /// Round 0 gets a full shuffle of the page ranking, because maxMovement equals the count; later
    /// rounds reuse the ranking of the last page that showed the same question.
    /// </summary>
    List<string> GetPageOrder(int pageID)
    {
        if (gameState.pageRounds[pageID] == 0)
        {
            return RandomizeOrder(gameState.pageRankings[pageID], gameState.pageRankings[pageID].Count);
        }
        else
        {
            int prevPageID = gameState.FindLastInstanceOfQuestion(pageID);
            return gameState.pageRankings[prevPageID];
        }
    }

    void PlayFlipSound()
    {
        // PlayOneShot on the scene AudioSource found in Init lets overlapping flip sounds play
        // without cutting each other off.
        audioSource.PlayOneShot(flipSound);
    }
}
