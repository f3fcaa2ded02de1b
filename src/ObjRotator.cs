using UnityEngine;

public class ObjRotator : MonoBehaviour
{
    public Vector3 m_rotationAxis = new Vector3(0, 1, 0);
    public float m_speed = 25; // degrees per second

	// Update is called once per frame
	void Update () 
	{
        // Rotates in local space by speed times frame time. For example, 25 at 60 fps turns about
        // 0.42 degrees per frame.
        transform.Rotate(m_rotationAxis, m_speed * Time.deltaTime);
	}
}
