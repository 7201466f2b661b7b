using TMPro;
using UnityEngine;

/// <summary>
/// QuestionDetailViewController - Displays the details for a question.
/// </summary>
public class QuestionDetailViewController : MonoBehaviour
{
    /// <summary>
    /// Objects to assign the text of from our 
    /// question screen
    /// </summary>
    private TMP_Text questionText;
    private Transform details;
    private TMP_Text questionID;
    private TMP_Text roundID;
    private TMP_Text pageID;
    private TMP_Text responses;

    /// <summary>
    /// Locate and assign text objects
    /// </summary>
    void Awake()
    {
        // The child names must match the hierarchy exactly. A missing child gives null, and the
        // GetComponent call then throws.
        questionText = transform.Find("Question Text").GetComponent<TMP_Text>();
        details = transform.Find("Details");
        // The text sits two levels down, at Details, then the label name, then "Value".
        questionID = details.Find("Question ID").Find("Value").GetComponent<TMP_Text>();
        roundID = details.Find("Round ID").Find("Value").GetComponent<TMP_Text>();
        pageID = details.Find("Page").Find("Value").GetComponent<TMP_Text>();
        responses = details.Find("Responses").Find("Value").GetComponent<TMP_Text>();
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// SetQuestionDetails - Used to set the details of the question,
    /// doesn't contain any logic behind it other than assigning strings
    /// to our text objects.
    /// </summary>
    /// <param name="_text"></param>
    /// <param name="_questionID"></param>
    /// <param name="_roundID"></param>
    /// <param name="_pageID"></param>
    /// <param name="_numResponses"></param>
    public void SetQuestionDetails(string _text, int _questionID, int _roundID, int _pageID, int _numResponses)
    {
        // This relies on Awake having already filled these fields. An object that has never been
        // active still holds null here.
        questionText.text = _text;
        questionID.text = _questionID.ToString();
        roundID.text = _roundID.ToString();
        pageID.text = _pageID.ToString();
        responses.text = _numResponses.ToString();
    }
}
