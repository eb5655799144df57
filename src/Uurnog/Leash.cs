/*
 * Builds and drives a physical leash between a player and a dog: a chain of rigidbody links joined
 * by hinge joints, anchored to two tracker bodies that follow the ends' attach points. Create
 * instantiates it under the zone's auto-destructing root and Initialize lays out links and joints.
 * FixedUpdate pulls the ends together with cycling forces and outward drag once they stretch past
 * reachLength, and Update draws the chain through the line renderer. With one end gone the other
 * is detached when postBreakCountdown is zero; with both gone the drawn line shrinks, then the
 * object is destroyed.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Uurnog
{
	public class Leash : MonoBehaviour
	{
		private Zone zone;

		public Player player { get; set; }
		public Doggy doggy { get; set; }

		public float shrinkTime = 0.4f;
		public float leashLength = 10f;
		/// <summary>
		/// Separation at which pulling forces and outward drag begin.
		/// </summary>
		public float reachLength = 9f;
		/// <summary>
		/// Slightly below reachLength, so link colliders switch off just before the leash starts
		/// pulling.
		/// </summary>
		public float disableCollidersLength = 8.8f;
		public bool enableLeashBreak = false;

		private List<Rigidbody2D> links = new List<Rigidbody2D>();
		private List<Joint2D> joints = new List<Joint2D>();
		private List<Collider2D> jointColliders = new List<Collider2D>();
		private bool jointColliderStatus = true;

		/// <summary>
		/// Runs from shrinkTime down to 0 once both ends are gone; its fraction of shrinkTime sets
		/// how much of the chain is still drawn.
		/// </summary>
		private float shrinkCountdown;

		public float linkLength = 0.5f;
		public float postBreakTime = 2f;
		private float postBreakCountdown;

		public Rigidbody2D linkTemplate;
		public Rigidbody2D playerTracker;
		public Rigidbody2D doggyTracker;

		public Vector2 lineRendererOffset = new Vector2(0f, -0.5f);
		private LineRenderer lineRenderer;

		/// <summary>
		/// Both curves are keyed by how far the separation exceeds reachLength after the per-end
		/// bias is applied.
		/// </summary>
		public AnimationCurve exceedLengthToOutwardDrag = AnimationCurve.Linear(0f, 0f, 4f, 0.6f);
		public AnimationCurve exceedLengthToForce = AnimationCurve.Linear(0f, 0f, 4f, 10f);

		public AnimationCurve exceedForceCycle = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		public float exceedForceCycleSpeed = 1f;
		private float exceedForceCycleT = 0f;

		public Gradient leashColor;
		/// <summary>
		/// Shifts the excess length used for each end: the player's excess is lowered by 1.5 and
		/// the dog's raised by 1.5, so the dog feels the stronger pull.
		/// </summary>
		public float playerDogBias = -1.5f;

		/// <summary>
		/// Ends and zone are assigned before Initialize because Initialize reads both ends' attach
		/// points and attaches itself to them.
		/// </summary>
		public static Leash Create(Leash prefab, Zone zone, Player player, Doggy doggy, bool useColor, Color color = default(Color))
		{
			Leash leash = Instantiate(
				prefab,
				Vector3.zero,
				Quaternion.identity,
				zone.autoDestructingRoot);
			leash.player = player;
			leash.doggy = doggy;
			leash.zone = zone;
			leash.Initialize(useColor, color);
			// The instance is set up here and returned to the caller.
			return leash;
		}

		public void Initialize(bool useColor, Color color)
		{
			lineRenderer = GetComponent<LineRenderer>();

			player.AttachLeash(this);
			doggy.AttachLeash(this);

			Vector2 p1 = player.leashAttachPoint.transform.position;
			playerTracker.position = p1;
			Vector2 p2 = doggy.leashAttachPoint.transform.position;
			doggyTracker.position = p2;

			float distance = (p1 - p2).magnitude;
			Vector2 direction = (p1 - p2).normalized;

			// Links laid straight from dog to player, at least one. E.g. distance 3.2 with
			// linkLength 0.5 gives round(6.4) = 6 links spaced 3.2 / 6 ≈ 0.53 apart, starting at
			// the dog's point.
			int linksToDoggyCount = Mathf.Max(Mathf.RoundToInt(distance / linkLength), 1);
			float linksToDoggyT = distance / linksToDoggyCount;
			for (int i = 0; i < linksToDoggyCount; i++)
			{
				Vector2 position = p2 + direction * (linksToDoggyT * i);
				links.Add(
					Instantiate(
						linkTemplate,
						position,
						Quaternion.Euler(0f, 0f, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg),
						transform));
			}

			// Slack beyond the current separation becomes folded pairs at the player's end, one
			// link at the player and one linkLength back toward the dog. E.g. leashLength 10 and
			// distance 3.2 leave 6.8 slack, half is 3.4, giving 7 pairs and 14 more links.
			float free = Mathf.Max(leashLength - distance, 0f);
			int doggyPlayerLinkCount = Mathf.Max(Mathf.RoundToInt((free * 0.5f) / linkLength), 0);
			for (int i = 0; i < doggyPlayerLinkCount; i++)
			{
				Vector2 pos1 = p1;
				Vector2 pos2 = p1 + -direction * linkLength;
				links.Add(
					Instantiate(
						linkTemplate,
						pos1,
						Quaternion.Euler(0f, 0f, Mathf.Atan2(-direction.y, -direction.x) * Mathf.Rad2Deg),
						transform));
				links.Add(
					Instantiate(
						linkTemplate,
						pos2,
						Quaternion.Euler(0f, 0f, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg),
						transform));
			}


			// Link 0 hinges to the dog tracker; every later link hinges to the previous one at its
			// current offset in that link's local space, so the joints keep the laid-out spacing.
			for (int i = 0; i < links.Count; i++)
			{
				if (i == 0)
				{
					joints.Add(CreateJoint(links[0], doggyTracker, Vector2.zero, Vector2.zero));
				}
				else if (i <= links.Count)
				{
					joints.Add(CreateJoint(links[i], links[i - 1], Vector2.zero, links[i - 1].transform.InverseTransformPoint(links[i].position)));
				}

				links[i].gameObject.SetActive(true);
			}

			// The last link is closed onto the player tracker, completing the chain dog tracker,
			// links, player tracker.
			joints.Add(CreateJoint(playerTracker, links[links.Count - 1], Vector2.zero, links[links.Count - 1].transform.InverseTransformPoint(playerTracker.position)));
			// Joints sit on the bodies they were created from, so these are the links' and player
			// tracker's colliders, gathered for the distance-based toggle in FixedUpdate.
			foreach(Joint2D joint in joints)
			{
				Collider2D jointCollider = joint.GetComponent<Collider2D>();
				if (jointCollider != null) jointColliders.Add(jointCollider);
			}

			// One line point per link; Update draws the last point at the player tracker.
			lineRenderer.numPositions = links.Count;
			if (useColor) lineRenderer.startColor = lineRenderer.endColor = color;
			else lineRenderer.startColor = lineRenderer.endColor = leashColor.Evaluate(Random.value);
			// Starts full so the whole chain is drawn.
			shrinkCountdown = shrinkTime;
		}

		public Color GetColor()
		{
			return lineRenderer.startColor;
		}

		private void Update()
		{
			Vector2 endPosition = Vector2.zero;

			for (int i = 0; i < links.Count; i++)
			{
				// Points past a cutoff index collapse into a small cross around the last drawn
				// point. E.g. 20 links with half the shrink time left: round(0.5 × 19) = 10, so
				// points 11 to 19 sit 0.15 away from point 10, each turned a further 90°.
				if (i > Mathf.RoundToInt((shrinkCountdown / shrinkTime) * (links.Count - 1)))
				{
					lineRenderer.SetPosition(i, endPosition + (Vector2)(Quaternion.Euler(0f, 0f, i * 90f) * Vector2.right * 0.15f));
				}
				else
				{
					if (i == links.Count - 1)
					{
						endPosition = playerTracker.position;
					}
					else
					{
						// Link points are drawn shifted by lineRendererOffset; the final point
						// uses the tracker's position without it.
						endPosition = (Vector2)links[i].transform.position + lineRendererOffset;
					}
					lineRenderer.SetPosition(i, endPosition);
				}
			}

			// Exactly one end is missing.
			if ((player == null) != (doggy == null))
			{
				postBreakCountdown = Mathf.Max(postBreakCountdown - Time.deltaTime, 0f);
				if (postBreakCountdown == 0f)
				{
					if (player != null) player.DetachLeash();
					if (doggy != null) doggy.DetachLeash();
				}
			}

			// Both ends are missing: count down the shrink and destroy the leash when it reaches
			// zero.
			if (player == null && doggy == null)
			{
				shrinkCountdown = Mathf.Max(shrinkCountdown - Time.deltaTime, 0f);
				if (shrinkCountdown == 0f)
				{
					Destroy(gameObject);
				}
			}
		}

		public void DetachBothEnds()
		{
			if (player != null)
			{
				player.DetachLeash();
			}
			if (doggy != null)
			{
				doggy.DetachLeash();
			}
		}

		private void FixedUpdate()
		{
			bool colliderStatus = true;

			if (player != null && doggy != null)
			{
				// Points from dog to player, so -direction pulls the player toward the dog and
				// +direction pulls the dog toward the player.
				Vector2 deltaVector = player.rigidbody2D.position - doggy.rigidbody2D.position;
				float distance = deltaVector.magnitude;
				float lengthLessPlayerDogBias = distance - reachLength + playerDogBias;
				float lengthMorePlayerDogBias = distance - reachLength - playerDogBias;
				Vector2 direction = deltaVector.normalized;

				if (distance > disableCollidersLength)
				{
					colliderStatus = false;
				}

				if(distance > reachLength)
				{
					// Cycle phase wraps within 0 to 1; the dog samples it half a cycle later, so
					// the two pulls peak alternately. E.g. distance 11, reach 9 with the default
					// curve: player excess 0.5 gives force 1.25, dog excess 3.5 gives 8.75, each
					// times its cycle factor.
					exceedForceCycleT = (exceedForceCycleT + exceedForceCycleSpeed * Time.deltaTime) % 1f;
					float forceFactor = exceedForceCycle.Evaluate(exceedForceCycleT);

					player.rigidbody2D.AddForce(-direction * exceedLengthToForce.Evaluate(lengthLessPlayerDogBias) * forceFactor);
					float forceFactorDogg = exceedForceCycle.Evaluate((exceedForceCycleT + 0.5f) % 1f);
					doggy.rigidbody2D.AddForce(direction * exceedLengthToForce.Evaluate(lengthMorePlayerDogBias) * forceFactorDogg);

					Quaternion directionRotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg);
					// Drag only when the end is moving and has no component back toward the other
					// end. Velocity is rotated into the leash frame, the along-leash x part goes
					// through Drag with the curve's value, then it is rotated back, so sideways
					// motion is kept.
					if (player.rigidbody2D.velocity.magnitude > 0.01f && Vector2.Dot(player.rigidbody2D.velocity, direction) >= 0f)
					{
						Vector2 playerLocalVelocity = Quaternion.Inverse(directionRotation) * player.rigidbody2D.velocity;
						playerLocalVelocity.x = Toolbox.PhysicsTools.Drag(playerLocalVelocity.x, exceedLengthToOutwardDrag.Evaluate(lengthLessPlayerDogBias), float.NaN);
						player.rigidbody2D.velocity = directionRotation * playerLocalVelocity;
					}
					if (doggy.rigidbody2D.velocity.magnitude > 0.01f && Vector2.Dot(doggy.rigidbody2D.velocity, -direction) >= 0f)
					{
						Vector2 doggyLocalVelocity = Quaternion.Inverse(directionRotation) * doggy.rigidbody2D.velocity;
						doggyLocalVelocity.x = Toolbox.PhysicsTools.Drag(doggyLocalVelocity.x, exceedLengthToOutwardDrag.Evaluate(lengthMorePlayerDogBias), float.NaN);
						doggy.rigidbody2D.velocity = directionRotation * doggyLocalVelocity;
					}
				}
			}

			// Colliders are touched only when the wanted state changes; entries for destroyed
			// colliders are skipped.
			if (jointColliderStatus != colliderStatus)
			{
				for (int i = 0; i < jointColliders.Count; i++)
				{
					if (jointColliders[i] != null)
					{
						jointColliders[i].enabled = colliderStatus;
					}
				}
				jointColliderStatus = colliderStatus;
			}

			if (player != null)
			{
				// A player that left this leash's zone or was deactivated is detached.
				if (player.zone != zone || !player.gameObject.activeSelf)
				{
					player.DetachLeash();
				}
			}
			// Player is checked again because the detach above can end this branch's use of it.
			if (player != null)
			{
				// Each tracker is snapped to its end's attach point and given that end's velocity,
				// so the hinge chain follows the real bodies.
				playerTracker.position = player.leashAttachPoint.position;
				playerTracker.velocity = player.rigidbody2D.velocity;
			}
			else
			{
				// An end that is gone leaves its tracker non-kinematic, so that chain end falls
				// under physics.
				if (playerTracker.isKinematic == true) playerTracker.isKinematic = false;
			}
			if (doggy != null)
			{
				doggyTracker.position = doggy.leashAttachPoint.position;
				// A carried dog moves with its carrier, so the carrier's velocity is used.
				doggyTracker.velocity = doggy.IsCarried() ? doggy.GetCarryingHuman().rigidbody2D.velocity : doggy.rigidbody2D.velocity;
			}
			else
			{
				if (doggyTracker.isKinematic == true) doggyTracker.isKinematic = false;
			}
		}

		/// <summary>
		/// The hinge lives on from's GameObject and connects to to; auto-configuration is off so
		/// the given anchors are kept exactly.
		/// </summary>
		private HingeJoint2D CreateJoint(Rigidbody2D from, Rigidbody2D to, Vector2 anchor, Vector2 connectedAnchor)
		{
			HingeJoint2D joint = from.gameObject.AddComponent<HingeJoint2D>();
			joint.connectedBody = to;
			joint.autoConfigureConnectedAnchor = false;
			joint.anchor = anchor;
			joint.connectedAnchor = connectedAnchor;
			return joint;
		}

		/// <summary>
		/// Disabling the leash ends it: any remaining ends are detached and the object destroyed.
		/// </summary>
		private void OnDisable()
		{
			if (player != null)
			{
				player.DetachLeash();
			}
			if (doggy != null)
			{
				doggy.DetachLeash();
			}
			Destroy(gameObject);
		}
	}
}
