/*
 * Serializable record that ties a page number and a user to a list of float responses; it can be
 * built empty or from all three values.
 */
using System.Collections.Generic;

[System.Serializable]
public class ConfidenceResponse
{
    public int page;
    public User user;
    public List<float> responses;

    public ConfidenceResponse()
    {

    }

    public ConfidenceResponse(int _page, User _user, List<float> _responses)
    {
        page = _page;
        user = _user;
        responses = _responses;
    }
}
