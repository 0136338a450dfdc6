/*
 * Runs a rotary-telephone scene in Unity. Each frame the mouse either spins the phone model or
 * drags the dial, and a dial stroke that brings a key to the trigger point adds a character or
 * clears the typed number. Once four characters are typed a call goes out: the number is matched
 * against fixed numbers, then earlier calls, then the plot and random queues, and the match goes
 * to the dialogue. While the plug is on, incoming calls are polled through Invoke. The shared
 * flags calling, ringing, handleDown, priseOn and the spirit state gate each other and decide
 * between a win and a loss.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using TMPro;

public class Controller : MonoBehaviour
{
    public Camera cam;

    public Transform xTransform;
    public Vector2 xLimits;

    public ControlMode mode;
    /// <summary>
    /// Smoothed drag offset in pixels. Rotate reads it as a turn rate, and it decays toward zero
    /// once the mouse is released.
    /// </summary>
    private Vector3 inputs;
    /// <summary>
    /// Raw offset of the mouse from dragPosition during a Rotate drag. It is reset to zero on
    /// release.
    /// </summary>
    private Vector3 lastInputs;
    /// <summary>
    /// Mouse position at the press that began the current rotate or dial drag.
    /// </summary>
    private Vector3 dragPosition;
    public float xSpeed = 1, ySpeed = 1;
    /// <summary>
    /// Lerp rates per second, used as rate * deltaTime. For example, 10 at 60 fps moves inputs
    /// about 17% of the way each frame.
    /// </summary>
    public float moveLerspSpeed, stopLerpSpeed;
    /// <summary>
    /// Caps on the turn speed in degrees per second, applied after scaling by xSpeed or ySpeed.
    /// </summary>
    public float maxXSpeed, maxYSpeed;

    public LayerMask raycastMask;
    /// <summary>
    /// World distance between the dragged key and TriggerTransform below which CheckAngle registers
    /// a keypress.
    /// </summary>
    public float triggerDistance = .5f;

    [Header("cadran\t")]
    public Transform cadranTransform;
    public float cadranSpeed = 1f;
    public float cadranAngleLimit;
    /// <summary>
    /// Screen angle in degrees of the mouse around the dial centre when the drag began.
    /// RotateCadran measures turns from this angle.
    /// </summary>
    private float baseAngle;
    /// <summary>
    /// Dial's local y angle when the drag began, so each new drag continues from wherever the dial
    /// currently sits.
    /// </summary>
    private float startAngle;
    public Touche currentTouche;
    public Transform TriggerTransform;

    /// <summary>
    /// Characters dialled so far. A call goes out as soon as the length passes 3, and the text is
    /// cleared by EraseNumber on hang-up, unplugging or the R key.
    /// </summary>
    public string typedNumber;

    public List<Number> numbers;
    /// <summary>
    /// Typed string to the Number first assigned to it, so redialling the same digits reaches the
    /// same entry again.
    /// </summary>
    public Dictionary<string, Number> calledNumbers = new Dictionary<string, Number>();

    /// <summary>
    /// Ordered story queue. Call consumes the head when its type is Called, and GetCall consumes it
    /// when its type is Received.
    /// </summary>
    public List<Number> plotLine;
    public List<Number> randomLine;
    public Dictionary<string, Number> numberDic;

    public Dialogue dialogue;
    public TextMeshProUGUI typedText;

    [Header("Handle")]
    public Transform handle;
    public Transform handleDownTarget;
    public Transform handleUpTarget;

    public bool handleDown = true;

    public float angleMax;
    public float positionMax;
    Coroutine ringingCor;

    public bool ringing;
    public bool calling;
    public Number callingNumber;
    public int callingIndex;
    public List<Number> callingNumbers;

    public Material callingMat;
    public Color callingColor;
    public Material energyMat;
    public Color energyColor;

    public bool priseOn;
    public List<Light> lights;
    public Transform prise;

    public bool spiritLoading;
    /// <summary>
    /// Ranges from 0 to 1. It grows by spiritSpeed for each dialogue line advanced while
    /// spiritLoading is set; for example, spiritSpeed 0.25 reaches 1 after four lines, which then
    /// sets spiritIn.
    /// </summary>
    public float spiritPresence;
    public float spiritSpeed;
    public bool spiritIn;
    public Transform eyes;
    public Vector2 eyesLimit;
    public bool gameOver;
    public bool gameWon;
    public TextMeshProUGUI endText;
    public AnimationCurve endShakeCurve;
    public SpriteRenderer fleshSprite;
    public AudioSource hamster;

    public bool spiritVulnerable;
    public TextMeshProUGUI titleCard;

    Coroutine eyesCor;
    public TextMeshProUGUI creditText;

    /// <summary>
    /// Range in seconds for the random delay before the next GetCall poll.
    /// </summary>
    public float minCallTimeDelay = 2, maxCallTimeDelay = 5;

    public Language language;

    /// <summary>
    /// Half-width in degrees of the rest zone that CadranBack turns the dial back into.
    /// </summary>
    public float cadranThreshold = 5;

    AudioSource ringSound;

    public AnimationCurve spiritCurve;
    Coroutine VulnerableCor;
    
    public ParticleSystem winBurst;

    Coroutine DeathIdleAnimCor;
    public Number deathNumber;
    public TextMeshProUGUI loseScreenText;
    public GameObject winScreen, loseScreen;
    public Number georgeNumber;
    public List<line> EnGeorgeRepeatLineStart;
    public List<line> EnGeorgeRepeatLineEnd;
    public List<line> FrGeorgeRepeatLineStart;
    public List<line> FrGeorgeRepeatLineEnd;

    void Awake()
    {
        #region number setup
        // Each plot and random entry has its number emptied because Call writes the typed digits
        // into it the first time that entry is dialled. Entries in numbers keep their preset
        // digits.
        numberDic = new Dictionary<string, Number>();
        foreach (var item in plotLine)
        {
            item.Setup();
            item.number = string.Empty;
        }
        foreach (var item in randomLine)
        {
            item.Setup();
            item.number = string.Empty;
        }
        foreach (var item in numbers)
        {
            item.Setup();
        }
        deathNumber.Setup();
        #endregion
    }

    // Start is called before the first frame update
    private void Start()
    {
        // Any stored value other than English or French, including the Null default, leaves
        // language as set in the inspector.
        string Langage = PlayerPrefs.GetString("Langue", "Null");
        print(Langage);

        if (Langage == "English")
        {
            language = Language.English;
        }
        else if (Langage == "French")
        {
            language = Language.French;
        }

        if (language == Language.English)
        {
            creditText.text = "a game by jules & marc from bluefield \n 2020";
        }
        else
        {
            creditText.text = "un jeu par jules & marc de bluefield \n 2020";
        }

        // No GetCall poll is scheduled here; the first one comes from HangUp or from switching the
        // plug on.
        SetPlayAgainText();
        SetGeorgeRepeatLine();

        callingMat.color = Color.black;
        energyMat.color = energyColor;
		
		Son.I.PlaySound("on", .5f, false, .9f, 1.1f);
		Son.I.PlayLooping("EngineOn", "engine", .2f);

        StartCoroutine(HideTitle());
    }

    // Update is called once per frame
    void Update()
    {
        // After a win, nothing reacts to input again.
        if (gameWon){
            return;
        }
        if (!gameOver)
        {
            GetInputs();
            ApplyInputs();
        }
        else
        {
            // While the game is over, a click only drives the death dialogue: it interrupts a
            // number already listened to, completes a line still being written, or shows the next
            // line.
            if (Input.GetMouseButtonDown(0))
            {
                if (dialogue.dialogueButton.activeSelf)
                {
                    if (dialogue.currentNumber.listened)
                        dialogue.InteruptDialogue();
                    else if (dialogue.lineCor != null)
                        dialogue.FinishLine();
                    else
                        dialogue.ShowNextDialogue();
                }
            }
        }
    }

    #region rotation control
    void GetInputs()
    {
        // A press picks what was clicked; a release ends the current drag.
        if (Input.GetMouseButtonDown(0))
        {
            GetTarget();
        }
        if (Input.GetMouseButtonUp(0))
        {
            // Releasing mid-dial rewinds the dial without typing anything. A completed stroke has
            // already set the mode to Idle in Type, so it does not start a second rewind here.
            if (mode == ControlMode.Type)
            {
                mode = ControlMode.Idle;
                lastInputs = Vector3.zero;
                StartCoroutine(CadranBack());
            }
            else if (mode == ControlMode.Rotate)
            {
                mode = ControlMode.Idle;
                lastInputs = Vector3.zero;
            }
        }
    }

    void ApplyInputs()
    {
        if (mode == ControlMode.Idle)
        {
            // Rotate still runs while idle, so a spin coasts and slows down instead of stopping
            // dead.
            inputs = Vector3.Lerp(inputs, Vector3.zero, stopLerpSpeed * Time.deltaTime);
            Rotate();
        }
        else if (mode == ControlMode.Rotate)
        {
            // Rotation uses the inputs from the previous frame before they are updated toward the
            // new drag offset.
            Rotate();
            lastInputs = Input.mousePosition - dragPosition;
            inputs = Vector3.Lerp(inputs, lastInputs, moveLerspSpeed * Time.deltaTime);
        }
        else
        {
            RotateCadran();
        }
    }

    void Rotate()
    {
        // Yaw comes from horizontal drag and pitch from vertical drag, each clamped in degrees per
        // second before scaling by frame time.
        transform.Rotate(Vector3.up * Mathf.Clamp(inputs.x * xSpeed, -maxXSpeed, maxXSpeed) * Time.deltaTime);
        transform.Rotate(Vector3.right * Mathf.Clamp(inputs.y * ySpeed, -maxYSpeed, maxYSpeed) * Time.deltaTime);
        // Pitch and roll ease back toward zero each frame. Angles above 180 are read as negative
        // so the lerp takes the short way: 350 becomes -10, and at deltaTime 0.016 it moves to
        // about -9.84 rather than travelling down from 350.
        transform.localEulerAngles = new Vector3(
            Mathf.Lerp(transform.localEulerAngles.x > 180 ? transform.localEulerAngles.x - 360 : transform.localEulerAngles.x, 0, Time.deltaTime),
            transform.localEulerAngles.y,
            Mathf.Lerp(transform.localEulerAngles.z > 180 ? transform.localEulerAngles.z - 360 : transform.localEulerAngles.z, 0, Time.deltaTime)
        );
    }

    /// <summary>
    /// Makes the dial follow the mouse around its screen-space centre and checks for a keypress
    /// after every move.
    /// </summary>
    private void RotateCadran()
    {
        Vector3 _screenCadran = cam.WorldToScreenPoint(cadranTransform.position);
        Vector3 _screenInput = Input.mousePosition - _screenCadran;
        float _inputAngle = Mathf.Atan2(_screenInput.y, _screenInput.x) * Mathf.Rad2Deg;
        _inputAngle -= baseAngle;
        // The sign is reversed between screen angle and dial angle. For example, with baseAngle 90
        // (mouse above centre), moving the mouse to the right gives an input angle of -90, which
        // sets y to startAngle + 90.
        cadranTransform.localEulerAngles = new Vector3(0, startAngle - _inputAngle, 0);
        CheckAngle();

    }
    #endregion

    #region Type
    /// <summary>
    /// Called once the dragged key reaches the trigger.
    /// </summary>
    void Type()
    {
        print(currentTouche.number);
        // Keys only change the number while the plug is on and the handset rests. Otherwise the
        // stroke still ends and the dial still rewinds.
        if (priseOn && handleDown)
        {
            if (currentTouche.number == "R")
            {
                EraseNumber();
            }
            else
            {
                AddCharacter(currentTouche.number);
            }
        }

        // Setting Idle here ends the drag even while the button is still held, so one stroke
        // registers a single key.
        mode = ControlMode.Idle;
        Son.I.PlaySound("typeStop", .5f, true, .9f, 1.1f);
        StartCoroutine(CadranBack());
    }

    void GetTarget()
    {
        // Only colliders on raycastMask count. The tag of the hit collider selects the action.
        if (Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, Mathf.Infinity, raycastMask))
        {
            if (hit.collider.CompareTag("Phone"))
            {
                mode = ControlMode.Rotate;
                dragPosition = Input.mousePosition;
            }
            else if (hit.collider.CompareTag("Number"))
            {
                currentTouche = hit.collider.gameObject.GetComponent<Touche>();
                // Dialling is refused while a call is active or the phone rings; only a hit
                // carrying a Touche component starts it.
                if (currentTouche && !calling && !ringing)
                {
                    mode = ControlMode.Type;
                    dragPosition = Input.mousePosition;
                    StartRotateCadran();
                }
            }
            else if (hit.collider.CompareTag("Handle"))
            {
                HandleInteract();
            }
            else if (hit.collider.CompareTag("Prise"))
            {
                PriseSwitch();
            }
        }
        else
        {
            // A click that hits nothing advances the visible dialogue.
            if (dialogue.dialogueButton.activeSelf)
            {
                if (dialogue.currentNumber.listened)
                {
                    // A number already listened to only finishes or advances lines and adds no
                    // spirit presence.
                    if (dialogue.lineCor != null)
                        dialogue.FinishLine();
                    else
                        dialogue.ShowNextDialogue();
                }
                else
                {
                    if (dialogue.lineCor != null)
                        dialogue.FinishLine();
                    else
                    {
                        // Once the spirit is fully in, advancing a line loses the game unless the
                        // current number has spiritException set.
                        if (spiritIn && !dialogue.currentNumber.spiritException)
                            GameOver();
                        else
                        {
                            dialogue.ShowNextDialogue();
                            // Each line advanced on an unheard number while the spirit is loading
                            // raises its presence one step.
                            if (spiritLoading)
                                AddSpiritPresence();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Records the reference angles used by RotateCadran for this drag.
    /// </summary>
    void StartRotateCadran()
    {
        Vector3 _screenCadran = cam.WorldToScreenPoint(cadranTransform.position);
        Vector3 _screenInput = Input.mousePosition - _screenCadran;
        baseAngle = Mathf.Atan2(_screenInput.y, _screenInput.x) * Mathf.Rad2Deg;
        startAngle = cadranTransform.localEulerAngles.y;
		
		Son.I.PlaySound("typeStart", .5f, true, .9f, 1.1f);
    }

    void CheckAngle()
    {
        // Compares world positions of the dragged key and the trigger, so the keypress depends on
        // how far the dial has turned.
        if (Vector3.Distance(currentTouche.transform.position, TriggerTransform.position) < triggerDistance)
        {
            Type();
        }
    }

    /// <summary>
    /// Turns the dial back at cadranSpeed degrees per second until its y angle lies within
    /// cadranThreshold of zero, one step per frame.
    /// </summary>
    IEnumerator CadranBack()
    {
		Son.I.PlaySound("typeRewind", .5f, true, .9f, 1.1f);
        while (cadranTransform.localEulerAngles.y < -cadranThreshold || cadranTransform.localEulerAngles.y > cadranThreshold)
        {
            cadranTransform.localEulerAngles -= new Vector3(0, cadranSpeed * Time.deltaTime, 0);
            yield return null;
        }
    }
    #endregion

    /// <summary>
    /// The text is updated after Call so the fourth character is shown even once the call starts.
    /// </summary>
    void AddCharacter(string _s)
    {
        typedNumber += _s;
        // The fourth character triggers Call. Because Type requires the handset down, dialling
        // happens with the handset resting, and Call lifts it.
        if (typedNumber.Length > 3)
        {
            Call(typedNumber);
        }

        SetTypedNumberText();
    }

    void EraseNumber()
    {
        typedNumber = string.Empty;
        SetTypedNumberText();
    }

    void Call(string _number)
    {
        print("CALL going out");

        Number _call = null;

        // Fixed numbers are searched first. The loop has no break, so if several entries share the
        // digits, the last match wins.
        foreach (var item in numbers)
        {
            if (item.number == _number)
            {
                _call = item;
                print("bon numéro");
            }
        }

        if (_call == null)
        {

            bool _found = false;
            if (calledNumbers.Count > 0)
            {
                // A number dialled before returns the entry it was assigned, so redialling does
                // not take a new one from the queues.
                calledNumbers.TryGetValue(_number, out _call);
                if (_call)
                {
                    print("déjà appelé du coup");
                    _found = true;
                }
            }

            if (!_found)
            {

                if (plotLine.Count > 0)
                {
                    // The plot head is only dialled when it is an outgoing (Called) entry and any
                    // random entry it needs is available. Otherwise it stays at the head and a
                    // random entry is used instead.
                    if (plotLine[0].numerType == NumberType.Called && (!plotLine[0].pickRandom || randomLine.Count > 0))
                    {
                        _call = plotLine[0];
                        plotLine.RemoveAt(0);
                        // A pickRandom plot slot is used up, and a random entry is played in its
                        // place. This takes one item from each queue. With no random entry left, the
                        // slot waits at the head of the plot.
                        if (_call.pickRandom)
                        {
                            _call = randomLine[Random.Range(0, randomLine.Count)];
                            randomLine.Remove(_call);
                            _call.number = typedNumber;
                        }
                    }
                    else
                    {
                        if (randomLine.Count > 0)
                        {
                            _call = randomLine[Random.Range(0, randomLine.Count)];
                            randomLine.Remove(_call);
                        }
                        else
                        {
                            print("plus de dialogue mdr");
                        }
                    }
                }
                else
                {
                    if (randomLine.Count > 0)
                    {
                        _call = randomLine[Random.Range(0, randomLine.Count)];
                        randomLine.Remove(_call);
                    }
                    else
                    {
                        print("plus de dialogue mdr");
                    }
                }
                // New entries take the typed digits and are remembered under them, so each queued
                // entry is used at most once.
                if (_call != null)
                {
                    _call.number = typedNumber;
                    calledNumbers.Add(typedNumber, _call);
                }

            }
        }


        if (_call != null)
        {
            // calling is set before PickUp so the handset plays the person loop instead of the
            // dial tone. With no entry left, the handset still lifts and gets the tone.
            calling = true;
            PickUp(false);
            print("loading dialogue");
            dialogue.LoadDialogue(_call);
        }
        else
        {
            print("du coup il n'y a plus de dialogue rippity rip'");
            PickUp(false);
        }

    }

    void SetTypedNumberText()
    {
        typedText.text = typedNumber;
    }

    #region phone calling

    /// <summary>
    /// Starts the ring loop and lights the calling material. Only StopRinging ends it.
    /// </summary>
    void StartRinging(Number _n)
    {
        ringingCor = StartCoroutine(Ring());
        ringing = true;
        callingNumber = _n;
        callingMat.color = callingColor;
    }

    IEnumerator Ring()
    {
        float _y = 0;
        Vector3 _startPos = handle.localPosition;
        handle.localEulerAngles = new Vector3(Random.Range(-angleMax, angleMax), 0, 0);
        while (true)
        {
            _y = 0;
            ringSound = Son.I.PlaySoundInteruptable("ring01", .5f, false);
            // One burst lasts 15 steps of 0.1 real seconds (_y goes from 0 to 1.5). After the
            // burst the handle is put back and rests for 1 second, so each cycle takes about 2.5
            // seconds.
            while (_y < 1.45f)
            {
                handle.localPosition = _startPos + new Vector3(Random.Range(-positionMax, positionMax), Random.Range(-positionMax, positionMax), Random.Range(-positionMax, positionMax));
                // The tilt flips sign every step, with a random size up to angleMax, which makes
                // the handle rattle.
                handle.localEulerAngles = new Vector3(-Mathf.Sign(handle.localEulerAngles.x > 180 ? handle.localEulerAngles.x - 360 : handle.localEulerAngles.x) * Random.Range(0, angleMax), 0, 0);
                _y += 0.1f;
                yield return new WaitForSecondsRealtime(0.1f);
            }
            handle.localPosition = _startPos;
            handle.localEulerAngles = Vector3.zero;
            yield return new WaitForSecondsRealtime(1);
        }
    }

    /// <summary>
    /// Halts the ring loop and its current sound and turns the calling material off. Position is
    /// reset by the caller, for example PickUp.
    /// </summary>
    void StopRinging()
    {
        handle.localEulerAngles = Vector3.zero;
        StopCoroutine(ringingCor);
        ringingCor = null;
        ringing = false;
        ringSound.Stop();
        callingMat.color = Color.black;
    }

    /// <summary>
    /// When _call is true, the player is answering a ringing phone, and callingNumber's dialogue is
    /// loaded. When it is false, the handset is lifted by hand or by Call, and only the loop for
    /// the current state plays if the plug is on.
    /// </summary>
    void PickUp(bool _call = true)
    {
        handleDown = false;
		Son.I.PlaySound("PickUp", .5f, true, .9f, 1.1f);
        if (_call)
        {
            StopRinging();
            EraseNumber();
            dialogue.LoadDialogue(callingNumber);
            calling = true;
            Son.I.PlayLoopingFadeIn("bg_noise03", "person", .1f, 1);
        }
        else
        {
            if (priseOn)
            {
                if (!calling)
                    Son.I.PlayLooping("tuut01", "tuut", .5f);
                else
                    Son.I.PlayLoopingFadeIn("bg_noise03", "person", .1f, 1);
            }
        }
        handle.localPosition = handleUpTarget.localPosition;
        handle.localRotation = handleUpTarget.localRotation;
    }

    /// <summary>
    /// When _call is true, an active call is ended along with its dialogue. Either way, the handset
    /// returns down and the typed number is cleared.
    /// </summary>
    public void HangUp(bool _call = true)
    {
        handleDown = true;
        Son.I.PlaySound("HangUp", .5f, true, .9f, 1.1f);
        hamster.Stop();
        if (_call)
        {
            calling = false;
            dialogue.InteruptDialogue();
            Son.I.StopSound("tuut");
        }
        else
        {
            Son.I.StopSound("tuut");
        }
        handle.localPosition = handleDownTarget.localPosition;
        handle.localRotation = handleDownTarget.localRotation;
        EraseNumber();

        if (priseOn)
        {
            // CancelInvoke before Invoke keeps a single pending GetCall poll.
            CancelInvoke();
            Invoke("GetCall", Random.Range(minCallTimeDelay, maxCallTimeDelay));
        }

        // Hanging up drops all spirit presence and eases the eyes back.
        if (spiritPresence > 0 || spiritIn)
        {
            spiritIn = false;
            spiritPresence = 0;
            StartCoroutine(ResetEyes());
        }

        if (spiritVulnerable)
        {
            spiritVulnerable = false;
        }
    }

    /// <summary>
    /// Ends the current call from outside. A harsh cut also hangs up and flickers the lights, while
    /// a soft cut leaves the handset where it is. Both drop spirit presence and set the flesh and
    /// eyes at once to their presence-0 values.
    /// </summary>
    public void CutCall(bool _harsh = false)
    {
        calling = false;

        if (_harsh)
        {
            Son.I.PlaySound("noise05", .3f, true, .9f, 1.1f);
            if (spiritPresence > 0 || spiritIn)
            {
                spiritIn = false;
                spiritPresence = 0;
                fleshSprite.color = new Color(1, 0, 0, Mathf.Clamp01(1-spiritCurve.Evaluate(spiritPresence)));
                eyes.localEulerAngles = new Vector3(0, 0, Mathf.Lerp(eyesLimit.x, eyesLimit.y, spiritCurve.Evaluate(spiritPresence)));
                if (eyesCor != null)
                    StopCoroutine(eyesCor);
            }
            HangUp(true);
            StartCoroutine(BlinkLight());
            print("on coupe l'appel de façon brutale");
        }
        else
        {

            Son.I.PlaySound("noise05", .3f, true, .9f, 1.1f);
            if (spiritPresence > 0 || spiritIn)
            {
                spiritIn = false;
                spiritPresence = 0;
                fleshSprite.color = new Color(1, 0, 0, Mathf.Clamp01(1-spiritCurve.Evaluate(spiritPresence)));
                eyes.localEulerAngles = new Vector3(0, 0, Mathf.Lerp(eyesLimit.x, eyesLimit.y, spiritCurve.Evaluate(spiritPresence)));
                if (eyesCor != null)
                    StopCoroutine(eyesCor);
            }
            print("on coupe l'appel maintenant");
        }
    }

    void HandleInteract()
    {
        if (handleDown)
        {
            // Lifting the handset answers only if the phone is ringing.
            PickUp(ringing);
        }
        else
        {
            // Putting it down ends a call only if one is active.
            HangUp(calling);
        }
    }

    /// <summary>
    /// Polled through Invoke. It rings only when the phone is idle: no call, no ringing, handset
    /// down, plug on and nothing typed. The ringing branch schedules no next poll; HangUp schedules
    /// it after the call.
    /// </summary>
    void GetCall()
    {
        if (!calling && !ringing && handleDown && priseOn && typedNumber.Length == 0)
        {
            if (plotLine.Count > 0)
            {
                // Only an incoming (Received) plot head rings. An outgoing head waits for the
                // player to dial it.
                if (plotLine[0].numerType == NumberType.Received)
                {
                    StartRinging(plotLine[0]);
                    plotLine.RemoveAt(0);
                }
                else
                {
                    print("les appels randoms t'appellent pas remember ?");
                    CancelInvoke();
                    Invoke("GetCall", Random.Range(minCallTimeDelay, maxCallTimeDelay));
                }
            }
            else
            {
                print("plus de plot");
                CancelInvoke();
                Invoke("GetCall", Random.Range(minCallTimeDelay, maxCallTimeDelay));
            }
        }
        else
        {
            CancelInvoke();
            Invoke("GetCall", Random.Range(minCallTimeDelay, maxCallTimeDelay));
        }
    }

    /// <summary>
    /// Toggles the plug. Unplugging during the vulnerable phase wins the game; otherwise it resets
    /// calls, ringing and spirit state.
    /// </summary>
    void PriseSwitch()
    {
        if (priseOn)
        {
            priseOn = false;
            energyMat.color = Color.black;
            // Negating z mirrors the switch between its two positions.
            prise.localEulerAngles = new Vector3(0, 0, -prise.localEulerAngles.z);
            CancelInvoke();
            if (spiritVulnerable)
            {
                // Win restarts coroutines before the rest of this method runs. WinAnim waits a
                // frame, so the InteruptDialogue call below does not clear its line.
                Win();
            }
            calling = false;
            dialogue.InteruptDialogue();
            EraseNumber();
            if (ringing)
            {
                StopRinging();
                // An unanswered ring is requeued: a plot entry goes back to the front, a random
                // entry to the end.
                if (callingNumber.plot)
                {
                    plotLine.Insert(0, callingNumber);
                }
                else
                {
                    randomLine.Add(callingNumber);
                }

            }

            if (spiritPresence > 0 || spiritIn)
            {
                spiritIn = false;
                spiritPresence = 0;
                StartCoroutine(ResetEyes());
            }

            if (spiritVulnerable)
            {
                spiritVulnerable = false;
            }
            Son.I.StopSound("tuut");
            Son.I.StopSound("person");
			Son.I.PlaySound("off", .5f, false, .9f, 1.1f);
			Son.I.StopSound("engine");
            
            // Dim light levels for the unplugged state. The plugged levels are twice as high.
            lights[0].intensity = 1.3f;
            lights[1].intensity = 1.195f;
        }
        else
        {
            priseOn = true;
            energyMat.color = energyColor;
            prise.localEulerAngles = new Vector3(0, 0, -prise.localEulerAngles.z);
            CancelInvoke();
            Invoke("GetCall", Random.Range(minCallTimeDelay, maxCallTimeDelay));
            lights[0].intensity = 2.6f;
            lights[1].intensity = 2.39f;
            if (!handleDown)
            {
                Son.I.PlayLooping("tuut01", "tuut", .5f);
            }
			Son.I.PlaySound("on", .5f, false, .9f, 1.1f);
			Son.I.PlayLooping("EngineOn", "engine", .2f);
        }
    }

    /// <summary>
    /// Raises presence by one step and fades the visuals from the old to the new value.
    /// </summary>
    void AddSpiritPresence()
    {
        float _start = spiritPresence;
        spiritPresence += spiritSpeed;
        if (eyesCor != null)
            StopCoroutine(eyesCor);
        eyesCor = StartCoroutine(FadeSpirit(_start, spiritPresence));
        // The clamp happens after the fade has started. For example, 0.9 + 0.25 fades toward 1.15
        // while the stored value becomes 1.
        if (spiritPresence >= 1)
        {
            spiritPresence = 1;
            // Only the first time presence reaches 1 starts SpiritReady.
            if (!spiritIn)
                SpiritTotallyIn(!dialogue.currentNumber.spiritException);
        }
    }

    /// <summary>
    /// Over 2 seconds (_y grows by deltaTime * 0.5), presence is mapped through spiritCurve to
    /// flesh alpha (1 - c), hamster volume (0 to 2) and eye angle (eyesLimit.x to eyesLimit.y).
    /// </summary>
    IEnumerator FadeSpirit(float _start, float _target)
    {
        float _y = 0;
        while (_y < 1)
        {
            fleshSprite.color = new Color(1, 0, 0, Mathf.Clamp01(1 - spiritCurve.Evaluate(Mathf.Lerp(_start, _target, _y))));
            hamster.volume = Mathf.Lerp(0, 2, spiritCurve.Evaluate(Mathf.Lerp(_start, _target, _y)));
            eyes.localEulerAngles = new Vector3(0, 0, Mathf.Lerp(eyesLimit.x, eyesLimit.y, spiritCurve.Evaluate(Mathf.Lerp(_start, _target, _y))));
            _y += Time.deltaTime * .5f;
            yield return null;
        }
        // Clearing the handle tells later callers that no fade is running.
        eyesCor = null;
    }

    /// <summary>
    /// Starts presence loading. The hamster sound plays at volume 0 until FadeSpirit raises it.
    /// </summary>
    public void StartSpiritIn()
    {
        spiritLoading = true;
        hamster.Play();
        hamster.volume = 0;
    }

    /// <summary>
    /// Both branches start SpiritReady. Whether advancing lines is fatal is decided in GetTarget
    /// through spiritException.
    /// </summary>
    void SpiritTotallyIn(bool _in = true)
    {
        spiritIn = true;

        if (_in)
        {
            StartCoroutine(SpiritReady());
        }
        else
        {
            print("en fait tu vas pas mourir :>");
            StartCoroutine(SpiritReady());
        }
    }

    /// <summary>
    /// Enters the vulnerable phase, in which unplugging the phone wins.
    /// </summary>
    public void SpiritNumberStart()
    {
        spiritVulnerable = true;
        VulnerableCor = StartCoroutine(SpiritVulnerable());
    }

    IEnumerator SpiritVulnerable()
    {
        hamster.Play();
        hamster.volume = 0;
        while (spiritVulnerable)
        {
            // The volume eases toward 0.1 with factor deltaTime / 5, taking many seconds.
            hamster.volume = Mathf.Lerp(hamster.volume, .1f, Time.deltaTime / 5);
            // Flesh alpha pulses between 0 and 1 with a period of pi seconds.
            fleshSprite.color = new Color(1, 0, 0, (Mathf.Sin(Time.time * 2) + 1) / 2);
            // Perlin noise times 2 makes the materials flicker between dark and about twice their
            // colour.
            energyMat.color = energyColor * Mathf.PerlinNoise(Time.time * 10, Time.time * 10)*2;
            callingMat.color = callingColor * Mathf.PerlinNoise(Time.time * 10 + .3f, Time.time * 10 + .7f)*2;
            eyes.transform.localEulerAngles = new Vector3(0, 0, Mathf.Lerp(eyesLimit.x, eyesLimit.y / 2, Mathf.PerlinNoise(Time.time * 10, Time.time * 10)));
            yield return null;
        }
        // Runs after HangUp or PriseSwitch clears the flag. Win stops this coroutine first, so
        // this cleanup is skipped there.
        StartCoroutine(ResetEyes());
        energyMat.color = energyColor;
        callingMat.color = Color.black;
    }

    /// <summary>
    /// Over half a second, the eyes ease toward eyesLimit.x and the flesh toward opaque. Each frame
    /// lerps from the current value, so the values close in faster than linearly.
    /// </summary>
    IEnumerator ResetEyes()
    {
        if (eyesCor != null)
            StopCoroutine(eyesCor);
        float _y = 0;
        while (_y < 1)
        {
            eyes.transform.localEulerAngles = new Vector3(0, 0, Mathf.Lerp(eyes.localEulerAngles.z, eyesLimit.x, _y));
            fleshSprite.color = new Color(1, 0, 0, Mathf.Lerp(fleshSprite.color.a, 1, _y));
            _y += Time.deltaTime * 2;
            yield return null;
        }
    }

    /// <summary>
    /// While the spirit is fully in, shakes the phone around the position it had on entry and
    /// flickers materials and lights. Once spiritIn is cleared, it restores them.
    /// </summary>
    IEnumerator SpiritReady()
    {
        hamster.Play();
        hamster.volume = .2f;
        fleshSprite.color = new Color(1, 0, 0, 0);
        Vector3 _pos = transform.position;
        while (spiritIn)
        {
            energyMat.color = energyColor * Mathf.PerlinNoise(Time.time * 10, Time.time * 10)*2;
            callingMat.color = callingColor * Mathf.PerlinNoise(Time.time * 10 + .3f, Time.time * 10 + .7f)*2;
            transform.position = _pos + Random.insideUnitSphere * .05f * endShakeCurve.Evaluate(.5f);
            foreach (var item in lights)
            {
                item.intensity = Random.Range(1f, 3f);
            }
            yield return null;
        }
        energyMat.color = energyColor;
        callingMat.color = Color.black;
        transform.position = _pos;
        // Lights return to the level matching the plug state.
        if (priseOn)
        {
            lights[0].intensity = 2.6f;
            lights[1].intensity = 2.39f;
        }
        else
        {
            lights[0].intensity = 1.3f;
            lights[1].intensity = 1.195f;
        }
        hamster.Stop();
        hamster.volume = 0;
        fleshSprite.color = new Color(1, 0, 0, 1);
    }

    #endregion

    #region Death/win

    /// <summary>
    /// StopAllCoroutines halts ringing, fades and flicker, so only the death animation drives the
    /// scene.
    /// </summary>
    void GameOver()
    {
        dialogue.InteruptDialogue();
        CancelInvoke();
        StopAllCoroutines();
        StartCoroutine(DeathAnimStart());
    }

    void Win()
    {
        StopAllCoroutines();
        callingMat.color = Color.black;
        StartCoroutine(WinAnim());
    }

    /// <summary>
    /// gameOver makes Update send clicks only to the dialogue. The turn back to neutral takes about
    /// a third of a second (_y grows by deltaTime * 3).
    /// </summary>
    IEnumerator DeathAnimStart()
    {
        hamster.Play();
        gameOver = true;
        float _y = 0;
        while (_y < 1)
        {
            transform.localEulerAngles = Vector3.Lerp(transform.localEulerAngles, Vector3.zero, _y);
            foreach (var item in lights)
            {
                item.intensity = Random.Range(1f, 3f);
            }
            hamster.volume = _y * 5;
            _y += Time.deltaTime * 3;
            yield return null;
        }
        // The handle is kept so DeathAnimEnd can stop the endless idle shake.
        DeathIdleAnimCor = StartCoroutine(DeathAnimIdle());
        dialogue.LoadDialogue(deathNumber);
    }

    IEnumerator WinAnim()
    {
        // Waiting one frame lets PriseSwitch finish its own InteruptDialogue first. Without the
        // wait, that call would clear the line set below.
        yield return null;
        // Setting gameWon blocks Update from now on.
        gameWon = true;
        float _y = 0;
        Vector3 _pos = transform.localPosition;
        dialogue.dialogueButton.SetActive(true);
        if (language == Language.English)
        {
            dialogue.dialogueText.text = "NOOOOOOO!!             ";
        }
        else
        {
            dialogue.dialogueText.text = "NOOOOOOON !!             ";
        }
        dialogue.lineCor = StartCoroutine(dialogue.LineTimer());
        // The first phase, about 1 second, turns the yaw to zero while the shake grows along
        // endShakeCurve.
        while (_y < 1)
        {
            transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, Mathf.Lerp(transform.localEulerAngles.y > 180 ? (transform.localEulerAngles.y - 360) : transform.localEulerAngles.y, 0, _y), transform.localEulerAngles.z);
            transform.position = _pos + Random.insideUnitSphere * .05f * endShakeCurve.Evaluate(_y);
            foreach (var item in lights)
            {
                item.intensity = Random.Range(1f, 5f);
            }
            _y += Time.deltaTime;
            yield return null;
        }
        _y = 0;
        // The second phase, about 2 seconds, holds a stronger shake of 0.075.
        while (_y < 1)
        {
            transform.position = _pos + Random.insideUnitSphere * .075f * endShakeCurve.Evaluate(1);
            foreach (var item in lights)
            {
                item.intensity = Random.Range(1f, 5f);
            }
            _y += Time.deltaTime / 2;
            yield return null;
        }
        _y = 0;
        hamster.Stop();
        Son.I.PlaySound("death", .5f, false, .9f, 1.1f);
        dialogue.InteruptDialogue();
        // The third phase, about 1 second, eases the eyes and flesh back. Then come the burst, 2
        // seconds, the end text, 2.5 more seconds, and the win screen.
        while (_y < 1)
        {
            transform.position = _pos + Random.insideUnitSphere * .05f * endShakeCurve.Evaluate(1);
            eyes.transform.localEulerAngles = new Vector3(0, 0, Mathf.Lerp(eyes.localEulerAngles.z, eyesLimit.x, _y));
            fleshSprite.color = new Color(1, 0, 0, Mathf.Lerp(fleshSprite.color.a, 1, _y));
            _y += Time.deltaTime;
            yield return null;
        }
        winBurst.Play();
        yield return new WaitForSecondsRealtime(2);
        endText.color = Color.white;
        if (language == Language.English)
        {
            endText.text = "congratulation, you have defeated the phone and freed all of its prisoners";
        }
        else
        {
            endText.text = "félicitation, vous avez vaincu le téléphone et libéré tous ses prisonniers";
        }
        yield return new WaitForSecondsRealtime(2.5f);
        Son.I.StopAllSound();
        winScreen.SetActive(true);
        yield break;
    }

    /// <summary>
    /// Shakes around the position at its start and flickers the lights until stopped.
    /// </summary>
    IEnumerator DeathAnimIdle()
    {
        Vector3 _pos = transform.position;
        while (true)
        {
            transform.position = _pos + Random.insideUnitSphere * .05f * endShakeCurve.Evaluate(1);
            foreach (var item in lights)
            {
                item.intensity = Random.Range(1f, 3f);
            }
            yield return null;
        }
    }

    /// <summary>
    /// Public entry for the end of the death sequence. It requires DeathIdleAnimCor, so it must
    /// follow DeathAnimStart.
    /// </summary>
    public IEnumerator DeathAnimEnd()
    {
        StopCoroutine(DeathIdleAnimCor);
        foreach (var item in lights)
        {
            item.intensity = 0;
        }
        Son.I.StopAllSound();
        Son.I.PlayLooping("tuut01", "tuut", .5f);
        hamster.Stop();
        callingMat.color = Color.black;
        energyMat.color = Color.black;
        yield return new WaitForSecondsRealtime(2);
        loseScreen.SetActive(true);
        if (language == Language.English)
        {
            loseScreenText.text = "you have lost, \n you're trapped in the phone";
        }
        else
        {
            loseScreenText.text = "vous avez perdu \n vous êtes piégé(e) dans le téléphone";
        }
    }
    #endregion

    #region title card
    IEnumerator HideTitle()
    {
        float _y = 0;
        // The title stays for 3 seconds, then fades over about a third of a second.
        yield return new WaitForSecondsRealtime(3);
        while (_y < 1)
        {
            titleCard.color = new Color(1, 1, 1, 1 - _y);
            creditText.color = new Color(1, 1, 1, 1 - _y);
            _y += Time.deltaTime * 3;
            yield return null;
        }
        // The loop can stop with _y just below 1, so alpha is forced to 0.
        titleCard.color = new Color(1, 1, 1, 0);
        creditText.color = new Color(1, 1, 1, 0);
        yield break;
    }
    #endregion

    IEnumerator BlinkLight()
    {
        // Three quick flickers. Each divides the intensity by a random 1 to 3 and multiplies it
        // back after 10 to 30 ms.
        for (int i = 0; i < 3; i++)
        {
            float _i = Random.Range(1f, 3);
            foreach (var item in lights)
            {
                item.intensity /= _i;
            }
            yield return new WaitForSecondsRealtime(Random.Range(0.01f, 0.03f));
            foreach (var item in lights)
            {
                item.intensity *= _i;
            }
            yield return new WaitForSecondsRealtime(Random.Range(0.01f, 0.03f));
        }
        // The plugged-in levels are set afterwards, so each light ends at that level whatever it
        // was before.
        lights[0].intensity = 2.6f;
        lights[1].intensity = 2.39f;
    }

    /// <summary>
    /// Gives the george number the opening repeat lines for the chosen language. PlotTrigger swaps
    /// in the closing set.
    /// </summary>
    void SetGeorgeRepeatLine()
    {
        georgeNumber.repeatLine.Clear();
        if (language == Language.English)
        {
            georgeNumber.repeatLine = EnGeorgeRepeatLineStart;
        }
        else
        {
            georgeNumber.repeatLine = FrGeorgeRepeatLineStart;
        }
    }

    /// <summary>
    /// Public switch to the closing repeat lines for the chosen language.
    /// </summary>
    public void PlotTrigger()
    {
        georgeNumber.repeatLine.Clear();
        if (language == Language.English)
        {
            georgeNumber.repeatLine = EnGeorgeRepeatLineEnd;
        }
        else
        {
            georgeNumber.repeatLine = FrGeorgeRepeatLineEnd;
        }
    }

    public List<TextMeshProUGUI> playAgainText;

    /// <summary>
    /// Sets every play-again label to the chosen language.
    /// </summary>
    void SetPlayAgainText(){
        if (language == Language.English)
        {
            foreach (TextMeshProUGUI item in playAgainText)
            {
                item.text = "play again";
            }
        }
        else
        {
            foreach (TextMeshProUGUI item in playAgainText)
            {
                item.text = "rejouer";
            }
        }
    }
}
