using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
[CreateAssetMenu()]
public class SessionSettings
{
    public bool useFlips;
    public bool serialLoad;

    public FollowUpQuestionType followUpQuestion;
    public string followUpText;
    public AggregationMechanism aggregationMechanism;

    public List<Question> questions = new List<Question>();

    //number of independent rankings required per round
    public int responsesPerRound = 3;
    //number of rounds to be done
    public int numRounds = 3;


    [Header("Aggregation Settings")]
    public int hyperswarmSize = 3;
    public int bootstrappingSamples = 5;
    public float clipping = .1f;


}
