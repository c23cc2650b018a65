using UnityEngine;

/// <summary> Throws its object: it flies with gravity and drag and bounces on the ground where it started </summary>
public class ObjectParticle : MonoBehaviour
{
    /// <summary> Seconds until the object is destroyed; below zero it stays </summary>
    public float Life = -1;
    public Vector3 Speed;
    public Vector3 Gravity;
    /// <summary> The share of the speed kept each frame, per axis </summary>
    public Vector3 Drag = Vector3.one;
    public bool UseBounce;
    /// <summary> The speed multiplied at a bounce, per axis; a negative y turns the fall upward </summary>
    public Vector3 BounseKoef = new Vector3(1f, -1f, 1f);

    private float ground;

    private void Start()
    {
        ground = transform.position.y;
    }

    private void Update()
    {
        if (Life >= 0f)
        {
            Life -= Time.deltaTime;
            if (Life <= 0f)
            {
                Destroy(gameObject);
                return;
            }
        }
        Speed = Vector3.Scale(Speed + Gravity * Time.deltaTime, Drag);
        Vector3 position = transform.position + Speed * Time.deltaTime;
        if (UseBounce && position.y < ground)
        {
            position.y = ground;
            Speed = Vector3.Scale(Speed, BounseKoef);
            // A bounce too small to see ends the flight.
            if (Speed.sqrMagnitude < 0.01f)
            {
                Speed = Vector3.zero;
                Gravity = Vector3.zero;
            }
        }
        transform.position = position;
    }
}
