using UnityEngine;

/// <summary>
/// FABRIK solver in which this transform is the leaf. It walks up ChainLength parents to find the
/// root.
/// </summary>
public class FabrikIk : MonoBehaviour
{                
    public bool enableIk = true;
    
    public Transform Target;
    public Transform Pole;

    //Number of bones in the chain
    public int ChainLength = 2;

    //Number of iterations
    public int Iterations = 10;

    //Distance to target, wish to be close to 0
    public float Delta = 0.001f;

    //How to elastically get back to start pos
    public float SnapBackStrength = 1f;

    //Determen whether is is to calculate bones rotations
    public bool CalcRotations;

    public bool DrawSolid;

    //Lengths of each bone
    protected float[] BonesLength;

    //Total lengths of bones
    protected float CompleteLength;

    //Bone chain transforms
    protected Transform[] Bones;

    //Bone chain positions
    protected Vector3[] Positions;

    //Direction from each bone to next one
    protected Vector3[] StartDirectionSucc;

    //Start bones rotation
    protected Quaternion[] StartRotationBone;

    //Target start rotation
    protected Quaternion StartRotationTarget;
    
    //Bone root rotation
    protected Quaternion StartRotationRoot;

    private void Awake()
    {
        Init();
    }

    //Init, call on awake to be safe
    private void Init()
    {
        //Init data stuctures
        Bones = new Transform[ChainLength + 1];
        Positions = new Vector3[ChainLength + 1];
        BonesLength = new float[ChainLength];
        StartDirectionSucc = new Vector3[ChainLength + 1];
        StartRotationBone = new Quaternion[ChainLength + 1];

        //Check for target
        if (Target == null)
        {
            // Without a Target, arrays are allocated but bones, lengths and start rotations stay
            // unset. ResolveIK returns early while Target is null, and calls Init once it is set.
            return;
        }

        StartRotationTarget = Target.rotation;

        //Fin total distance from target
        CompleteLength = 0;

        var current = transform;
        // Fills from the leaf (last index) up to the root (index 0). The transform needs at least
        // ChainLength ancestors, or current becomes null.
        for (var i = Bones.Length - 1; i >= 0; i--)
        {
            Bones[i] = current;
            StartRotationBone[i] = current.rotation;

            if (i == Bones.Length - 1)
            {
                //If leaf, distance to target
                StartDirectionSucc[i] = Target.position - current.position;
            }
            else
            {
                //Direction between two bones
                StartDirectionSucc[i] = Bones[i + 1].position - current.position;
                BonesLength[i] = (Bones[i + 1].position - current.position).magnitude;
                CompleteLength += BonesLength[i];
            }
            
            current = current.parent;
        }
    }
    
    
    // Update is called once per frame
    private void LateUpdate()
    {
        if (!enableIk)
        {
            return;
        }
        ResolveIK();
    }

    private void ResolveIK()
    {
        if (Target == null)
        {
            return;
        }
        // Changing ChainLength at runtime, or a Target set after Awake, reallocates the arrays and
        // re-measures the bones.
        if (BonesLength.Length != ChainLength || Bones[0] == null)
        {
            Init();
        }

        //Get position
        for (var i = 0; i < Bones.Length; i++)
        {
            Positions[i] = Bones[i].position;
        }

        //Check for distance
        if ((Target.position - Positions[0]).sqrMagnitude >= CompleteLength * CompleteLength)
        {
            // If the target is out of reach, the chain is laid straight toward it.
            var direction = (Target.position - Positions[0]).normalized;
            for (var i = 1; i < Positions.Length; i++)
            {
                Positions[i] = Positions[i - 1] + direction * BonesLength[i - 1];
            }
        }
        else
        {
            //Calc fabrik!
            for (var i = 0; i < Iterations; i++)
            {
                // Forward pass: the leaf snaps to the target, and every joint except the root is
                // pulled to keep its bone length.
                for (var j = Positions.Length - 1; j > 0; j--)
                {
                    if (j == Positions.Length - 1)
                    {
                        Positions[j] = Target.position;
                    }
                    else
                    {
                        Positions[j] = Positions[j+1] + (Positions[j] - Positions[j+1]).normalized * BonesLength[j];
                    }
                }

                // Backward pass: Positions[0] is never moved, so the root stays fixed while
                // lengths are restored outward.
                for (var j = 1; j < Positions.Length; j++)
                {
                    Positions[j] = Positions[j-1] + (Positions[j] - Positions[j-1]).normalized * BonesLength[j-1];
                }

                // Stops early once within Delta; otherwise it runs at most Iterations passes.
                if ((Positions[Positions.Length - 1] - Target.position).sqrMagnitude < Delta * Delta)
                {
                    break;
                }
            }
        }
        

        if (Pole != null)
        {
            // Each inner joint is turned about the line between its neighbours toward the pole's
            // projection. Bone lengths are unchanged.
            for (var i = 1; i < Positions.Length - 1; i++)
            {
                var plane = new Plane(Positions[i + 1] - Positions[i - 1], Positions[i - 1]);
                var projectedPole = plane.ClosestPointOnPlane(Pole.position);
                var projectedBone = plane.ClosestPointOnPlane(Positions[i]);
                var angle = Vector3.SignedAngle(projectedBone - Positions[i-1], projectedPole - Positions[i-1], plane.normal);
                Positions[i] = Quaternion.AngleAxis(angle, plane.normal) * (Positions[i] - Positions[i-1]) + Positions[i-1];
            }
        }

        for (var i = 0; i < Positions.Length; i++)
        {
            if (CalcRotations)
            {
                if (i == Positions.Length - 1)
                {
                    Bones[i].rotation = Target.rotation * Quaternion.Inverse(StartRotationTarget) * StartRotationBone[i];
                }
                else
                {
                    Bones[i].rotation = Quaternion.FromToRotation(StartDirectionSucc[i], Positions[i + 1] - Positions[i]) * StartRotationBone[i];
                }
            }

            // The leaf has no next joint to look at; it keeps the target's rotation set above, if any.
            if (i == Positions.Length - 1)
            {
                break;
            }

            // LookAt replaces pitch and yaw of any rotation set above. Only the previous roll
            // (euler z) survives.
            Vector3 currentTransformation = Bones[i].eulerAngles;
            Bones[i].transform.LookAt(Positions[i + 1]);
            Vector3 currentLook = Bones[i].rotation.eulerAngles;
            Vector3 recombine = new Vector3(currentLook.x, currentLook.y, currentTransformation.z);
            Bones[i].transform.rotation = Quaternion.Euler(recombine);
        }
        
    }
}
