/*
 * When P_KEY is pressed while idle, this plays "hand_lift", then "button_hit" BUTTON_PRESS_COUNT
 * times, then "hand_lower". Each clip is waited on until it finishes one play, and idle keeps the
 * sequence from restarting while it runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class press_button : MonoBehaviour
{
    [SerializeField] private int BUTTON_PRESS_COUNT = 6;
    private Animator _animator;
    
    private bool idle = true;

    void Start()
    {
        _animator = GetComponent<Animator>();
    }

    void Update()
    {
        if (idle && Input.GetButtonDown("P_KEY"))
        {
            StartCoroutine(PressButtons());
        }
    }

    private IEnumerator PressButtons()
    {
        idle = false;
        
        // flytta fram handen
        yield return StartCoroutine(HandAnimation("hand_lift"));
        
        for (int i = 0; i < BUTTON_PRESS_COUNT; i++)
        {
            yield return StartCoroutine(HandAnimation("button_hit"));
        }
        
        yield return StartCoroutine(HandAnimation("hand_lower"));
        idle = true;
    }

    
    private IEnumerator HandAnimation(string animation)
    {
        _animator.Play(animation, 0, 0.0f);
        // After the 0.2 s wait, the current state's normalizedTime is polled each frame until it
        // reaches 1.
        yield return new WaitForSeconds(0.2f);
        var time = 0f;
        while(time < 1) 
        { 
    
            time = _animator.GetCurrentAnimatorStateInfo(0).normalizedTime; 
            yield return null; 
        } 
    }
}
