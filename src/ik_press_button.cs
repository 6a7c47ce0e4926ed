/*
 * When P_KEY is pressed while idle, this plays "hand_lift" and turns on the Fabrik2 on Rig. It
 * then moves the IK target from the hand's rest point to each button in buttonSequence and back,
 * turns IK off, and plays "hand_lower". Each step yields to its nested coroutine, so the steps run
 * strictly in order, and idle blocks a second run from overlapping.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ik_press_button : MonoBehaviour
{
    [SerializeField] private Transform target;
    [SerializeField] private Transform origin;
    
    [SerializeField] private Transform[] buttons;
    [SerializeField] private Transform Rig;
    private Animator _animator;
    private Fabrik2 _ik_component;
    
    [SerializeField] private Transform hand_r;
    
    /// <summary>
    /// These are indices into buttons, so buttons needs at least four entries.
    /// </summary>
    private readonly int[] buttonSequence = { 0,2,1,1,3,0,3 };
    
    private bool idle = true;

    private readonly float MOVEMENT_DURATION = 0.2f;

    void Start()
    {
        _animator = GetComponent<Animator>();
        _ik_component = Rig.GetComponent<Fabrik2>();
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

        // lift arm anim
        yield return StartCoroutine(HandAnimation("hand_lift"));
        
        // origin is read from the hand after the lift, so enabling IK starts the target at the
        // hand with no jump.
        SetOriginPos();
        _ik_component.enableIk = true;
        for (var i = 0; i < buttonSequence.Length; i++)
        {
            yield return StartCoroutine(PressButton(buttons[buttonSequence[i]].position));
        }
            
        _ik_component.enableIk = false;
        
        yield return StartCoroutine(HandAnimation("hand_lower"));
        idle = true;
    }

    
    private IEnumerator HandAnimation(string animation)
    {
        _animator.Play(animation, 0, 0.0f);
        // The 0.2 s wait lets the played state take over before normalizedTime is polled; the wait
        // then lasts until one full play has finished.
        yield return new WaitForSeconds(0.2f);
        yield return new WaitUntil(() => _animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f);
    }
    
    private IEnumerator PressButton(Vector3 buttonPos)
    {
        
        
        yield return StartCoroutine(MoveToTarget(buttonPos, MOVEMENT_DURATION));
        yield return StartCoroutine(MoveToTarget(origin.position, MOVEMENT_DURATION));
    }
    
    private IEnumerator MoveToTarget(Vector3 destination, float duration)
    {
        var time = 0f;
        var startPos = target.position;
        while (time < duration)
        {
            // time / duration runs from 0 toward 1. The loop can stop short of 1, so the target is
            // snapped to the destination afterwards.
            target.position = Vector3.Lerp(startPos, destination, time / duration);
            time += Time.deltaTime;
            yield return null;
        }
        target.position = destination;
    }
    
    
    private void SetOriginPos()
    {
        origin.position = hand_r.position;
        target.position = origin.position;
    }
}
