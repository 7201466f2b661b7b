using System.IO;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The uploader scene: a QuestionUploader with its DatabaseAccessor, the question set read from a
/// file into questionSet, and uploadNextFrame ticked once, as a person does in the inspector.
/// </summary>
public static class UploaderScene
{
    public static QuestionUploader Build(string file)
    {
        GameObject g = new GameObject("QuestionUploader");
        QuestionUploader uploader = g.AddComponent<QuestionUploader>();
        uploader.database = g.AddComponent<DatabaseAccessor>();
        uploader.questionSet = JsonConvert.DeserializeObject<SessionSettings>(File.ReadAllText(file));
        uploader.uploadNextFrame = true;
        return uploader;
    }
}
