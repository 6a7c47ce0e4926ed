/*
 * Moves a leg target in steps. It stays planted until RayTarget is farther than DistanceThreshold
 * and all legs in OppositeDiagonal are grounded. It then travels to the point RayTarget had at
 * that moment, raised by heightRise over the first half of the way. Other instances read Grounded
 * through CanStep, which keeps diagonal legs from stepping together.
 */
using System.Collections.Generic;
using UnityEngine;


public class TargetLogic : MonoBehaviour
{
    [SerializeField] private float DistanceThreshold = 0.7f;
    [SerializeField] private Transform RayTarget;
    private float heightRise = 0.4f;
    private float _distToTarget;
    [SerializeField] private List<GameObject> OppositeDiagonal;
    private Vector3 _moveTo;
    private float _totalDist;
    
    private bool Grounded { get; set; }
    private bool Prio { get; set; }
    
    void Start()
    {
        Grounded = true;
        Prio = true;
    }

    void Update()
    {
        if (Grounded)    
        {
            _distToTarget = Vector3.Distance(transform.position, RayTarget.position);
            if (_distToTarget > DistanceThreshold && CanStep())
            {
                Grounded = false;
                _moveTo = RayTarget.position;
                _totalDist = _distToTarget;
            }
        }
        else
        {
            // While more than half the original distance remains, the aim is 0.4 above the
            // destination; for a 0.8 step, that holds until the leg is within 0.4.
            var currHeight = Vector3.Distance(transform.position, _moveTo) > _totalDist / 2 ? heightRise : 0;
            Debug.DrawLine(transform.position, new Vector3(_moveTo.x, _moveTo.y+currHeight, _moveTo.z));
            // Time.deltaTime / 0.1 is a speed of 10 units per second.
            transform.position = Vector3.MoveTowards(transform.position, new Vector3(_moveTo.x, _moveTo.y+currHeight, _moveTo.z),Time.deltaTime / 0.1f);
            // Landing is judged against _moveTo itself, which is also the aim once the second half
            // begins.
            if (Vector3.Distance(transform.position, _moveTo) < 0.001f) 
            {
                Grounded = true;
                                
            }
        }
    }

    private bool CanStep()
    {
        bool OppDiagonalGrounded = true;
        foreach (var diagonalLeg in OppositeDiagonal)
        {
            // Each listed object needs a TargetLogic component.
            var diagonalLogic = diagonalLeg.GetComponent<TargetLogic>();
                    
            if (!diagonalLogic.Grounded)
            {
                OppDiagonalGrounded = false;
            }
        }

        return OppDiagonalGrounded && Grounded;
    }
}
