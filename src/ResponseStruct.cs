/*
 * Serializable wrapper around a list of QuestionResponse entries, which starts empty.
 */
using System.Collections.Generic;

[System.Serializable]
public class ResponseStruct
{
    public List<QuestionResponse> responses;

    public ResponseStruct()
    {
        responses = new List<QuestionResponse>();
    }
}
