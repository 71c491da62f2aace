using System;
using System.Collections.Generic;
using System.Reflection;
using Landfall.TABS;
using UnityEngine;

namespace GarneNo
{
	// The editor's size slider scales the unit's root transform. Equipment living outside that
	// hierarchy does not follow. This collects the unit's items (UnitRig.m_items), their game objects,
	// their extra spawned objects and the held weapons, keeps those outside the root at the unit's
	// scale, and scales rigidbody mass, joint drives and the allowed foot distance with the size change.
	// A rescan each second picks up equipment added later.
	public class MC_ScaleSync : MonoBehaviour
	{
		// Ensure once per unit
		public static void Ensure(Unit u)
		{
			if (u != null && u.GetComponent<MC_ScaleSync>() == null) {
				MC_ScaleSync mc_ScaleSync = u.gameObject.AddComponent<MC_ScaleSync>();
				// The factor is measured from the scale at Ensure. Start only fills rootStart in
				// for a component added another way.
				mc_ScaleSync.rootStart = u.transform.localScale;
				mc_ScaleSync.started = true;
			}
		}

		// Every item GameObject the unit carries that has a renderer. An item whose own game objects
		// render nothing counts itself when it has a renderer.
		public static List<GameObject> Attached(Unit u)
		{
			List<GameObject> list = new List<GameObject>();
			UnitRig unitRig = (u != null) ? u.GetComponentInChildren<UnitRig>() : null;
			if (unitRig == null || ItemsField == null) {
				return list;
			}
			List<CharacterItem> list2 = ItemsField.GetValue(unitRig) as List<CharacterItem>;
			if (list2 == null) {
				return list;
			}
			foreach (CharacterItem characterItem in list2) {
				if (!(characterItem == null)) {
					bool flag = false;
					if (GameObjectsField != null) {
						GameObject[] array = GameObjectsField.GetValue(characterItem) as GameObject[];
						if (array != null) {
							foreach (GameObject gameObject in array) {
								// A game object shared by two items is listed once.
								if (gameObject != null && gameObject.GetComponentInChildren<Renderer>() != null && !list.Contains(gameObject)) {
									list.Add(gameObject);
									flag = true;
								}
							}
						}
					}
					if (!flag && characterItem.GetComponentInChildren<Renderer>() != null) {
						list.Add(characterItem.gameObject);
					}
				}
			}
			return list;
		}

		private void Start()
		{
			if (!this.started) {
				this.rootStart = base.transform.localScale;
				this.started = true;
			}
			this.Scan();
		}

		private void Scan()
		{
			float num = this.Factor();
			List<Transform> list = new List<Transform>();
			UnitRig unitRig = base.GetComponent<UnitRig>();
			// Item GameObjects (m_items), their game objects (m_gameObjects) and extra spawned objects
			// (m_extraObjects), then the held weapons.
			if (unitRig != null && ItemsField != null) {
				List<CharacterItem> list2 = ItemsField.GetValue(unitRig) as List<CharacterItem>;
				if (list2 != null) {
					foreach (CharacterItem ci in list2) {
						if (!(ci == null)) {
							list.Add(ci.transform);
							if (GameObjectsField != null) {
								GameObject[] array = GameObjectsField.GetValue(ci) as GameObject[];
								if (array != null) {
									foreach (GameObject gameObject in array) {
										if (gameObject != null) {
											list.Add(gameObject.transform);
										}
									}
								}
							}
							if (ExtrasField != null) {
								List<GameObject> list3 = ExtrasField.GetValue(ci) as List<GameObject>;
								if (list3 != null) {
									foreach (GameObject gameObject2 in list3) {
										if (gameObject2 != null) {
											list.Add(gameObject2.transform);
										}
									}
								}
							}
						}
					}
				}
			}
			WeaponHandler weaponHandler = base.GetComponentInChildren<WeaponHandler>();
			if (weaponHandler != null) {
				if (weaponHandler.rightWeapon != null) {
					list.Add(weaponHandler.rightWeapon.transform);
				}
				if (weaponHandler.leftWeapon != null) {
					list.Add(weaponHandler.leftWeapon.transform);
				}
			}
			// Anything outside the unit root and not under another listed part is remembered with
			// its scale at factor 1.
			foreach (Transform transform in list) {
				// IsChildOf is also true for the root itself. Parts under the root already scale
				// with it and are left alone, since scaling them again would compound the size
				// change.
				if (!(transform == null) && !transform.IsChildOf(base.transform) && !this.outside.ContainsKey(transform) && !this.UnderOther(transform, list)) {
					// The scale is stored as it would be at factor 1, on first sighting only. A
					// part seen at 0.3 with factor 1.5 stores 0.2, and at factor 2 it becomes 0.4.
					// The floor avoids dividing by zero at root scale 0.
					this.outside[transform] = transform.localScale / Mathf.Max(0.0001f, num);
				}
			}
			if (!logged && list.Count > 0) {
				logged = true;
				MC_Log.Info("UC++ : scale sync - " + list.Count.ToString() + " attached object(s), " + this.outside.Count.ToString() + " outside the unit root");
			}
		}

		// True when t sits below another listed part that is itself outside the unit root.
		private bool UnderOther(Transform t, List<Transform> list)
		{
			foreach (Transform o in list) {
				if (o != null && o != t && t.IsChildOf(o) && !o.IsChildOf(base.transform)) {
					return true;
				}
			}
			return false;
		}

		private float Factor()
		{
			// Only the x axis is read. A zero start scale gives factor 1.
			if (this.rootStart.x == 0f) {
				return 1f;
			}
			return base.transform.localScale.x / this.rootStart.x;
		}

		// Mass and joint drives scale with the square of the size change since the last sync, the
		// allowed foot distance with the size change itself.
		private void SyncPhysics()
		{
			float num = this.Factor();
			// This is the change since the last applied factor, so repeated syncs multiply up
			// correctly. Going from 1 to 1.5 gives mass ×2.25, then 1.5 to 2 gives ×1.78, together
			// ×4.
			float num2 = num / Mathf.Max(0.0001f, this.physicsFactor);
			// A change below 0.4% is neither applied nor recorded. Small steps therefore add up
			// until they pass the threshold instead of being lost.
			if (Mathf.Abs(num2 - 1f) < 0.004f) {
				return;
			}
			this.physicsFactor = num;
			float num3 = num2 * num2;
			List<Joint> list = new List<Joint>(base.GetComponentsInChildren<Joint>());
			foreach (Rigidbody rigidbody in base.GetComponentsInChildren<Rigidbody>()) {
				if (rigidbody != null) {
					rigidbody.mass *= num3;
				}
			}
			// The root's GetComponentsInChildren misses parts outside the root, so their bodies
			// and joints are added here.
			foreach (Transform transform in this.outside.Keys) {
				if (!(transform == null)) {
					foreach (Rigidbody rigidbody2 in transform.GetComponentsInChildren<Rigidbody>()) {
						if (rigidbody2 != null) {
							rigidbody2.mass *= num3;
						}
					}
					list.AddRange(transform.GetComponentsInChildren<Joint>());
				}
			}
			foreach (Joint joint in list) {
				if (!(joint == null)) {
					Vector3 connectedAnchor = joint.anchor;
					Vector3 connectedAnchor2 = joint.connectedAnchor;
					joint.anchor = connectedAnchor;
					if (!joint.autoConfigureConnectedAnchor) {
						joint.connectedAnchor = connectedAnchor2;
					}
					ConfigurableJoint configurableJoint = joint as ConfigurableJoint;
					if (configurableJoint != null) {
						JointDrive jointDrive = configurableJoint.angularXDrive;
						jointDrive.positionSpring *= num3;
						jointDrive.positionDamper *= num3;
						configurableJoint.angularXDrive = jointDrive;
						JointDrive jointDrive2 = configurableJoint.angularYZDrive;
						jointDrive2.positionSpring *= num3;
						jointDrive2.positionDamper *= num3;
						configurableJoint.angularYZDrive = jointDrive2;
						JointDrive jointDrive3 = configurableJoint.slerpDrive;
						jointDrive3.positionSpring *= num3;
						jointDrive3.positionDamper *= num3;
						configurableJoint.slerpDrive = jointDrive3;
					}
				}
			}
			Balance componentInChildren = base.GetComponentInChildren<Balance>();
			if (componentInChildren != null) {
				// Foot distance scales linearly: a unit 1.5× the size gets 1.5× the foot distance.
				componentInChildren.allowedFootDistance *= num2;
			}
		}

		private void FixedUpdate()
		{
			// This also runs in LateUpdate. Once a change is applied, the threshold makes the
			// other call a no-op.
			this.SyncPhysics();
		}

		private void LateUpdate()
		{
			this.SyncPhysics();
			if (Time.time >= this.nextScan) {
				// A rescan once a second picks up new equipment. Parts already known keep their
				// stored base scale.
				this.nextScan = Time.time + 1f;
				this.Scan();
			}
			if (this.outside.Count == 0) {
				return;
			}
			float num = this.Factor();
			List<Transform> list = null;
			foreach (KeyValuePair<Transform, Vector3> pair in this.outside) {
				// A destroyed part compares equal to null. It is removed after the loop, because a
				// Dictionary cannot change during enumeration.
				if (pair.Key == null) {
                    if (list == null) list = new List<Transform>();
					list.Add(pair.Key);
				}
				else {
					Vector3 vector = pair.Value * num;
					// The scale is written only when it is off by more than 0.001.
					if ((pair.Key.localScale - vector).sqrMagnitude > 0.000001f) {
						pair.Key.localScale = vector;
					}
				}
			}
			if (list != null) {
				foreach (Transform key in list) {
					this.outside.Remove(key);
				}
			}
		}

		// External part -> its scale at factor 1
		private readonly Dictionary<Transform, Vector3> outside = new Dictionary<Transform, Vector3>();

		/// <summary>
		/// This is static, so the summary is logged once per game, for the first unit that has
		/// attached objects.
		/// </summary>
		private static bool logged;

		private static readonly FieldInfo ItemsField = typeof(UnitRig).GetField("m_items", BindingFlags.Instance | BindingFlags.NonPublic);

		private static readonly FieldInfo GameObjectsField = typeof(CharacterItem).GetField("m_gameObjects", BindingFlags.Instance | BindingFlags.NonPublic);

		private static readonly FieldInfo ExtrasField = typeof(CharacterItem).GetField("m_extraObjects", BindingFlags.Instance | BindingFlags.NonPublic);

		// The root scale the factor is measured against.
		private Vector3 rootStart;

		private float nextScan;

		private bool started;

		// Rigidbody mass/joint factor applied so far (rootStart-relative).
		private float physicsFactor = 1f;
	}
}
