using static SpiderUtilFunctions;
using UnityEngine;

public class TriggerControlBaked : MonoBehaviour
{
    SpiderMovement _movement;

    // Start is called before the first frame update
    void Start()
    {
        _movement = GetComponent<SpiderMovement>();
    }

    // Update is called once per frame
    void Update()
    {

    }

    void OnTriggerEnter(Collider other)
    {
        // Any collider entering the trigger stops the spider walking forward; it stays stopped
        // afterwards.
        _movement.walkForwards = false;
    }
}
