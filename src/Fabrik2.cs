/*
 * Solves one transform chain, from chainRoot through first children to chainLeaf, toward target
 * with FABRIK each LateUpdate, optionally bending it toward pole. Start measures the segment
 * lengths once. Each frame the joint positions are copied into tempPositions, solved there, then
 * written back with each joint aimed at the next. Other components can switch solving with
 * enableIk.
 */
using UnityEngine;

public class Fabrik2 : MonoBehaviour
{
    public bool enableIk = true;
    
    [SerializeField] private Transform chainRoot;
    [SerializeField] private Transform chainLeaf;
    [SerializeField] private Transform target;
    [SerializeField] private Transform pole;
    [SerializeField] private float tolerance = 0.001f;
    [SerializeField] private int iterations = 10;
    [SerializeField] private bool zRotation;

    /// <summary>
    /// jointDistances[i] is the length from joint i to joint i+1. totalDistance is their sum, the
    /// chain's full reach.
    /// </summary>
    private float[] jointDistances;
    private float totalDistance;

    /// <summary>
    /// This holds chainLen + 1 entries: index 0 is the root and index chainLen is the leaf.
    /// </summary>
    private Vector3[] tempPositions;
    private int chainLen;

    void Start()
    {
        var tempJoint = chainLeaf;
        chainLen = 0;

        // This counts parents from the leaf up to the root; a leaf two levels below the root gives
        // chainLen 2 and three positions.
        while (tempJoint != chainRoot)
        {
            tempJoint = tempJoint.parent;
            chainLen++;
        }

        tempPositions = new Vector3[chainLen + 1];
        jointDistances = new float[chainLen];
        
        tempJoint = chainRoot;
        for (int i = 0; i < chainLen; i++)
        {
            var child = tempJoint.GetChild(0);
            jointDistances[i] = (child.position - tempJoint.position).magnitude;
            totalDistance += jointDistances[i];
            tempJoint = child;
        }
    }

    void LateUpdate()
    {
        if (!enableIk)
        {
            return;
        }

        CopyTempPositions();

        // Squared distances are compared to avoid a square root. A target beyond full reach is
        // handled by straightening the chain.
        if ((target.position - chainRoot.position).sqrMagnitude > totalDistance * totalDistance)
        {
            StretchToTarget();
        }
        else
        {
            var distanceToTarget = (tempPositions[chainLen] - target.position).sqrMagnitude;
            // This repeats until the leaf is within tolerance, at most iterations passes: a target
            // nearer the root than the chain can fold is never reached.
            for (var i = 0; i < iterations && distanceToTarget > tolerance * tolerance; i++)
            {
                ForwardReachingPass();
                BackwardReachingPass();

                distanceToTarget = (tempPositions[chainLen] - target.position).sqrMagnitude;
            }

            // The pole is applied only in the reachable case, after solving.
            if (pole != null)
            {
                BendToPole(); 
            }
        }

        ApplyTempPositions();
    }

    /// <summary>
    /// Each joint is placed on the line toward the target at its segment length. With a joint at 0,
    /// the target at 10 and a segment of 2, lambda is 0.2 and the next joint lands at 2.
    /// </summary>
    private void StretchToTarget()
    {
        for (int i = 0; i < chainLen; i++)
        {
            var distance = (target.position - tempPositions[i]).magnitude;
            var lambda = jointDistances[i] / distance;
            tempPositions[i + 1] = (1 - lambda) * tempPositions[i] + lambda * target.position;
            Debug.Log(name+tempPositions);
            Debug.Log(name+"Hello");
        }
    }

    /// <summary>
    /// This pins the leaf on the target and walks back toward the root, pulling each joint along
    /// the line to its child so every segment keeps its length. The root drifts off its anchor
    /// here.
    /// </summary>
    private void ForwardReachingPass()
    {
        tempPositions[chainLen] = target.position;
        for (int i = chainLen - 1; i >= 0; i--)
        {
            var distance = (tempPositions[i + 1] - tempPositions[i]).magnitude;
            var lambda = jointDistances[i] / distance;

            tempPositions[i] = (1 - lambda) * tempPositions[i + 1] + lambda * tempPositions[i];
        }
    }

    /// <summary>
    /// This puts the root back on chainRoot and walks outward restoring lengths. The leaf may leave
    /// the target again, which is why the loop repeats.
    /// </summary>
    private void BackwardReachingPass()
    {
        tempPositions[0] = chainRoot.position;
        for (int i = 0; i < chainLen; i++)
        {
            var distance = (tempPositions[i + 1] - tempPositions[i]).magnitude;
            var lambda = jointDistances[i] / distance;

            tempPositions[i + 1] = (1 - lambda) * tempPositions[i] + lambda * tempPositions[i + 1];
        }
    }

    /// <summary>
    /// Each interior joint is rotated about the line through its two neighbours until, seen in that
    /// line's plane, it points at the pole. Both neighbours lie on the axis, so the segment lengths
    /// do not change.
    /// </summary>
    private void BendToPole()
    {
        for (int i = 1; i < chainLen; i++)
        {
            var plane = new Plane(tempPositions[i + 1] - tempPositions[i-1], tempPositions[i-1]);
            Vector3 closestPoint = plane.ClosestPointOnPlane(pole.position);
            float signedAngle = Vector3.SignedAngle(plane.ClosestPointOnPlane(tempPositions[i]) - tempPositions[i-1], closestPoint - tempPositions[i-1], plane.normal);
            tempPositions[i] = Quaternion.AngleAxis(signedAngle, plane.normal) * (tempPositions[i] - tempPositions[i-1]) + tempPositions[i-1];
        }
    }

    private void CopyTempPositions()
    {
        var tempJoint = chainRoot;
        for (int i = 0; i < chainLen; i++)
        {
            tempPositions[i] = tempJoint.position;
            tempJoint = tempJoint.GetChild(0);
        }
        tempPositions[chainLen] = tempJoint.position;
    }
    
    private void ApplyTempPositions()
    {
        var tempJoint = chainRoot;

        // Set the position for the first chain piece
        tempJoint.position = tempPositions[0];
        
        // Loop through each joint in the chain up to the second-to-last one
        for (int i = 0; i < chainLen; i++)
        {
            // Set the position and rotation of the current joint
            tempJoint.position = tempPositions[i];
            
            // When zRotation is off, LookAt supplies only pitch and yaw and the joint keeps its
            // previous z (roll) angle.
            if (zRotation)
            {
                tempJoint.transform.LookAt(tempPositions[i + 1]);
            }
            else
            {
                Vector3 currentTransformation = tempJoint.eulerAngles;
                tempJoint.transform.LookAt(tempPositions[i + 1]);
                Vector3 currentLook = tempJoint.rotation.eulerAngles;
                Vector3 recombine = new Vector3(currentLook.x, currentLook.y, currentTransformation.z);
                tempJoint.transform.rotation = Quaternion.Euler(recombine);
            } 
                // Move to the next joint in the chain
            tempJoint = tempJoint.GetChild(0);
        }
        
        // Set the position of the last joint in the chain
        tempJoint.transform.position = tempPositions[chainLen];
    }
}
