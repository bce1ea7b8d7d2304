using UnityEngine;

public class TadasanaItem : MonoBehaviour {

	[SerializeField]
	private float gravity = -16f;

	[SerializeField]
	private float friction = 0.8f;

	[SerializeField]
	private Vector3 speed;

	private float stableModifier = 1;
	[SerializeField]
	private float myModifier = 1;

	[SerializeField]
	private bool canFall = true;

	[SerializeField]
	private string dropSound;

	[SerializeField]
	private string removeSound;

	private bool addedToTarget = false;

	private BoxCollider fallTarget;
	private BoxCollider boxCollider;

	[SerializeField]
	private float destroyHeight;

	[SerializeField]
	private float randomHeight;

	[SerializeField]
	private float randomScale;

	private bool shaking = false;
	private Vector3 neutralPosition;

	public delegate void OnDroppedTarget(TadasanaItem item);
	/// <summary>
	/// Delegates start as no-ops so they can be invoked without null checks.
	/// </summary>
	public OnDroppedTarget onDroppedTarget = delegate(TadasanaItem a){return;};

	public delegate void OnFall(TadasanaItem item);
	public OnFall onFall = delegate(TadasanaItem a){return;};

	public delegate void OnRemove(TadasanaItem item);
	public OnRemove onRemove = delegate(TadasanaItem a){return;};

	/// <summary>
	/// Sets the fall target.
	/// </summary>
	/// <param name="go">Go.</param>
	public void SetFallTarget(BoxCollider go)
	{
		// A new target re-enables homing in Update until the item lands on it.
		fallTarget = go;
		addedToTarget = false;
	}

	/// <summary>
	/// Allows the item to fall.
	/// </summary>
	/// <param name="value">If set to <c>true</c> value.</param>
	public void AllowFall(bool value)
	{
		canFall = value;
	}

	/// <summary>
	/// Gets the box collider.
	/// </summary>
	/// <returns>The box collider.</returns>
	public BoxCollider GetBoxCollider()
	{
		return boxCollider;
	}

	// Use this for initialization
	void Start () {

		boxCollider = GetComponent<BoxCollider>();

		particleSystem.enableEmission = false;

		// set randomly facing rotation
		if(transform.GetChild(0) != null)
			transform.GetChild(0).Rotate(0,  Random.Range(0f, 360f), 0f);

		RandomizeValues();
	}

	/// <summary>
	/// Raises the enable event.
	/// </summary>
	void OnEnable()
	{
		particleSystem.enableEmission = false;

		// set randomly facing rotation
		if(transform.GetChild(0) != null && canFall)
			transform.GetChild(0).Rotate(0, Random.Range(0f, 360f), 0f);

		speed =	Vector3.zero;
		// Kinematic so Update's own speed integration moves the item until Fall hands it to
		// physics.
		rigidbody.isKinematic = true;

		RandomizeValues();

	}

	/// <summary>
	/// Randomizes the values.
	/// </summary>
	private void RandomizeValues()
	{
	}

	/// <summary>
	/// Fall this instance.
	/// </summary>
	public void Fall()
	{
		// Clearing the target here and the parent below stops both the homing and the balancing
		// branches in Update.
		fallTarget = null;
		shaking = false;
		// Launch speed: sideways -4 to 4, z 2 to 4, upward 4 to 5.
		speed.x = Random.Range(-4f, 4f);
		speed.z = Random.Range(2f, 4f);
		speed.y = Random.Range(4f, 5f);

		particleSystem.enableEmission = true;
		// Clear and Simulate(0) restart the effect from empty before playing.
		particleSystem.Clear();
		particleSystem.Simulate(0);
		particleSystem.Play(true);
		
		rigidbody.isKinematic = false;

		// Reads transform.parent, so it must run before the parent is cleared.
		rigidbody.AddExplosionForce(20f, transform.parent.position + Random.insideUnitSphere, 15f);
		transform.Translate(Vector3.up*0.1f);
		transform.parent = null;
	}

	/// <summary>
	/// Sets the stability.
	/// </summary>
	/// <param name="value">Value.</param>
	public void SetStability(float value)
	{
		stableModifier = value;
	}

	// Update is called once per frame
	void Update () {

		// Gravity applies only while unparented; attached items rest on their target.
		if (transform.parent == null)
			speed.y += gravity * Time.deltaTime;
		
		// Each frame speed loses friction*deltaTime of itself; friction 0.8 at 60 fps removes
		// about 1.3% per frame.
		speed -= speed*Time.deltaTime*friction;

		if (shaking)
			transform.localPosition = Vector3.Lerp(transform.localPosition, neutralPosition + Random.insideUnitSphere*0.3f, Time.deltaTime*3);

		// if we havnt spawned yet, move it towards the target
		if (!addedToTarget && fallTarget != null) {
			// Horizontal speed grows with the distance to the target, steering the item over it.
			speed.x += (fallTarget.transform.position.x - transform.position.x)*Time.deltaTime;
			speed.z += (fallTarget.transform.position.z - transform.position.z)*Time.deltaTime;

			// check for edge condition
			if (boxCollider.bounds.min.y <= fallTarget.bounds.max.y - (speed.y*Time.deltaTime)) {
				AddToTarget();
			}
			
		} // else find our neutral position
		else if(transform.parent != null) {

			Quaternion targetRotation = GetTargetRotation();
			// Keeps the current x, z and w components but takes y from the target rotation, which
			// is always 0.
			Quaternion simulatedRotation = GetSpinRotation(transform.localRotation, targetRotation.y);

			// rotate into position
			transform.localRotation = Quaternion.RotateTowards(simulatedRotation, targetRotation, 80*Time.deltaTime);

			// check if we should fall
			if (canFall)
				CheckFallCondition();
		}


		// update this objects position
		this.transform.position += speed*Time.deltaTime;

		// check if we should destroy it
		if (transform.position.y < destroyHeight) {
			onRemove(this);
			gameObject.SetActive(false);
		}
	}

	void OnCollisionEnter(Collision collission){
		// Touching a "Path" collider removes the item the same way, plus a sound.
		if (collission.collider.CompareTag ("Path")) {
			onRemove(this);
			gameObject.SetActive(false);

			AudioController.Play(removeSound, this.transform.position, null, 0.7f, 0.0f, 0.0f);
		}
	}

	/// <summary>
	/// Gets the target rotation.
	/// </summary>
	/// <returns>The target rotation.</returns>
	public Quaternion GetTargetRotation()
	{
		if (transform.parent != null) {
			return GetTargetRotation(transform.parent.localRotation);
		}
		
		return Quaternion.identity;
	}

	/// <summary>
	/// Gets the spin rotation.
	/// </summary>
	/// <returns>The spin rotation.</returns>
	/// <param name="parentRotation">Parent rotation.</param>
	/// <param name="yAxis">Y axis.</param>
	public Quaternion GetSpinRotation(Quaternion parentRotation, float yAxis)
	{
		Quaternion simulatedRotation = parentRotation;
		simulatedRotation.y = yAxis;
		
		return simulatedRotation;
	}

	/// <summary>
	/// Gets the target rotation.
	/// </summary>
	/// <returns>The target rotation.</returns>
	/// <param name="simulatedParentRotation">Simulated parent rotation.</param>
	public Quaternion GetTargetRotation(Quaternion simulatedParentRotation)
	{
		// create the new rotation
		Quaternion simulatedRotation = simulatedParentRotation;
		// The parent's tilt components are scaled by both stability factors and y is zeroed, so
		// the item copies tilt but not heading; factors 1 and 0.5 halve the tilt.
		simulatedRotation.x *= (stableModifier * myModifier);
		simulatedRotation.z *= (stableModifier * myModifier);
		simulatedRotation.y = 0;

		return simulatedRotation;
	}

	/// <summary>
	/// Adds to target.
	/// </summary>
	public void AddToTarget()
	{
		if(boxCollider == null){
			boxCollider = GetComponent<BoxCollider>();
		}

		addedToTarget = true;
		// Needs a non-null fallTarget; Update only calls this when one is set.
		transform.parent = fallTarget.transform;
		transform.localPosition = Vector3.zero;
		speed = Vector3.zero;
		
		// find our neutral position
		Vector3 neutralPosition = transform.localPosition;
		// Stacks the item on the target: half its own height plus half the target's; heights 1 and
		// 2 give 1.5.
		neutralPosition.y = boxCollider.size.y * 0.5f + fallTarget.size.y * 0.5f;
		// Writes the field as well, so Still can return here; the local shadows it.
		this.transform.localPosition = this.neutralPosition = neutralPosition;


		onDroppedTarget(this);

		AudioController.Play(dropSound, this.transform.position, null, 0.7f, 0.0f, 0.0f);
	}

	/// <summary>
	/// Checks the fall condition.
	/// </summary>
	void CheckFallCondition()
	{
		// is it stable
		if (Vector3.Dot(transform.up, Vector3.up) < 0.85f) {
			onFall(this);
		}
	}

	internal void Shake()
	{
		shaking = true;
	}

	internal void Still()
	{
		shaking = false;
		transform.localPosition = neutralPosition;
	}
}
