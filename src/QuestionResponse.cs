/*
 * Serializable record of one user's ranking on a page, holding both the final list and the initial
 * list; the empty constructor leaves every field at its default.
 */
using System.Collections.Generic;

[System.Serializable]
public class QuestionResponse
{
    public int page;
    public User user;
    public List<string> finalList;
    public List<string> initialList;

    public QuestionResponse()
    {

    }
    
    public QuestionResponse(int _page, User _user, List<string> _finalList, List<string> _initialList)
    {
        page = _page;
        user = _user;
        finalList = _finalList;
        initialList = _initialList;
    }
}
