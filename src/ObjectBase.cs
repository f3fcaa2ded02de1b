/*
 * A map object's component that carries only its numeric id, m_id.
 */
using UnityEngine;

public class ObjectBase : MonoBehaviour 
{
	public int m_id;
}
