/*
 * Keeps the body aligned with the four leg positions. Each frame the rotation comes from the plane
 * of the legs. The body then moves along that forward direction from the input, turns about its up
 * axis, moves the rays marker ahead, and eases toward the layer-6 ground below. With walkForwards
 * set, x position and yaw stay at their Start values.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class movement : MonoBehaviour
{
    [SerializeField] private float speed = 2f;
    [FormerlySerializedAs("fl_leg")] [SerializeField] private Transform flLeg;
    [FormerlySerializedAs("fr_leg")] [SerializeField] private Transform frLeg;
    [FormerlySerializedAs("bl_leg")] [SerializeField] private Transform blLeg;
    [FormerlySerializedAs("br_leg")] [SerializeField] private Transform brLeg;
    [SerializeField] private Transform rays;
    [SerializeField] private float groundDist = 2f;
    [SerializeField] public bool walkForwards;

    private Vector3 _up;
    private Vector3 _forwards;

    private int layerMask = 1 << 6;
    private Vector3 originalRaysPos;
    private float originalXPos;
    
    private float originalYRot;

    void Start()
    {
        // This fills _up and _forwards before the first move; the returned rotation is not applied
        // here.
        calculateRotation();
        originalRaysPos = rays.position;
        originalXPos = transform.position.x;
        originalYRot = transform.rotation.eulerAngles.y;
    }

    // Update is called once per frame
    void Update()
    {
        transform.rotation = calculateRotation();
        move();
    }

    private Quaternion calculateRotation()
    {
        // a and b are the two diagonals between legs. Their cross product is perpendicular to
        // both, and b × a sets which side counts as up.
        var a = frLeg.position - blLeg.position;
        var b = flLeg.position - brLeg.position;
        _up = Vector3.Cross(b, a);
        // Forward is taken perpendicular to the current right and the new up, so it lies in the
        // leg plane.
        _forwards = Vector3.Cross(transform.right, _up);
        
        return Quaternion.LookRotation(_forwards, _up);
    }

    private void move()
    {
        var mForwards = walkForwards ? 1f : Input.GetAxis("Vertical");
        var mSideways = Input.GetAxis("Horizontal");

        if (mForwards != 0)
        {
            transform.position += _forwards.normalized * speed * mForwards
                                  * Time.deltaTime;

            if (Mathf.Abs(mForwards) > 0.9f)
            {
                // Only near-full input (above 0.9) moves the marker, 0.3 along the travel
                // direction and 1.095 along up; backward input puts it behind.
                rays.position = transform.position + _forwards.normalized * mForwards * 
                    0.3f + _up.normalized * 1.095f;
                
            }
        }

        if (mSideways != 0)
        {
            // At full input this turns 50 degrees per second about the body's up axis.
            transform.RotateAround(transform.position, _up, 50f * mSideways * Time.deltaTime);
        }
        
        if (walkForwards)
        {
            transform.position = new Vector3(originalXPos, transform.position.y, transform.position.z);
            var currEulers = transform.rotation.eulerAngles;
            transform.rotation = Quaternion.Euler(currEulers.x, originalYRot, currEulers.z);
        }

        // The ray starts groundDist above along up and reaches 5 units. The body then eases toward
        // the hit at 0.3 units per second.
        if (Physics.Raycast(transform.position + transform.up * groundDist, -transform.up, out RaycastHit hit, 5f, layerMask))
        {
            transform.position = Vector3.MoveTowards(transform.position, hit.point, 0.3f * Time.deltaTime);
        }
    }
}
