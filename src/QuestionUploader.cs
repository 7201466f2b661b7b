using UnityEngine;

/// <summary>
/// Uploads questionSet once each time uploadNextFrame is ticked, typically from the inspector.
/// </summary>
public class QuestionUploader : MonoBehaviour
{
    public DatabaseAccessor database;

    public SessionSettings questionSet;

    

    public bool uploadNextFrame;

    // Start is called before the first frame update
    void Start()
    {
        EnableDatabase();
    }

    void EnableDatabase()
    {
        database.gameObject.SetActive(true);
        database.Init();
    }

    // Update is called once per frame
    void Update()
    {
        // The flag clears first so one tick gives exactly one upload.
        if (uploadNextFrame)
        {
            uploadNextFrame = false;
            database.UploadQuestionSet(questionSet);
        }
    }
}
