/*
 * Sets up a thrown veruta so that it flies without drag or rotation from physics, and keeps its
 * forward axis turned along its velocity on every physics step. Child colliders are disabled,
 * leaving only the root collider active.
 */
using UnityEngine;

public class VerutaProjectile : MonoBehaviour
{
    private Rigidbody rb;

    void Start()
    {
        gameObject.tag = "Veruta";
        rb = GetComponent<Rigidbody>();
        rb.linearDamping = 0f;
        rb.angularDamping = 0f;
        rb.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ;
        // A zero velocity is skipped because normalizing it yields a zero vector, which cannot
        // serve as a facing direction.
        if (rb.linearVelocity != Vector3.zero)
            transform.forward = rb.linearVelocity.normalized;

        Collider[] childColliders = GetComponentsInChildren<Collider>();
        foreach (Collider col in childColliders)
        {
            if (col != GetComponent<Collider>())
                col.enabled = false;
        }
        if (GetComponent<Collider>() == null)
            Debug.LogError("Veruta root has no Collider!");
    }

    void FixedUpdate()
    {
        if (rb.linearVelocity != Vector3.zero)
            transform.forward = rb.linearVelocity.normalized;
    }
}
