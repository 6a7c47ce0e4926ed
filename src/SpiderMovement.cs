/*
 * Drives a CharacterController: the horizontal axis turns the spider, and the vertical axis moves
 * it forward or back. With walkForwards set, forward input is fixed at 1. A layer-6 surface ahead
 * makes it climb, and gravity is added only while vertical speed is negative. The
 * "spider_movement" float is 0 when idle, 0.5 going forward and 1 going back.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class SpiderMovement : MonoBehaviour
{
    [SerializeField] private float spiderSpeed = 4f;
    [SerializeField] private float rotateSpeed = 40f;
    private float gravity = -9.81f;

    private Animator _animator;
    private CharacterController _controller;

    [FormerlySerializedAs("walkForward")] [SerializeField] public bool walkForwards;

    private Vector3 spiderVelocity;

    private int layerMask = 1 << 6;

    private void Start()
    {
        _animator = GetComponent<Animator>();
        _controller = GetComponent<CharacterController>();
    }

    private void Update()
    {
        SpiderMove();
    }

    private void SpiderMove()
    {
        if (_controller.isGrounded && spiderVelocity.y < 0)
        {
            spiderVelocity.y = 0f;
        } else
        {
            // Airborne vertical speed is capped at -0.01, so after a climb ends (for example, 0.3
            // becomes -0.01) the negative-only gravity step below takes over.
            spiderVelocity.y = spiderVelocity.y > -0.01f ? -0.01f : spiderVelocity.y;
        }
       
        var verticalMove = walkForwards ? 1f : Input.GetAxis("Vertical");
        var horizontalMove = Input.GetAxis("Horizontal");

        if (verticalMove == 0 && horizontalMove == 0)
        {
            _animator.SetFloat("spider_movement", 0f, 0.05f, Time.deltaTime);

        }
        else
        {
            var velMove = verticalMove * spiderSpeed;
            
            // A layer-6 surface within 1.1 units ahead makes the spider climb at its walking speed.
            if (Physics.Raycast(this.transform.position, transform.forward, out RaycastHit hit, 1.1f, layerMask))
            {
                Debug.Log("hit");
                spiderVelocity.y = velMove;

            }
            else
            {
                // With nothing ahead, upward speed is dropped while downward speed is kept.
                spiderVelocity.y = spiderVelocity.y > 0 ? 0 : spiderVelocity.y;
            }

            transform.Rotate(0, horizontalMove * rotateSpeed * Time.deltaTime, 0);

            _controller.Move(velMove * Time.deltaTime * transform.forward);
            
            _animator.SetFloat("spider_movement", verticalMove >= 0 ? 0.5f : 1f, 0.1f, Time.deltaTime);
        }

        Debug.Log(spiderVelocity.y);
        // Gravity is skipped while rising or at zero, so a climb keeps its set speed.
        if (spiderVelocity.y < 0)
        {
            spiderVelocity.y += gravity * Time.deltaTime;
        }

        _controller.Move(spiderVelocity * Time.deltaTime);
    }
}
