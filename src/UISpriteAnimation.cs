/*
 * Cycles an Image through frames and pauses for PauseTime seconds before each cycle, including the
 * first. Enabling restarts this animation, and those in otherResetOnActivate, at the first frame.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class UISpriteAnimation : MonoBehaviour
{
    public float ImageChangeAfterSeconds;
    public float PauseTime;
    public List<Sprite> frames;
    public Image Image;
    public List<UISpriteAnimation> otherResetOnActivate;
    private int currentPosition;
    private float timeSinceLastAnimStep;
    private float waited;

    private bool running;

    void OnEnable()
    {
        for(int i = 0 ; i <  otherResetOnActivate.Count; i++)
        {
            otherResetOnActivate[i].Reset();
        }
        Reset();
        Image = GetComponent<Image>();
    }

    void OnDisable()
    {
        running = false;
    }

    void Start()
    {
        OnEnable();
        running = true;
    }

    public void Reset()
    {
        currentPosition = 0;
        running = true;
    }

    // Update is called once per frame
    void Update()
    {
        if(!running)
            return;

        // Nothing changes until the pause has elapsed; waited is reset only when the cycle wraps.
        waited += Time.deltaTime;
        if(waited < PauseTime)
            return;
        timeSinceLastAnimStep += Time.deltaTime;
        // frames must be non-empty.
        Image.sprite = frames[currentPosition];
        if(timeSinceLastAnimStep > ImageChangeAfterSeconds)
        {
            currentPosition += 1;
            if(currentPosition >= frames.Count)
            {
                currentPosition = 0;
                waited = 0;
            }
            // Subtracting rather than zeroing keeps the remainder, so 0.13 s elapsed with a 0.1 s
            // interval leaves 0.03 toward the next step.
            timeSinceLastAnimStep -= ImageChangeAfterSeconds;
        }
    }
}
