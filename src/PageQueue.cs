/*
 * Builds the ordered list of pages for a session as three parallel lists: question, round and
 * ready flag. With serialLoad, all rounds of one question come before the next question. Otherwise
 * the queue goes round by round. Example: questions Q1, Q2 and two rounds give Q1r0, Q1r1, Q2r0,
 * Q2r1 in the first case and Q1r0, Q2r0, Q1r1, Q2r1 in the second. Only round-0 pages start as
 * ready. GetPageFromQueue reads the same index from all three lists.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PageQueue : ScriptableObject
{
    public SessionSettings settings;

    public List<Question> questions;
    public List<int> rounds;
    public List<bool> ready;

    public PageQueue (SessionSettings sessionSettings)
    {
        settings = sessionSettings;
        ResetQueue();
        if (sessionSettings.serialLoad)
        {
            CreateQuestionIterationQueue(sessionSettings);
        } else
        {
            CreateRoundIterationQueue(sessionSettings);
        }
    }

    void ResetQueue()
    {
        questions = new List<Question>();
        rounds = new List<int>();
        ready = new List<bool>();
    }

    void CreateRoundIterationQueue(SessionSettings settings)
    {
        for (int r = 0; r < settings.numRounds; r++)
        {
            for (int qi = 0; qi < settings.questions.Count; qi++)
            {
                AddPageToQueue(settings.questions[qi], r, (r == 0));
            }
        }
    }

    void CreateQuestionIterationQueue(SessionSettings settings)
    {
        foreach(Question q in settings.questions)
        {
        for (int r = 0; r < settings.numRounds; r++)
            {
            AddPageToQueue(q, r, (r == 0));
            }
        }
    }

    void AddPageToQueue(Question q, int round, bool isReady)
    {
        questions.Add(q);
        rounds.Add(round);
        ready.Add(isReady);
    }

    public (Question, int, bool) GetPageFromQueue(int queueID)
    {
        return (questions[queueID], rounds[queueID], ready[queueID]); 
    }
}
