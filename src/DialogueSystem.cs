/*
 * Shows a queue of messages one at a time in a two-slot text display. StartDialogue fills the
 * queue and calls ShowNextMessage. That method takes one string, moves the old text into
 * previousMessage to fade out, and slides the new text up. It then either waits for a click, Space
 * or Enter, which Update detects, or calls itself again through Invoke after messageLifetime. When
 * it finds the queue empty it calls EndDialogue, which hides the UI and clears isDialogueActive.
 * OnLastMessageShown fires when the final message appears, one step before the dialogue ends. The
 * continue indicator pulses in a coroutine whose handle is kept so it can be stopped and reset.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.Events;
using UnityEngine.UI;

public class DialogueSystem : MonoBehaviour
{
    [Header("UI элементы")]
    [SerializeField] private TextMeshProUGUI currentMessage;
    [SerializeField] private TextMeshProUGUI previousMessage;
    [SerializeField] private Image continueIndicator;

    [Header("Настройки анимации")]
    [SerializeField] private float messageLifetime = 2f;
    [SerializeField] private float fadeDuration = 0.5f;
    [SerializeField] private float slideDuration = 0.3f;
    
    [Header("Настройки перехода")]
    [SerializeField] private bool requirePlayerInput = true;
    
    [Header("События")]
    public UnityEvent OnLastMessageShown;
    
    /// <summary>
    /// Pending messages. Only StartDialogue fills the queue, and ShowNextMessage consumes it.
    /// </summary>
    private Queue<string> messageQueue = new Queue<string>();
    private bool isDialogueActive = false;
    /// <summary>
    /// True while a shown message waits for a press; Update advances only then.
    /// </summary>
    private bool isWaitingForInput = false;
    /// <summary>
    /// The coroutine handles are kept so a new pulse or fade can stop the running one first.
    /// </summary>
    private Coroutine indicatorPulseCoroutine;
    private Coroutine fadeCoroutine;
    /// <summary>
    /// Captured once in Start and used as the start point of every slide. It stays zero if
    /// currentMessage is missing.
    /// </summary>
    private Vector2 slideStartPosition;
    
    public bool IsDialogueActive => isDialogueActive;
    
    void Start()
    {
        if (currentMessage != null)
        {
            currentMessage.gameObject.SetActive(false);
            slideStartPosition = currentMessage.rectTransform.anchoredPosition;
        }
        if (previousMessage != null)
            previousMessage.gameObject.SetActive(false);
        if (continueIndicator != null)
        {
            continueIndicator.gameObject.SetActive(false);
            // Opaque white to start with; the pulse changes only alpha and scale after this.
            continueIndicator.color = new Color(1, 1, 1, 1);
        }
    }
    
    void Update()
    {
        if (!isDialogueActive) 
            return;

        bool mousePressed = false;
        if (UnityEngine.InputSystem.Mouse.current != null)
            mousePressed = UnityEngine.InputSystem.Mouse.current.leftButton.wasPressedThisFrame;

        bool keyPressed = false;
        if (UnityEngine.InputSystem.Keyboard.current != null)
        {
            if (UnityEngine.InputSystem.Keyboard.current.spaceKey.wasPressedThisFrame ||
                UnityEngine.InputSystem.Keyboard.current.enterKey.wasPressedThisFrame)
            {
                keyPressed = true;
            }
        }

        // The wait flag is cleared before advancing; ShowNextMessage sets it again if the next
        // message also needs a press.
        if (isWaitingForInput && (mousePressed || keyPressed))
        {
            isWaitingForInput = false;
            StopIndicatorPulse();
            if (continueIndicator != null)
                continueIndicator.gameObject.SetActive(false);
            ShowNextMessage();
        }
    }
    
    public void StartDialogue(string[] messages)
    {
        // Calling this again replaces any unfinished dialogue, with its pending timed advance.
        // messages must not be null.
        CancelInvoke(nameof(ShowNextMessage));
        messageQueue.Clear();
        foreach (string msg in messages)
            messageQueue.Enqueue(msg);
        
        // An empty array leaves the dialogue inactive and never fires OnLastMessageShown.
        if (messageQueue.Count == 0) return;
        
        isDialogueActive = true;
        
        if (currentMessage != null)
        {
            // Cleared so that the first ShowNextMessage sees empty text and moves nothing into
            // previousMessage.
            currentMessage.text = "";
            currentMessage.gameObject.SetActive(true);
        }
        if (previousMessage != null)
        {
            previousMessage.text = "";
            previousMessage.gameObject.SetActive(false);
        }
        
        ShowNextMessage();
    }
    
    void ShowNextMessage()
    {
        if (messageQueue.Count == 0)
        {
            EndDialogue();
            return;
        }
        
        string message = messageQueue.Dequeue();
        // Checked after the dequeue: with three messages, the third dequeue leaves the count at 0,
        // so the third message counts as the last one.
        bool isLastMessage = (messageQueue.Count == 0);
        
        // The old text moves to previousMessage, when there is one, and fades there. A fade still
        // running is stopped first, so it cannot hide the new one.
        if (currentMessage != null && previousMessage != null && !string.IsNullOrEmpty(currentMessage.text))
        {
            previousMessage.text = currentMessage.text;
            previousMessage.gameObject.SetActive(true);
            if (fadeCoroutine != null) StopCoroutine(fadeCoroutine);
            fadeCoroutine = StartCoroutine(FadeOutPrevious());
        }
        
        currentMessage.text = message;
        currentMessage.gameObject.SetActive(true);
        // Full alpha is restored for each message.
        currentMessage.color = Color.white;
        StartCoroutine(SlideUpCurrent());
        
        if (requirePlayerInput)
        {
            isWaitingForInput = true;
            if (continueIndicator != null)
            {
                continueIndicator.gameObject.SetActive(true);
                StartIndicatorPulse();
            }
        }
        else
        {
            // Timed mode: after the last message, this call finds the queue empty and ends the
            // dialogue.
            Invoke(nameof(ShowNextMessage), messageLifetime);
        }
        
        if (isLastMessage)
            OnLastMessageShown?.Invoke();
    }
    
    IEnumerator FadeOutPrevious()
    {
        if (previousMessage == null) yield break;
        
        Color color = previousMessage.color;
        float elapsed = 0;
        
        while (elapsed < fadeDuration)
        {
            // Scaled time, so the fade and the slide pause while Time.timeScale is zero. Example:
            // with fadeDuration 0.5, elapsed 0.25 gives alpha 0.5.
            elapsed += Time.deltaTime;
            float t = elapsed / fadeDuration;
            color.a = Mathf.Lerp(1, 0, t);
            previousMessage.color = color;
            yield return null;
        }
        
        color.a = 0;
        previousMessage.color = color;
        previousMessage.gameObject.SetActive(false);
    }
    
    IEnumerator SlideUpCurrent()
    {
        if (currentMessage == null) yield break;
        
        // Every slide starts where the text sat at Start and ends 20 units above it.
        Vector3 startPos = slideStartPosition;
        // On an anchoredPosition this raises the text by 20 units in y.
        Vector3 targetPos = startPos + Vector3.up * 20f;
        float elapsed = 0;
        
        while (elapsed < slideDuration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / slideDuration;
            // Vector3.Lerp clamps t, and the exact target is set after the loop.
            currentMessage.rectTransform.anchoredPosition = Vector3.Lerp(startPos, targetPos, t);
            yield return null;
        }
        
        currentMessage.rectTransform.anchoredPosition = targetPos;
    }
    
    void StartIndicatorPulse()
    {
        if (continueIndicator == null) return;
        if (indicatorPulseCoroutine != null)
            StopCoroutine(indicatorPulseCoroutine);
        indicatorPulseCoroutine = StartCoroutine(PulseIndicator());
    }
    
    void StopIndicatorPulse()
    {
        if (indicatorPulseCoroutine != null)
        {
            StopCoroutine(indicatorPulseCoroutine);
            indicatorPulseCoroutine = null;
        }
        if (continueIndicator != null)
        {
            // Scale 1 and alpha 1 are restored so the next pulse starts from rest rather than from
            // mid-wave.
            continueIndicator.transform.localScale = Vector3.one;
            Color c = continueIndicator.color;
            c.a = 1f;
            continueIndicator.color = c;
        }
    }
    
    IEnumerator PulseIndicator()
    {
        if (continueIndicator == null) yield break;
        
        float speed = 1.5f;
        float minScale = 0.8f;
        float maxScale = 1.2f;
        float minAlpha = 0.3f;
        float maxAlpha = 1f;
        
        // Loops until StopIndicatorPulse stops it.
        while (true)
        {
            // The sine goes from -1 to 1, and (wave + 1) / 2 maps it to 0..1. At wave 0 the scale
            // is 1.0 and alpha 0.65; one full cycle takes 2π/1.5 ≈ 4.2 s. The phase comes from
            // Time.time, so it does not restart with each message.
            float wave = Mathf.Sin(Time.time * speed);
            float scale = Mathf.Lerp(minScale, maxScale, (wave + 1) / 2);
            float alpha = Mathf.Lerp(minAlpha, maxAlpha, (wave + 1) / 2);
            continueIndicator.transform.localScale = Vector3.one * scale;
            Color color = continueIndicator.color;
            color.a = alpha;
            continueIndicator.color = color;
            yield return null;
        }
    }
    
    void EndDialogue()
    {
        isDialogueActive = false;
        
        if (currentMessage != null)
            currentMessage.gameObject.SetActive(false);
        if (previousMessage != null)
            previousMessage.gameObject.SetActive(false);
        if (continueIndicator != null)
        {
            continueIndicator.gameObject.SetActive(false);
            // The pulse is only ever started when continueIndicator exists, so stopping it only
            // inside this branch misses nothing.
            StopIndicatorPulse();
        }
        
        Debug.Log("Диалог завершён.");
    }
    
    public void ForceEndDialogue()
    {
        // Also stops any running slide and fade, and the pending Invoke for the next message.
        StopAllCoroutines();
        CancelInvoke(nameof(ShowNextMessage));
        EndDialogue();
    }
}
