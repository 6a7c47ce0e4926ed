using UnityEngine;

public class TriggerControl : MonoBehaviour
{
    movement _movement;

    // Start is called before the first frame update
    void Start()
    {
        _movement = GetComponent<movement>();
    }

    // Update is called once per frame
    void Update()
    {

    }

    void OnTriggerEnter(Collider other)
    {
        // Any collider entering the trigger stops forward walking, and nothing here turns it back
        // on.
        _movement.walkForwards = false;
    }
}
