/*
 * Builds the participant view in code: the shared network manager with a HUD, a camera, an audio
 * source, an event system, the prefabs loaded by name, and a canvas holding the question screen,
 * end panel, mute button and log-in panel. BuildQuestionScreen sets every field of the
 * FlipChartController and returns it with its screen inactive. BuildTile makes one tile prefab
 * that the ranking list and the scaled ranking's list share. Of the three panels, only the log-in
 * panel starts active, and its button's LogIn is what turns the question screen on. The four
 * colours at the top are reused by the parts below.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using static SceneKit;

/// <summary>
/// The participant scene: the network manager with its HUD (Host, Client or Server Only), the main
/// camera and audio source, the log-in panel, the question screen with every part its scripts find,
/// the end panel, and the prefabs the scripts load.
/// </summary>
public static class ParticipantScene
{
    /// <summary>
    /// Plain RGB colours with full alpha, used for progress points, ticks, arrows, the knob and
    /// tile states.
    /// </summary>
    static readonly Color Blue = new Color(0.2f, 0.4f, 0.9f);
    static readonly Color Grey = new Color(0.6f, 0.6f, 0.6f);
    static readonly Color Red = new Color(0.9f, 0.2f, 0.2f);
    static readonly Color Green = new Color(0.2f, 0.8f, 0.3f);

    public static NewNetworkManager Build()
    {
        // NetworkPrefabs registers the Player, GameStateInterface and DatabaseAccessor prefabs;
        // the HUD is added only in this scene, not in the moderator scene.
        NewNetworkManager manager = NetworkPrefabs.Build("NetworkManager");
        manager.gameObject.AddComponent<NetworkHUD>();
        GameObject camera = new GameObject("Main Camera", typeof(Camera));
        camera.tag = "MainCamera";
        // The scene's one audio source; the mute button below holds it.
        AudioSource audio = new GameObject("Audio Source", typeof(AudioSource)).GetComponent<AudioSource>();
        new GameObject("EventSystem", typeof(EventSystem));
        // Registered before the canvas is built; none of the building code reads these prefabs,
        // only the scripts that later load them by name.
        RegisterResources();

        // The GraphicRaycaster has to be on this object: BuildQuestionScreen reads it back with
        // canvas.GetComponent for the group cursor, which would otherwise get null.
        GameObject canvas = new GameObject("Canvas", typeof(GraphicRaycaster));
        FlipChartController flipChart = BuildQuestionScreen(canvas.transform);

        // The end panel is hidden, and the flip chart is the only part given a reference to it.
        GameObject endPanel = Make("End Panel", canvas.transform, 0, 0, 600, 400);
        Text("End Text", endPanel.transform, "Thank you for taking part! You have finished the study.");
        endPanel.SetActive(false);
        flipChart.endPanel = endPanel;

        // Bell and cross sit on the same 20 by 20 spot left of the text, so the cross lies over
        // the bell; muted shows grey and unmuted white.
        MuteButton mute = Make("Mute", canvas.transform, 450, 300, 60, 30).AddComponent<MuteButton>();
        mute.text = Text("Mute Text", mute.transform, "Sound", 0, 0, 60, 20);
        mute.bell = Image("Bell", mute.transform, Color.white, -40, 0, 20, 20);
        mute.cross = Image("Cross", mute.transform, Red, -40, 0, 20, 20);
        mute.audioSource = audio;
        mute.mutedColor = Grey;
        mute.unmutedColor = Color.white;

        // The log-in panel sits 100 above the centre and stays active; its button calls LogIn,
        // which hides this panel and shows the question screen.
        GameObject loginPanel = Make("Login Panel", canvas.transform, 0, 100, 400, 200);
        LoginController login = loginPanel.AddComponent<LoginController>();
        login.usernameField = Make("Username", loginPanel.transform).AddComponent<TMP_InputField>();
        login.loginButton = Button("Log In", loginPanel.transform, login.LogIn, 0, -40);
        // A separate DatabaseAccessor on its own object, not the networked prefab; LogIn activates
        // and initialises it before logging the username.
        login.database = new GameObject("Login Database").AddComponent<DatabaseAccessor>();
        login.flipChart = flipChart;
        return manager;
    }

    /// <summary>
    /// The prefabs loaded by name: blank images for the art, and the knob of a scaled ranking.
    /// </summary>
    static void RegisterResources()
    {
        // Each art prefab is a 10 by 10 coloured image with no parent; the name given to Register
        // is the one a script loads.
        Resources.Register("Progress Point", Image("Progress Point", null, Grey, 0, 0, 10, 10).gameObject);
        Resources.Register("Tick", Image("Tick", null, Blue, 0, 0, 10, 10).gameObject);
        Resources.Register("Move Icon", Image("Move Icon", null, Blue, 0, 0, 10, 10).gameObject);
        Resources.Register("Arrow", Image("Arrow", null, Green, 0, 0, 10, 10).gameObject);

        // The knob is red normally, green when selected and grey when frozen, with a line renderer
        // and a rank text as children; it is registered under the name Confidence Slider.
        Image knobImage = Image("Confidence Slider", null, Red, 0, 0, 20, 20);
        Knob knob = knobImage.gameObject.AddComponent<Knob>();
        knob.frozenColor = Grey;
        knob.selectedColor = Green;
        knob.normalColor = Red;
        Make("Line", knob.transform).AddComponent<UILineRenderer>();
        Text("Rank", knob.transform, "", 0, 0, 30, 20);
        Resources.Register("Confidence Slider", knobImage.gameObject);
    }

    /// <summary>
    /// A ranking tile: tag "Tile", a "Background" image first, labels, ranks, points, arrows.
    /// </summary>
    static ListElement BuildTile()
    {
        // The tile is 300 by 36 with no parent and carries the tag Tile.
        GameObject tile = Make("Tile", null, 0, 0, 300, 36);
        tile.tag = "Tile";
        // Made before any other child, so the Background image is the tile's first child, the
        // order the tile's summary gives.
        Image("Background", tile.transform, Color.white, 0, 0, 300, 36);
        ListElement element = tile.AddComponent<ListElement>();
        // The Animation and DragOrderObject sit on the tile itself, beside the ListElement.
        element.flipAnimations = tile.AddComponent<Animation>();
        tile.AddComponent<DragOrderObject>();
        // Front and back texts share a position (labels at x -20, ranks at x -140), so one can
        // stand in the same place as the other; the effect label, arrows and readout run to the
        // right at 100, 130 and 145.
        element.frontLabel = Text("Front Label", tile.transform, "", -20, 0, 200, 30);
        element.backLabel = Text("Back Label", tile.transform, "", -20, 0, 200, 30);
        element.frontRank = Text("Front Rank", tile.transform, "", -140, 0, 20, 30);
        element.backRank = Text("Back Rank", tile.transform, "", -140, 0, 20, 30);
        element.effectLabel = Text("Effect Label", tile.transform, "", 100, 0, 60, 30);
        element.arrowParent = (RectTransform)Make("Arrows", tile.transform, 130, 0, 20, 30).transform;
        element.arrowReadout = Text("Arrow Readout", tile.transform, "", 145, 0, 20, 30);
        // The back label and both ranks start hidden; the front label, effect label and arrow
        // readout stay visible.
        foreach (TMP_Text hidden in new[] { element.backLabel, element.frontRank, element.backRank })
        {
            hidden.gameObject.SetActive(false);
        }
        element.useReadout = true;
        element.upArrowColor = Green;
        element.downArrowColor = Red;
        element.selectedColor = new Color(0.8f, 0.9f, 1f);
        element.unselectedColor = Color.white;
        element.errorColor = Red;
        element.movedColor = new Color(0.9f, 0.9f, 0.6f);
        // MakePrefab gives back the ListElement on the prefab; this one prefab is passed to both
        // lists.
        return EngineLoop.MakePrefab(element);
    }

    /// <summary>
    /// A scroll view with a reorderable list whose content is a ListController.
    /// </summary>
    static ListController BuildList(string viewName, string listName, Transform parent, float y, ListElement tile)
    {
        // The view is 320 wide and its content 300, both 200 high.
        GameObject view = Make(viewName, parent, 0, y, 320, 200);
        view.AddComponent<ScrollRect>();
        ReorderableList reorderable = view.AddComponent<ReorderableList>();
        view.AddComponent<DragOrderContainer>();
        ListController list = Make(listName, view.transform, 0, 0, 300, 200).AddComponent<ListController>();
        list.listElementPrefab = tile;
        // The list's own transform is the ReorderableList's content, and each drop calls
        // LogMoveNextFrame on the list.
        reorderable.ContentLayout = (RectTransform)list.transform;
        reorderable.OnElementDropped.AddListener(list.LogMoveNextFrame);
        // Callers reach the scroll view through list.transform.parent, as BuildQuestionScreen does
        // for scrollViewTransform.
        return list;
    }

    /// <summary>
    /// Builds the 1000 by 700 question screen and sets each FlipChartController field; the screen
    /// ends inactive, so nothing shows until log-in.
    /// </summary>
    static FlipChartController BuildQuestionScreen(Transform canvas)
    {
        GameObject screen = Make("QuestionScreen", canvas, 0, 0, 1000, 700);
        FlipChartController flipChart = screen.AddComponent<FlipChartController>();
        screen.AddComponent<Animator>();
        ListElement tile = BuildTile();

        // The round counter's back text starts hidden 20 below the front; the question texts
        // follow the same front and back pattern, 20 apart.
        RoundCounterController rounds = Make("Round Counter", screen.transform, 0, 300).AddComponent<RoundCounterController>();
        rounds.frontText = Text("Round Front", rounds.transform);
        rounds.backText = Text("Round Back", rounds.transform, "", 0, -20);
        rounds.backText.gameObject.SetActive(false);
        flipChart.questionFrontText = Text("Question Front", screen.transform, "", 0, 260, 600);
        flipChart.questionBackText = Text("Question Back", screen.transform, "", 0, 240, 600);
        flipChart.questionBackText.gameObject.SetActive(false);

        ListController list = BuildList("Scroll View", "FlipChart Scroll View", screen.transform, 0, tile);
        flipChart.listController = list;
        // This transform is the scroll view from BuildList; the instructions take the same object
        // as a RectTransform.
        flipChart.scrollViewTransform = list.transform.parent;

        ButtonController buttons = Make("Buttons", screen.transform).AddComponent<ButtonController>();
        flipChart.buttonController = buttons;
        InstructionController instructions = Make("Instructions", screen.transform, 0, 180, 600, 100).AddComponent<InstructionController>();
        instructions.topInstructionText = Text("Instruction Text", instructions.transform, "", 0, 30, 600, 40);
        instructions.buttonController = buttons;
        instructions.flipChartScrollView = (RectTransform)flipChart.scrollViewTransform;
        // Four instruction buttons in a row at x -200, -60, 80 and 220; only Begin and Get Started
        // are stored on ButtonController, and Begin always loads question 0.
        Button("Show Animation", instructions.transform, flipChart.ShowExampleReorder, -200, -20);
        buttons.beginButton = Button("Begin", instructions.transform, () => flipChart.LoadQuestion(0), -60, -20);
        buttons.getStartedButton = Button("Get Started", instructions.transform, flipChart.GetStartedOnNewRound, 80, -20);
        Button("Show Group Ranking", instructions.transform, flipChart.ShowGroupRanking, 220, -20);
        // Submit and Undo sit at the right, 40 apart; Undo starts non-interactable, and
        // ButtonController's DisableAllButtons does not touch it because it holds only Begin and
        // Submit.
        buttons.submitButton = Button("Submit", screen.transform, flipChart.SubmitRanking, 350, -100);
        list.undoButton = Button("Undo", screen.transform, list.Undo, 350, -140);
        list.undoButton.interactable = false;

        // One counter serves both the flip chart and the list, with on and off colours blue and
        // grey, and text black normally and red for errors.
        CounterController counter = Make("Counter", screen.transform, 350, 100, 200, 30).AddComponent<CounterController>();
        Text("Counter Text", counter.transform);
        counter.tickParent = Make("Ticks", counter.transform, 0, -20);
        counter.onColor = Blue;
        counter.offColor = Grey;
        counter.textNormal = Color.black;
        counter.textError = Red;
        flipChart.arrowCounter = counter;
        list.counter = counter;

        GameObject timerPanel = Make("Timer Panel", screen.transform, 350, 150);
        TimerController timer = Make("Timer", timerPanel.transform).AddComponent<TimerController>();
        // The timer's text is added to the timer object itself rather than to a child.
        timer.text = timer.gameObject.AddComponent<TextMeshProUGUI>();
        flipChart.timer = timer;

        // The wait and new-round screens start hidden, while the disable-UI screen and glass pane
        // are left active.
        WaitScreenController wait = Make("Wait Screen", screen.transform, 0, 0, 600, 300).AddComponent<WaitScreenController>();
        wait.text = Text("Wait Text", wait.transform);
        wait.gameObject.SetActive(false);
        flipChart.waitScreen = wait;

        flipChart.newRoundScreen = Make("New Round Screen", screen.transform).AddComponent<NewRoundScreenController>();
        flipChart.newRoundScreen.gameObject.SetActive(false);
        flipChart.disableUIScreen = Make("Disable UI Screen", screen.transform);
        flipChart.glassPane = Make("Glass Pane", screen.transform).AddComponent<GlassPaneController>();

        // The progress bar sits at the left: a 400-wide line whose completed part starts 0 wide,
        // with the final point placed 400 along.
        ProgressBarController progress = Make("Progress Bar", screen.transform, -450, 0, 400, 20).AddComponent<ProgressBarController>();
        progress.progressLine = (RectTransform)Make("Progress Line", progress.transform, 0, 0, 400, 4).transform;
        progress.completedProgress = (RectTransform)Image("Completed Progress", progress.transform, Green, 0, 0, 0, 4).transform;
        progress.finalProgressPoint = Image("Final Progress Point", progress.transform, Grey, 400, 0, 10, 10);
        progress.completeColor = Green;
        flipChart.progressBar = progress;

        GroupCursorController cursor = Make("Group Cursor", screen.transform).AddComponent<GroupCursorController>();
        Image("Cursor", cursor.transform, Color.black, 0, 0, 20, 20);
        // The raycaster comes from the canvas made in Build; the cursor rests at (450, -300), its
        // gantry offset is 150 to the left, and its trajectory queue starts empty at speed 20.
        cursor.graphicRaycaster = canvas.GetComponent<GraphicRaycaster>();
        cursor.restPosition = new Vector3(450, -300, 0);
        cursor.gantryDraggingOffset = new Vector3(-150, 0, 0);
        cursor.trajectoryQueue.speed = 20;
        cursor.trajectoryQueue.trajectory = new List<CursorTrajectoryItem>();
        flipChart.groupCursor = cursor;

        // The follow-up screen gets the same tile prefab for its scaled ranking list.
        flipChart.followUpScreen = BuildFollowUpScreen(screen.transform, flipChart, tile);

        // The example question has four vehicles and a flipsPerRound holding a single 3, and it
        // expects the order largest first: Truck, Bus, Car, Bicycle.
        flipChart.exampleQuestion = new QuestionSettings
        {
            text = "Example: rank these vehicles by size, largest first",
            flipsPerRound = new List<int> { 3 },
            objects = new List<string> { "Car", "Bus", "Bicycle", "Truck" }
        };
        flipChart.exampleQuestionDesiredOrder = new List<string> { "Truck", "Bus", "Car", "Bicycle" };
        screen.SetActive(false);
        return flipChart;
    }

    /// <summary>
    /// Builds the follow-up screen 300 below the centre and leaves it hidden;
    /// FollowUpScreenController.Show later decides which sliders or the scaled ranking appear.
    /// </summary>
    static FollowUpScreenController BuildFollowUpScreen(Transform parent, FlipChartController flipChart, ListElement tile)
    {
        FollowUpScreenController followUp = Make("Follow Up Screen", parent, 0, -300, 800, 400).AddComponent<FollowUpScreenController>();
        followUp.questionText = Text("Follow Up Text", followUp.transform, "", 0, 150, 600);
        followUp.topSlider = Make("Top Confidence", followUp.transform, 0, 100, 200, 20).AddComponent<Slider>();
        followUp.bottomSlider = Make("Bottom Confidence", followUp.transform, 0, 60, 200, 20).AddComponent<Slider>();
        // Submit Confidence calls the flip chart directly, not the follow-up controller.
        Button("Submit Confidence", followUp.transform, flipChart.SubmitConfidencePage, 300, 150);

        ScaledRankingController scaled = Make("Scaled Ranking", followUp.transform, 0, 0, 600, 300).AddComponent<ScaledRankingController>();
        followUp.scaledRanking = scaled;
        // The slide area is a 20 by 200 vertical strip at x -250, and sliderParent is an empty
        // child of the scaled ranking.
        scaled.minRankingDifference = 0.05f;
        scaled.slideArea = (RectTransform)Make("Slide Area", scaled.transform, -250, -60, 20, 200).transform;
        scaled.sliderParent = Make("Slider Parent", scaled.transform).transform;
        // The scaled list sits 40 up inside the scaled ranking and uses the shared tile prefab.
        BuildList("Scaled Scroll View", "Scaled List", scaled.transform, 40, tile);
        followUp.gameObject.SetActive(false);
        return followUp;
    }
}
