/*
 * Moves a CharacterController from the input axes, steering relative to the camera's yaw, and
 * applies gravity and jumping. It also drives the Animator's "Movement" float. For foot IK,
 * FixedUpdate casts a ray down from above each animated foot and stores the ground point and tilt.
 * OnAnimatorIK then lowers the pelvis and places both feet on those points. A foot position of
 * Vector3.zero marks a ray that missed. Jumping clears enableFeetIK, and landing sets it again
 * when useIk is on.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(CharacterController))]
[RequireComponent(typeof(Animator))]

public class CharacterMovement : MonoBehaviour
{
    public float playerSpeed = 4f;
    public float jumpHeight = 1.0f;
    public Transform cam;
    /// <summary>
    /// Units per second squared, negative for down; used both for the per-frame fall and for the
    /// jump's launch speed.
    /// </summary>
    private float gravity = -9.81f;
    private Animator _animator;
    private CharacterController _controller;
    private bool isGrounded;
    private Vector3 playerVelocity;

    [Header("Feet IK")] public bool useIk = true;
    /// <summary>
    /// The FootPos fields are ray origins. The FootIKPos fields are ground hits, set to zero when a
    /// ray misses.
    /// </summary>
    private Vector3 rightFootPos, leftFootPos, rightFootIKPos, leftFootIKPos;
    private Quaternion leftFootIKRotation, rightFootIKRotation;
    /// <summary>
    /// These hold the previous smoothed heights so each Lerp moves only part of the way.
    /// lastPelvisPosY of 0 means the pelvis has not been initialized yet.
    /// </summary>
    private float lastPelvisPosY, lastRightFootPosY, lastLeftFootPosY;

    public bool enableFeetIK = true;
    /// <summary>
    /// The ray starts this far above the character's root and reaches raycastHeight + raycastLen,
    /// 2.64 units with the defaults.
    /// </summary>
    [SerializeField] [Range(0, 2)] private float raycastHeight = 1.14f;
    [SerializeField] [Range(0, 2)] private float raycastLen = 1.5f;
    [SerializeField] private LayerMask environmentLayer;
    [SerializeField] private float pelvisOffset = 0f;
    [SerializeField] [Range(0, 1)] private float pelvisVerticalSpeed = 0.28f;
    [SerializeField] [Range(0, 1)] private float footToIKPosSpeed = 0.5f;
    public string leftFootAnimVariableName = "LeftFootCurve";
    public string rightFootAnimVariableName = "RightFootCurve";
    public bool useProIkFeature = false;
    public bool showSolverDebug = true;

    [Header("Animation Transitions")] 
    [Range(0, 1)] public float startAnimationTime = 0.1f;
    [Range(0, 1)] public float stopAnimationTime = 0.05f;
    public float turnSmoothTime = 0.1f;
    private float _turnSmoothVelocity;
    
    private void Start()
    {
        _controller = GetComponent<CharacterController>();
        _animator = GetComponent<Animator>();
        
        Cursor.lockState = CursorLockMode.Locked;
    }

    private void Update()
    {
        PlayerMove();
    }

    private void PlayerMove()
    {
        isGrounded = _controller.isGrounded;
        // Downward speed is cleared only once grounded, so standing does not keep building fall
        // speed. Landing also turns feet IK back on.
        if (isGrounded && playerVelocity.y < 0)
        {
            playerVelocity.y = 0f;
            if (useIk)
            {
                enableFeetIK = true;
            }
        }
        
        Vector3 direction = new Vector3(Input.GetAxis("Horizontal"), 0f, Input.GetAxis("Vertical")).normalized;
		
        // Because direction is normalized, its squared length is either about 1 or 0, so this test
        // only checks for any input.
        if (direction.sqrMagnitude >= 0.01f)
        {
            // Atan2(x, z) gives the input's heading from forward; for example, right input gives
            // 90°, and with the camera yawed 30° the target is 120°.
            float targetAngle = Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg + cam.eulerAngles.y;
            // SmoothDampAngle turns along the short way across 360°, keeping its rate in
            // _turnSmoothVelocity between frames.
            float angle = Mathf.SmoothDampAngle(transform.eulerAngles.y, targetAngle, ref _turnSmoothVelocity, turnSmoothTime);
            transform.rotation = Quaternion.Euler(0f, angle, 0f);
			
            // Movement uses targetAngle, not the smoothed angle, so travel follows the input at
            // once while the body catches up.
            Vector3 moveDirection = Quaternion.Euler(0f, targetAngle, 0f) * Vector3.forward;
        
            _animator.SetFloat("Movement", 1f, startAnimationTime, Time.deltaTime);
            _controller.Move(moveDirection.normalized * playerSpeed * Time.deltaTime );
        }
        else
        {
            _animator.SetFloat("Movement", 0f, stopAnimationTime, Time.deltaTime);
        }

        if (Input.GetButtonDown("Jump") && isGrounded)
        {
            // With jumpHeight 1 and gravity -9.81, the launch speed is sqrt(29.43), about 5.42
            // units per second.
            playerVelocity.y += Mathf.Sqrt(jumpHeight * -3.0f * gravity);
            enableFeetIK = false;
        }
        
        // Gravity is added every frame, so a grounded controller still moves slightly down; the
        // reset above clears that again.
        playerVelocity.y += gravity * Time.deltaTime;
        _controller.Move(playerVelocity * Time.deltaTime);
    }

    private void FixedUpdate()
    {
        // The IK targets computed on the physics step are read later by OnAnimatorIK.
        if (!enableFeetIK) return;
        if (!_animator) return;

        // The ray origins must be refreshed before the solver casts from them.
        AdjustFeetTarget(ref rightFootPos, HumanBodyBones.RightFoot);
        AdjustFeetTarget(ref leftFootPos, HumanBodyBones.LeftFoot);

        FeetPositionSolver(rightFootPos, ref rightFootIKPos, ref rightFootIKRotation);
        FeetPositionSolver(leftFootPos, ref leftFootIKPos, ref leftFootIKRotation);
    }

    private void OnAnimatorIK(int layerIndex)
    {
        if (!enableFeetIK) return;
        if (!_animator) return;

        // The pelvis is moved before the feet so the foot goals are set against the lowered body.
        MovePelvisHeight();
        
        _animator.SetIKPositionWeight(AvatarIKGoal.RightFoot, 1);
        if (useProIkFeature)
        {
            _animator.SetIKRotationWeight(AvatarIKGoal.RightFoot, _animator.GetFloat(rightFootAnimVariableName));
        }
        MoveFeetToIkPoint(AvatarIKGoal.RightFoot, rightFootIKPos, rightFootIKRotation, ref lastRightFootPosY);
        
        _animator.SetIKPositionWeight(AvatarIKGoal.LeftFoot, 1);
        if (useProIkFeature)
        {
            _animator.SetIKRotationWeight(AvatarIKGoal.LeftFoot,  _animator.GetFloat(leftFootAnimVariableName));
        }
        MoveFeetToIkPoint(AvatarIKGoal.LeftFoot, leftFootIKPos, leftFootIKRotation, ref lastLeftFootPosY);
    }

    private void MoveFeetToIkPoint(AvatarIKGoal foot, Vector3 positionIkHolder, Quaternion rotationIkHolder, ref float lastFootPositionY)
    {
        Vector3 targetIkPosition = _animator.GetIKPosition(foot);
        // Zero marks a missed ray, and in that case the animated foot position is passed through
        // unchanged.
        if (positionIkHolder != Vector3.zero)
        {
            // Local space makes the added height lie along the character's own up axis.
            targetIkPosition = transform.InverseTransformPoint(targetIkPosition);
            positionIkHolder = transform.InverseTransformPoint(positionIkHolder);

            // With speed 0.5, a last value of 0 and a target of 0.2, the height goes 0.1, then
            // 0.15, and so on.
            var yVariable = Mathf.Lerp(lastFootPositionY, positionIkHolder.y, footToIKPosSpeed);
            targetIkPosition.y += yVariable;

            lastFootPositionY = yVariable;

            targetIkPosition = transform.TransformPoint(targetIkPosition);
            
            _animator.SetIKRotation(foot,rotationIkHolder);
        }
        
        _animator.SetIKPosition(foot, targetIkPosition);
    }

    private void MovePelvisHeight()
    {
        // If either foot missed or the pelvis is uninitialized, only the animated body height is
        // recorded.
        if (rightFootIKPos == Vector3.zero || leftFootIKPos == Vector3.zero || lastPelvisPosY == 0)
        {
            lastPelvisPosY = _animator.bodyPosition.y;
            return;
        }

        var leftOffsetPos = leftFootIKPos.y - transform.position.y;
        var rightOffsetPos = rightFootIKPos.y - transform.position.y;

        // Taking the lower offset (-0.2 vs 0.1 gives -0.2) drops the pelvis enough for the lower
        // foot to reach the ground.
        var totalOffset = (leftOffsetPos < rightOffsetPos) ? leftOffsetPos : rightOffsetPos;
        var newPelvisPos = _animator.bodyPosition + Vector3.up * totalOffset;
        newPelvisPos.y = Mathf.Lerp(lastPelvisPosY, newPelvisPos.y, pelvisVerticalSpeed);

        _animator.bodyPosition = newPelvisPos;

        lastPelvisPosY = _animator.bodyPosition.y;
    }
    
    private void FeetPositionSolver(Vector3 fromSkyPosition, ref Vector3 feetIkPosition, ref Quaternion feetIkRotations)
    {
        if (showSolverDebug)
        {
            Debug.DrawLine(fromSkyPosition, fromSkyPosition + Vector3.down * (raycastHeight + raycastLen), Color.red);
        }

        if (Physics.Raycast(fromSkyPosition, Vector3.down, out var feetOutHit, raycastHeight + raycastLen, environmentLayer))
        {
            feetIkPosition = fromSkyPosition;
            feetIkPosition.y = feetOutHit.point.y + pelvisOffset;
            // This tilts up toward the surface normal, applied on top of the character's current
            // rotation.
            feetIkRotations = Quaternion.FromToRotation(Vector3.up, feetOutHit.normal) * transform.rotation;

            return;
        }
        feetIkPosition = Vector3.zero;
    }
    
    private void AdjustFeetTarget(ref Vector3 feetPositions, HumanBodyBones foot)
    {
        feetPositions = _animator.GetBoneTransform(foot).position;
        // The origin keeps the foot's x and z but sits at a fixed height above the root, whatever
        // the animated foot height is.
        feetPositions.y = transform.position.y + raycastHeight;
    }
}
