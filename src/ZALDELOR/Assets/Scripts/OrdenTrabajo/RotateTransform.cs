/*
 * Spins this object every frame at axis times speed degrees per second.
 */
using UnityEngine;

public class RotateTransform : MonoBehaviour
{
    public Vector3 axis;
    public float speed;

    private void Update() {
        if (speed != 0f) {
            transform.Rotate(axis * speed * Time.deltaTime);
        }
    }
}
