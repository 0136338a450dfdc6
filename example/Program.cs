// Does the engine's part, headless, on the Unity stand-in of stubs/: builds the scene that the
// game's scene file would hold, then plays it from commands typed or piped in, one a line. The
// dialogue of its numbers is placeholder text.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using TMPro;

public static class Example
{
    const string usage = "usage : click handle|prise|phone|empty, drag DX DY, dial CHIFFRES (0-9, R), wait SECONDES";

    /// <summary>
    /// An optional first argument, English or French, is the language that the game's menu saved.
    /// </summary>
    public static void Main(string[] args)
    {
        // The language, when given, is stored under PlayerPrefs key "Langue" before anything else
        // runs.
        Controller controller = BuildScene(args.Length > 0 ? args[0] : null);
        // One frame before any command, so that every behaviour's Awake and Start have run (Son's
        // Awake sets Son.I) before the first input arrives.
        Host.Frame();
        string command;
        // ReadLine gives null once the input closes, so piped commands run to their end; each line
        // is one command.
        while ((command = Console.ReadLine()) != null)
        {
            Play(controller, command);
        }
    }

    public static Controller BuildScene(string language)
    {
        // Reset comes first because it empties PlayerPrefs, which would erase the language saved
        // just below, and it drops any scene from an earlier call.
        Host.Reset();
        if (language != null)
            PlayerPrefs.SetString("Langue", language);

        Camera cam = Make("Camera", null, new Vector3(0, 10, 0)).AddComponent<Camera>();
        // Turned 90 degrees about x, the camera looks straight down from y 10, and world z becomes
        // screen y: a point at world (x, y, z) lands at screen (400 + 100x, 300 + 100z).
        cam.transform.localEulerAngles = new Vector3(90, 0, 0);
        // Make adds a sphere collider only when a radius is given, so the phone, the holes, the
        // handle and the socket are the only objects a raycast can hit.
        GameObject phone = Make("Téléphone", null, Vector3.zero, "Phone", 1.5f);
        Controller c = phone.AddComponent<Controller>();
        c.cam = cam;
        c.moveLerspSpeed = 5;
        c.stopLerpSpeed = 2;
        c.maxXSpeed = 180;
        c.maxYSpeed = 180;
        // The Default layer, on which every object of the scene lies.
        c.raycastMask = 1;
        c.triggerDistance = .15f;
        c.cadranSpeed = 360;
        c.typedNumber = string.Empty;
        c.angleMax = 10;
        c.positionMax = .02f;
        c.callingMat = new Material();
        c.callingColor = new Color(1, .8f, .3f);
        c.energyMat = new Material();
        c.energyColor = new Color(.3f, 1, .3f);
        c.priseOn = true;
        c.spiritSpeed = .25f;
        c.eyesLimit = new Vector2(0, 40);
        // Straight ramps from 0 to 1; the curve here is linear between keys, so Evaluate(0.5)
        // gives 0.5.
        c.endShakeCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
        c.spiritCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));

        // The holes lie counter-clockwise from the finger stop, 30 degrees apart, as seen from the
        // camera above: raising the dial's y angle turns them clockwise to the stop.
        Vector3 cadranCenter = new Vector3(0, 1.6f, 0);
        // The holes are made children of the dial, so turning cadranTransform carries them round,
        // while the finger stop is parented to the phone and stays put.
        c.cadranTransform = Make("Cadran", phone.transform, cadranCenter).transform;
        string[] holes = { "1", "2", "3", "4", "5", "6", "7", "8", "9", "0", "R" };
        // Runs one step past the holes: i 0 places the finger stop, and i 1 to 11 place the holes,
        // hole i taking holes[i - 1].
        for (int i = 0; i <= holes.Length; i++)
        {
            // Angles run from -60 degrees for the stop to 270 for R: the 1 sits at -30 and the 0
            // at 240, each on a circle of radius 0.8 in the dial's x-z plane.
            float angle = (30 * i - 60) * Mathf.Deg2Rad;
            Vector3 position = new Vector3(.8f * Mathf.Cos(angle), 0, .8f * Mathf.Sin(angle));
            if (i == 0)
                c.TriggerTransform = Make("Butée", phone.transform, cadranCenter + position).transform;
            else
                Make("Trou " + holes[i - 1], c.cadranTransform, position, "Number", .15f).AddComponent<Touche>().number = holes[i - 1];
        }

        c.handleDownTarget = Make("handleDownTarget", phone.transform, new Vector3(0, 2, 1.9f)).transform;
        c.handleUpTarget = Make("handleUpTarget", phone.transform, new Vector3(0, 2.6f, 2.4f)).transform;
        c.handleUpTarget.localEulerAngles = new Vector3(-20, 0, 0);
        // The handle starts on its down target: both share the phone as parent, so the same local
        // position puts them at the same place.
        c.handle = Make("Combiné", phone.transform, c.handleDownTarget.localPosition, "Handle", .4f).transform;
        c.prise = Make("Prise", phone.transform, new Vector3(2.2f, 0, 0), "Prise", .3f).transform;
        c.prise.localEulerAngles = new Vector3(0, 0, 30);
        c.lights = new List<Light> { Make("Lumière 1").AddComponent<Light>(), Make("Lumière 2").AddComponent<Light>() };
        c.lights[0].intensity = 2.6f;
        c.lights[1].intensity = 2.39f;
        c.eyes = Make("Yeux", phone.transform, new Vector3(0, 1, -1)).transform;
        c.fleshSprite = Make("Chair").AddComponent<SpriteRenderer>();
        c.fleshSprite.color = new Color(1, 0, 0);
        c.hamster = Make("Hamster").AddComponent<AudioSource>();
        // Resources.Load gives a blank clip named hamster here; because the source loops, it
        // counts as playing from the moment it is started.
        c.hamster.clip = Resources.Load<AudioClip>("hamster");
        c.hamster.loop = true;
        c.winBurst = Make("winBurst").AddComponent<ParticleSystem>();

        c.typedText = Text("typedText", null);
        c.titleCard = Text("titleCard", null);
        c.creditText = Text("creditText", null);
        c.endText = Text("endText", null);
        c.winScreen = Make("winScreen");
        c.loseScreen = Make("loseScreen");
        c.loseScreenText = Text("loseScreenText", c.loseScreen);
        // Index 0 lies under the win screen and index 1 under the lose screen, so each text shows
        // and hides with its screen.
        c.playAgainText = new List<TextMeshProUGUI> { Text("playAgainText", c.winScreen), Text("playAgainText", c.loseScreen) };
        // Hidden after their texts are made; the texts then count as inactive too, so
        // GameObject.Find does not see them.
        c.winScreen.SetActive(false);
        c.loseScreen.SetActive(false);

        c.dialogue = Make("Dialogue").AddComponent<Dialogue>();
        // Dialogue calls back into the controller for the language and for the triggers that a
        // number fires.
        c.dialogue.controller = c;
        c.dialogue.dialogueButton = Make("dialogueButton");
        c.dialogue.dialogueText = Text("dialogueText", c.dialogue.dialogueButton);
        // Kept hidden until LoadDialogue shows it for a call.
        c.dialogue.dialogueButton.SetActive(false);
        Make("Son").AddComponent<Son>();

        // George gets 1906 as the digits to dial and is the only entry of numbers; once he has
        // been listened to, Dialogue reads his repeatLine instead of his lines.
        c.georgeNumber = Caller("George", NumberType.Called, false);
        c.georgeNumber.number = "1906";
        c.georgeNumber.repeatLine = Lines("George: again?");
        c.numbers = new List<Number> { c.georgeNumber };
        c.EnGeorgeRepeatLineStart = Lines("George: you again, at the start");
        c.FrGeorgeRepeatLineStart = Lines("George : encore vous, au début");
        c.EnGeorgeRepeatLineEnd = Lines("George: you again, at the end");
        c.FrGeorgeRepeatLineEnd = Lines("George : encore vous, à la fin");

        // Each plot caller below sets one flag. Dialogue fires spiritStart, spiritNumber and
        // plotTrigger when it loads a number not yet listened to, and cutCall, with harshCut
        // choosing the kind of cut, after the last line.
        Number pickRandom = Caller("Tirage", NumberType.Called, true);
        pickRandom.pickRandom = true;
        Number plotTrigger = Caller("Anna", NumberType.Called, true);
        plotTrigger.plotTrigger = true;
        // Six lines each instead of the default two.
        Number spiritStart = Caller("Hector", NumberType.Called, true, 6);
        spiritStart.spiritStart = true;
        Number spiritException = Caller("Lucie", NumberType.Called, true, 6);
        spiritException.spiritException = true;
        Number softCut = Caller("Victor", NumberType.Called, true);
        softCut.cutCall = true;
        Number harshCut = Caller("Rose", NumberType.Called, true);
        harshCut.cutCall = true;
        harshCut.harshCut = true;
        Number spirit = Caller("Esprit", NumberType.Received, true);
        spirit.spiritNumber = true;
        c.plotLine = new List<Number> { Caller("Marie", NumberType.Called, true), Caller("Paul", NumberType.Received, true),
            pickRandom, plotTrigger, spiritStart, spiritException, softCut, harshCut, spirit };
        c.randomLine = new List<Number> { Caller("Inconnu", NumberType.Called, false), Caller("Voisin", NumberType.Called, false),
            Caller("Vendeur", NumberType.Called, false) };
        // Once its last line has been read, Dialogue starts Controller's DeathAnimEnd instead of
        // closing the box.
        c.deathNumber = Caller("Mort", NumberType.Received, false);
        return c;
    }

    /// <summary>
    /// Plays one command, then a few frames. An unknown command prints the usage.
    /// </summary>
    public static void Play(Controller c, string command)
    {
        // Split on spaces with empty entries dropped, so repeated spaces between words do no harm;
        // the command words are case-sensitive.
        string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Target gives null for an unknown name, so "click foo" falls through to the usage.
        if (words.Length == 2 && words[0] == "click" && Target(c, words[1]) is Vector3 at)
        {
            // Press and release happen in separate frames because Frame clears both flags at its
            // end: Update sees the button go down in one frame and come up in the next.
            Host.MouseDown(at);
            Host.Frame();
            Host.MouseUp();
            Host.Frame();
        }
        else if (words.Length == 3 && words[0] == "drag" && Parse(words[1], out float dx) && Parse(words[2], out float dy))
        {
            // Never null, since phone is one of Target's names; the drag starts on the phone's
            // screen point.
            Vector3 start = Target(c, "phone").Value;
            Host.MouseDown(start);
            Host.Frame();
            // Twenty frames of equal steps: "drag 100 -40" moves the mouse 5 pixels in x and -2 in
            // y each frame and ends at start + (100, -40).
            for (int i = 1; i <= 20; i++)
            {
                Host.MouseMove(start + new Vector3(dx, dy) * (i / 20f));
                Host.Frame();
            }
            Host.MouseUp();
            Host.Frame();
        }
        else if (words.Length == 2 && words[0] == "dial")
        {
            // One Dial per character; a character with no hole prints the usage, but the
            // characters after it are still dialed.
            foreach (char digit in words[1])
            {
                Dial(c, digit.ToString());
            }
        }
        else if (words.Length == 2 && words[0] == "wait" && Parse(words[1], out float seconds))
        {
            // Runs frames of 0.02 s until the time is covered, so "wait 1" is about 50 frames.
            Host.Run(seconds);
        }
        else
        {
            Console.WriteLine(usage);
            // Returns before the trailing run, so an unknown command leaves the simulated time
            // where it was.
            return;
        }
        // Every command that is played ends with 0.1 s, about five more frames.
        Host.Run(.1f);
    }

    /// <summary>
    /// Presses on the hole and turns the mouse clockwise round the dial's centre, 3 degrees a
    /// frame, until the Controller has typed it or a whole turn is done.
    /// </summary>
    static void Dial(Controller c, string digit)
    {
        // First lets the dial turn back: frames run until its y angle is at most cadranThreshold,
        // capped at 100 frames, 2 s of simulated time.
        for (int i = 0; i < 100 && c.cadranTransform.localEulerAngles.y > c.cadranThreshold; i++)
        {
            Host.Frame();
        }
        // Find sees only active objects and matches the whole name, so a character other than 0-9
        // or R finds nothing.
        GameObject hole = GameObject.Find("Trou " + digit);
        if (hole == null)
        {
            Console.WriteLine(usage);
            return;
        }
        // Screen points of the dial's centre and of the hole; the radius and start angle put the
        // mouse on the hole's circle around that centre.
        Vector3 center = c.cam.WorldToScreenPoint(c.cadranTransform.position);
        Vector3 start = c.cam.WorldToScreenPoint(hole.transform.position);
        float radius = new Vector3(start.x - center.x, start.y - center.y).magnitude;
        float angle = Mathf.Atan2(start.y - center.y, start.x - center.x);
        Host.MouseDown(start);
        Host.Frame();
        // Stops as soon as the Controller leaves Type mode, or after 120 steps of 3 degrees.
        // Example: the 1 starts at -30 degrees and the stop sits at -60, so about 10 steps bring
        // it there; R at 270 needs 330 degrees, 110 steps.
        for (int turned = 0; c.mode == ControlMode.Type && turned < 360; turned += 3)
        {
            angle -= 3 * Mathf.Deg2Rad;
            Host.MouseMove(center + new Vector3(Mathf.Cos(angle), Mathf.Sin(angle)) * radius);
            Host.Frame();
        }
        Host.MouseUp();
        Host.Frame();
    }

    /// <summary>
    /// The screen point of a named object, or null for a name it does not know.
    /// </summary>
    static Vector3? Target(Controller c, string name)
    {
        switch (name)
        {
            case "handle": return c.cam.WorldToScreenPoint(c.handle.position);
            case "prise": return c.cam.WorldToScreenPoint(c.prise.position);
            case "phone": return c.cam.WorldToScreenPoint(c.transform.position);
            // A corner of the screen, where no object lies.
            case "empty": return new Vector3(10, 10);
            default: return null;
        }
    }

    /// <summary>
    /// Invariant culture, so 1.5 parses with a dot on any machine; a comma as the decimal separator
    /// fails, and the command prints the usage.
    /// </summary>
    static bool Parse(string s, out float value) => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

    /// <summary>
    /// Every object stays on layer 0, the layer that raycastMask 1 selects; a radius above 0 adds a
    /// SphereCollider, the only collider Physics.Raycast tests.
    /// </summary>
    static GameObject Make(string name, Transform parent = null, Vector3 localPosition = default, string tag = null, float radius = 0)
    {
        GameObject o = new GameObject(name) { tag = tag };
        o.transform.parent = parent;
        o.transform.localPosition = localPosition;
        if (radius > 0)
            o.AddComponent<SphereCollider>().radius = radius;
        return o;
    }

    /// <summary>
    /// parent may be null, which puts the text at the root.
    /// </summary>
    static TextMeshProUGUI Text(string name, GameObject parent) => Make(name, parent?.transform).AddComponent<TextMeshProUGUI>();

    static Number Caller(string name, NumberType type, bool plot, int lineCount = 2)
    {
        Number n = ScriptableObject.CreateInstance<Number>();
        n.name = name;
        n.numerType = type;
        n.plot = plot;
        for (int i = 1; i <= lineCount; i++)
        {
            n.EnLines.Add(new line { text = name + ": line " + i });
            n.FrLines.Add(new line { text = name + " : réplique " + i });
        }
        return n;
    }

    /// <summary>
    /// A one-line dialogue, the form used here for the repeat lines.
    /// </summary>
    static List<line> Lines(string text) => new List<line> { new line { text = text } };
}
