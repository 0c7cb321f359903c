/*
 * When Do is set, the next fixed update builds a ragdoll on this hierarchy. Each bone whose name
 * is on a fixed list gets the ragdoll layer, a rigidbody, a capsule collider using the game's
 * ragdoll physics material, and a joint to its parent's rigidbody when the parent has one. The
 * matched bones are then handed to a new RagdollController. Do is cleared first, so the setup runs
 * once for each time it is set.
 */
using RoR2;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Bulma
{
    class HelpMe : MonoBehaviour
	{
		public bool Do;
		/// <summary>
		/// These collider dimensions apply alike to every listed bone.
		/// </summary>
		public float radius = 0.04f;
		public float height = 0.35f;

		private void FixedUpdate()
		{
			if (Do)
			{
				Do = false;
                PhysicMaterial ragdollMat = Addressables.LoadAssetAsync<PhysicMaterial>("RoR2/Base/Common/physmatRagdoll.physicMaterial").WaitForCompletion();
                var bonesList = new List<Transform>();

				var allowedBonesList = new List<string>() {
					"mixamorig:Hips",
					"mixamorig:Spine",
					"mixamorig:Spine1",
					"mixamorig:Spine2",
					"mixamorig:LeftShoulder",
					"mixamorig:LeftArm",
					"mixamorig:LeftForeArm",
					"mixamorig:LeftHand",
					"mixamorig:Neck",
					"mixamorig:Head",
					"bunny_ears_root",
					"hairRoot",
					"mixamorig:RightShoulder",
					"mixamorig:RightArm",
					"mixamorig:RightForeArm",
					"mixamorig:RightHand",
					"mixamorig:LeftUpLeg",
					"mixamorig:LeftLeg",
					"mixamorig:LeftFoot",
					"mixamorig:RightUpLeg",
					"mixamorig:RightLeg",
					"mixamorig:RightFoot",
				};

                // Inactive children are included. GetComponentsInChildren lists parents before
                // children, so a listed parent already has its rigidbody when its child looks for
                // one.
                foreach (var bone in GetComponentsInChildren<Transform>(true))
                {
                    string boneName = bone.name;
					if (allowedBonesList.Contains(boneName))
					{
						bonesList.Add(bone);
                        GameObject boneObject = bone.gameObject;
                        boneObject.layer = LayerIndex.ragdoll.intVal;
                        if (!boneObject.GetComponent<Rigidbody>())
                        {
                            boneObject.AddComponent<Rigidbody>();
                        }
                        CapsuleCollider capsuleCollider = boneObject.AddComponent<CapsuleCollider>();
                        capsuleCollider.radius = radius;
                        capsuleCollider.height = height;
						capsuleCollider.material = ragdollMat;
						capsuleCollider.sharedMaterial = ragdollMat;

                        var parentBody = bone.parent.GetComponent<Rigidbody>();

                        // A bone whose parent has no rigidbody gets no joint and is not connected
                        // to the chain.
                        if (parentBody)
						{
                            CharacterJoint characterJoint = boneObject.AddComponent<CharacterJoint>();
                            characterJoint.autoConfigureConnectedAnchor = true;
                            characterJoint.enablePreprocessing = true;
                            characterJoint.connectedBody = parentBody;
                        }
                    }
                }

				var ragdoll = gameObject.AddComponent<RagdollController>();
                ragdoll.bones = bonesList.ToArray();
            }
        }
    }
}
