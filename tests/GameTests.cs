/*
 * Drives a built scene through scripted commands with Example.Play, then checks controller state,
 * texts, lights, transforms and the sound and display lines printed to the console. Each test
 * calls Start first, which redirects the console into a writer, builds the scene and runs one
 * Host.Frame. Commands are then fed through Play or its helpers Next and FirstInPlot. Shown holds
 * everything printed so far, so checks about order compare positions in that text. FirstInPlot
 * chooses which plot entry a dial reaches by moving it to the head of plotLine.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

// The stand-in's scene, clock and console are shared: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test builds the example's scene and plays the example's commands, then checks what the
/// player would see and hear: texts, screens, lights, sounds printed to the console.
/// </summary>
public class GameTests
{
    /// <summary>
    /// xUnit makes a new instance of the class for each test, so each test starts with an empty
    /// writer.
    /// </summary>
    StringWriter output = new StringWriter();
    /// <summary>
    /// Assigned only in Start, so every test must call Start before using c or Line.
    /// </summary>
    Controller c;

    void Start(string language = "English")
    {
        // The redirect comes before the scene is built, so sounds started during setup, such as
        // "(son) on", reach Shown.
        Console.SetOut(output);
        c = Example.BuildScene(language);
        Host.Frame();
    }

    void Play(params string[] commands)
    {
        foreach (string command in commands)
        {
            // Commands run in the given order, so Play("click handle", "dial 5") lifts the handset
            // before dialing.
            Example.Play(c, command);
        }
    }

    /// <summary>
    /// Lets the line type out, then clicks on to the next one.
    /// </summary>
    void Next(int times = 1)
    {
        for (int i = 0; i < times; i++)
        {
            // Each pass sends "wait 1" then "click empty", so Next(3) plays six commands.
            Play("wait 1", "click empty");
        }
    }

    /// <summary>
    /// Shown grows through the whole test, so Contains also matches output from earlier steps, not
    /// only the latest.
    /// </summary>
    string Shown => output.ToString();
    /// <summary>
    /// This is the full text set on the dialogue, not just the part made visible so far through
    /// maxVisibleCharacters.
    /// </summary>
    string Line => c.dialogue.dialogueText.text;

    void FirstInPlot(Predicate<Number> which)
    {
        // Moves the first matching entry to index 0 and keeps the others in order; for example [A,
        // B, C] with B matching becomes [B, A, C].
        Number n = c.plotLine.Find(which);
        c.plotLine.Remove(n);
        c.plotLine.Insert(0, n);
    }

    /// <summary>
    /// The null row shows that with no saved language, c.language stays Language.Null while the
    /// texts come out in French.
    /// </summary>
    [Theory]
    [InlineData("English", Language.English, "a game by jules & marc from bluefield \n 2020", "play again")]
    [InlineData("French", Language.French, "un jeu par jules & marc de bluefield \n 2020", "rejouer")]
    [InlineData(null, Language.Null, "un jeu par jules & marc de bluefield \n 2020", "rejouer")]
    public void StartReadsTheSavedLanguageAndFadesTheTitle(string saved, Language language, string credits, string playAgain)
    {
        Start(saved);
        Assert.Equal(language, c.language);
        Assert.Equal(credits, c.creditText.text);
        Assert.All(c.playAgainText, t => Assert.Equal(playAgain, t.text));
        Assert.Contains("(son) on", Shown);
        Assert.Contains("(son) EngineOn", Shown);
        // The title card is fully opaque at 2.8, and after .6 more (3.4 in all) the title and the
        // credits are both transparent.
        Play("wait 2.8");
        Assert.Equal(1, c.titleCard.color.a);
        Play("wait .6");
        Assert.Equal(0, c.titleCard.color.a);
        Assert.Equal(0, c.creditText.color.a);
    }

    [Fact]
    public void DraggingTurnsThePhoneWhichKeepsTurningAndLevelsOut()
    {
        Start();
        // Layer 2 is outside the raycast mask: the phone can't be grabbed there.
        c.gameObject.layer = 2;
        Play("drag 200 100");
        Assert.Equal(0, c.transform.localEulerAngles.y);
        c.gameObject.layer = 0;
        Play("drag 200 100");
        // The angle is kept so the next check can show that the phone goes on turning by more than
        // one degree after the drag ends.
        float turned = c.transform.localEulerAngles.y;
        Assert.InRange(turned, 1, 180);
        Assert.InRange(c.transform.localEulerAngles.x, 1, 180);
        Play("wait .5");
        Assert.True(c.transform.localEulerAngles.y > turned + 1);
        Play("wait 8");
        float tilt = c.transform.localEulerAngles.x;
        // Euler angles read in the range 0 to 360, so a level tilt can show up just under 360;
        // both sides of zero are accepted.
        Assert.True(tilt < .5f || tilt > 359.5f);
    }

    [Fact]
    public void DialingTypesOnlyWithPowerOnAndTheHandsetDown()
    {
        Start();
        Play("dial 19");
        Assert.Equal("19", c.typedText.text);
        // The wheel is past cadranThreshold just after dialing and back at or under it one wait
        // later.
        Assert.True(c.cadranTransform.localEulerAngles.y > c.cadranThreshold);
        Play("wait 1");
        Assert.True(c.cadranTransform.localEulerAngles.y <= c.cadranThreshold);
        // After "dial R", typedNumber is empty even though "19" had been typed.
        Play("dial R");
        Assert.Equal("", c.typedNumber);
        // Digits are refused while the handset is up, and also after the handset is put back with
        // the power cut; "5" is typed only once the power is back.
        Play("click handle", "dial 5");
        Assert.Equal("", c.typedNumber);
        Play("click handle", "click prise", "dial 5");
        Assert.Equal("", c.typedNumber);
        Play("click prise", "dial 5");
        Assert.Equal("5", c.typedNumber);
    }

    [Fact]
    public void TheFourthDigitCallsGeorgeAHandedOutNumberOrThePlot()
    {
        Start();
        // The fourth digit completes the number and the call starts at once, with the handset
        // lifted (handleDown false).
        Play("dial 1234");
        Assert.Equal("Marie: line 1", Line);
        Assert.True(c.calling);
        Assert.False(c.handleDown);
        Play("click handle", "dial 1906");
        Assert.Equal("George: line 1", Line);
        Play("click handle", "dial 1234");
        Assert.Equal("Marie: line 1", Line);
        // Paul, at the head of the plot, only rings: dialing gives a random entry.
        Play("click handle", "dial 5555");
        Assert.Equal(2, c.randomLine.Count);
        // The dialed number is stored in calledNumbers under its digits, and it is the same object
        // the dialogue plays.
        Assert.Same(c.calledNumbers["5555"], c.dialogue.currentNumber);
        Assert.Equal("5555", c.dialogue.currentNumber.number);
    }

    [Fact]
    public void APickRandomSlotPlaysARandomEntryAndNothingLeftGivesTheDialTone()
    {
        Start();
        FirstInPlot(n => n.pickRandom);
        Number slot = c.plotLine[0];
        Play("dial 2222");
        Assert.Equal(2, c.randomLine.Count);
        Assert.False(c.dialogue.currentNumber.plot);
        Assert.Equal(8, c.plotLine.Count);
        // With no random entry left, the slot stays at the head of the plot.
        c.plotLine.Insert(0, slot);
        c.randomLine.Clear();
        Play("click handle", "dial 4444");
        Assert.Same(slot, c.plotLine[0]);
        Assert.False(c.calling);
        c.plotLine.Clear();
        Play("click handle", "dial 3333");
        Assert.False(c.dialogue.dialogueButton.activeSelf);
        Assert.False(c.calling);
        // The slice stops before the last "[typedText] 3333" print, so this reads the last sound
        // printed before it, which must be the dial tone.
        Assert.EndsWith("(son) tuut01", Shown.Substring(0, Shown.LastIndexOf("[typedText] 3333")).TrimEnd());
    }

    [Fact]
    public void AReceivedPlotCallRingsAfterAHangUpAndTheHandsetAnswersIt()
    {
        Start();
        // Lifting and replacing the handset with no call, then waiting, brings no ring; a ring
        // follows a hang-up only after a call.
        Play("click handle", "click handle", "wait 6");
        Assert.False(c.ringing);
        Play("dial 1234", "click handle", "wait 6");
        Assert.True(c.ringing);
        Assert.Contains("(son) ring01", Shown);
        Play("click handle");
        Assert.False(c.ringing);
        Assert.True(c.calling);
        Assert.Equal("Paul: line 1", Line);
    }

    [Fact]
    public void TheHandsetGivesTheDialToneAndHangingUpEndsTheCall()
    {
        Start();
        Play("click handle");
        Assert.False(c.handleDown);
        Assert.Contains("(son) tuut01", Shown);
        // Only z is compared with the target's position.
        Assert.Equal(c.handleUpTarget.localPosition.z, c.handle.localPosition.z);
        Play("click handle", "dial 1234", "click handle");
        Assert.True(c.handleDown);
        Assert.False(c.calling);
        Assert.False(c.dialogue.dialogueButton.activeSelf);
        Assert.Equal("", c.typedText.text);
        Assert.Equal(c.handleDownTarget.localPosition.z, c.handle.localPosition.z);
    }

    [Fact]
    public void ThePowerSwitchCutsCallsAndPutsARingingCallBack()
    {
        Start();
        Play("dial 1234", "click prise");
        Assert.False(c.calling);
        Assert.False(c.dialogue.dialogueButton.activeSelf);
        // With the power off the lights read 1.3 and 1.195, exactly half of the 2.6 and 2.39 they
        // read once the power is back.
        Assert.Equal(1.3f, c.lights[0].intensity);
        Assert.Equal(1.195f, c.lights[1].intensity);
        Assert.Contains("(son arrêté) EngineOn", Shown);
        Play("click prise");
        Assert.Equal(2.6f, c.lights[0].intensity);
        Assert.Equal(2.39f, c.lights[1].intensity);
        Play("click handle", "wait 6");
        // The ringing Number is kept: a power cut puts it back at the head of plotLine while plot
        // is true, and at the end of randomLine once plot is false.
        Number paul = c.callingNumber;
        Assert.True(c.ringing);
        Play("click prise");
        Assert.False(c.ringing);
        Assert.Same(paul, c.plotLine[0]);
        Play("click prise", "wait 6");
        Assert.True(c.ringing);
        paul.plot = false;
        Play("click prise");
        Assert.Same(paul, c.randomLine[c.randomLine.Count - 1]);
    }

    [Fact]
    public void ClicksFinishTheLineThenReadOnUntilTheNumberIsListened()
    {
        Start();
        Play("dial 1234");
        Assert.NotNull(c.dialogue.lineCor);
        // Just after dialing, the line is still typing: lineCor is running and fewer characters
        // are visible than the text holds.
        Assert.True(c.dialogue.dialogueText.maxVisibleCharacters < Line.Length);
        Play("click empty");
        Assert.Null(c.dialogue.lineCor);
        Assert.Equal(Line.Length, c.dialogue.dialogueText.maxVisibleCharacters);
        Play("click empty");
        Assert.Equal("Marie: line 2", Line);
        Next();
        Assert.True(c.dialogue.currentNumber.listened);
        Assert.False(c.dialogue.dialogueButton.activeSelf);
        Assert.True(c.calling);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ACutCallHangsUpOnlyWhenHarsh(bool harsh)
    {
        Start();
        FirstInPlot(n => n.cutCall && n.harshCut == harsh);
        Play("dial 1234");
        Next(2);
        Assert.False(c.calling);
        Assert.False(c.dialogue.dialogueButton.activeSelf);
        // Only a harsh cut puts the handset down; a plain cut ends the call but leaves the handset
        // up.
        Assert.Equal(harsh, c.handleDown);
        Assert.Contains(harsh ? "on coupe l'appel de façon brutale" : "on coupe l'appel maintenant", Shown);
    }

    [Fact]
    public void TheSpiritGrowsWithEachLineAndHangingUpClearsIt()
    {
        Start();
        FirstInPlot(n => n.spiritStart);
        Play("dial 1234");
        Next(3);
        // After three lines spiritPresence is .75 and the spirit is not in yet; the fourth line
        // brings it in.
        Assert.Equal(.75f, c.spiritPresence);
        Assert.False(c.spiritIn);
        Next();
        Assert.True(c.spiritIn);
        Play("click handle");
        Assert.False(c.spiritIn);
        Assert.Equal(0, c.spiritPresence);
        FirstInPlot(n => n.spiritException);
        Play("dial 4321");
        Next(4);
        Assert.True(c.spiritIn);
        Next();
        Assert.False(c.gameOver);
        Assert.Equal("Lucie: line 6", Line);
    }

    [Fact]
    public void CuttingThePowerDuringTheSpiritsCallWins()
    {
        Start();
        FirstInPlot(n => n.spiritNumber);
        // Lift, hang up, wait for the ring, then answer: answering the spirit's call sets
        // spiritVulnerable.
        Play("click handle", "click handle", "wait 6", "click handle");
        Assert.True(c.spiritVulnerable);
        Play("click prise", "wait 1");
        // The trailing spaces are part of the expected line.
        Assert.Equal("NOOOOOOO!!             ", Line);
        Play("wait 10");
        Assert.True(c.gameWon);
        Assert.Equal("congratulation, you have defeated the phone and freed all of its prisoners", c.endText.text);
        Assert.True(c.winScreen.activeSelf);
        // The end text must be printed before the win screen is shown, compared by first position
        // in the console output.
        Assert.True(Shown.IndexOf("[endText]") < Shown.IndexOf("[winScreen] affiché"));
    }

    [Fact]
    public void WhenTheSpiritTakesOverTheDeathDialogueLeadsToTheLoseScreen()
    {
        Start("French");
        FirstInPlot(n => n.spiritStart);
        Play("dial 1234");
        // Five lines with spiritStart at the head end the game, and after a further wait the death
        // dialogue starts in French.
        Next(5);
        Assert.True(c.gameOver);
        Play("wait 1");
        Assert.Equal("Mort : réplique 1", Line);
        Next(2);
        Assert.False(c.loseScreen.activeSelf);
        Play("wait 2");
        // The lose screen appears only after the extra "wait 2" that follows the last death line.
        Assert.True(c.loseScreen.activeSelf);
        Assert.Equal("vous avez perdu \n vous êtes piégé(e) dans le téléphone", c.loseScreenText.text);
        Play("click empty");
        Assert.False(c.dialogue.dialogueButton.activeSelf);
    }

    [Fact]
    public void GeorgeRepeatsTheStartLinesThenTheEndLinesInTheSavedLanguage()
    {
        Start();
        Play("dial 1906");
        // Hearing George's two lines once makes the next call to 1906 play his line for the start.
        Next(2);
        Play("click handle", "dial 1906");
        Assert.Equal("George: you again, at the start", Line);
        FirstInPlot(n => n.plotTrigger);
        // Calling the plot trigger and hearing it through switches George to his end lines.
        Play("click handle", "dial 1111");
        Next(2);
        // Dialing the plot trigger again must not pull it a second time.
        Play("click handle", "dial 1111", "click handle", "dial 1906");
        Assert.Equal("George: you again, at the end", Line);
    }
}
