/*
 * Each frame, casts a 20-unit ray down this object's local up axis against layer 6 and moves
 * TargetPos to the hit; on a miss, TargetPos stays put.
 */
using UnityEngine;

public class RayLogic : MonoBehaviour
{
    [SerializeField] private Transform TargetPos;
    private int layerMask = 1 << 6;
    
    void Update()
    {
        
        if (Physics.Raycast(transform.position, -transform.up, out RaycastHit hit, 20f, layerMask))
        {
            TargetPos.position = hit.point;
            Debug.DrawLine(transform.position, hit.point, Color.red);
        }
    }
}
