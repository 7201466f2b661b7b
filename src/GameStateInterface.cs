using Mirror;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GameStateInterface : NetworkBehaviour
{
    // Networked Declarations
    [SyncVar] public bool showPoints;
    [SyncVar] public int minResponsesToNextRound;
    [SyncVar] public int numPages;
    [SyncVar] public int activePageID;
    [SyncVar] public int maxTime = 45;
    [SyncVar] public int numUsers = 0;
    [SyncVar] public SessionSettings sessionSettings;

    // public declarations
    public string sessionID;
    public PageQueue pageQueue;
    public Question question;

    // SyncLists //
    public readonly SyncList<QuestionSettings> pageSettings = new SyncList<QuestionSettings>();
    public readonly SyncList<int> pageRounds = new SyncList<int>();
    public readonly SyncList<string> pageTexts = new SyncList<string>();
    public readonly SyncList<int> pageQuestionIDs = new SyncList<int>();
    public readonly SyncList<List<string>> pageRankings = new SyncList<List<string>>();

    public readonly SyncList<List<string>> userOrdersByQuestion = new SyncList<List<string>>();
    public readonly SyncList<int> responsesReceivedToPage = new SyncList<int>();
    public readonly SyncList<List<string>> localGroupRankingsByPage = new SyncList<List<string>>();

    // Initialize counter table for each set of responses to each question
    public readonly SyncList<int[]> itemRankCounter = new SyncList<int[]>();

    // data that is consistent across the whole session, stored by host

    public readonly SyncList<QuestionResponse> questionResponses = new SyncList<QuestionResponse>();
    public readonly List<ConfidenceResponse> confidenceResponses = new List<ConfidenceResponse>();

    // declarations
    private DatabaseAccessor database;

    public void Start()
    {
        if (!isServer)
            return;

        Debug.Log("Start: starting server.");

        // make sessionID by allocating the current time (FILE TIME!!)
        sessionID = DateTime.Now.ToFileTimeUtc().ToString();

        // update Database Reference
        database = GameObject.Find("DatabaseAccessor(Clone)").GetComponent<DatabaseAccessor>();
        question = database.currentQuestion;
    }
    private void Update()
    {
        if (!isServer)
            return;  // server only

        // updates the number of users every frame
        UpdateNumUsers();

        if ((Time.frameCount % 100) == 0)
        {
            Debug.Log(string.Format("Server is working, {0} seconds in, {1} frames", (int)Time.fixedTime, Time.frameCount));
        }
    }

    private void UpdateNumUsers()
    {
        int users = 0;
        // Counts only non-null entries, since Mirror's connections dictionary may contain null
        // values.
        foreach (var connection in NetworkServer.connections.Values)
        {
            if (connection != null)
                users += 1;
        }
        numUsers = users;
    }

    public void SetQuestion(Question q)
    {
        if (!isServer)
            return;

        Debug.Log("Server now setting question");
        question = q;
        ResetQuestionVariables();
    }

    public int GetPageFlips(int pageID)
    {
        // Looks up the flips for this page's round number, so flipsPerRound needs an entry for
        // every round number used.
        return pageSettings[pageID].flipsPerRound[pageRounds[pageID]];
    }

    public void SetQuestionQueue(PageQueue qQueue)
    {
        if(!isServer)
            return;

        Debug.Log("SetQuestionQueue: now running");

        // Initialize Question Queue
        this.pageQueue = qQueue;

        // SET NETWORK VARIABLES FOR THIS SERVER:
        this.sessionSettings = qQueue.settings;
        this.question = pageQueue.questions[0];
        this.showPoints = question.settings.showPoints;
        minResponsesToNextRound = sessionSettings.responsesPerRound;
        numPages = pageQueue.questions.Count;
        activePageID = 0;

        // Create List of QuestionSettings for setup
        pageSettings.Clear();
        foreach (Question q in qQueue.questions)
        {
            pageSettings.Add(q.settings);
        }

        // Create Unique list of questions and their order
        pageQuestionIDs.Clear();
        List<Question> uniqueQuestions = new List<Question>();
        foreach (Question q in qQueue.questions) {
            if (!uniqueQuestions.Contains(q))
                uniqueQuestions.Add(q);
            // Repeated questions are matched by reference. Each page gets the index of its
            // question's first appearance, so pages A,B,A map to 0,1,0.
            pageQuestionIDs.Add(uniqueQuestions.FindIndex(o => o == q));
        }

        // // Create rankings orders for each question, initial to true ordering of the objects
        pageRankings.Clear();
        for (int i = 0; i < numPages; i++) {
            pageRankings.Add(qQueue.questions[i].settings.objects);
        }

        // // Get order of human and AI rounds
        pageRounds.Clear();
        for (int i = 0; i < numPages; i++)
        {
            pageRounds.Add(qQueue.rounds[i]);
        }

        // Create response counters
        responsesReceivedToPage.Clear();
        for (int i = 0; i < numPages; i++) 
        {
            responsesReceivedToPage.Add(0);
        }

        // initialize hyperswarm datastructures
        userOrdersByQuestion.Clear();
        // One hyperswarm user list per question id, not per page, because rounds of the same
        // question share one user order.
        int maxQuestionID = pageQuestionIDs.Max();
        // Create hyperswarm lists to store question orders (may not need all of them if human computation condition is 1st)
        for (int i = 0; i <= maxQuestionID; i++)
        {
            userOrdersByQuestion.Add(new List<string>());
        }

        // Create hyperswarm lists to store local group orders for each round
        localGroupRankingsByPage.Clear();
        for (int i = 0; i < numPages; i++) {
            localGroupRankingsByPage.Add(new List<string>());
        }

        // Create initial setup for item response counters for each round
        itemRankCounter.Clear();
            for (int k = 0; k < numPages; k++)
            {
                // One counter per (rank, item) pair, so n items need n*n ints. GetRankCounterIndex
                // relies on this square shape.
                itemRankCounter.Add(new int[pageSettings[k].objects.Count * pageSettings[k].objects.Count]);
            }
    }

    private void ResetQuestionVariables()
    {
    }

    public bool IsFinished(int pageID)
    {
        // Pages are indexed from zero, so the last page is numPages-1.
        return (pageID == numPages-1);
    }

    private bool IsNextPageReady() 
    {
        // in case there are no human rounds left
        if (pageRounds[activePageID+1] == 0 || (GetNumResponsesToPage(activePageID+1) >= minResponsesToNextRound)) 
        {
            Debug.Log("IsNextPageReady: next page is ready.");
            return true;
        }
        return false;
    }

    private void SaveGameStateInDatabase()
    {
        Debug.Log("Saving GameState in Database");
        // Every response and confidence rating re-uploads the full list of responses for the
        // session.
        database.UploadGameState(questionResponses.ToList(), confidenceResponses, sessionID);
    }

    // adds confidence response to the session and saves the game state
    public void AddConfidence(ConfidenceResponse confidence)
    {
        Debug.Log("AddConfidence: Adding confidence");
        confidenceResponses.Add(confidence);
        SaveGameStateInDatabase();
    }

    public int GetRankCounterIndex(int page, int rank, int objectID)
    {
        // number of items
        int numItems = (int)Mathf.Sqrt(itemRankCounter[page].Length);

        // 2D array as 1D array, general formula: x * w + y, 
        return rank * numItems + objectID;
    }

    public void UpdateQuestionResponseCount(QuestionResponse response)
    {
        Debug.Log("UpdateQuestionResponseCount: server working");

        // Copies the counts into a fresh array and reassigns it below, because changing an element
        // of the stored array in place would not mark the SyncList entry dirty, so clients would
        // never get the new counts.
        int[] newCounts = new int[itemRankCounter[response.page].Length];
        for (int i = 0; i < itemRankCounter[response.page].Length; i++) {
            newCounts[i] = itemRankCounter[response.page][i];
        }

        // loop over the response finalList, updating the Response Count accordingly
        for (int i = 0; i < response.finalList.Count; i++)
        {
            // retrieve index of object in pageSettings order (for localization of rankcounter sublists)
            int objectID = pageSettings[response.page].objects.FindIndex(o => o == response.finalList[i]);

            // increment count, if object was listed in final response
            if ((objectID >=0 ) & (objectID < itemRankCounter[response.page].Length))
            {
                // find new data
                int valueIndex = GetRankCounterIndex(response.page, i, objectID);
                newCounts[valueIndex] = newCounts[valueIndex] + 1;
            }
        }

        // Assigning the whole array back is what makes Mirror send the update for this page to
        // clients.
        itemRankCounter[response.page] = newCounts;
    }

    // adds question response to the session and updates and reranks the question
    public void AddResponse(QuestionResponse response)
    {
        Debug.Log($"AddResponse: server received question respose from user {response.user}");

        questionResponses.Add(response);

        UpdateQuestionResponseCount(response);

        MaybeAddUserToHyperswarmOrder(response);

        // update counter for this particular page
        IncrementPageResponseCounter(response);

        // Update Rankings
        RecalculateQuestionRankings(response);

        // saves the response into the database
        SaveGameStateInDatabase();
    }

    public void MaybeAddUserToHyperswarmOrder(QuestionResponse response)
    {
        // add userID into userOrder by question, to be mixed at set times
        if (IsHyperswarmEnabled(response.page) && (pageRounds[response.page] == 0))
        {
            userOrdersByQuestion[pageQuestionIDs[response.page]].Add(response.user.uniqueID);
            Debug.Log("Added user to hyperswarm order: " + response.user.uniqueID + ", \n " + DebugLogUtils.ListToItemizedString(userOrdersByQuestion[pageQuestionIDs[response.page]]));
        }
    }

    public int GetNumResponsesInAggregation(int pageID)
    {
        if (sessionSettings.aggregationMechanism == AggregationMechanism.hyperswarm)
        {
            // NOTE: some of the hyperswarm users may be late, as the users to include are assigned when the lagging user arrives
            return sessionSettings.hyperswarmSize; // fixed, does not depend on pageID
        }
        else if (sessionSettings.aggregationMechanism == AggregationMechanism.bootstrapping)
        {
           return sessionSettings.bootstrappingSamples;
        }
        else
        {
            // this says - all responses to page - 1
            return GetNumResponsesToPage(pageID) - 1;
        }
    }
    
    public int GetNumResponsesToPage(int pageID)
    {
        // Rounds numbered 0 get no aggregation, so they report zero responses. Any other round
        // reports the count from the last earlier page of the same question.
        if (pageRounds[pageID] == 0)
            return 0;

        // find last page with the same question
        int originalPageID = FindLastInstanceOfQuestion(pageID);

        // aggregate the total repsponses to that page
        return responsesReceivedToPage[originalPageID];
    }

    private void IncrementPageResponseCounter(QuestionResponse response)
    {
        responsesReceivedToPage[response.page]++;
    }

    private void MaybeRecalculateLocalGroupRankings(QuestionResponse response)
    {
    }

    private void RecalculateQuestionRankings(QuestionResponse qR)
    {
        if (!isServer)
        {
            Debug.Log("Question Ranking call not called from SERVER!");
            return;
        }

        Debug.Log("Server now recalculating question rankings");

        List<QuestionResponse> responses = this.questionResponses.FindAll(o => o.page == qR.page);
        List<string> newRanking = CalculateRankingFromResponses(responses);

        SetNewOrder(newRanking, qR.page);
        MaybeEnableNextPage();
    }

    public List<string> GetPageRanking(int pageID, User user)
    {
        Debug.Log("GetPageRanking: getting user page ranking. ");

        if (pageRounds[pageID] == 0)
        {
            // randomizes the original ordering (or doesn't for the Highs and Lows conditions)
            return RandomizeOrder(pageRankings[pageID], pageRankings[pageID].Count);
        }
        
        if (sessionSettings.aggregationMechanism == AggregationMechanism.full)
        {
            return GetFullRanking(pageID, user);
        }
        else if (sessionSettings.aggregationMechanism == AggregationMechanism.hyperswarm)
        {
            return GetLocalGroupRanking(pageID, user);
        }
        else if (sessionSettings.aggregationMechanism == AggregationMechanism.bootstrapping)
        {
            return GetBootstrappedRanking(pageID, user);
        }
        else if (sessionSettings.aggregationMechanism == AggregationMechanism.probabilistic)
        {
            return GetProbabilisticRanking(pageID, user);
        }
        else
        {
            Debug.LogError($"Aggregation Mechanism not found. Page: {pageID}, mechanism: {sessionSettings.aggregationMechanism}.");
            return null;
        }
    }

    // aggregation strategy basline, returns the ranking of a question
    public List<string> GetFullRanking(int pageID, User user)
    {
        // find last page with the same question
        int lastPageOfSameQuestion = FindLastInstanceOfQuestion(pageID);

        string log = $" Calculated Full Ranking for: \nPage {pageID}, Question {pageQuestionIDs[pageID]}, Round {pageRounds[pageID]}. \n" +
                ($"Aggregated {pageRankings[lastPageOfSameQuestion].Count} rankings");
        user.AddLog(log);

        return pageRankings[lastPageOfSameQuestion];
    }

    // aggregation strategy where a bootstrap of all responses recieved are aggregated before sending the new ordering
    public List<string> GetBootstrappedRanking(int pageID, User user)
    {
        // get last instance of question
        int numberOfBootstrappingSamples = sessionSettings.bootstrappingSamples;
        int lastPageOfSameQuestion = FindLastInstanceOfQuestion(pageID);

        // get all responses to question (takes N random samples of points uniformly at random)
        List<QuestionResponse> responsesToQuestion = this.questionResponses.FindAll(o => o.page == lastPageOfSameQuestion);


        // perform random sampling
        List<QuestionResponse> uniformlyAggregatedResponsesToQuestion = new List<QuestionResponse>();
        List<int> ids = new List<int>();

        // FindIndex returns -1 when the user has no response, so no draw is rejected. Draws are
        // made with replacement, so the same response can be picked more than once.
        var currentUserIdx = responsesToQuestion.FindIndex(o => o.user.uniqueID == user.uniqueID);

        // With no responses nothing is drawn; a response that is the only one is drawn even when
        // it is the requesting user's own.
        for (int i = 0; i < numberOfBootstrappingSamples && responsesToQuestion.Count > 0; i++)
        {
            var rndIdx = UnityEngine.Random.Range(0, responsesToQuestion.Count);

            // try again if the local user is selected
            if (rndIdx == currentUserIdx && responsesToQuestion.Count > 1)
            {
                // Undoes the loop increment, so a rejected draw does not count toward the sample
                // total.
                i -= 1;
                continue;
            }

            ids.Add(rndIdx);
            uniformlyAggregatedResponsesToQuestion.Add(responsesToQuestion[rndIdx]);
        }

        Debug.Log($"Defined {numberOfBootstrappingSamples} users to aggregate for user {currentUserIdx}: {DebugLogUtils.ListToItemizedString(ids)} ");

        // and get ranking!
        List<string> newOrder = CalculateRankingFromResponses(uniformlyAggregatedResponsesToQuestion, printCounts:true);

        Debug.Log($"Calculated Bootstrapped Ranking with users: {DebugLogUtils.ListToItemizedString(newOrder)}");

        string log = $" Calculated Bootstrap Ranking for: \nPage {pageID}, Question {pageQuestionIDs[pageID]}, Round {pageRounds[pageID]}. \n" +
                $"Users to aggregate: {DebugLogUtils.ListToItemizedString(ids)}";
        user.AddLog(log);

        // return new ranking
        return newOrder;
    }

    public int[] ClipCounts(int[] weights)
    {
        int rT = 0;
        for (int i = 0; i < weights.Length; i++)
            if (weights[i] < 0)
                continue;
            else
                rT += weights[i];
        
        for (int i = 0; i < weights.Length; i++)
            if (weights[i] < sessionSettings.clipping * rT) {
                weights[i] = 0;
            }

        return weights;
    }

    public int GetRandomWeightedIndex(int[] weights)
    {
        // from https://stackoverflow.com/questions/1761626/weighted-random-numbers/29385009#29385009
        if (weights == null || weights.Length == 0) return -1;

        int rT = 0;
        for (int i = 0; i < weights.Length; i++)
            if (weights[i] < 0)
                continue;
            else
                rT += weights[i];

        float rV = UnityEngine.Random.value;
        float rC = 0;
        for (int i = 0; i < weights.Length; i++)
        {
            if (weights[i] <= 0f) continue;

            // Builds a cumulative share of the positive weights and returns the first index whose
            // running sum reaches the random value. Weights 2,0,2 give thresholds 0.5 at index 0
            // and 1.0 at index 2.
            rC += ((float)weights[i] / rT);
            if (rC >= rV) return i;
        }

        // Returns -1 when no weight is positive, for example when clipping or exclusion zeroed
        // every count.
        return -1;
    }


    public List<int> GetRanksToAggregate(List<int> rankOrder, int currentRankIndex)
    {
        // leave only elements up to now element
        List<int> rankOrderUpToNow = rankOrder.GetRange(0, currentRankIndex+1);

        // aggregation at the last rank just aggregates single rankings (which will be only one element)
        if (currentRankIndex == rankOrder.Count-1)
        {
            return rankOrderUpToNow;
        }

        // Keeps only the ranks in positions of the same parity as the current step, counted from
        // the start of the order.
        List<int> ranksToAggregate = rankOrderUpToNow.Where((o, i) => i % 2 == currentRankIndex % 2).ToList();

        Debug.Log($"Rank ID: {currentRankIndex}, chose: {DebugLogUtils.ListToItemizedString(ranksToAggregate)} possible ranks to aggregate: {DebugLogUtils.ListToItemizedString(rankOrderUpToNow)}");

        return ranksToAggregate;
    }

    // aggregation strategy where ranks are filled by drawing items in proportion to their rank counts
    public List<string> GetProbabilisticRanking(int pageID, User user)
    {
        // get last instance of question
        int lastPageOfSameQuestion = FindLastInstanceOfQuestion(pageID);
        
        // get list of object ids
        int numItems = pageSettings[lastPageOfSameQuestion].objects.Count;

        List<int> rankOrder = Enumerable.Range(0, numItems).ToList();
        // Orders rank positions from the ends toward the middle, so extreme ranks are filled
        // first. For 5 items the distances from 2 are 2,1,0,1,2, and the sort then Reverse gives
        // 4,0,3,1,2.
        rankOrder = Enumerable.Range(0, numItems).OrderBy(o => Mathf.Abs(o - rankOrder.Count/2)).Reverse().ToList();

        Debug.Log(rankOrder);

        // vector that stores the filled out ranks
        List<int> newRanking = new List<int>();

        // count from 1st to nth rank
        for (int i = 0; i < numItems; i++)
        {
            // find ranks to aggregate in this step
            List<int> ranksToAggregate = GetRanksToAggregate(rankOrder, i);

            // create array of counts
            int[] rankCounts = new int[numItems];

            // loop over all items (by IDS)
            for (int j = 0; j < numItems; j++)
            {
                // if the item has not been placed up to now in the aggregation, its count is 0
                if (newRanking.Contains(j))
                {
                    continue;
                }
                // otherwise, fetch the counts for each rank

                // loop over all required ranks
                foreach(int rank in ranksToAggregate)
                {
                    // fetch the number of counts for the item ID (j) 
                    rankCounts[j] += itemRankCounter[lastPageOfSameQuestion][GetRankCounterIndex(lastPageOfSameQuestion, rank, j)];
                }
            }

            // clip the rankCounts
            rankCounts = ClipCounts(rankCounts);

            // choose an element in proportion to its counts
            int chosenObjectID = GetRandomWeightedIndex(rankCounts);

            // no positive count left: draw uniformly from the items not yet placed
            if (chosenObjectID == -1)
            {
                Debug.Log("What");
                List<int> unplaced = Enumerable.Range(0, numItems).Where(o => !newRanking.Contains(o)).ToList();
                chosenObjectID = unplaced[UnityEngine.Random.Range(0, unplaced.Count)];
            }


            // add chosen index to newRanking
            newRanking.Add(chosenObjectID);
        }

        // create array of strings that is sized as the number of objects
        string[] orderAsStrings = new string[numItems];

        // translate object IDs into consecutive ranks --> aggregated list of strings
        for (int rankIndex = 0; rankIndex < numItems; rankIndex++)
        {
            Debug.Log($"{lastPageOfSameQuestion}, {newRanking.Count}, {rankIndex}, {pageSettings[lastPageOfSameQuestion].objects.Count}");
            Debug.Log(DebugLogUtils.ListToItemizedString(newRanking));
            Debug.Log($"{newRanking[0]}");
            Debug.Log($"{newRanking[rankIndex]}");
            string newLabel = pageSettings[lastPageOfSameQuestion].objects[newRanking[rankIndex]];
            // The i-th draw fills rank position rankOrder[i], not position i.
            orderAsStrings[rankOrder[rankIndex]] = newLabel;
        }

        // return new ranking
        List<string> newOrder = orderAsStrings.ToList();

        return newOrder;
    }

    private List<string> CalculateRankingFromResponses(List<QuestionResponse> responses, bool printCounts=false)
    {
        Debug.Log("CalculateRankingFromResponses: Calculating Local Group Ranking for userIDs");

        // Hashmap - item:summed rank
        Dictionary<string, int> counts = new Dictionary<string, int>();

        // loop through each order and sum the ranks of the objects (adds first if missing)
        foreach (var q in responses)
        {
            for (int j = 0; j < q.finalList.Count; j++)
            {
                if (!counts.ContainsKey(q.finalList[j]))
                {
                    counts.Add(q.finalList[j], 0);
                }

                // Adds each item's zero-based position, so a lower sum means a better overall
                // rank. Items with equal sums keep their first-seen order, because OrderBy is
                // stable.
                counts[q.finalList[j]] += j;
            }
        }

        List<string> newOrder = new List<string>();

        // sort, from least (0) to highest (n)
        foreach (KeyValuePair<string, int> key in counts.OrderBy(key => key.Value))
        {
            newOrder.Add(key.Key);
        }

        if (printCounts)
            Debug.Log(counts);

        return newOrder;
    }

    // aggregation strategy where a a local group of ranksters, as predetermined by the round-robin ordering of users
    public List<string> GetLocalGroupRanking(int pageID, User user)
    {
        // find last page with the same question
        int lastPageOfSameQuestion = FindLastInstanceOfQuestion(pageID);
        int questionID = pageQuestionIDs[pageID];

        // index of last round's performance of this question
        int idx;
        // FindIndex does not throw when the user is missing. It returns -1, and the walk above
        // then starts from one position before the list start. The catch handles only a questionID
        // past the end of the user lists.
        try
        {
            idx = userOrdersByQuestion[questionID].FindIndex(o => o == user.uniqueID);
        } catch (ArgumentOutOfRangeException)
        {
            Debug.LogError("User not found in hyperswarm list: " + user.uniqueID + ", \n USERS: " + DebugLogUtils.ListToItemizedString(userOrdersByQuestion[questionID]));
            return null;
        }

        List<string> userIDs = new List<string>();

        // locates userIDs listed prior to this user
        for (int i = 1; i < sessionSettings.hyperswarmSize+1; i++)
        {
            // Adding Count after the modulo keeps the index non-negative, so the walk back wraps
            // around the list. With 4 users and idx 0, the offsets 1 and 2 give indices 3 and 2.
            // When hyperswarmSize is at least the list size, the list repeats and includes the
            // user themself.
            int userIdx = ((idx - i) % userOrdersByQuestion[questionID].Count + userOrdersByQuestion[questionID].Count) % userOrdersByQuestion[questionID].Count;

            userIDs.Add(userOrdersByQuestion[questionID][userIdx]);
        }

        Debug.Log($"Defined {userIDs.Count} users to aggregate for user {user.uniqueID}: {DebugLogUtils.ListToItemizedString(userIDs)}");

        List<string> newOrder = CalculateLocalGroupRanking(lastPageOfSameQuestion, userIDs);

        Debug.Log("Calculated Local Group Ranking: " + DebugLogUtils.ListToItemizedString(newOrder));
        string log = $" Calculated Local Group Ranking for: \nPage {pageID}, Question {questionID}, Round {pageRounds[pageID]}. \n" +
                $"Users to aggregate: {DebugLogUtils.ListToItemizedString(userIDs)}";
        user.AddLog(log);

        return newOrder;

    }

    private List<string> CalculateLocalGroupRanking(int pageID, List<string> userIDs)
    {
        Debug.Log("CalculateLocalGroupRanking: Calculating Local Group Ranking for userIDs");

        // retrieve responses for the matching page and UserID sublist
        List<QuestionResponse> responses = this.questionResponses.FindAll(o => (o.page == pageID) && userIDs.Contains(o.user.uniqueID));

        // calculate the ranking from the QuestionResponse format
        return CalculateRankingFromResponses(responses);
    }

    public List<string> RandomizeOrder(List<string> elementOrder, int maxMovement)
    {
        List<string> tempQuestions = new List<string>();
        List<string> oldQuestions = new List<string>(elementOrder);
        int questionCount = oldQuestions.Count;

        // chooses elements at random and essentially does an insertion sort
        for (int i = 0; i < questionCount; i++)
        {
            // maxMovement limits each pick to the first maxMovement items still left. Passing the
            // list length gives a uniform shuffle.
            int randomIndex = UnityEngine.Random.Range(0, Mathf.Min(maxMovement, questionCount - i));
            tempQuestions.Add(oldQuestions[randomIndex]);
            oldQuestions.RemoveAt(randomIndex);
        }

        return tempQuestions;
    }

    // prints all rankings to debug window, for debugging
    private void PrintRankings()
    {
        for (int i = 0; i < pageRankings.Count; i++)
        {
            Debug.Log(string.Format("Page {0} ranking: {1} Items \n {2}", i, pageRankings[i].Count, FormatListOfStrings(pageRankings[i])));
        }
    }

    // formats a list of strings into separated text with a newline
    private string FormatListOfStrings(List<string> listString)
    {
        string output = "";
        foreach (string s in listString)
        {
            output += s + "\n";
        }
        return output;
    }

    // update question rankings for current round, user order
    private void SetNewOrder(List<string> newOrder, int page)
    {
        if (!isServer)
        {
            Debug.Log("SetNewOrder not called from SERVER!");
            return;
        }

        Debug.Log("Server now setting question");

        // force the ranking to be as big as the page number
        while (pageRankings.Count < page)
        {
            pageRankings.Add(new List<string>());
        }
        
        // set newOrder
        pageRankings[page] = newOrder;

        Debug.Log("New Order set for round " + page + ": " + newOrder + ", numItems: " + newOrder.Count);
    }
    private void MaybeEnableNextPage()
    {
        if (!isServer)
        {
            Debug.Log("EnableNewPage not called from SERVER!");
            return;
        }

        Debug.Log("MaybeEnableNextPage");
        // Server function for changing page, increments pageID if the next page is ready

        // if we have reached the end of the question queue, and the user has completed the last page, return
        if (IsFinished(activePageID)) { return; }

        // if the next page is ready, show it
        if (IsNextPageReady() == true)
        {
            // show next pages sequentially
            activePageID += 1;
            Debug.Log($"Page {activePageID} now active!");

            // randomize the hyperswarm user order for the newly active page
            if (IsHyperswarmEnabled(activePageID) && (pageRounds[activePageID] != 0))
            {
                RandomizeHyperswarmOrder(activePageID);
            }
        }

    }

    public bool IsHyperswarmEnabled(int page)
    {
        return (sessionSettings.aggregationMechanism == AggregationMechanism.hyperswarm);
    }

    private void RandomizeHyperswarmOrder(int page)
    {
        List<string> temp = new List<string>();

        var questionID = pageQuestionIDs[page];

        Debug.Log($"Randomizing Hyperswarm order: q: {questionID}, page: {page}, current users: {DebugLogUtils.ListToItemizedString(userOrdersByQuestion[questionID])}");

        foreach (string p in userOrdersByQuestion[questionID])
        {
            // Range(0, Count + 1) lets each user go anywhere, the end included. The list is
            // reassigned in full so the SyncList sends the change.
            temp.Insert(UnityEngine.Random.Range(0, temp.Count + 1), p);
        }
        userOrdersByQuestion[questionID] = temp;

        Debug.Log("Randomized user order: " + DebugLogUtils.ListToItemizedString(temp));

    }

    public int FindLastInstanceOfQuestion(int page)
    {
        // retrieve questionID from page
        int targetQuestionID = pageQuestionIDs[page];

        // find last page with the same questionID
        for (int pageID = page-1; pageID >= 0; pageID--)
        {
            if (pageQuestionIDs[pageID] == targetQuestionID)
            {
                return pageID;
            }
        }

        Debug.LogError("Question Not Found");
        return 0;
    }

    public List<string> ConvertSyncListToList(SyncList<string> sList)
    {
        List<string> ret = new List<string>();
        foreach (var q in sList)
        {
            ret.Add(q);
        }
        return ret;
    }

    public List<int> ConvertSyncListToList(SyncList<int> iList)
    {
        List<int> ret = new List<int>();
        foreach (var q in iList)
        {
            ret.Add(q);
        }
        return ret;
    }
}
