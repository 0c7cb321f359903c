/*
 * Stores an owner GameObject reference on the object it is attached to.
 */
using UnityEngine;

namespace Bulma {
    class DragonBallOwnerComponent : MonoBehaviour {
		public GameObject owner;
    }
}
