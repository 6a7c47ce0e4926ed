/*
 * Copies the dolly's world position onto this object every frame.
 */
using UnityEngine;

public class FollowDolly : MonoBehaviour
{
    [SerializeField] private Transform dolly;
    private void Update()
    {
        transform.position = dolly.transform.position;
    }
}
