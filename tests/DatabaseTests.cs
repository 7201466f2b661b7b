/*
 * Checks DatabaseAccessor through the JSON that TestWorld.Stored returns after TestWorld.Reset: a
 * question set written by the uploader scene and read back by Init, two posted responses, and a
 * user's check-in time. The asserts name the paths the accessor writes: questionSet/questions,
 * responses/<question text>/responses and users/<username>.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs on the database: the uploader, posting responses and a user's check-in.
/// </summary>
public class DatabaseTests
{
    static DatabaseAccessor NewAccessor()
    {
        // Init is called by hand, and the upload test's last assert depends on it loading the
        // stored set into currentQuestion.
        DatabaseAccessor database = new GameObject("DatabaseAccessor").AddComponent<DatabaseAccessor>();
        database.Init();
        return database;
    }

    [Fact]
    public void UploaderPutsTheSetInTheDatabaseAndInitLoadsIt()
    {
        TestWorld.Reset();
        SessionSettings set = JsonConvert.DeserializeObject<SessionSettings>(File.ReadAllText("../../../../data/sample-questions.json"));
        // Question 1 gets a text set by the test itself, so both asserts look for a value written
        // by this upload.
        set.questions[1].settings.text = "Which planet is largest?";
        string file = Path.GetTempFileName();
        File.WriteAllText(file, JsonConvert.SerializeObject(set));

        System.Func<bool> done = Scenes.Load("uploader", new[] { file });
        TestWorld.Until(done);

        Assert.Equal("Which planet is largest?", (string)TestWorld.Stored()["questionSet"]["questions"][1]["settings"]["text"]);
        Assert.Equal("Which planet is largest?", NewAccessor().currentQuestion.settings.text);
    }

    [Fact]
    public void PostResponseAppendsUnderTheQuestionText()
    {
        TestWorld.Reset();
        DatabaseAccessor database = NewAccessor();
        Question question = new Question { settings = new QuestionSettings { text = "Fruit" } };
        User user = new User { username = "ann", uniqueID = "1" };

        // Both responses use one question, so they are appended to one list under its text and
        // read back in posting order: pages 0, then 1.
        database.PostResponse(new QuestionResponse(0, user, new List<string> { "A", "B" }, new List<string> { "B", "A" }), question);
        database.PostResponse(new QuestionResponse(1, user, new List<string> { "B", "A" }, new List<string> { "A", "B" }), question);

        JArray responses = (JArray)TestWorld.Stored()["responses"]["Fruit"]["responses"];
        Assert.Equal(new[] { 0, 1 }, responses.Select(r => (int)r["page"]));
    }

    [Fact]
    public void LoggedUserIsWrittenAndCheckedInAgainAfterASecond()
    {
        TestWorld.Reset();
        DatabaseAccessor database = NewAccessor();
        database.LogUsername("ann", "42");
        long first = (long)TestWorld.Stored()["users"]["ann"]["lastSeenTime"];
        Assert.Equal("42", (string)TestWorld.Stored()["users"]["ann"]["uniqueID"]);

        // More than a second of real time passes, so the check-in run in the next two frames must
        // write a larger lastSeenTime.
        System.Threading.Thread.Sleep(1100);
        TestWorld.Frames(2);
        Assert.True((long)TestWorld.Stored()["users"]["ann"]["lastSeenTime"] > first);
    }
}
