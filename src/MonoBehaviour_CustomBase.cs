/*
 * Base component that caches its transform, Rigidbody, Collider and ParticleSystem, fetching each
 * on first access.
 */
using UnityEngine;

public class MonoBehaviour_CustomBase : MonoBehaviour
{
	private Transform		__transform;
	private Rigidbody		__rigidbody;
	private Collider		__collider;
	private ParticleSystem	__particleSystem;

	/// <summary>
	/// Unity's overloaded null check also treats a destroyed component as null, so a missing or
	/// destroyed one is fetched again on the next access.
	/// </summary>
	public Transform		_transform {		get { if (__transform == null)		__transform = transform;				return __transform; } }
	public Rigidbody		_rigidbody {		get { if (__rigidbody == null)		__rigidbody = GetComponent<Rigidbody>();		return __rigidbody; } }
	public Collider			_collider {			get { if (__collider == null)		__collider = GetComponent<Collider>();			return __collider; } }
	public ParticleSystem	_particleSystem {	get { if (__particleSystem == null) __particleSystem = GetComponent<ParticleSystem>();	return __particleSystem; } }
}
