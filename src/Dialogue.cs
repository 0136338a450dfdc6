using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using TMPro;

/// <summary>
/// The dialogue box of a call: shows the number's lines one at a time, each typed out a character
/// at a time.
/// </summary>
public class Dialogue : MonoBehaviour
{
    public Controller controller;
    public GameObject dialogueButton;
    public TextMeshProUGUI dialogueText;
    public Number currentNumber;
    // Not null while a line is still being typed out.
    public Coroutine lineCor;
    const float characterDelay = .03f;

    List<line> lines;
    int lineIndex;

    /// <summary>
    /// A number already listened to reads its repeat lines when it has some. Its triggers only
    /// fire while it is not listened yet.
    /// </summary>
    public void LoadDialogue(Number n)
    {
        if (lineCor != null)
            StopCoroutine(lineCor);
        currentNumber = n;
        if (n.listened && n.repeatLine.Count > 0)
            lines = n.repeatLine;
        else if (controller.language == Language.English)
            lines = n.EnLines;
        else
            lines = n.FrLines;
        dialogueButton.SetActive(true);

        if (!n.listened)
        {
            if (n.spiritStart)
                controller.StartSpiritIn();
            if (n.spiritNumber)
                controller.SpiritNumberStart();
            if (n.plotTrigger)
                controller.PlotTrigger();
        }

        lineIndex = -1;
        ShowNextDialogue();
    }

    /// <summary>
    /// Past the last line the number is listened. The death dialogue then ends the game and stays
    /// up until Controller closes it on the next click; any other closes, cutting the call first
    /// when the number says so.
    /// </summary>
    public void ShowNextDialogue()
    {
        lineIndex++;
        if (lineIndex < lines.Count)
        {
            dialogueText.text = lines[lineIndex].text;
            lineCor = StartCoroutine(LineTimer());
            return;
        }

        currentNumber.listened = true;
        if (currentNumber == controller.deathNumber)
        {
            StartCoroutine(controller.DeathAnimEnd());
        }
        else
        {
            if (currentNumber.cutCall)
                controller.CutCall(currentNumber.harshCut);
            dialogueButton.SetActive(false);
        }
    }

    public void FinishLine()
    {
        StopCoroutine(lineCor);
        lineCor = null;
        dialogueText.maxVisibleCharacters = dialogueText.text.Length;
    }

    public void InteruptDialogue()
    {
        if (lineCor != null)
            StopCoroutine(lineCor);
        lineCor = null;
        dialogueText.text = string.Empty;
        dialogueButton.SetActive(false);
    }

    /// <summary>
    /// Types out whatever text the box holds, so that Controller can use it for its own lines.
    /// </summary>
    public IEnumerator LineTimer()
    {
        dialogueText.maxVisibleCharacters = 0;
        while (dialogueText.maxVisibleCharacters < dialogueText.text.Length)
        {
            yield return new WaitForSecondsRealtime(characterDelay);
            dialogueText.maxVisibleCharacters++;
        }
        lineCor = null;
    }
}
